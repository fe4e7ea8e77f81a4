/*
 * Declares the managed view of a native burning library's COM interfaces and enums, so .NET code
 * can call into it without its own implementation. A compilation (copy, data or image) describes
 * what goes onto a disc, and Burn or BurnToImage hands back an IBurnProgress for the running job.
 * The enums carry the phases, errors, media, session, drive and track states passed across the
 * boundary, with numbers that have to match the native side. Each interface is IUnknown-based, so
 * calls go through vtable slots in declaration order, and the TypeIdentifier attributes let the
 * runtime treat these types as equivalent to same-identity types declared elsewhere.
 */
namespace BurnAPILib
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reports on one running burn job and controls it; its members must stay in this order because
    /// each one's position is its vtable slot. Without PreserveSig, a failing HRESULT surfaces as a
    /// COMException and the declared return value is the native retval.
    /// </summary>
    [ComImport, Guid("0E361991-62AD-46CD-80A3-78DD9946B275"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IBurnProgress
    {
        /// <summary>
        /// Gives the current phase through the out parameter and, separately, a double as the
        /// return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        double GetCurrentBurnPhase(out BurnAPILib_BurnPhase CurrentPhase);
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint GetCurrentTransferSpeed();
        [MethodImpl(MethodImplOptions.InternalCall)]
        BurnAPILib_SubBurnPhase GetCurrentSubBurnPhase();
        /// <summary>
        /// Returns a bool and fills the recorder buffer size and fill level through the two out
        /// parameters. A COM interface bool marshals as a VARIANT_BOOL by default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetCurrentRecorderBufferState(out uint RecorderBufferSize, out uint RecorderBufferFilled);
        /// <summary>
        /// The BStr attribute makes the marshaller build the managed string from the returned BSTR
        /// and free the native copy.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetCurrentTransferredItem();
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Abort();
        /// <summary>
        /// Returns a bool after a wait bounded by TimeoutVal. Only this bool tells a timeout apart
        /// from the end of the wait.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool WaitForThreadEnd([In] uint TimeoutVal);
        /// <summary>
        /// GetFinalError gives a code from BurnAPILib_BurnError, and GetFinalErrorReport below
        /// gives a text report as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        BurnAPILib_BurnError GetFinalError();
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetFinalErrorReport();
    }

    /// <summary>
    /// Shared base for the compilation kinds: layout queries, size, and the two burn entry points.
    /// Every member keeps its slot by position, so none may be reordered or inserted in the middle.
    /// </summary>
    [ComImport, Guid("6375B90D-D4C3-4513-9ED9-58DDDEB45B02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface ICompilation
    {
        /// <summary>
        /// Gives the session and track counts in one call; nothing here states which TrackIndex
        /// values GetTrackLayout accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetDiscLayout(out uint NumSessions, out uint NumTracks);
        [MethodImpl(MethodImplOptions.InternalCall)]
        uint GetSize();
        /// <summary>
        /// Fills the session, start address, readable and overall lengths, and the track type for
        /// one TrackIndex through out parameters.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetTrackLayout([In] uint TrackIndex, out uint SessionIndex, out uint TrackStartAddress, out uint ReadableTrackLength, out uint OverallTrackLength, out BurnAPILib.BurnAPITrackType TT);
        /// <summary>
        /// Burns to a device passed as an interface pointer; bWrite and bVerify are separate flags,
        /// and the returned IBurnProgress follows the job.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IBurnProgress Burn([MarshalAs(UnmanagedType.Interface), In] IOpticalDevice DeviceToBurnTo, [In] bool bWrite, [In] bool bVerify);
        /// <summary>
        /// Writes to the image file named by a BSTR instead of a device, and also returns an
        /// IBurnProgress.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IBurnProgress BurnToImage([MarshalAs(UnmanagedType.BStr), In] string ImageFile);
        /// <summary>
        /// SetFinalizeDisc and GetFinalizeDisc form a setter and getter pair for one flag, each in
        /// its own slot.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetFinalizeDisc([In] bool finalize);
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool GetFinalizeDisc();
    }

    /// <summary>
    /// Adds one method to set the source drive that a copy compilation reads from.
    /// </summary>
    [ComImport, Guid("777C6FB5-D813-4669-8DF1-644D74589CAC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface ICopyCompilation : ICompilation
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetSourceDrive([MarshalAs(UnmanagedType.Interface), In] IOpticalDevice device);
    }

    /// <summary>
    /// Data compilation whose file tree and file-system settings are exposed as read-write
    /// interface properties.
    /// </summary>
    [ComImport, Guid("3A99BC07-D6B6-4D79-A082-3798F9FC9BD3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IDataCompilation : ICompilation
    {
        /// <summary>
        /// Each property accessor takes its own vtable slot, getter before setter. Calls go through
        /// those slots, so the DispId does not choose which slot is called.
        /// </summary>
        [DispId(1610743808)]
        INode RootNode
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(1610743810)]
        IFSSettings FSSettings
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    /// <summary>
    /// Base file-system settings, holding only the volume name as a BSTR property.
    /// </summary>
    [ComImport, Guid("25AAED0C-8A54-4E3C-B748-F10A6D84A935"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IFSSettings
    {
        [DispId(1610678272)]
        string VolumeName
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    /// <summary>
    /// Combined settings that expose separate UDF and ISO9660 settings objects as read-write
    /// properties.
    /// </summary>
    [ComImport, Guid("B0D031AC-E549-425B-8091-6CA361CD9243"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IFSSettingsUDFISO9660 : IFSSettings
    {
        [DispId(1610743808)]
        FSSettingsUDF UDFSettings
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(1610743810)]
        FSSettingsISO9660 ISO9660Settings
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    /// <summary>
    /// Finds the file system on a device, one session at a time.
    /// </summary>
    [ComImport, Guid("46083F4E-A946-4D72-A296-FA82D6D4B3F5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IFileSystemDetector
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Initialize([MarshalAs(UnmanagedType.Interface), In] IOpticalDevice pOpticalDevice);
        /// <summary>
        /// Takes no device of its own, only a signed session index, so it works from what
        /// Initialize was given and returns the settings it found as IFSSettings.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IFSSettings IdentifyFileSystem([In] int SessionIndex);
    }

    /// <summary>
    /// Compilation built from an image file, with CD-Text queries for the disc and per track.
    /// </summary>
    [ComImport, Guid("A08A398C-EFFD-4791-800F-F69A43F60324"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IImageCompilation : ICompilation
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetImageFilename([MarshalAs(UnmanagedType.BStr), In] string imageFileName);
        /// <summary>
        /// Returns artist and title as two out BSTRs; GetCDTextTrackInformation below does the same
        /// for a single TrackIndex.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCDTextDiscInformation([MarshalAs(UnmanagedType.BStr)] out string pArtist, [MarshalAs(UnmanagedType.BStr)] out string pTitle);
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GetCDTextTrackInformation([In] uint TrackIndex, [MarshalAs(UnmanagedType.BStr)] out string pArtist, [MarshalAs(UnmanagedType.BStr)] out string pTitle);
        /// <summary>
        /// The native call returns a SAFEARRAY of 4-byte integers (VT_I4), which the marshaller
        /// turns into a BurnAPIMediaType array, so the native values must be in the enum's range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)]
        BurnAPIMediaType[] GetMediaType();
    }

    /// <summary>
    /// One item in the data tree, with a read-only path and directory flag and a read-write 64-bit
    /// file size.
    /// </summary>
    [ComImport, Guid("FC52F6A5-5EF6-4C79-9F01-1E7C21E65677"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface INodeItem : IDataStreamFactory
    {
        [DispId(1610743809)]
        string SourcePath
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(1610743810)]
        bool IsDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(1610743817)]
        ulong FileSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }

    /// <summary>
    /// Enum values are fixed to match the native side. Declaration order is not numeric order, so a
    /// new member needs an unused number, not the next position.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPIDriveCapability")]
    public enum BurnAPIDriveCapability
    {
        BurnAPI_BDDefectManagement = 0,
        BurnAPI_FirmwareRevisionString = 1
    }

    /// <summary>
    /// Uses each number from 0 through 7 exactly once.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPIDriveStatus")]
    public enum BurnAPIDriveStatus
    {
        BurnAPI_Drive_Accessible = 0,
        BurnAPI_DriveCertificationRunning = 6,
        BurnAPI_Drive_LockedByEllemexApplication = 1,
        BurnAPI_Drive_LockedByOtherApplication = 3,
        BurnAPI_DriveNoCertification = 7,
        BurnAPI_Drive_NoRightsToAccessDevice = 2,
        BurnAPI_Drive_NoStateInfos = 5,
        BurnAPI_DriveNotConnected = 4
    }

    /// <summary>
    /// NoError is 0 and MediumNotPresent is 1. Every other code falls between 1000 and 1038, each
    /// used once, so a new code has to go outside that span.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPILib_BurnError")]
    public enum BurnAPILib_BurnError
    {
        BurnAPI_Aborted = 1002,
        BurnAPI_AccessDeniedError = 1021,
        BurnAPI_AudioOnlyPossibleOnCD = 1032,
        BurnAPI_CouldNotIdentifyFileSystem = 1024,
        BurnAPI_DiscNotEmpty = 1009,
        BurnAPI_DiscTooSmallForCompilation = 1007,
        BurnAPI_DriveInUse = 1006,
        BurnAPI_DriveUsageForbidden = 1037,
        BurnAPI_ErrorSourceDiscCopyProtected = 1012,
        BurnAPI_Erase_Error = 1011,
        BurnAPI_InconsistentFSSettings = 1027,
        BurnAPI_InternalError = 1015,
        BurnAPI_InvalidSourceTrackLayout = 1035,
        BurnAPI_ISOImagesNotAllowAudio = 1031,
        BurnAPI_ISOImagesOnlyAllowSingleSessionData = 1030,
        BurnAPI_Medium_Not_Eraseable = 1010,
        BurnAPI_Medium_Not_Writable = 1001,
        BurnAPI_MediumNotPresent = 1,
        BurnAPI_MaxTargetTracksExceeded = 1033,
        BurnAPI_MultisessionFilesystemsIncompatible = 1026,
        BurnAPI_MultisessionImagesNotAllowedOnISO = 1020,
        BurnAPI_NoError = 0,
        BurnAPI_NoSource = 1038,
        BurnAPI_NotImplementedError = 1022,
        BurnAPI_NotPossibleToCopyLJRDiscs = 1028,
        BurnAPI_PowerCalibrationError = 1034,
        BurnAPI_PreparationFailed = 1029,
        BurnAPI_ReadError = 1018,
        BurnAPI_ReadingFailed = 1005,
        BurnAPI_SessionNotFoundOnMedium = 1023,
        BurnAPI_SimulationNotPossibleOnMedia = 1019,
        BurnAPI_SourceDriveEqualsTargetDrive = 1036,
        BurnAPI_SourceIsEmpty = 1013,
        BurnAPI_TrayIsLockedError = 1016,
        BurnAPI_TrayMoveError = 1017,
        BurnAPI_UndefinableError = 1014,
        BurnAPI_VerificationAborted = 1004,
        BurnAPI_VerificationFailed = 1003,
        BurnAPI_VolumeImportError = 1025,
        BurnAPI_WrongDiscTypeForCompilation = 1008,
        BurnAPI_WritingFailed = 1000
    }

    /// <summary>
    /// Uses 0 through 9 once each; the declaration order does not follow the order of the numbers.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPILib_BurnPhase")]
    public enum BurnAPILib_BurnPhase
    {
        BurnAPI_BurnPhase_EjectAndReloadForVerification = 3,
        BurnAPI_BurnPhase_Finished = 5,
        BurnAPI_BurnPhase_GenerateLeadOut = 7,
        BurnAPI_BurnPhase_Idle = 1,
        BurnAPI_BurnPhase_PrepareFileSystem = 9,
        BurnAPI_BurnPhase_PrepareMediaForWriting = 8,
        BurnAPI_BurnPhase_Simulating = 6,
        BurnAPI_BurnPhase_Undefined = 0,
        BurnAPI_BurnPhase_Verify = 4,
        BurnAPI_BurnPhase_Writing = 2
    }

    /// <summary>
    /// Uses 0 through 5 once each, with Undefined at 0, as in the main phase enum.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPILib_SubBurnPhase")]
    public enum BurnAPILib_SubBurnPhase
    {
        BurnAPI_SubBurnPhase_Idle = 1,
        BurnAPI_SubBurnPhase_Reading = 5,
        BurnAPI_SubBurnPhase_Undefined = 0,
        BurnAPI_SubBurnPhase_WriteLeadIn = 2,
        BurnAPI_SubBurnPhase_WriteLeadOut = 4,
        BurnAPI_SubBurnPhase_WriteUserData = 3
    }

    /// <summary>
    /// These numbers must equal the VT_I4 values that GetMediaType returns, so none of them can
    /// change.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPIMediaType")]
    public enum BurnAPIMediaType
    {
        BurnAPI_MT_BD_R = 0x12d,
        BurnAPI_MT_BD_RE = 0x12e,
        BurnAPI_MT_BD_ROM = 300,
        BurnAPI_MT_CD_R = 0x66,
        BurnAPI_MT_CD_ROM = 100,
        BurnAPI_MT_CD_RW = 0x65,
        BurnAPI_MT_DVD_M_R = 0xcc,
        BurnAPI_MT_DVD_M_R9 = 0xce,
        BurnAPI_MT_DVD_M_RW = 0xcd,
        BurnAPI_MT_DVD_P_R = 0xc9,
        BurnAPI_MT_DVD_P_R9 = 0xcb,
        BurnAPI_MT_DVD_P_RW = 0xca,
        BurnAPI_MT_DVD_RAM = 0xcf,
        BurnAPI_MT_DVD_ROM = 200,
        BurnAPI_MT_NO_DISC = 1,
        BurnAPI_MT_NO_INFORMATION = 2,
        BurnAPI_MT_UNKNOWN = 0
    }

    /// <summary>
    /// Uses 0 through 6 once each, with 0 for no disc.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPISessionStatus")]
    public enum BurnAPISessionStatus
    {
        BurnAPI_EmptyDisc = 1,
        BurnAPI_RandomAccessMediaNonEmpty = 2,
        BurnAPI_SessionClosedDiscAppendable = 3,
        BurnAPI_SessionClosedDiscClosed = 5,
        BurnAPI_SessionNoDisc = 0,
        BurnAPI_SessionNoInfos = 6,
        BurnAPI_SessionOpen = 4
    }

    /// <summary>
    /// Alongside the three track kinds (0 to 2) there are two values, 3 and 4, named for an
    /// unavailable layout and an out-of-range index, so a TT read back from GetTrackLayout is not
    /// always a track kind.
    /// </summary>
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPITrackType")]
    public enum BurnAPITrackType
    {
        BurnAPI_DataMode1 = 0,
        BurnAPI_DataMode2 = 1,
        BurnAPI_TrackIndexOutOfRange = 4,
        BurnAPI_TrackLayoutNotAvailable = 3,
        BurnAPI_AudioMode = 2
    }
}
