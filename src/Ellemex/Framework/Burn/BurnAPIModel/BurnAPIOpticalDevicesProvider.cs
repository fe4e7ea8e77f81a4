/*
 * Keeps an observable list of optical drives in step with the machine by talking to the BurnAPI
 * COM library. Window messages and shell notifications caught by a hidden window, plus explicit
 * requests, become device or media events in two locked queues. A dedicated STA watchdog thread
 * drains those queues, device events first, and hands each event to a BackgroundWorker that
 * queries the drives or the disc. Workers are started through the dispatcher captured at
 * construction, so their completion handlers build the BurnAPIDevice and Disc objects and change
 * the list on that thread. One AutoResetEvent tracks the device worker and a per-worker barrier
 * tracks each disc worker, which lets cancellation and shutdown wait for running COM calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Toolkit.Helper;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Diagnostics;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    class BurnAPIOpticalDevicesProvider : OpticalDevicesProvider
    {
        #region DataStructures

        private delegate void DeviceChangedHandler(DeviceChangedHandlerArgs args);
        private delegate void DiscChangedHandler(object sender, DiscChangedHandlerArgs args);
 
        /// <summary>
        /// FullUpdate rebuilds the whole list from a fresh enumeration, while Added and Removed act
        /// on the single drive letter carried in DeviceChangedHandlerArgs.
        /// </summary>
        internal enum DeviceListUpdateMode
        {
            FullUpdate, Added, Removed
        }

        /// <summary>
        /// Media event for one drive. While it sits in _mediaChangeEvents it is the only pending
        /// entry for its UniqueMountID. Every enqueue path first looks for an entry with the same
        /// UniqueMountID and, if one exists, only overwrites its Mode.
        /// </summary>
        public class DiscChangedHandlerArgs : EventArgs
        {
            public OpticalDevice AffectedDrive;
            public OpticalDevice.MediaChangeMode Mode { get; set; }
        }

        /// <summary>
        /// Result a device worker leaves in DoWorkEventArgs.Result. For Added and Removed the list
        /// holds exactly one entry, which UpdateDeviceListCompleted reads as DeviceList[0].
        /// </summary>
        internal class UpdateDeviceResults
        {
            public List<BurnAPIDevice.DeviceInfos> DeviceList { get; set; }
            public DeviceListUpdateMode Mode { get; set; }
        }

        /// <summary>
        /// Result of a disc worker. It carries raw DiscInfos so that the stored Disc object can be
        /// built on the dispatcher thread in UpdateDiscInfosCompleted.
        /// </summary>
        internal class UpdateDiscInfoResults
        {
            public Disc.DiscInfos DiscInfos { get; set; }
        }

        /// <summary>
        /// Device event queued for the watchdog. ChangedDriveLetter matters only for Added and
        /// Removed. Every instance queued in this class carries false in
        /// ChangeOnlyAffectsMediaInDrive, because the message hook only queues changes that are not
        /// media-only.
        /// </summary>
        internal class DeviceChangedHandlerArgs : EventArgs
        {
            public DeviceListUpdateMode Mode { get; set; }
            public Char ChangedDriveLetter;
            public Boolean ChangeOnlyAffectsMediaInDrive;   

            public DeviceChangedHandlerArgs()
            {
            }
        }
        #endregion

        #region PrivateMembers

        /// <summary>
        /// Static, so it serializes TriggerUpdateDeviceList and TriggerUpdateDiscInfo across all
        /// instances, not just this one.
        /// </summary>
        private static object syncRoot = new object();
        /// <summary>
        /// Static lock around driveToState, taken by both the watchdog's snapshot step and the
        /// dispatcher's apply step in UpdateCriticalDeviceInfos.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// While set, OnCollectionChanged swallows list change events; StopNotificationBlocking
        /// then raises a single Reset in their place.
        /// </summary>
        private bool blockNotification;
        private BurnAPILib.OpticalDeviceEnumerator _opticalDevEnumerator;
        /// <summary>
        /// Snapshot of drive states keyed by device object, filled on the watchdog thread and read
        /// back on the dispatcher.
        /// </summary>
        private IDictionary<OpticalDevice, DriveStatus> driveToState = new Dictionary<OpticalDevice, DriveStatus>();
        private System.Windows.Interop.HwndSource hwndSource;
        private ShellNotifications _shellNotifications;
        /// <summary>
        /// Registration id returned by RegisterChangeNotify. It stays 0 when no window is created,
        /// which tells ReleaseManagedResources there is nothing to unregister.
        /// </summary>
        private UInt64 _notifyid;
        /// <summary>
        /// Static counter that hands out sort indexes to drives without a usable letter. It
        /// restarts at 28 on each InternalInit, because letters take 1 to 26 and '?' takes 27.
        /// </summary>
        private static float _nextSortIndex;
        /// <summary>
        /// The single device worker. TriggerUpdateDeviceList replaces it for each device event,
        /// after waiting for any previous run to end.
        /// </summary>
        private System.ComponentModel.BackgroundWorker deviceUpdateThread;
        /// <summary>
        /// Dispatcher of the constructing thread. Workers are started through it so that their
        /// completion handlers, which create devices and change the list, run on that thread.
        /// </summary>
        private Dispatcher localDispatcher;
        /// <summary>
        /// Signalled by the device worker on every exit path, including a rethrown exception. It is
        /// waited on before a new device worker replaces the old one and during cancellation.
        /// </summary>
        private AutoResetEvent _updateDeviceInfosFinished;
        /// <summary>
        /// Disc worker whose barrier is currently being waited on. During shutdown the message hook
        /// sets that barrier itself when a removal arrives.
        /// </summary>
        private BackgroundWorker _actualWorkerThreadToWaitFor;

        /// <summary>
        /// Maps a drive's UniqueMountID to its current disc worker. Devices not found in the list
        /// all share the empty-string key.
        /// </summary>
        private Hashtable _discUpdateThreadsMap;
        /// <summary>
        /// Maps each disc worker to the AutoResetEvent it sets when it finishes, so that cancellers
        /// can block until the worker has left its COM calls.
        /// </summary>
        private Hashtable _barrierToThreadMap;
        /// <summary>
        /// Pending device events, written by the message hook, InternalInit and
        /// ForceUpdateDeviceInfos and drained by the watchdog. Every access goes through a lock on
        /// _syncChangeEventAccess.
        /// </summary>
        Queue<DeviceChangedHandlerArgs> _deviceChangeEvents;
        /// <summary>
        /// Pending media events, coalesced per UniqueMountID. The watchdog drains them only while
        /// no device event is waiting.
        /// </summary>
        Queue<DiscChangedHandlerArgs> _mediaChangeEvents;
        private object _syncChangeEventAccess;
        /// <summary>
        /// STA thread that runs DeviceAndMediaChangeHandler until shutdown begins.
        /// </summary>
        private Thread _watchDogForChangeEvents;
        #endregion

        #region PrivateMethods

        /// <summary>
        /// Opens a batch of list changes that raise no change events. Calling it a second time
        /// without StopNotificationBlocking in between throws.
        /// </summary>
        private void StartNotificationBlocking()
        {
            if (this.blockNotification)
            {
                throw (new InvalidOperationException("already blocked"));
            }
            this.blockNotification = true;
        }

        /// <summary>
        /// Suppresses events while a batch is open, so a full rebuild raises one Reset instead of a
        /// Clear followed by one Add per drive.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!this.blockNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Closes a batch and throws when none is open. The Reset is raised on the base before the
        /// flag is cleared, so listeners reread the whole list once.
        /// </summary>
        private void StopNotificationBlocking()
        {
            if (!this.blockNotification)
            {
                throw (new InvalidOperationException("not blocked"));
            }
            // Now reset the base
            base.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            this.blockNotification = false;
        }

        // used to inject test datas without a underlying BurnAPI system for Unit Testcases
        internal object UnitTestArgs { get; set; }

        #endregion

        #region C/D-tors


        /// <summary>
        /// Normal constructor. It has to run on the thread whose dispatcher should own the list,
        /// because InternalInit captures Dispatcher.CurrentDispatcher.
        /// </summary>
        public BurnAPIOpticalDevicesProvider()
            : base()
        {
            this.InternalInit();
        }

        /// <summary>
        /// Test constructor. UnitTestArgs is set before InternalInit because
        /// RegisterWithWinNotifications reads it to decide whether to create the hidden window.
        /// </summary>
        internal BurnAPIOpticalDevicesProvider(object unitTestArgs)
            : base()
        {
            this.UnitTestArgs = unitTestArgs;
            this.InternalInit();
        }
        /// <summary>
        /// The finalizer passes false, so only ReleaseUnmanagedResources runs, and its body is
        /// empty here. Threads, COM objects and the window are released only through Dispose().
        /// </summary>
        ~BurnAPIOpticalDevicesProvider()
        {
            this.Dispose(false);
        }

        #endregion

        #region IInternalClass

        /// <summary>
        /// Sets up shared state in an order the watchdog relies on. The queues and their lock exist
        /// before the thread starts, and the initial FullUpdate is queued last, after the
        /// enumerator and notification window are ready.
        /// </summary>
        private void InternalInit()
        {
            bDisposed = false;
            bInShutDownMode = false;
            this._actualWorkerThreadToWaitFor = null;
            this.localDispatcher = Dispatcher.CurrentDispatcher;
            this._updateDeviceInfosFinished = new AutoResetEvent(false);
            this._discUpdateThreadsMap = new Hashtable();
            this._barrierToThreadMap = new Hashtable();
            this._deviceChangeEvents = new Queue<DeviceChangedHandlerArgs>();
            this._mediaChangeEvents = new Queue<DiscChangedHandlerArgs>();
            this._syncChangeEventAccess = new object();

            // The watchdog runs as an STA thread and starts polling at once. It finds empty queues
            // until the initial event at the end of this method is queued.
            this._watchDogForChangeEvents = new System.Threading.Thread(new
                System.Threading.ThreadStart(this.DeviceAndMediaChangeHandler));
            this._watchDogForChangeEvents.SetApartmentState(System.Threading.ApartmentState.STA);
            this._watchDogForChangeEvents.Start();

            // Null when the COM class cannot be created; see CreateDeviceEnumerator.
            this._opticalDevEnumerator = CreateDeviceEnumerator();
            this._shellNotifications = new ShellNotifications();
            this._notifyid = 0;

            // Support for special CD/DVD-ROM drives which do not report any driveletter
            // assign a special sortindex which might be overwritten later when a unique 
            // driveletter for the device is retrieved from Windows API

            _nextSortIndex = 28;
            // Creates the hidden window and the shell registration, unless test args were given.
            RegisterWithWinNotifications();

            // Initial full scan, which the watchdog picks up on its next pass.
            DeviceChangedHandlerArgs args = new DeviceChangedHandlerArgs();

            args.Mode = BurnAPIOpticalDevicesProvider.DeviceListUpdateMode.FullUpdate;
            lock (this._syncChangeEventAccess){this._deviceChangeEvents.Enqueue(args);}
        }

        /// <summary>
        /// Passes straight to the base. Insertions still raise events through OnCollectionChanged
        /// unless a batch is open.
        /// </summary>
        protected override void InsertItem(int index, OpticalDevice item)
        {
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Creates the BurnAPI enumerator from its COM class id, and any failure yields null. A
        /// null enumerator later makes UpdateDeviceList throw. That exception reaches
        /// UpdateDeviceListCompleted as e.Error and leaves the list unchanged.
        /// </summary>
        private static BurnAPILib.OpticalDeviceEnumerator CreateDeviceEnumerator()
        {
            BurnAPILib.OpticalDeviceEnumerator enumerator = null;
            try
            {
                enumerator = (BurnAPILib.OpticalDeviceEnumerator)System.Activator.CreateInstance(
                       System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(
                       new Guid("5409FCA3-93FE-4317-AC03-7CAC6165603E"))); //_DLL_DeviceEnumeratorUniqueGuid
            }
            catch (System.Exception)
            {
                return null;
            }
            return enumerator;
        }

        /// <summary>
        /// Builds a standalone image recorder and mounts imageComp when one is given. The recorder
        /// is returned to the caller and is not added to this list.
        /// </summary>
        public override OpticalDevice CreateImageRecorder(ICompilation imageComp)
        {
            BurnAPIImageRecorder recorder = new BurnAPIImageRecorder();
            if (imageComp != null)
            {
                recorder.MountImage(imageComp);
            }
            return recorder;
        }

        #endregion

        #region DeviceAndMediaUpdate

        /// <summary>
        /// Queues a FullUpdate and returns at once. The device queue does not merge entries, so
        /// each call leads to its own full scan.
        /// </summary>
        public override void ForceUpdateDeviceInfos()
        {
            Logger.Debug("BurnAPIOpticalDevicesProvider.DeviceAndMediaChangeHandler", "ForceUpdateDeviceInfos has been called --> forcing an update");
            DeviceChangedHandlerArgs args = new DeviceChangedHandlerArgs();

            args.Mode = BurnAPIOpticalDevicesProvider.DeviceListUpdateMode.FullUpdate;
            lock (this._syncChangeEventAccess) { this._deviceChangeEvents.Enqueue(args); }
        }

        /// <summary>
        /// Drive states are queried on the calling thread and applied on the dispatcher, because
        /// CurrentDriveStatus is read there. A device without a snapshot entry keeps its previous
        /// status, also when the dispatcher changes the list during the query, which ends it.
        /// </summary>
        internal void UpdateCriticalDeviceInfos()
        {
            // Called by the watchdog on every 30th loop pass. The snapshot is rebuilt under
            // syncObject, and the apply step takes the same lock, so it never reads a half-filled
            // dictionary. Only BurnAPIDevice entries are queried, so other devices such as the
            // image recorder never get a snapshot entry.
            lock (BurnAPIOpticalDevicesProvider.syncObject)
            {
                this.driveToState.Clear();
                try
                {
                    foreach (OpticalDevice device in this)
                    {
                        BurnAPIDevice burnDevice = device as BurnAPIDevice;
                        if (burnDevice != null)
                        {
                            this.driveToState[device] = burnDevice.GetDriveState();
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // the dispatcher changed the list; the next poll reads it again
                }
            }
            // Posted without waiting, so the watchdog goes straight back to its loop. The lambda
            // reads driveToState when it runs, so if a newer snapshot has replaced this one by
            // then, the newer values are applied.
            this.localDispatcher.BeginInvoke((Action)(() =>
            {
                lock (BurnAPIOpticalDevicesProvider.syncObject)
                {
                    foreach (OpticalDevice device in this)
                    {
                        // READY only satisfies the out argument's need for a value; a device
                        // without an entry keeps its current status.
                        DriveStatus status = DriveStatus.READY;
                        if (this.driveToState.TryGetValue(device, out status))
                        {
                            device.CurrentDriveStatus = status;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Watchdog loop. Each pass handles at most one event, with device events strictly before
        /// media events, and then sleeps 100 ms. Because TriggerUpdateDeviceList waits for a busy
        /// previous device worker, device workers run one at a time. Disc workers are started
        /// without such a wait.
        /// </summary>
        private void DeviceAndMediaChangeHandler()
        {
            int counter = 0;
            while (!this.bInShutDownMode)
            {
                DeviceChangedHandlerArgs deviceArgs = null;
                DiscChangedHandlerArgs mediaArgs = null;
                // Device events go first so that media events, which point at device objects, are
                // handled after pending list rebuilds.
                lock (this._syncChangeEventAccess)
                {
                    if (this._deviceChangeEvents.Count > 0)
                    {
                        deviceArgs = this._deviceChangeEvents.Dequeue(); 
                    }
                    else
                    {
                        if (this._mediaChangeEvents.Count > 0)
                        {
                            mediaArgs = this._mediaChangeEvents.Dequeue();
                        }
                    }
                }

                // At most one of the two is non-null in a pass, so a pass starts at most one
                // worker.
                if (deviceArgs != null)
                {
                    Logger.Debug("BurnAPIOpticalDevicesProvider.DeviceAndMediaChangeHandler", "now triggering an device list update");
                    TriggerUpdateDeviceList(deviceArgs);
                }
                else if (mediaArgs != null)
                {
                    Logger.Debug("BurnAPIOpticalDevicesProvider.DeviceAndMediaChangeHandler", "now triggering an disc info update");
                    TriggerUpdateDiscInfo(mediaArgs);
                }
                Thread.Sleep(100);
                counter++;
                // With the 100 ms sleep, 30 passes give a drive state refresh roughly every 3
                // seconds, plus whatever time the handled events took.
                if(counter %30 == 0)
                {
                    UpdateCriticalDeviceInfos();
                }
            }

            // The loop ends only after ReleaseManagedResources sets the flag and then joins this
            // thread. Cancellation therefore finishes here on the watchdog before Dispose
            // continues.
            if (this.bInShutDownMode)
            {
                CancelRunningDeviceUpdates();
            }
        }

        /// <summary>
        /// Empties both queues, then cancels the device worker and waits on
        /// _updateDeviceInfosFinished, then cancels each busy disc worker and waits on its barrier.
        /// A busy disc worker without a barrier, or with a barrier that is not an AutoResetEvent,
        /// throws. Disc workers are disposed, but their map entries stay in place.
        /// </summary>
        internal void CancelRunningDeviceUpdates()
        {
            lock (this._syncChangeEventAccess)
            {
                this._deviceChangeEvents.Clear();
                this._mediaChangeEvents.Clear();
            }
            if (this.deviceUpdateThread != null)
            {
                if (this.deviceUpdateThread.IsBusy)
                {
                    this.deviceUpdateThread.CancelAsync();
                    // Returns once the worker has set the event on any of its exits.
                    _updateDeviceInfosFinished.WaitOne();
                }
                this.deviceUpdateThread.Dispose();
                this.deviceUpdateThread = null;
            }
            foreach (DictionaryEntry entry in this._discUpdateThreadsMap)
            {
                BackgroundWorker thread = entry.Value as BackgroundWorker;

                if (thread != null)
                {
                    if (thread.IsBusy)
                    {
                        thread.CancelAsync();

                        bool containsEvent = false;
                        lock (_barrierToThreadMap)
                        {
                            containsEvent = this._barrierToThreadMap.Contains(thread);
                        }
                        if (containsEvent)
                        {
                            AutoResetEvent barrier;
                            lock (_barrierToThreadMap)
                            {
                                barrier = _barrierToThreadMap[thread] as AutoResetEvent;
                                if (barrier == null)
                                {
                                    throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                                }
                            }
                            // Recorded so that the message hook can set this barrier itself if a
                            // removal arrives during shutdown while this thread is waiting.
                            _actualWorkerThreadToWaitFor = thread;
                            barrier.WaitOne();
                        }
                        else
                        {
                            throw new InvalidOperationException("No barrier found for running thread");
                        }
                    }
                    thread.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on the watchdog thread and returns without work once shutdown has begun. It waits
        /// for a busy previous worker rather than cancelling it, builds a new worker whose DoWork
        /// matches args.Mode, and starts it on the dispatcher.
        /// </summary>
        internal void TriggerUpdateDeviceList(DeviceChangedHandlerArgs args)
        {
            if (this.bInShutDownMode)
                return;

            lock (syncRoot)
            {
                if (this.deviceUpdateThread != null)
                {
                    if (this.deviceUpdateThread.IsBusy)
                    {
                        // the running update cannot be interrupted safely while it is inside COM calls,
                        // so wait until it has finished
                        this._updateDeviceInfosFinished.WaitOne();
                    }
                    this.deviceUpdateThread.Dispose();
                    this.deviceUpdateThread = null;
                }

                // A fresh worker for every event. It supports cancellation so that
                // CancelRunningDeviceUpdates can stop it, and it reports no progress.
                this.deviceUpdateThread = new System.ComponentModel.BackgroundWorker();
                this.deviceUpdateThread.WorkerSupportsCancellation = true;
                this.deviceUpdateThread.WorkerReportsProgress = false;

                // An unknown mode only logs. The worker then runs with no DoWork handler and
                // completes with a null result, which UpdateDeviceListCompleted ignores.
                switch (args.Mode)
                {
                    case DeviceListUpdateMode.FullUpdate:
                        this.deviceUpdateThread.DoWork += 
                            new System.ComponentModel.DoWorkEventHandler(this.UpdateDeviceList);
                        break;
                    case DeviceListUpdateMode.Added:
                    case DeviceListUpdateMode.Removed:
                        this.deviceUpdateThread.DoWork += 
                            new System.ComponentModel.DoWorkEventHandler(this.IncrementalUpdateDeviceList);
                        break;
                    default:
                        Logger.Warn("BurnAPIOpticalDevicesProvider", "Unknown UpdateMode");
                        break;
                }

                // The completion handler is where the list is actually changed, on the dispatcher
                // thread.
                this.deviceUpdateThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.UpdateDeviceListCompleted);

                // Reset before starting, so that a signal left over from an earlier run is not
                // taken as this run finishing.
                this._updateDeviceInfosFinished.Reset();
                
                // Invoke is synchronous, so the watchdog blocks until the dispatcher has started
                // the worker. Because the worker is started there, its completed event comes back
                // on the dispatcher thread through that thread's synchronization context.
                this.localDispatcher.Invoke(new Action(() =>
                {
                    this.deviceUpdateThread.RunWorkerAsync(args);
                }));
            }
        }

        // Work function running inside the background thread created by
        // TriggerUpdateDeviceList -> UpdateDeviceList
        private static BurnAPIDevice.DeviceInfos GetDeviceInfos(BurnAPILib.IOpticalDevice device)
        {
            // Reads all static properties of one drive through COM into a plain DeviceInfos, so no
            // device object is built off the dispatcher. Only the first character of the
            // drive-letter string is used, and an empty string leaves driveLetter as the zero
            // character.
            BurnAPIDevice.DeviceInfos devices;
            devices = new BurnAPIDevice.DeviceInfos();
            char[] driveChar;

            devices.productName = device.GetProductName();
            devices.vendorName = device.GetVendorName();
            devices.busName = device.GetBusName();
            devices.deviceID = device.GetCDRomID();
            devices.mountPoint = device.GetMountPoint();

            driveChar = device.GetDriveLetter().ToCharArray();
            if (driveChar.Length > 0)
            {
                devices.driveLetter = driveChar[0];
            }
            

            devices.firmwareRevision = device.GetFirmwareRev();
            // DriveStatus is cast straight from the BurnAPI value, so both enums have to share
            // their numbering.
            devices.currentDriveStatus = (DriveStatus)device.GetDriveStatus();

            // this is an CD-, DVD-, or BD-ROM device 

            // identification of devices with sortindex
            // to clearly distinguish devices which do not provide
            // a driveletter or mountpoint
            // a special sortindex will be assigned 
            if (char.IsLetter(devices.driveLetter) &&
                (char.ToUpper(devices.driveLetter, CultureInfo.InvariantCulture).CompareTo('A') >= 0) &&
                (char.ToUpper(devices.driveLetter, CultureInfo.InvariantCulture).CompareTo('Z') <= 0))
            {
                // Letters map to 1 to 26 regardless of case; for example 'd' becomes 'D' - 'A' + 1
                // = 4. A '?' gets 27. Anything else, including the zero character, takes the next
                // shared index from _nextSortIndex; for example two letterless drives get 28 and
                // then 29.
                devices.sortIndex = char.ToUpper(devices.driveLetter, CultureInfo.InvariantCulture) - 'A' + 1;
            }
            else if (devices.driveLetter == '?')
            {
                 devices.sortIndex = 27;
            }
            else
            {
                float sortIndex = _nextSortIndex;
                _nextSortIndex = _nextSortIndex + 1;
                devices.sortIndex = sortIndex;
            }

            // Picks the id used to match devices across events. A drive with no letter and an
            // empty mount point gets its sort index, so 28 gives 28:\. A mount point longer than
            // one character is used as it is. Otherwise the letter is used, so E gives E:\. The
            // first test needs a non-null mountPoint.
            if ((devices.driveLetter == 0) && (devices.mountPoint.Length < 1))
            {
                devices.uniqueMountID = devices.sortIndex.ToString() + ":\\"; 
            }
            else if (devices.mountPoint.Length > 1)
            { 
                devices.uniqueMountID = devices.mountPoint;
            }
            else
            {
                devices.uniqueMountID = devices.driveLetter.ToString() + ":\\";
            }

            // A nonzero BurnError means the date string is not available, and it is then set to
            // null.
            BurnError error = (BurnError)device.GetDriveCapabilityStr(
                BurnAPILib.BurnAPIDriveCapability.BurnAPI_FirmwareRevisionString,out devices.firmwareRevisionDate);
            if (error != 0)
            {
                devices.firmwareRevisionDate = null;
            }
            // The COM handle is kept so that later disc queries talk to the same drive object.
            devices.assosiatedBurnAPIDevice = device;
            // BurnAPI media type values are cast straight to MediaType, so both enums have to keep
            // the same numbering. The HashSet drops duplicate types.
            BurnAPILib.BurnAPIMediaType[] writableTypes = device.GetWritableMediaTypes();
            devices.mediaWriteSupport = new HashSet<MediaType>();
            foreach (BurnAPILib.BurnAPIMediaType mediaType in writableTypes)
            {
                devices.mediaWriteSupport.Add((MediaType)mediaType);
            }
            BurnAPILib.BurnAPIMediaType[] readableTypes = device.GetReadableMediaTypes();
            devices.mediaReadSupport = new HashSet<MediaType>();
            foreach (BurnAPILib.BurnAPIMediaType mediaType in readableTypes)
            {
                devices.mediaReadSupport.Add((MediaType)mediaType);
            }
            return devices;
        }

        // Background thread function called by deviceUpdateThread
        private void UpdateDeviceList(object sender, DoWorkEventArgs e)
        {
            // Full scan on the device worker. Every return sets _updateDeviceInfosFinished, and
            // the outer catch sets it before rethrowing, so waiters in TriggerUpdateDeviceList and
            // CancelRunningDeviceUpdates are released whatever happens here.
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                BurnAPILib.IOpticalDevice[] devices = null;
                DriveStatus status = DriveStatus.UNRECOGNIZED;
                List<BurnAPIDevice.DeviceInfos> deviceInfos = null; 

                try
                {
                    // A COMException here cancels the run. Any other exception goes to the outer
                    // catch and surfaces in the completion handler as e.Error.
                    devices = this._opticalDevEnumerator.GetOpticalDrives();
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    Logger.Error("BurnAPIOpticalDevicesProvider.UpdateDeviceList", "COM Error when calling GetOpticalDrives on BurnAPI");
                    e.Cancel = true;
                    e.Result = null;
                    this._updateDeviceInfosFinished.Set();
                    return;
                }

                // A null array is treated like a failure: the run is cancelled and the list stays
                // as it is.
                if (devices == null)
                {
                    e.Cancel = true;
                    e.Result = null;
                    this._updateDeviceInfosFinished.Set();
                    return;
                }

                // Entries are added in the enumerator's order, and the full rebuild later adds
                // devices in that same order.
                deviceInfos = new List<BurnAPIDevice.DeviceInfos>();

                for (int i = 0; i < devices.Length; ++i)
                {
                    // Cancellation is checked before each drive and once per second while a drive
                    // reports BUSY. A drive that stays busy therefore holds up the scan until it
                    // is cancelled.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        e.Result = null;
                        this._updateDeviceInfosFinished.Set();
                        return;
                    }
                    status = (DriveStatus)devices[i].GetDriveStatus();
                    while (status == DriveStatus.BUSY)
                    {
                        Thread.Sleep(1000);
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            e.Result = null;
                            this._updateDeviceInfosFinished.Set();
                            return;
                        }
                        status = (DriveStatus)devices[i].GetDriveStatus(); 
                    }
                    // A drive is read only once its status is no longer BUSY.
                    deviceInfos.Add(GetDeviceInfos(devices[i]));

                }

                // Tagged FullUpdate so that the completion handler rebuilds the whole list.
                UpdateDeviceResults results = new UpdateDeviceResults();
                results.DeviceList = deviceInfos;
                results.Mode = DeviceListUpdateMode.FullUpdate;
                e.Result = results;
                this._updateDeviceInfosFinished.Set();
                return;
            }
            catch (Exception)
            {
                // an exception ends the worker too, so it also sets the event
                this._updateDeviceInfosFinished.Set();
                throw;
            }
        }


        // Background thread function called by deviceUpdateThread
        private void IncrementalUpdateDeviceList(object sender, DoWorkEventArgs e)
        {
            // Handles one Added or Removed letter. As in UpdateDeviceList, every exit sets
            // _updateDeviceInfosFinished, including the outer catch.
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                DeviceChangedHandlerArgs deviceArgs = e.Argument as DeviceChangedHandlerArgs;

                DriveStatus status = DriveStatus.UNRECOGNIZED;
                List<BurnAPIDevice.DeviceInfos> deviceInfos = new List<BurnAPIDevice.DeviceInfos>();
                // the results struct will be created and filled in any case
                UpdateDeviceResults results = new UpdateDeviceResults();

                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    e.Result = null;
                    this._updateDeviceInfosFinished.Set();
                    return;
                }

                // deviceArgs is the object passed to RunWorkerAsync in TriggerUpdateDeviceList.
                // That method wires this handler only for Added and Removed.
                switch (deviceArgs.Mode)
                {
                    case DeviceListUpdateMode.Added:
                        try
                        {
                        
                            // Both a null device and a COMException, the two ways a letter turns
                            // out not to be a usable optical drive, end in a cancelled run that
                            // leaves the list unchanged.
                            BurnAPILib.IOpticalDevice device =
                                this._opticalDevEnumerator.CreateOpticalDrive(deviceArgs.ChangedDriveLetter.ToString());

                            // if the created device is NULL it is not a vlid cd, dvd, or bd rom device
                            if (device == null)
                            {
                                e.Cancel = true;
                                e.Result = null;
                                this._updateDeviceInfosFinished.Set();
                                return;
                            }

                            status = (DriveStatus)device.GetDriveStatus();
                            while (status == DriveStatus.BUSY)
                            {
                                Thread.Sleep(1000);

                                if (worker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    e.Result = null;
                                    this._updateDeviceInfosFinished.Set();
                                    return;
                                }
                                status = (DriveStatus)device.GetDriveStatus();
                            }

                            deviceInfos.Add(GetDeviceInfos(device));
                        }
                        catch (System.Runtime.InteropServices.COMException)
                        {
                            Logger.Warn("BurnAPIOpticalDevicesProvider.IncrementalUpdateDeviceList",
                                "The newly arrived drive was not recognized as an optical device!");
                            e.Cancel = true;
                            e.Result = null;
                            this._updateDeviceInfosFinished.Set();
                            return;
                        }
                        break;
                    case DeviceListUpdateMode.Removed:
                        // Removal needs no COM call. A stub holding only the letter and its id is
                        // enough for UpdateDeviceListCompleted to find the device by
                        // UniqueMountID; for example E gives E:\. Only devices whose UniqueMountID
                        // was built from their letter match this stub.
                        BurnAPIDevice.DeviceInfos changedDevice;
                        changedDevice = new BurnAPIDevice.DeviceInfos();
                        changedDevice.driveLetter = deviceArgs.ChangedDriveLetter;
                        changedDevice.uniqueMountID = deviceArgs.ChangedDriveLetter.ToString()+":\\";

                        deviceInfos.Add(changedDevice);
                        break;
                }

                // The result list holds exactly one entry for Added and Removed, which is what the
                // completion handler's DeviceList[0] relies on.
                results.DeviceList = deviceInfos;
                results.Mode = deviceArgs.Mode;
                e.Result = results;
                this._updateDeviceInfosFinished.Set();
                return;
            }
            catch (Exception)
            {
                // an exception ends the worker too, so it also sets the event
                this._updateDeviceInfosFinished.Set();
                throw;
            }
        }

        /// <summary>
        /// Builds a list entry from worker data. It returns null when called off the dispatcher
        /// thread, and callers then skip that drive.
        /// </summary>
        private BurnAPIDevice CreateAnOpticalDevice(BurnAPIDevice.DeviceInfos devInfos)
        {
            BurnAPIDevice opticalDevice;

            if (!this.localDispatcher.CheckAccess())
                return null;

            opticalDevice = new BurnAPIDevice();
            opticalDevice.BusName = devInfos.busName;
            opticalDevice.CurrentDriveStatus = devInfos.currentDriveStatus;
            opticalDevice.DeviceID = devInfos.deviceID;
            opticalDevice.DriveLetter = devInfos.driveLetter;
            opticalDevice.MountPoint = devInfos.mountPoint;
            opticalDevice.SortIndex = devInfos.sortIndex;
            opticalDevice.UniqueMountID = devInfos.uniqueMountID;

            opticalDevice.FirmwareRevision = devInfos.firmwareRevision;
            opticalDevice.FirmwareRevisionDate = devInfos.firmwareRevisionDate;

            opticalDevice.ProductName = devInfos.productName;
            opticalDevice.VendorName = devInfos.vendorName;
            opticalDevice.AssosiatedBurnEngineDeviceHandle = devInfos.assosiatedBurnAPIDevice;

            opticalDevice.MediaReadSupport = devInfos.mediaReadSupport;
            opticalDevice.MediaWriteSupport = devInfos.mediaWriteSupport;

            // Passes four flags derived from the media sets: no write support but some read
            // support; any write support; DVD minus or DVD plus write support; and BD-R write
            // support.
            opticalDevice.SetRecorderType(
                (opticalDevice.MediaWriteSupport.Count == 0 && opticalDevice.MediaReadSupport.Count > 0),
                (opticalDevice.MediaWriteSupport.Count > 0),
                (opticalDevice.MediaWriteSupport.Contains(MediaType.DiskTypeDvdminus) ||
                opticalDevice.MediaWriteSupport.Contains(MediaType.DiskTypeDvdplus)),
                 (opticalDevice.MediaWriteSupport.Contains(MediaType.DiskTypeBdR)));

            return opticalDevice;
        }

        /// <summary>
        /// Runs on the dispatcher thread and applies a device worker's result to the list.
        /// Cancelled, failed or null results change nothing. These checks come first because
        /// reading Result after a cancelled or failed BackgroundWorker run throws.
        /// </summary>
        private void UpdateDeviceListCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Logger.Warn("BurnAPIOpticalDevicesProvider.UpdateDeviceListCompleted", "UpdateDeviceListCompleted was canceled!");
                return;
            }
            else if (e.Error != null)
            {
                Logger.Error("BurnAPIOpticalDevicesProvider.UpdateDeviceListCompleted", "UpdateDeviceListCompleted Error:" + e.Error.Message);
                return;
            }
            else if (e.Result == null)
            {
                return;
            }

            UpdateDeviceResults results = e.Result as UpdateDeviceResults;
            List<BurnAPIDevice.DeviceInfos> deviceList = results.DeviceList;
            DeviceListUpdateMode updateMode = results.Mode;

            switch (updateMode)
            {
                // The rebuild runs inside a notification block, so listeners see one Reset. Each
                // new device gets a MediaInserted event so that its disc is read, and the image
                // recorder is always appended last.
                case DeviceListUpdateMode.FullUpdate:
                    this.StartNotificationBlocking();
                    this.ClearItems();
                    foreach (BurnAPIDevice.DeviceInfos devInfos in deviceList)
                    {
                        BurnAPIDevice opticalDevice = this.CreateAnOpticalDevice(devInfos);

                        if (opticalDevice != null)
                        {
                            this.Add(opticalDevice);

                            bool containsEvent = false;
                            DiscChangedHandlerArgs discInfoArgs = new DiscChangedHandlerArgs();
                            discInfoArgs.AffectedDrive = opticalDevice;
                            discInfoArgs.Mode = OpticalDevice.MediaChangeMode.MediaInserted;

                            // If a media event for the same UniqueMountID is already queued, its
                            // Mode becomes MediaInserted and no second entry is added. The queued
                            // entry keeps its own AffectedDrive.
                            lock(this._syncChangeEventAccess)
                            {
                                foreach (DiscChangedHandlerArgs entry in this._mediaChangeEvents)
                                {
                                    if (entry.AffectedDrive.UniqueMountID == discInfoArgs.AffectedDrive.UniqueMountID)
                                    {
                                        entry.Mode = discInfoArgs.Mode;
                                        containsEvent = true;
                                    }
                                }
                                if (!containsEvent)
                                {
                                    this._mediaChangeEvents.Enqueue(discInfoArgs);
                                }
                            }
                        }
                    }
                    // A fresh image recorder is created on every full update, so it ends up as the
                    // last item.
                    this.Add(new BurnAPIImageRecorder());
                    this.StopNotificationBlocking();
                    break;
                case DeviceListUpdateMode.Added:
                    // Reads the single entry that IncrementalUpdateDeviceList put in the list,
                    // then queues a media read the same way a full update does.
                    BurnAPIDevice addDevice = this.CreateAnOpticalDevice(deviceList[0]);

                    if (addDevice != null)
                    {
                        this.Add(addDevice);

                        bool containsEvent = false;
                        DiscChangedHandlerArgs discInfoArgs = new DiscChangedHandlerArgs();
                        discInfoArgs.AffectedDrive = addDevice;
                        discInfoArgs.Mode = OpticalDevice.MediaChangeMode.MediaInserted;

                        lock(this._syncChangeEventAccess)
                        {
                            foreach (DiscChangedHandlerArgs entry in this._mediaChangeEvents)
                            {
                                if (entry.AffectedDrive.UniqueMountID == discInfoArgs.AffectedDrive.UniqueMountID)
                                {
                                    entry.Mode = discInfoArgs.Mode;
                                    containsEvent = true;
                                }
                            }

                            if (!containsEvent)
                            {
                                this._mediaChangeEvents.Enqueue(discInfoArgs);
                            }
                        }
                    }
                    break;
                // Finds the device by UniqueMountID, stops its disc worker and waits for it if one
                // is running, drops the worker's map entry and removes the device. The inner break
                // is required because Remove changes the collection this loop enumerates.
                case DeviceListUpdateMode.Removed:

                    foreach (OpticalDevice device in this)
                    {
                        if (device.UniqueMountID == results.DeviceList[0].uniqueMountID)
                        {
                            string mountPoint = results.DeviceList[0].uniqueMountID;
                            lock (this._discUpdateThreadsMap)
                            {
                                if (this._discUpdateThreadsMap.ContainsKey(mountPoint))
                                {
                                    BackgroundWorker workerThread =
                                        this._discUpdateThreadsMap[mountPoint] as BackgroundWorker;
                                    if (workerThread != null)
                                        {
                                            // Waiting on the barrier blocks the dispatcher thread
                                            // until the disc worker sets it at the end of
                                            // UpdateCurrentDiscInfos.
                                            if (workerThread.IsBusy)
                                            {
                                                workerThread.CancelAsync();
                                                bool containsEvent = false;
                                                lock (_barrierToThreadMap)
                                                {
                                                    containsEvent = this._barrierToThreadMap.Contains(workerThread);
                                                }
                                                if (containsEvent)
                                                {
                                                    AutoResetEvent barrier;
                                                    lock (_barrierToThreadMap)
                                                    {
                                                        barrier = _barrierToThreadMap[workerThread] as AutoResetEvent;
                                                        if (barrier == null)
                                                        {
                                                            throw new InvalidCastException(
                                                                "could not cast AutoResetEvent from _mapEventToThreadMap map.");
                                                        }
                                                    }
                                                    _actualWorkerThreadToWaitFor = workerThread;
                                                    barrier.WaitOne();
                                                }
                                                else
                                                {
                                                    throw new InvalidOperationException(
                                                        "No barrier found for running thread");
                                                }
                                            }
                                            workerThread.Dispose();
                                    }
                                    // Removed under the map lock so that TriggerUpdateDiscInfo
                                    // creates a new worker for this id if the drive returns.
                                    this._discUpdateThreadsMap.Remove(mountPoint);
                                }
                            }

                            this.Remove(device);

                            break;
                        }
                    }
                    break;
                default:
                    Logger.Warn("BurnAPIOpticalDevicesProvider.UpdateDeviceListCompleted", "Unknown UpdateMode");
                    break;
            }
            
            Logger.Debug("BurnAPIOpticalDevicesProvider", "UpdateDeviceListCompleted done!");
        }

        #endregion

        #region DiscAndMediaUpdate

        /// <summary>
        /// Linear search by UniqueMountID that returns null when no device matches.
        /// </summary>
        private OpticalDevice GetDriveMountedOn(String uniqueMountID)
        {
            foreach (OpticalDevice opDev in this)
            {
                if (opDev.UniqueMountID == uniqueMountID)
                {
                    return opDev;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the UniqueMountID when this exact object is in the list, and the empty string
        /// otherwise, including for null.
        /// </summary>
        private string GetMountPointForDevice(OpticalDevice device)
        {
            if (device == null)
            {
                return "";
            }

            foreach (OpticalDevice opDev in this)
            {
                if (opDev== device)
                {
                    return opDev.UniqueMountID;
                }
            }
            return "";
        }

        /// <summary>
        /// Starts a disc worker for one media event, on the watchdog thread. During shutdown it
        /// returns at once, before the null check; otherwise null args throw. A worker already
        /// registered for the same mount point is cancelled and disposed without waiting, and a
        /// fresh worker replaces it in the map.
        /// </summary>
        internal void TriggerUpdateDiscInfo(DiscChangedHandlerArgs args)
        {
            if (this.bInShutDownMode)
                return;

            BackgroundWorker discUpdateThread = null;

            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            lock (syncRoot)
            {
                lock (this._discUpdateThreadsMap)
                {
                    string mountPoint = GetMountPointForDevice(args.AffectedDrive);
                    if (!this._discUpdateThreadsMap.ContainsKey(mountPoint))
                    {
                        discUpdateThread = new System.ComponentModel.BackgroundWorker();
                        discUpdateThread.WorkerSupportsCancellation = true;
                        discUpdateThread.WorkerReportsProgress = false;
                        this._discUpdateThreadsMap.Add(mountPoint, discUpdateThread);
                    }
                    else
                    {
                        discUpdateThread = this._discUpdateThreadsMap[mountPoint] as BackgroundWorker;
                        if (discUpdateThread == null)
                        {
                            throw new InvalidCastException("could not cast thread from thread map");
                        }
                        // Cancellation here is only requested. The old worker can still finish its
                        // COM calls while the new one starts.
                        if (discUpdateThread.IsBusy)
                        {
                            discUpdateThread.CancelAsync();
                        }
                        discUpdateThread.Dispose();
                        discUpdateThread = null;
                        discUpdateThread = new System.ComponentModel.BackgroundWorker();
                        discUpdateThread.WorkerSupportsCancellation = true;
                        discUpdateThread.WorkerReportsProgress = false;
                        this._discUpdateThreadsMap.Remove(mountPoint);
                        this._discUpdateThreadsMap.Add(mountPoint, discUpdateThread);
                    }
                }
                if (discUpdateThread == null)
                {
                    throw new InvalidOperationException("could not create a new disc update thread");
                };

                // The two dispatcher posts below run in the order they were made, so the drive
                // shows MEDIUM_CHANGED before the worker can start.
                DiscChangedHandlerArgs discInfoArgs = args;
                this.localDispatcher.BeginInvoke((Action)(
                    () =>
                    {
                        discInfoArgs.AffectedDrive.DiscRecognitionStatus = DiscRecognitionStatus.MEDIUM_CHANGED;
                    }));
                discUpdateThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.UpdateCurrentDiscInfos);

                // The lambda passes the captured worker as sender and the drive taken from these
                // args, so the completion handler knows which drive to update.
                discUpdateThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                    (object sender, RunWorkerCompletedEventArgs e) 
                    => 
                    {
                        UpdateDiscInfosCompleted(discUpdateThread, e, discInfoArgs.AffectedDrive);
                    });

                // Gives the worker an unsignalled barrier. UpdateCurrentDiscInfos sets it on every
                // normal exit, and cancellers wait on it.
                lock (_barrierToThreadMap)
                {
                    if (!this._barrierToThreadMap.Contains(discUpdateThread))
                    {
                        AutoResetEvent waitHandle = new AutoResetEvent(false);
                        this._barrierToThreadMap.Add(discUpdateThread, waitHandle);
                    }
                    else
                    {
                        AutoResetEvent waitHandle = _barrierToThreadMap[discUpdateThread] as AutoResetEvent;
                        if (waitHandle == null)
                        {
                            throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                        }
                        waitHandle.Reset();
                    }
                }
                
                // Started through the dispatcher so that the completed event returns on the
                // dispatcher thread, where UpdateDiscInfosCompleted changes the drive.
                this.localDispatcher.BeginInvoke((Action)(
                    () =>
                    {
                        discUpdateThread.RunWorkerAsync(args);
                    })); 
            }
        }

        /// <summary>
        /// Reads everything about the disc in the drive through the device's COM handle. A drive
        /// that is not a BurnAPIDevice gets an empty DiscInfos with null speed sets, and
        /// UpdateCurrentDiscInfos treats that as a reason to cancel.
        /// </summary>
        private Disc.DiscInfos GetDiscInfos(DiscChangedHandlerArgs args)
        {
            BurnAPILib.IOpticalDevice device = null;
            Disc.DiscInfos discInfos;

            discInfos = new Disc.DiscInfos();

            {
                if (!(args.AffectedDrive is BurnAPIDevice))
                {
                    return discInfos;
                }

                device = ((BurnAPIDevice)args.AffectedDrive).AssosiatedBurnEngineDeviceHandle;

                discInfos.changeMode = args.Mode;
                discInfos.affectedDrive = args.AffectedDrive;
            }


            
            BurnAPILib.BurnAPISessionStatus sesionStat = BurnAPILib.BurnAPISessionStatus.BurnAPI_SessionNoInfos;
            BurnAPILib.BurnAPIDiscStatus discStat;

            // determine what type of media is loaded in the drive
            device.GetDiscStatus(out discStat, out sesionStat);
            // Any status not listed is logged as no disc inserted and treated as DISC_UNKNOWN.
            switch (discStat)
            {
                case BurnAPILib.BurnAPIDiscStatus.BurnAPI_RandomAccessMedia:
                    discInfos.currentDiscType = DiscType.DISC_RANDOM_ACCESS;
                    break;
                case BurnAPILib.BurnAPIDiscStatus.BurnAPI_Rewritable:
                    discInfos.currentDiscType = DiscType.DISC_REWRITEABLE;
                    break;
                case BurnAPILib.BurnAPIDiscStatus.BurnAPI_Writable:
                    discInfos.currentDiscType = DiscType.DISC_WRITEABLE;
                    break;
                case BurnAPILib.BurnAPIDiscStatus.BurnAPI_SilverDisc:
                    discInfos.currentDiscType = DiscType.DISC_READABLE;
                    break;
                case BurnAPILib.BurnAPIDiscStatus.BurnAPI_StatusNotAvailable:
                    discInfos.currentDiscType = DiscType.DISC_UNKNOWN;
                    break;
                default:
                    Logger.Debug("ViewModel.Disc.DiscInfos.GetDiscInfos", "No disc inserted!");
                    discInfos.currentDiscType = DiscType.DISC_UNKNOWN;
                    break;
            }
            // Session status here, and media type and copy protection below, are cast straight
            // from BurnAPI values, so those enums have to share their numbering.
            discInfos.sessionStatus = (SessionStatus)sesionStat;

            // A removal with a zero disc status skips the media queries and records an empty
            // drive.
            if (args.Mode == OpticalDevice.MediaChangeMode.MediaRemoved &&
                discStat == 0)
            {
                discInfos.currentMediaType = MediaType.NO_READY_DISC_NO_MEDIA;
                discInfos.copyProtection = CopyProtectionStatus.NONE;
            }
            else
            {
                discInfos.currentMediaType = (MediaType)device.GetDiscType();
                discInfos.copyProtection = (ViewModel.CopyProtectionStatus)device.GetCopyProtectionStatus();
            }

            // Raw speeds go into HashSet<long>, so repeated values collapse. CreateAnOpticalDisc
            // later turns them into multiples of a base speed.
            uint[] spd = device.GetCurrentWriteSpeeds();
            discInfos.currentWriteSpeeds = new HashSet<long>();
            foreach (uint speed in spd)
            {
                discInfos.currentWriteSpeeds.Add(speed);
            }

            spd = device.GetCurrentReadSpeeds();
            discInfos.currentReadSpeeds = new HashSet<long>();
            foreach (uint speed in spd)
            {
                discInfos.currentReadSpeeds.Add(speed);
            }

            uint numSessions = 0;
            uint numTracks = 0;
            // An erased disc is not asked for its layout. It then reports 0 sessions and 0 tracks,
            // and the track loop does nothing.
            if (discInfos.sessionStatus != ViewModel.SessionStatus.ERASED_DISC)
            {
                device.GetDiscLayout(out numSessions, out numTracks);
            }
            
            discInfos.discLayout.numSessions = (int)numSessions;
            discInfos.discLayout.numTracks = (int)numTracks;

            discInfos.sessionsOnDisc = new List<AbstractSession>();
            discInfos.cdTextTrackInfoList = new List<CDTextInformation>();


            // GetTrackLayout's tNumber is used as a 1-based session number. A new session is
            // inserted at tNumber - 1 only when the list is shorter, so sessions have to arrive in
            // ascending order without gaps or Insert throws. For example, tracks in sessions 1, 1
            // and 2 give session 1 with tracks 1 and 2, and session 2 with track 1.
            for (uint track = 0; track < numTracks; track++)
            {
                uint tNumber;
                uint sessionStat;
                uint sizeFirst;
                uint sizeLast;

                BurnAPILib.BurnAPITrackType burnapiTtype;

                device.GetTrackLayout(track, out tNumber, out sessionStat, out sizeFirst, out sizeLast, out burnapiTtype);

                // Virtual media types mark every track of the disc as virtualized.
                bool isVirtualized = false;
                if(discInfos.currentMediaType == MediaType.VirtualRewriteableDisc 
                    ||discInfos.currentMediaType == MediaType.VirtualWriteableDisc 
                    ||discInfos.currentMediaType == MediaType.VirtualDiscImage)
                {
                    isVirtualized = true;
                }
                
                Track nTrack=null;
                if(discInfos.sessionsOnDisc.Count <  tNumber)
                {
                    Session nSession = new Session((int)tNumber);
                    nTrack = new Track((int)sessionStat, sizeFirst, sizeLast, burnapiTtype, 1, isVirtualized);
                    nSession.Tracks.Add(nTrack);
                    discInfos.sessionsOnDisc.Insert((int)tNumber-1, nSession);
                }
                else
                {
                    int nTracknumberOnDisc = discInfos.sessionsOnDisc[(int)tNumber-1].Tracks.Count + 1;
                    nTrack = new Track((int)sessionStat, sizeFirst, sizeLast, burnapiTtype, nTracknumberOnDisc, isVirtualized);
                    discInfos.sessionsOnDisc[(int)tNumber-1].Tracks.Add(nTrack);
                }
            }

            // update info for capacity bar in DeviceManagement
            uint freeSpace;
            uint usedSpace;
            uint totalSpace;

            // The three values are stored unchanged. CreateAnOpticalDisc passes them to
            // SetCapacity along with a used size taken from DriveInfo.
            device.GetDiscCapacity(out totalSpace, out usedSpace, out freeSpace);
            discInfos.totalDiscCapacity = totalSpace;
            discInfos.usedDiscCapacity = usedSpace;
            discInfos.freeDiscCapacity = freeSpace;

            // create it here, because we need the track layout to see if we have an audio disc !
            Disc disc = CreateAnOpticalDisc(discInfos);
            
            /* File system detection for each session */
            if ((disc == null) || (disc.CurrentMediaType == MediaType.NO_READY_DISC_NO_MEDIA))
            {
                // The Disc built above is used here only to read CurrentMediaType and
                // LogicalFormatType. UpdateDiscInfosCompleted builds the Disc that is actually
                // stored.
                Logger.Debug("BurnAPIOpticalDevicesProvider.GetDiscInfos", "Empty disc detected, file system check skipped!");
            }
            else if ((disc.LogicalFormatType == LogicalFormatType.Audio) || (disc.LogicalFormatType == LogicalFormatType.Mixed))
            {
                Logger.Debug("BurnAPIOpticalDevicesProvider.GetDiscInfos", "Audio disc detected, file system check skipped!");
                // Audio and mixed discs skip detection. Every session gets an AUDIO entry with
                // fixed default ISO and UDF values. CD-Text is then read for the disc and for each
                // track, and the loop stops early once shutdown begins.
                foreach (Session session in discInfos.sessionsOnDisc)
                {
                    session._FileSystemInfo = new FSInfo() { FSType = FSType.AUDIO, ISO9660Mode = Ellemex.Framework.Burn.ViewModel.ISO9660Mode.LEVEL1_DOS, UDFPartitionType = UDFPartitionType.UDF_STANDARD, UDFRevisionNumber = UDFRevisionNumber.UDF_102 };

                }
                string artist;
                string title;

                device.GetCDTextDiscInformation(out artist, out title);
                discInfos.cdTextDiscInfo.artist = artist;
                discInfos.cdTextDiscInfo.title = title;

                for (int i = 0; i < numTracks; i++)
                {
                    if (bInShutDownMode)
                        break;

                    device.GetCDTextTrackInformation((uint)i, out artist, out title);
                    CDTextInformation cdtextinfo;
                    cdtextinfo = new CDTextInformation();
                    cdtextinfo.artist = artist;
                    cdtextinfo.title = title;
                    discInfos.cdTextTrackInfoList.Add(cdtextinfo);
                }
            }
            else
            {
                Logger.Debug("BurnAPIOpticalDevicesProvider.GetDiscInfos", "Data disc detected,trying to detect file system.");
                
                // Detection uses a second BurnAPI COM object, created from its class id and bound
                // to this drive.
                BurnAPILib.IFileSystemDetector detector =
                    (BurnAPILib.FileSystemDetector)System.Activator.CreateInstance(
                        System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(
                        new Guid("0969B712-B5B0-4C68-B252-27E98E358E3D")));
                detector.Initialize(device);

                int sessionNumber = 1;
                // Sessions are probed with 1-based numbers in list order. Null settings give
                // FSType.NONE, and a non-empty volume name is stored on the session.
                foreach (Session session in discInfos.sessionsOnDisc)
                {
                    BurnAPILib.IFSSettings settings = detector.IdentifyFileSystem(sessionNumber);
                    session._FileSystemInfo = FileSystemInfoFromFileSystemSettings(settings);
                    // for UDF discs with more than one session, the volume name of the
                    // original UDF session has to be accessed directly from the settings
                    // in addition the volume name of each valid ISO session has to be taken 
                    // from the settings as well.
                    if ((settings != null) && (!String.IsNullOrEmpty(settings.VolumeName)))
                    {
                        session._VolumeName = settings.VolumeName;
                    }
                    sessionNumber++;
                }
                // identifying the last session in disc info by the volume label in a read only disc environment 
                // as well as in multisession disc support following after legacy CD support the following lines have to be used to 
                // identify the correct, last session of a disc and- if present- the current volume label
                if ((discInfos.sessionsOnDisc.Count > 0) && (!String.IsNullOrEmpty(discInfos.sessionsOnDisc[discInfos.sessionsOnDisc.Count - 1].VolumeName)))
                {
                    discInfos.volumeLabel = discInfos.sessionsOnDisc[discInfos.sessionsOnDisc.Count - 1].VolumeName;
                }
            }

            // Fallback when BurnAPI gave no label: ask Windows through DriveInfo, which needs a
            // drive letter. IO and access errors only log and leave the label empty.
            if (String.IsNullOrEmpty( discInfos.volumeLabel ))
            {
                if (discInfos.affectedDrive.DriveLetter == 0)
                {
                    Logger.Debug("ViewModel.Disc.DiscInfos.GetDiscInfos", "Can not retrieve VolumeLabel of disc!");
                }
                else
                {
                    try
                    {
                        DriveInfo driveInfo = new DriveInfo(discInfos.affectedDrive.DriveLetter.ToString());
                        if (driveInfo != null)
                        {
                            discInfos.volumeLabel = driveInfo.VolumeLabel;
                        }
                    }
                    catch (IOException)
                    {
                        Logger.Debug("ViewModel.Disc.DiscInfos.GetDiscInfos", "Disc has no VolumeLabel!");
                    }
                    catch (UnauthorizedAccessException)
                    {
                        Logger.Debug("ViewModel.Disc.DiscInfos.GetDiscInfos", "UnauthorizedAccessException - Could not access device!");
                    }
                }
            }

            return discInfos;
        }
        
        /// <summary>
        /// Maps BurnAPI settings to FSInfo by testing interfaces in a fixed order: ISO 9660, then
        /// UDF, then the UDF/ISO bridge, and otherwise NONE. An object implementing several of them
        /// is reported as the first match. Null also yields NONE because every as-test fails.
        /// Fields that do not apply get fixed defaults.
        /// </summary>
        private FSInfo FileSystemInfoFromFileSystemSettings(BurnAPILib.IFSSettings fileSystemSettings)
        {
            FSInfo fsinfo;

            fsinfo = new FSInfo();
            BurnAPILib.IFSSettingsISO9660 isofs = null;
            BurnAPILib.IFSSettingsUDF udffs = null;
            BurnAPILib.IFSSettingsUDFISO9660 udfisofs = null;

            if ((isofs = fileSystemSettings as BurnAPILib.IFSSettingsISO9660) != null)
            {
                fsinfo.FSType = FSType.ISO9660;
                fsinfo.ISO9660Mode = (ISO9660Mode)isofs.Mode;
                fsinfo.UDFPartitionType = UDFPartitionType.UDF_STANDARD;
                fsinfo.UDFRevisionNumber = UDFRevisionNumber.UDF_102;
            }
            else if ((udffs = fileSystemSettings as BurnAPILib.IFSSettingsUDF) != null)
            {
                fsinfo.FSType = FSType.UDF;
                fsinfo.UDFPartitionType = (UDFPartitionType)udffs.PartitionType;
                fsinfo.UDFRevisionNumber = (UDFRevisionNumber)udffs.RevisionNumber;
                fsinfo.ISO9660Mode = ISO9660Mode.LEVEL1_DOS;
            }
            else if ((udfisofs = fileSystemSettings as BurnAPILib.IFSSettingsUDFISO9660) != null)
            {
                fsinfo.FSType = FSType.BRIDGE;
                fsinfo.ISO9660Mode = (ISO9660Mode)udfisofs.ISO9660Settings.Mode;
                fsinfo.UDFPartitionType = (UDFPartitionType)udfisofs.UDFSettings.PartitionType;
                fsinfo.UDFRevisionNumber = (UDFRevisionNumber)udfisofs.UDFSettings.RevisionNumber;
            }
            else
            {
                fsinfo.FSType = FSType.NONE;
                fsinfo.ISO9660Mode = ISO9660Mode.LEVEL1_DOS;
                fsinfo.UDFPartitionType = UDFPartitionType.UDF_STANDARD;
                fsinfo.UDFRevisionNumber = UDFRevisionNumber.UDF_102;
            }
            return fsinfo;
        }

        /// <summary>
        /// DoWork of a disc worker. It checks cancellation before and after the COM queries. Every
        /// return sets this worker's barrier from _barrierToThreadMap and throws if the barrier is
        /// missing or is not an AutoResetEvent.
        /// </summary>
        private void UpdateCurrentDiscInfos(object sender, DoWorkEventArgs eventArgs)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            DiscChangedHandlerArgs args = eventArgs.Argument as DiscChangedHandlerArgs;

            if (worker.CancellationPending)
            {
                eventArgs.Cancel = true;
                eventArgs.Result = null;
                lock(_barrierToThreadMap)
                {
                    if(_barrierToThreadMap.Contains(worker))
                    {
                        AutoResetEvent barrier = _barrierToThreadMap[worker] as AutoResetEvent;
                        if (barrier == null)
                        {
                            throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                        }
                        barrier.Set();
                    }
                    else
                    {
                        throw new InvalidOperationException("No barrier found for running thread");
                    }
                }
                return;
            }

            Disc.DiscInfos discInfos = GetDiscInfos(args);
            discInfos.affectedDrive = args.AffectedDrive;

           // Both speed sets being null means GetDiscInfos could not query the drive, and the run
           // then ends as cancelled.
           if (worker.CancellationPending || (discInfos.currentReadSpeeds == null && discInfos.currentWriteSpeeds == null))
            {
                eventArgs.Cancel = true;
                eventArgs.Result = null;
                lock (_barrierToThreadMap)
                {
                    if (_barrierToThreadMap.Contains(worker))
                    {
                        AutoResetEvent barrier = _barrierToThreadMap[worker] as AutoResetEvent;
                        if (barrier == null)
                        {
                            throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                        }
                        barrier.Set();
                    }
                    else
                    {
                        throw new InvalidOperationException("No barrier found for running thread");
                    }
                }
                return;
            }
            // The raw infos go back as the result, and the Disc is built from them on the
            // dispatcher.
            UpdateDiscInfoResults results = new UpdateDiscInfoResults();
            results.DiscInfos = discInfos;
            eventArgs.Result = results;
            
            lock (_barrierToThreadMap)
            {
                if (_barrierToThreadMap.Contains(worker))
                {
                    AutoResetEvent barrier = _barrierToThreadMap[worker] as AutoResetEvent;
                    if (barrier == null)
                    {
                        throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                    }
                    barrier.Set();
                }
                else
                {
                    throw new InvalidOperationException("No barrier found for running thread");
                }
            }
        }

        /// <summary>
        /// Builds a Disc from DiscInfos. It copies the fields, turns raw speeds into logical
        /// speeds, flattens the tracks and sets the capacity. It returns null when the current
        /// thread's dispatcher reports no access.
        /// </summary>
        private static Disc CreateAnOpticalDisc(Disc.DiscInfos discInfos)
        {
            Disc curDisk;
            Dispatcher dp = Dispatcher.CurrentDispatcher;

            if (!dp.CheckAccess())
                return null;

            curDisk = new Disc();
            curDisk.VolumeLabel = discInfos.volumeLabel;
            curDisk.CopyProtection = discInfos.copyProtection;
            curDisk.CurrentDiscType = discInfos.currentDiscType;
            curDisk.SessionStatus = discInfos.sessionStatus;
            curDisk.CurrentMediaType = discInfos.currentMediaType;

            curDisk.CurrentReadSpeeds = discInfos.currentReadSpeeds;
            curDisk.CurrentWriteSpeeds = discInfos.currentWriteSpeeds;

            curDisk.LogicalReadSpeeds = new HashSet<float>();
            curDisk.LogicalWriteSpeeds = new HashSet<float>();
            float onexspeed;

            // Chooses the divisor for logical speeds by media family. For example, a DVD type with
            // a raw read speed of 5540 gives 5540 / 1385 = 4. A divisor of 0 leaves both logical
            // speed sets empty.
            switch (curDisk.CurrentMediaType)
            {
                case MediaType.VirtualRewriteableDisc:
                case MediaType.VirtualWriteableDisc:
                case MediaType.VirtualDiscImage:
                case MediaType.DiskTypeUnknownCD:
                    onexspeed = 150;
                    break;
                case MediaType.DiskTypeDvdplus:
                case MediaType.DiskTypeDvdplusDl:
                case MediaType.DiskTypeDvdPlusRw:
                case MediaType.DiskTypeDvdminus:
                case MediaType.DiskTypeDvdRam:
                case MediaType.DiskTypeDvdminusRw:
                case MediaType.DiskTypeDvdminusDl:
                case MediaType.DiskTypeDvdRom:
                case MediaType.DiskTypeUnknownDVD:
                    onexspeed = 1385;
                    break;
                case MediaType.DiskTypeBdR:
                case MediaType.DiskTypeBdRe:
                case MediaType.DiskTypeBdRom:
                case MediaType.DiskTypeUnknownBD:
                    onexspeed = 4495;
                    break;
                case MediaType.DiskTypeUnknownMedia:
                case MediaType.NO_READY_DISC_NO_MEDIA:
                case MediaType.DiskTypeUnknown:
                case MediaType.DiskTypeUnsupported:
                    onexspeed = 0;
                    break;
                default:
                    onexspeed = 153600;		// this is the default return value for all other disc types, should actually not occur
                    break;
            }
            foreach (long readValue in curDisk.CurrentReadSpeeds)
            {
                if (onexspeed != 0)
                    curDisk.LogicalReadSpeeds.Add(readValue / onexspeed);
            }
            foreach (long writeValue in curDisk.CurrentWriteSpeeds)
            {
                if (onexspeed != 0)
                    curDisk.LogicalWriteSpeeds.Add(writeValue / onexspeed);
            }

            curDisk.DiscLayout = discInfos.discLayout;
            curDisk.Sessions = new Collection<AbstractSession>(discInfos.sessionsOnDisc);

            curDisk.CDTextDiscInformation = discInfos.cdTextDiscInfo;
            curDisk.CDTextTrackInformation = new Collection<CDTextInformation>(discInfos.cdTextTrackInfoList);

            // Tracks are flattened in session order, so Disc.Tracks lists the tracks of all
            // sessions one after another.
            foreach (Session session in curDisk.Sessions)
            {
                foreach (Track track in session.Tracks)
                {
                    curDisk.Tracks.Add(track);
                }
            }

            // Used size as Windows sees it, TotalSize minus TotalFreeSpace. It stays 0 when there
            // is no drive letter or when DriveInfo fails with an IO or access error.
            long cumulatedsum = 0;
            if (discInfos.affectedDrive.DriveLetter == 0)
            {
                Logger.Debug("ViewModel.Disc.DiscInfos.CreateAnOpticalDisc", "Could not retrieve the size info from the System.IO.DriveInfo interface.");
            }
            else
            {
                try
                {
                    DriveInfo driveInfo = new DriveInfo(discInfos.affectedDrive.DriveLetter.ToString());
                    if (driveInfo != null)
                    {
                        cumulatedsum = driveInfo.TotalSize - driveInfo.TotalFreeSpace;
                    }
                }
                catch (IOException)
                {
                    Logger.Debug("ViewModel.Disc.DiscInfos.CreateAnOpticalDisc", "Could not retrieve the size info from the System.IO.DriveInfo interface.");
                }
                catch (UnauthorizedAccessException)
                {
                    Logger.Debug("ViewModel.Disc.DiscInfos.CreateAnOpticalDisc", "UnauthorizedAccessException - Could not access device with the System.IO.DriveInfo interface.!");
                }
            }

            // Passes BurnAPI's total, used and free values along with the Windows-side used size.
            curDisk.SetCapacity(discInfos.totalDiscCapacity,
                discInfos.usedDiscCapacity,
                discInfos.freeDiscCapacity,
                cumulatedsum);

            return curDisk;
        }

        /// <summary>
        /// Runs on the dispatcher thread for the drive captured in TriggerUpdateDiscInfo. Cancelled
        /// and Error are checked before Result because reading Result after such a run throws.
        /// </summary>
        private void UpdateDiscInfosCompleted(object sender, RunWorkerCompletedEventArgs e, OpticalDevice affectedDrive)
        {
            if (e.Cancelled || (e.Error != null))
            {
                Logger.Warn("BurnAPIOpticalDevicesProvider.UpdateDiscInfosCompleted", e.Error != null ? "UpdateDiscInfosCompleted Error:" + e.Error.Message : "UpdateDiscInfosCompleted was canceled!");
                // A cancelled or failed run keeps the drive's previous disc and marks it
                // NOT_READY_READ_FOR_RECOGNITION.
                affectedDrive.DiscRecognitionStatus = DiscRecognitionStatus.NOT_READY_READ_FOR_RECOGNITION;
                return;
            }
            else if (e.Result == null)
            {
                return;
            }

            UpdateDiscInfoResults results = e.Result as UpdateDiscInfoResults;
            // The stored Disc is built here on the dispatcher. When it comes back null, the drive
            // keeps its previous disc and the MEDIUM_CHANGED status set when the update started.
            Disc curDisk = CreateAnOpticalDisc(results.DiscInfos);
            if (curDisk != null)
            {
                affectedDrive.CurrentDiscInDrive = curDisk;
                // An empty drive becomes NOT_READY, and any other media READY_FOR_RECOGNITION. The
                // drive is reached through results.DiscInfos.affectedDrive, which
                // UpdateCurrentDiscInfos took from the same args.
                if (curDisk.CurrentMediaType == MediaType.NO_READY_DISC_NO_MEDIA)
                {
                    results.DiscInfos.affectedDrive.DiscRecognitionStatus = DiscRecognitionStatus.NOT_READY;
                }
                else
                {
                    results.DiscInfos.affectedDrive.DiscRecognitionStatus = DiscRecognitionStatus.READY_FOR_RECOGNITION;
                }
            }
            Logger.Debug("BurnAPIOpticalDevicesProvider", "UpdateDiscInfosCompleted done!");
        }
        #endregion

        #region ShellNotifications

        /// <summary>
        /// When UnitTestArgs is set, no window or shell registration is made, so no notifications
        /// arrive and _notifyid stays 0. Otherwise the hook receives the hidden window's messages,
        /// and shell changes are registered for the desktop folder.
        /// </summary>
        private void RegisterWithWinNotifications()
        {
            // create invisible window to receive notifications and pass them onto BurnAPI
            System.Windows.Interop.HwndSourceParameters hwndParams = new System.Windows.Interop.HwndSourceParameters("HiddenCBD", 0, 0);
            hwndParams.WindowStyle = unchecked((int)0x80000000);

            if (this.UnitTestArgs == null)
            {
                this.hwndSource = new System.Windows.Interop.HwndSource(hwndParams);
                this.hwndSource.AddHook(new System.Windows.Interop.HwndSourceHook(this.hwndSourceHook));

                this._notifyid = this._shellNotifications.RegisterChangeNotify(
                                   this.hwndSource.Handle,
                                   ShellNotifications.CSIDL.CSIDL_DESKTOP,
                                   true);
            }
        }

        /// <summary>
        /// Disposing the HwndSource destroys the hidden window and ends hook calls. It does nothing
        /// when no window exists.
        /// </summary>
        private void UnRegisterWithWinNotifications()
        {
            if (this.hwndSource != null)
            {
                this.hwndSource.Dispose();
                this.hwndSource = null;
            }
        }

        /// <summary>
        /// Parses a WM_DEVICECHANGE payload. Only broadcasts that pass both type checks fill
        /// driveLetters from the unit mask, set the media flag and return true. For anything else,
        /// driveLetters and the flag stay as they were passed in and it returns false. A null list
        /// throws before lParam is read.
        /// </summary>
        private static bool RetrieveDriveRelatedInformation(IntPtr lParam, ref bool affectsMediaInDrive, ref List<char> driveLetters)
        {
            bool retVal = false;

            if (driveLetters == null)
            {
                throw new ArgumentNullException("driveLetters");
            }

            Win32APIWrapper.DEV_BROADCAST_HDR hdr = (Win32APIWrapper.DEV_BROADCAST_HDR)Marshal.PtrToStructure(lParam, typeof(Win32APIWrapper.DEV_BROADCAST_HDR));
            if (hdr.dbch_devicetype == 2) // logical volume
            {
                int type = (int)Marshal.ReadInt32(lParam, 4);
                if (type == 2)
                {
                    Win32APIWrapper.DEV_BROADCAST_VOLUME v = (Win32APIWrapper.DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(
                                                lParam,
                                                typeof(Win32APIWrapper.DEV_BROADCAST_VOLUME));

                    driveLetters = Win32APIWrapper.DriveMaskToLetter(v.dbcv_unitmask);
                    // In the hook, a set media flag becomes ChangeOnlyAffectsMediaInDrive, and the
                    // hook then queues nothing for the message.
                    affectsMediaInDrive = ((v.dbcv_flags & 1) == 1); // media flag
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Parses a shell notification, with the item path taken from wParam and the event code
        /// from lParam. It returns true only for media inserted or removed on a device already in
        /// the list, and it then fills mediaArgs with the mode and that device.
        /// </summary>
        private bool RetrieveDiscRelatedInformation(IntPtr wParam, IntPtr lParam, ref DiscChangedHandlerArgs mediaArgs)
        {
            bool retVal = false;

            if (mediaArgs == null)
            {
                throw new ArgumentNullException("mediaArgs");
            }

            ShellNotifications.SHNOTIFYSTRUCT info = (ShellNotifications.SHNOTIFYSTRUCT)Marshal.PtrToStructure(wParam, typeof(ShellNotifications.SHNOTIFYSTRUCT));
            ShellNotifications.SHCNE uMsg = (ShellNotifications.SHCNE)(UInt32)((int)lParam);

            string mountPoint = ShellNotifications.GetPathFromPidl(info.dwItem1).ToString();

            // Adds a missing trailing backslash, so a path like E: becomes E:\ and can equal a
            // UniqueMountID built from a letter.
            if (!mountPoint.EndsWith("\\", StringComparison.OrdinalIgnoreCase))
            {
                mountPoint = mountPoint + "\\";
            }

            // Looked up on the hook's thread, which is the dispatcher thread that owns the list.
            OpticalDevice affectedDevice = GetDriveMountedOn(mountPoint);
            if (affectedDevice == null)
            {
                return false;
            }

            switch (uMsg)
            {
                case ShellNotifications.SHCNE.SHCNE_MEDIAINSERTED:
                    mediaArgs.Mode = OpticalDevice.MediaChangeMode.MediaInserted;
                    retVal = true;
                    break;
                case ShellNotifications.SHCNE.SHCNE_MEDIAREMOVED:
                    mediaArgs.Mode = OpticalDevice.MediaChangeMode.MediaRemoved;
                    retVal = true;
                    break;
                default:
                    retVal = false;
                    break;
            }
            if (retVal)
            {
                mediaArgs.AffectedDrive = affectedDevice;
                if (mediaArgs.AffectedDrive == null)
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Window procedure hook for the hidden window. It only turns messages into queued events
        /// and leaves the work to the watchdog. It always returns IntPtr.Zero, and handled is set
        /// only when device events were queued.
        /// </summary>
        private IntPtr hwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref  Boolean handled)
        {
            string msgin;
            String logOut;

            // Device and media Arrival/removal  WM_DEVICECHANGE(0x0219)
            if (msg == 0x0219)
            {
                bool ChangeOnlyAffectsMediaInDrive = false;
                List<char> ChangedDriveLetter = new List<char>();

                switch ((int)wParam)
                {
                    case 0x8000: // DBT_DEVICEARRIVAL
                        if (RetrieveDriveRelatedInformation(lParam, ref ChangeOnlyAffectsMediaInDrive, ref ChangedDriveLetter))
                        {
                            msgin = String.Format("WM_DEVICECHANGE: Arrival of drive(s) {0}\n affects Media in drive is {1}", ChangedDriveLetter.ToString(), ChangeOnlyAffectsMediaInDrive.ToString());
                            Logger.Debug("BurnAPIOpticalDevicesProvider.hwndSourceHook", msgin);

                            // Volume changes flagged as media-only queue nothing here. Otherwise
                            // one Added event is queued for each letter in the mask.
                            if (!ChangeOnlyAffectsMediaInDrive && ChangedDriveLetter.Count > 0)
                            {
                                foreach (char driveLetter in ChangedDriveLetter)
                                {
                                    DeviceChangedHandlerArgs args = new DeviceChangedHandlerArgs();
                                    args.ChangeOnlyAffectsMediaInDrive = ChangeOnlyAffectsMediaInDrive;
                                    args.ChangedDriveLetter = driveLetter;
                                    args.Mode = BurnAPIOpticalDevicesProvider.DeviceListUpdateMode.Added;
                                    lock (this._syncChangeEventAccess)
                                    {
                                        this._deviceChangeEvents.Enqueue(args);
                                    }
                                }
                                handled = true;
                            }
                        }
                        break;
                    case 0x8004: // DBT_DEVICEREMOVECOMPLETE
                        if (RetrieveDriveRelatedInformation(lParam, ref ChangeOnlyAffectsMediaInDrive, ref ChangedDriveLetter))
                        {
                            msgin = String.Format("WM_DEVICECHANGE: Removal of drive(s) {0}\n affects Media in drive is {1}", ChangedDriveLetter.ToString(), ChangeOnlyAffectsMediaInDrive.ToString());
                            Logger.Debug("BurnAPIOpticalDevicesProvider.hwndSourceHook", msgin);

                            // Same as arrival, with one Removed event per letter.
                            if (!ChangeOnlyAffectsMediaInDrive && ChangedDriveLetter.Count > 0)
                            {
                                foreach (char driveLetter in ChangedDriveLetter)
                                {
                                    DeviceChangedHandlerArgs args = new DeviceChangedHandlerArgs();
                                    args.ChangeOnlyAffectsMediaInDrive = ChangeOnlyAffectsMediaInDrive;
                                    args.ChangedDriveLetter = driveLetter;
                                    args.Mode = BurnAPIOpticalDevicesProvider.DeviceListUpdateMode.Removed;
                                    lock (this._syncChangeEventAccess)
                                    {
                                        this._deviceChangeEvents.Enqueue(args);
                                    }
                                }
                                handled = true;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (msg == 1281) // shell change notification
            {
                // Filled only when RetrieveDiscRelatedInformation returns true; otherwise it is
                // dropped.
                DiscChangedHandlerArgs mediaArgs = new DiscChangedHandlerArgs();
               
                if (RetrieveDiscRelatedInformation(wParam, lParam, ref mediaArgs))
                {
                    bool containsEvent = false;
                        
                    logOut = string.Format("ShellNotifications: mediaChange for drive {0}", mediaArgs.AffectedDrive.DriveLetter.ToString());
                    Logger.Debug("BurnAPIOpticalDevicesProvider.hwndSourceHook", logOut);

                    // Coalesced like the other media enqueues: a queued event for the same
                    // UniqueMountID just takes the new Mode. For example, an insert followed by a
                    // removal before the watchdog runs leaves one MediaRemoved event.
                    lock (this._syncChangeEventAccess)
                    {
                        foreach (DiscChangedHandlerArgs entry in this._mediaChangeEvents)
                        {
                            if (entry.AffectedDrive.UniqueMountID == mediaArgs.AffectedDrive.UniqueMountID)
                            {
                                entry.Mode = mediaArgs.Mode;
                                containsEvent = true;
                            }
                        }
                        if (!containsEvent)
                        {
                            this._mediaChangeEvents.Enqueue(mediaArgs);
                        }
                    }

                    // BurnAPI workaround:
                    // After return from the event handler the notification thread will 
                    // be blocked waiting to be unblocked and only return after the notification
                    // handling is complete.
                    // When shutting down, this thread is unblocked to avoid a deadlock.
                    if (this.bInShutDownMode && this._actualWorkerThreadToWaitFor != null
                        && mediaArgs.Mode == OpticalDevice.MediaChangeMode.MediaRemoved)
                    {

                        // Looks up the barrier of the worker recorded in
                        // _actualWorkerThreadToWaitFor. A missing entry yields null and throws
                        // InvalidCastException.
                        AutoResetEvent barrier = null;
                        lock (_barrierToThreadMap)
                        {
                            barrier = _barrierToThreadMap[_actualWorkerThreadToWaitFor] as AutoResetEvent;
                            if (barrier == null)
                            {
                                throw new InvalidCastException("could not cast AutoResetEvent from _mapEventToThreadMap map.");
                            }
                        }
                        barrier.Set();
                    }
                }
                }
            return IntPtr.Zero;
        }
        #endregion

        //z--------------------------- IDisposable Members -----------------------------------z
        #region IDisposable Members

        bool bDisposed;
        /// <summary>
        /// Set by ReleaseManagedResources and read by the watchdog loop, the trigger methods, the
        /// message hook and the CD-Text loop. Once it is true, no new workers are started.
        /// </summary>
        bool bInShutDownMode;

        /// <summary>
        /// Releases everything and suppresses the finalizer. Because of bDisposed, calls after the
        /// first do nothing.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Runs the release steps once. Only a disposing call releases managed resources.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.bDisposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();

                bDisposed = true;
            }
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        /// <summary>
        /// The order of these steps matters. The flag stops the watchdog, and Join waits until it
        /// has run CancelRunningDeviceUpdates. Only then are the list cleared, the COM enumerator
        /// released, shell notifications unregistered, the event closed and the window destroyed,
        /// so no worker started earlier is still using them.
        /// </summary>
        private void ReleaseManagedResources()
        {
            bInShutDownMode = true;
            this._watchDogForChangeEvents.Join();

            // The list belongs to the dispatcher thread. Clear runs directly when already on that
            // thread, and otherwise through a blocking Invoke.
            if (this.localDispatcher.CheckAccess())
            {
                this.Clear();
            }
            else
            {
                this.localDispatcher.Invoke((
                    (Action)(() =>
                    {
                        this.Clear();
                    })));
            }

            if (this._opticalDevEnumerator != null)
            {
                // FinalReleaseComObject drops all runtime references to the enumerator at once.
                Marshal.FinalReleaseComObject(this._opticalDevEnumerator);
                this._opticalDevEnumerator = null;
            }
            // Unregisters only when a registration was made, which a nonzero _notifyid shows.
            if (this._shellNotifications != null && this._notifyid != 0)
            {
                this._shellNotifications.UnregisterChangeNotify();
            }
            if(this._updateDeviceInfosFinished != null)
            {
                this._updateDeviceInfosFinished.Close();
            }

            UnRegisterWithWinNotifications();
        }
        #endregion
    }
}
