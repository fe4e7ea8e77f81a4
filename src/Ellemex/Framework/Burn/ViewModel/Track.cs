namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// One track of a disc or image. Its length is in sectors; audio tracks count audio sectors.
    /// </summary>
    public class Track
    {
        public Track(int startAddress, int readableLength, int overallLength, TrackType type, int number, bool isAudioCD)
        {
            Type = type;
            OverallLength = new PositionOnDisc(type == TrackType.Audio || type == TrackType.PreGap_Audio) { Sectors = overallLength };
        }

        /// <summary>
        /// Track as the engine reports it; the engine's track type shares the TrackType values.
        /// </summary>
        internal Track(int startAddress, uint readableLength, uint overallLength, BurnAPILib.BurnAPITrackType type, int number, bool isVirtualized)
            : this(startAddress, (int)readableLength, (int)overallLength, (TrackType)type, number, false)
        {
        }

        public TrackType Type { get; private set; }
        public PositionOnDisc OverallLength { get; private set; }
    }
}
