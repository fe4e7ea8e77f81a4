/*
 * COM interface for one optical drive: it reads the drive's identity strings, moves and locks the
 * tray, erases discs, and queries speeds, media types, disc and track layout, capacity and
 * CD-Text. Strings come back as BSTRs and lists as SAFEARRAYs. Erasing returns an ISimpleProgress
 * object that the caller polls while the work runs.
 */
using System;
using System.Runtime.InteropServices;

namespace BurnAPILib
{
    /// <summary>
    /// With IUnknown-only binding, each method takes a vtable slot in the order it is declared, so
    /// reordering or inserting members misroutes calls. Without PreserveSig, a failing HRESULT is
    /// thrown as an exception, and the declared return value is the retval.
    /// </summary>
    [ComImport, Guid("CCE5A211-FB74-4E01-9464-A57BB918EE24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IOpticalDevice
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetVendorName();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetProductName();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetFirmwareRev();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDriveLetter();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetBusName();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCDRomID();

        BurnAPIDriveStatus GetDriveStatus();

        /// <summary>
        /// The returned BurnAPILib_BurnError is a separate result from the HRESULT, so check it
        /// even when no exception is thrown.
        /// </summary>
        BurnAPILib_BurnError TrayMove([In] bool Eject);

        BurnAPILib_BurnError LockTray([In] bool LockIt);

        uint GetEstimatedEraseTime([In] bool FullErase);

        /// <summary>
        /// Returns immediately with a progress handle. Use the same FullErase flag that was passed
        /// to GetEstimatedEraseTime.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        ISimpleProgress EraseDisc([In] bool FullErase);

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)]
        uint[] GetCurrentReadSpeeds();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)]
        uint[] GetCurrentWriteSpeeds();

        /// <summary>
        /// Each VT_I4 element is converted to a BurnAPIMediaType by its integer value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)]
        BurnAPIMediaType[] GetWritableMediaTypes();

        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)]
        BurnAPIMediaType[] GetReadableMediaTypes();

        BurnAPICopyProtectionStatus GetCopyProtectionStatus();

        BurnAPIMediaType GetDiscType();

        void GetDiscStatus(out BurnAPIDiscStatus DiscStatus, out BurnAPISessionStatus SessionStatus);

        void GetDiscLayout(out uint NumSessions, out uint NumTracks);

        void GetDiscCapacity(out uint TotalCapacity, out uint UsedCapacity, out uint FreeCapacity);

        void GetTrackLayout([In] uint TrackIndex, out uint SessionIndex, out uint TrackStartAddress, out uint ReadableTrackLength, out uint OverallTrackLength, out BurnAPITrackType TrackType);

        void GetCDTextDiscInformation([MarshalAs(UnmanagedType.BStr)] out string Artist, [MarshalAs(UnmanagedType.BStr)] out string Title);

        void GetCDTextTrackInformation([In] uint TrackIndex, [MarshalAs(UnmanagedType.BStr)] out string Artist, [MarshalAs(UnmanagedType.BStr)] out string Title);

        BurnAPILib_BurnError GetDriveCapabilityStr([In] BurnAPIDriveCapability SomeValue, [MarshalAs(UnmanagedType.BStr)] out string String);

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMountPoint();
    }
}
