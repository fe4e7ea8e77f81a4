namespace BurnAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base of the engine's node items; no member of it is called from managed code.
    /// </summary>
    [ComImport, Guid("3318DB70-5104-4141-AFBE-651CF0D210B1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IDataStreamFactory
    {
    }

    /// <summary>
    /// One entry of a data compilation's tree; siblings are chained through Next.
    /// </summary>
    [ComImport, Guid("63EEBC39-1A2D-4775-A6BF-094090C5CED4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface INode
    {
        /// <summary>
        /// The following sibling, or null after the last one.
        /// </summary>
        INode Next
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport, Guid("10D5D8E2-F7B4-4828-923A-80B7CA1B77E8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IFSSettingsISO9660 : IFSSettings
    {
        ISO9660Mode Mode
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport, Guid("1F7632DD-A102-4BE5-BD7C-A04F41432EEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IFSSettingsUDF : IFSSettings
    {
        UDFPartitionType PartitionType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        UDFRevisionNumber RevisionNumber
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
