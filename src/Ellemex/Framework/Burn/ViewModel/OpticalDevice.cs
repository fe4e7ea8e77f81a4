using System;
using System.Collections.Generic;
using System.Windows;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A drive as the UI shows it. The disc in the drive, the state of its recognition and the
    /// drive status change while the UI shows them, so they are dependency properties; the device
    /// provider sets them on the thread that owns the device.
    /// </summary>
    public class OpticalDevice : DependencyObject, IDisposable
    {
        /// <summary>
        /// Kind of change of the media in a drive.
        /// </summary>
        public enum MediaChangeMode
        {
            MediaInserted,
            MediaRemoved
        }

        #region dependency properties
        public static readonly DependencyProperty CurrentDiscInDriveProperty = DependencyProperty.Register(
            "CurrentDiscInDrive", typeof(OpticalMedia), typeof(OpticalDevice), new PropertyMetadata(null));

        public static readonly DependencyProperty DiscRecognitionStatusProperty = DependencyProperty.Register(
            "DiscRecognitionStatus", typeof(DiscRecognitionStatus), typeof(OpticalDevice), new PropertyMetadata(DiscRecognitionStatus.Undefined));

        public static readonly DependencyProperty CurrentDriveStatusProperty = DependencyProperty.Register(
            "CurrentDriveStatus", typeof(DriveStatus), typeof(OpticalDevice), new PropertyMetadata(DriveStatus.UNRECOGNIZED));

        /// <summary>
        /// The disc in the drive; null while no disc has been read.
        /// </summary>
        public OpticalMedia CurrentDiscInDrive
        {
            get { return (OpticalMedia)GetValue(CurrentDiscInDriveProperty); }
            internal set { SetValue(CurrentDiscInDriveProperty, value); }
        }

        public DiscRecognitionStatus DiscRecognitionStatus
        {
            get { return (DiscRecognitionStatus)GetValue(DiscRecognitionStatusProperty); }
            internal set { SetValue(DiscRecognitionStatusProperty, value); }
        }

        public DriveStatus CurrentDriveStatus
        {
            get { return (DriveStatus)GetValue(CurrentDriveStatusProperty); }
            internal set { SetValue(CurrentDriveStatusProperty, value); }
        }
        #endregion

        #region properties
        /// <summary>
        /// True for the virtual drive that writes image files.
        /// </summary>
        public bool IsImageRecorder { get; protected set; }

        /// <summary>
        /// The mount point the provider finds the drive under, for example "E:\".
        /// </summary>
        public string UniqueMountID { get; internal set; }

        public char DriveLetter { get; internal set; }
        public string BusName { get; internal set; }
        public string DeviceID { get; internal set; }
        public string MountPoint { get; internal set; }
        /// <summary>
        /// Position of the drive in the device list: 1 to 26 for drive letters, higher for drives
        /// without one.
        /// </summary>
        public float SortIndex { get; internal set; }
        public string FirmwareRevision { get; internal set; }
        public string FirmwareRevisionDate { get; internal set; }
        public string ProductName { get; internal set; }
        public string VendorName { get; internal set; }
        public HashSet<MediaType> MediaReadSupport { get; internal set; }
        public HashSet<MediaType> MediaWriteSupport { get; internal set; }

        public bool IsReadOnlyDevice { get; private set; }
        public bool IsRecorder { get; private set; }
        public bool IsDVDRecorder { get; private set; }
        public bool IsBDRecorder { get; private set; }
        #endregion

        #region methods
        /// <summary>
        /// Keeps what the drive can do: read only; write any media; write DVD-R or DVD+R; write BD-R.
        /// </summary>
        internal void SetRecorderType(bool isReadOnlyDevice, bool isRecorder, bool isDVDRecorder, bool isBDRecorder)
        {
            IsReadOnlyDevice = isReadOnlyDevice;
            IsRecorder = isRecorder;
            IsDVDRecorder = isDVDRecorder;
            IsBDRecorder = isBDRecorder;
        }

        /// <summary>
        /// Locks or unlocks the tray; true when the drive did it. A device without a tray cannot.
        /// </summary>
        public virtual bool LockTray(bool _lock)
        {
            return false;
        }

        /// <summary>
        /// A plain device holds nothing to release; devices that do override this.
        /// </summary>
        public virtual void Dispose()
        {
        }
        #endregion
    }
}
