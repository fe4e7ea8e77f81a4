namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Physical capacities of a disc; null until the disc has been measured.
    /// </summary>
    public struct DiscCapacity
    {
        public PositionOnDisc totalCapacity;
        public PositionOnDisc usedCapacity;
        public PositionOnDisc freeCapacity;
        public PositionOnDisc blankDataDiscCapacity;
        public PositionOnDisc blankAudioDiscCapacity;
    }
}
