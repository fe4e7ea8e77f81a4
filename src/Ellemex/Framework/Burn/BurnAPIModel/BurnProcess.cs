/*
 * Polls a running burn through IBurnProgress on the base class's background worker and publishes
 * each sample to the BurnContext. Polling gathers a phase, a scaled progress value and an
 * InternalBurnStatus snapshot on each pass; UpdateProgress, raised through the worker's
 * ProgressChanged, writes them into the context. Completion and abort are handled by
 * AbstractProcess.
 */
using System;
using System.ComponentModel;
using BurnAPILib;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    sealed class BurnProcess : AbstractProcess<IBurnProgress>
    {
        /// <summary>
        /// Progress passes through ReportProgress as an int scaled by this factor and is divided
        /// back in UpdateProgress; for example, 0.42317 becomes 42317 and returns as 0.42317, and
        /// digits past the fifth decimal are truncated.
        /// </summary>
        private const double scaleFactor = 100000.0;

        /// <summary>
        /// Snapshot of one poll, built on the worker thread and carried to UpdateProgress as the
        /// UserState.
        /// </summary>
        private class InternalBurnStatus
        {
            public BurnPhase currentBurnPhase;
            public SubBurnPhase currentSubBurnPhase;
            public int transferSpeed;
            public BurnContext.RecorderBufferState recorderBufferState;
            public string transferItem;

        }

        /// <summary>
        /// Copy of BurnEngineProgress, refreshed by Polling and UpdateBurnState before use.
        /// </summary>
        private IBurnProgress burnEngineBurnProgress;

        public BurnProcess(BurnContext parent, BurnAction burnAction)
            :base(parent, burnAction)
        {
        }

        /// <summary>
        /// Combines the phase read by the caller with the sub-phase, transfer speed, transferred
        /// item and recorder buffer state queried from the engine at that moment.
        /// </summary>
        private InternalBurnStatus UpdateBurnState(BurnAPILib_BurnPhase apiBurnPhase)
        {
            var burnEngineRecorderBufferState = new BurnContext.RecorderBufferState();

            InternalBurnStatus burnStatus = new InternalBurnStatus();

            burnEngineBurnProgress = BurnEngineProgress;

            burnStatus.currentBurnPhase = (BurnPhase)apiBurnPhase;
            burnStatus.currentSubBurnPhase = (SubBurnPhase)burnEngineBurnProgress.GetCurrentSubBurnPhase();

            burnStatus.transferSpeed = (int)burnEngineBurnProgress.GetCurrentTransferSpeed();
            burnStatus.transferItem = burnEngineBurnProgress.GetCurrentTransferredItem();
            burnEngineRecorderBufferState.recorderBufferStateAvailable = burnEngineBurnProgress.GetCurrentRecorderBufferState(out burnEngineRecorderBufferState.recorderBufferSize, out burnEngineRecorderBufferState.recorderBufferFilled);
            burnStatus.recorderBufferState = burnEngineRecorderBufferState;

            Logger.Debug(String.Format("Burn Phase: {0} | Progress: {1}", burnStatus.currentSubBurnPhase, burnStatus.currentBurnPhase));
            return burnStatus;
        }

        #region IProcess Member

        protected override void Polling(object sender, DoWorkEventArgs e)
        {
            burnEngineBurnProgress = BurnEngineProgress;
            if (burnEngineBurnProgress == null)
                throw new InvalidOperationException("No burnEngineBurnProgress given");

            double currentProgress = 0.0;
            BurnAPILib_BurnPhase apiBurnPhase = BurnAPILib_BurnPhase.BurnAPI_BurnPhase_Undefined;

            // Cast sender and store the casted result in a local variable
            // to prevent multiple casts in loop
            BackgroundWorker worker = sender as BackgroundWorker;

            // Loops while WaitForThreadEnd(1000) returns false, taking one sample per pass. A
            // pending cancel reports 0 progress with the last phase, then ends with e.Cancel set,
            // so the base class's ProcessCompleted takes its cancelled path.
            while (!burnEngineBurnProgress.WaitForThreadEnd(1000))
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    worker.ReportProgress(0, UpdateBurnState(apiBurnPhase));
                    return;
                }

                currentProgress = burnEngineBurnProgress.GetCurrentBurnPhase(out apiBurnPhase);
                currentProgress = currentProgress * scaleFactor;
                Logger.Debug(String.Format("Burn progress: {0}", currentProgress/scaleFactor));
                worker.ReportProgress((int)currentProgress, UpdateBurnState(apiBurnPhase));
            }
            // One last sample after the engine's thread has ended, so the final phase and progress
            // reach the context.
            currentProgress = burnEngineBurnProgress.GetCurrentBurnPhase(out apiBurnPhase);
            currentProgress = currentProgress * scaleFactor;
            Logger.Debug(String.Format("Burn progress: {0}", currentProgress/scaleFactor));
            worker.ReportProgress((int)currentProgress, UpdateBurnState(apiBurnPhase));
        }

        protected override void UpdateProgress(object sender, ProgressChangedEventArgs e)
        {
            // Assumes UserState is an InternalBurnStatus, which every ReportProgress call in
            // Polling supplies.
            parentContext.BurnProgress = e.ProgressPercentage / scaleFactor;
            parentContext.CurrentBurnPhase = (e.UserState as InternalBurnStatus).currentBurnPhase;
            parentContext.CurrentSubBurnPhase = (e.UserState as InternalBurnStatus).currentSubBurnPhase;
            parentContext.TransferSpeed = (e.UserState as InternalBurnStatus).transferSpeed;
            parentContext.TransferItem = (e.UserState as InternalBurnStatus).transferItem;
            parentContext.CurrentRecorderBufferState = (e.UserState as InternalBurnStatus).recorderBufferState;
        }

        #endregion
    }
}
