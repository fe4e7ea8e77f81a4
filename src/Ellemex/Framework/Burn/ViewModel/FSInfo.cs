namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// File system of a session.
    /// </summary>
    public struct FSInfo
    {
        public FSType FSType { get; set; }
        public ISO9660Mode ISO9660Mode { get; set; }
        public UDFPartitionType UDFPartitionType { get; set; }
        public UDFRevisionNumber UDFRevisionNumber { get; set; }
    }
}
