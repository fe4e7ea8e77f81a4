namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Result of an action. The values below 2000 are cast from the engine's BurnAPILib_BurnError
    /// and share its numbers; the view model's own results start at 2000.
    /// </summary>
    public enum BurnError
    {
        NoError = 0,
        NoMediumPresent = 1,
        UserCancelled = 1002,
        CannotAccessSourceMedium = 1005,
        InvalidDiskArea = 1007,
        InvalidOpticalMediaType = 1008,
        DiscNotEmpty = 1009,
        CannotCopyOpticalMediaWithAACS = 1012,
        ErrorDriveFailure = 1017,
        MediumNotSupportedForBufferUnderrunTest = 1019,

        ProcessError = 2000,
        ErrorWrongDrive,
        ErrorInvalidDevice,
        ErrorUnknownError,
        ActionInternalError,
        InvalidParameter,
        CDRWInTAONonFinalizedState,
        ReloadMedium,
        UserRejectedMediaSwitchAsNotAllowed,
        CannotBurnWithoutImageFile,
        BufferUnderrun
    }
}
