namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Used space as the sum of the tracks and as the operating system reports it.
    /// </summary>
    public struct LogicalCapacity
    {
        public PositionOnDisc usedCapacityAsSum;
        public PositionOnDisc usedCapacityFromOS;
    }
}
