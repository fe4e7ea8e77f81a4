namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// What can be done with the disc in a drive, as the device provider reads it from the engine's
    /// disc status.
    /// </summary>
    public enum DiscType
    {
        Undefined,
        DISC_UNKNOWN = Undefined,
        DISC_READABLE,
        WriteOnce,
        DISC_WRITEABLE = WriteOnce,
        Appendable = WriteOnce,
        Blank = WriteOnce,
        Rewritable,
        DISC_REWRITEABLE = Rewritable,
        Erasable = Rewritable,
        CDRW = Rewritable,
        RandomAccess,
        DISC_RANDOM_ACCESS = RandomAccess
    }

    /// <summary>
    /// State of the last session; cast from the engine's BurnAPISessionStatus.
    /// </summary>
    public enum SessionStatus
    {
        None = 0,
        Empty = 1,
        SC = Empty,
        ERASED_DISC = Empty,
        Open = 4,
        Closed = 5,
        Finalized = Closed
    }

    /// <summary>
    /// Copy protection of a disc; cast from the engine's BurnAPICopyProtectionStatus.
    /// </summary>
    public enum CopyProtectionStatus
    {
        NONE = 0,
        NoProtection = NONE,
        AACS = 2
    }

    /// <summary>
    /// How the content of a disc is laid out, as Disc derives it from its sessions and tracks.
    /// </summary>
    public enum LogicalFormatType
    {
        Mixed,
        Audio,
        PureAudio = Audio,
        CDMixedMode,
        EnhancedCD,
        CDExtra,
        Unless,
        Blank,
        BlankMedium = Blank,
        FullyErasedMedium = Blank
    }

    /// <summary>
    /// Kind of a track; the first three share the engine's BurnAPITrackType values.
    /// </summary>
    public enum TrackType
    {
        DataMode1 = 0,
        Mode1 = DataMode1,
        DataMode2 = 1,
        Audio = 2,
        PreGap_Audio = 5
    }

    /// <summary>
    /// Where the reading of the disc in a drive stands.
    /// </summary>
    public enum DiscRecognitionStatus
    {
        Undefined,
        MEDIUM_CHANGED = Undefined,
        Ready,
        READY_FOR_RECOGNITION = Ready,
        DiscRecognized = Ready,
        NotReady,
        NOT_READY = NotReady,
        NoDiscInDrive = NotReady,
        Error,
        NOT_READY_READ_FOR_RECOGNITION = Error
    }

    /// <summary>
    /// State of a drive; cast from the engine's BurnAPIDriveStatus.
    /// </summary>
    public enum DriveStatus
    {
        READY = 0,
        UNRECOGNIZED = 5,
        BUSY = 6
    }
}
