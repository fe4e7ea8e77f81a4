namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A size or position on a disc, in sectors and in bytes. Setting Sectors sets Bytes from the
    /// sector size; an initializer that sets Bytes after Sectors keeps its own byte count.
    /// </summary>
    public class PositionOnDisc
    {
        /// <summary>Bytes in a sector of audio data (CD-DA).</summary>
        const long AudioSectorSize = 2352;
        /// <summary>Bytes in a sector of user data (Mode 1).</summary>
        const long DataSectorSize = 2048;

        readonly long _sectorSize;
        long _sectors;

        public PositionOnDisc(bool isAudioData)
            : this(isAudioData, false)
        {
        }

        /// <summary>
        /// The sector size follows the kind of data: audio or user data.
        /// </summary>
        public PositionOnDisc(bool isAudioData, bool isSizeDependentOnFileSystem)
            : this(isAudioData, isAudioData ? AudioSectorSize : DataSectorSize, false)
        {
        }

        /// <summary>
        /// The sector size is given by the caller.
        /// </summary>
        public PositionOnDisc(bool isAudioData, long sectorSize, bool sectorsAreFrames)
        {
            _sectorSize = sectorSize;
        }

        public long Sectors
        {
            get
            {
                return _sectors;
            }
            set
            {
                _sectors = value;
                Bytes = value * _sectorSize;
            }
        }

        public long Bytes { get; set; }
    }
}
