namespace BurnAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("BAC99D0A-E8DA-4A71-8947-2D542116A838"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface FSSettingsISO9660 : IFSSettingsISO9660
    {
    }

    [ComImport, Guid("C2400D92-D485-4F09-AB90-05EA1466A2C8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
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

    [ComImport, Guid("1B0B0373-94D0-4889-8799-4DF92B164C87"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface FileSystemDetector : IFileSystemDetector
    {
    }

    /// <summary>
    /// Creating this interface with new constructs the class named by CoClass.
    /// </summary>
    [ComImport, Guid("58F3B647-07F8-4119-83A5-770FFF8C51CA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(ImageCompilationClass))]
    public interface ImageCompilation : IImageCompilation
    {
    }

    [ComImport, Guid("5CFA4665-69FF-4D66-BA74-D7AD5FD5F16F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(DataCompilationClass))]
    public interface DataCompilation : IDataCompilation
    {
    }

    [ComImport, Guid("4A301B13-D4A2-44EE-9A41-3B81B4AE81DD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(CopyCompilationClass))]
    public interface CopyCompilation : ICopyCompilation
    {
    }

    [ComImport, Guid("3BEEC9D9-9618-4AA4-803B-ABAFF57D0160"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier, CoClass(typeof(AudioCompilationClass))]
    public interface AudioCompilation : ICompilation
    {
    }
}
