namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Phase of a running burn; cast from the engine's BurnAPILib_BurnPhase.
    /// </summary>
    public enum BurnPhase
    {
        None = 0
    }

    /// <summary>
    /// Sub phase of a running burn; cast from the engine's BurnAPILib_SubBurnPhase.
    /// </summary>
    public enum SubBurnPhase
    {
        None = 0
    }

    /// <summary>
    /// What an action does.
    /// </summary>
    public enum ActionType
    {
        Burn,
        Erase,
        Eject
    }

    /// <summary>
    /// Step of a burn that runs as a sequence of work items.
    /// </summary>
    public enum MultiBurnProcessPhase
    {
        None,
        NoMultiProcess = None,
        Burn1,
        Burn2,
        WaitForAnyDisc,
        EraseCD,
        Aborted
    }

    /// <summary>
    /// Why an action asks the user through BurnContext.OnUserInteraction.
    /// </summary>
    public enum UserInteractionInputType
    {
        ActionHasFinalizedMedium,
        ActionWaitForMedium,
        ActionWantErase,
        ActionWantRandomWriteMedium,
        ActionBurnProcessFinished,
        WaitForDisc,
        DiscInserted,
        InvalidMedia,
        MultiJobCompleted
    }

    /// <summary>
    /// The user's answer; None when nobody answered.
    /// </summary>
    public enum UserInteractionReturnType
    {
        None = 0,
        Cancel,
        DoIt,
        Ok
    }
}
