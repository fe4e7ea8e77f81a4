namespace BurnAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("10D5D8E2-F7B4-4828-923A-80B7CA1B77E8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface FSSettingsISO9660 : IFSSettingsISO9660
    {
    }

    [ComImport, Guid("1F7632DD-A102-4BE5-BD7C-A04F41432EEA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface FSSettingsUDF : IFSSettingsUDF
    {
    }

    /// <summary>
    /// Lists the machine's optical drives; the engine creates it from its class id.
    /// </summary>
    [ComImport, Guid("929C77EE-9975-4232-B824-B7AB9239FDCF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface OpticalDeviceEnumerator
    {
        /// <summary>
        /// The drives arrive as a SAFEARRAY of interface pointers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UNKNOWN)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IOpticalDevice[] GetOpticalDrives();
        /// <summary>
        /// Gives null when the letter names no optical drive.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IOpticalDevice CreateOpticalDrive([MarshalAs(UnmanagedType.BStr), In] string driveLetter);
    }

    [ComImport, Guid("46083F4E-A946-4D72-A296-FA82D6D4B3F5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface FileSystemDetector : IFileSystemDetector
    {
    }

    /// <summary>
    /// Creating this interface with new constructs the class named by CoClass.
    /// </summary>
    [ComImport, Guid("A08A398C-EFFD-4791-800F-F69A43F60324"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(ImageCompilationClass))]
    public interface ImageCompilation : IImageCompilation
    {
    }

    [ComImport, Guid("3A99BC07-D6B6-4D79-A082-3798F9FC9BD3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(DataCompilationClass))]
    public interface DataCompilation : IDataCompilation
    {
    }

    [ComImport, Guid("777C6FB5-D813-4669-8DF1-644D74589CAC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(CopyCompilationClass))]
    public interface CopyCompilation : ICopyCompilation
    {
    }

    [ComImport, Guid("3BEEC9D9-9618-4AA4-803B-ABAFF57D0160"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(AudioCompilationClass))]
    public interface AudioCompilation : ICompilation
    {
    }
}
