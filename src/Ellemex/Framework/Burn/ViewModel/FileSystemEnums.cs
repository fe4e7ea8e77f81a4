namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// File system found in a session.
    /// </summary>
    public enum FSType
    {
        Undefined,
        NONE = Undefined,
        AUDIO,
        ISO9660,
        UDF,
        BRIDGE
    }

    /// <summary>
    /// ISO9660 naming level; cast from the engine's ISO9660Mode.
    /// </summary>
    public enum ISO9660Mode
    {
        LEVEL1_DOS = 0,
        Level2 = 1
    }

    /// <summary>
    /// UDF partition type; cast from the engine's UDFPartitionType.
    /// </summary>
    public enum UDFPartitionType
    {
        None = 0,
        UDF_STANDARD = 1
    }

    /// <summary>
    /// UDF revision; cast from the engine's UDFRevisionNumber.
    /// </summary>
    public enum UDFRevisionNumber
    {
        UDF_102 = 0,
        Revision1_50 = 1
    }
}
