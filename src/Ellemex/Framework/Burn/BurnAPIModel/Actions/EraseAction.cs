/*
 * Erases the disc in the target device by calling EraseDisc on the burn engine and wraps the
 * returned progress in an EraseProcess that runs its own thread. The precondition requires a real
 * recorder holding a Rewritable or WriteOnce disc. Start records the estimated erase time, starts
 * the erase, and copies the engine's abort capability into CanAbort and burnContext.IsAbortable.
 * Any failure rolls that state back and reports a failed action instead of throwing. Prepare
 * resets EraseProgress before a run, ProcessFinished reports the outcome, and Done resets the
 * context and disposes the process afterwards.
 */
using System;
using Ellemex.Framework.Toolkit;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    internal sealed class EraseAction : ActionCommon, IAction, IActionInternal
    {
        /// <summary>
        /// Exists from a successful Start until Done or Dispose; Abort refuses to run without it.
        /// </summary>
        private EraseProcess eraseProcess;

        public EraseAction(BurnContext context)
            : base(context)
        {}

        protected override bool CheckPrecondition (bool silent)
        {
            var predecondition = base.CheckPrecondition (silent);
            if (predecondition == false)
            {
                ReactOnPreconditionResult (predecondition);
                return false;
            }
            if (cachedTargetDevice.IsImageRecorder)
            {
                Logger.Debug (new Object[]
                                  {
                                      "EraseAction.CheckPrecondition",
                                      "It is not possible to start an erase process on the virtual \"Image Recorder\"!"
                                  }
                    );
                ReactOnPreconditionResult (false);
            return false;
            }

            // A missing disc, or any disc type other than Rewritable or WriteOnce, makes the
            // precondition false.
            bool bMediaHasContent = (cachedTargetDevice.CurrentDiscInDrive != null) && 
                                    ((cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType == DiscType.Rewritable) ||
                                    (cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType == DiscType.WriteOnce));

            ReactOnPreconditionResult (bMediaHasContent);
            return bMediaHasContent;
        }

        public override void Start()
        {
            CheckPossibilityToStart();
            if (burnContext.ActionStarting(this) == false)
            {
                throw new System.InvalidOperationException("Cannot start new action");
            }
            try
            {
                eraseProcess = new EraseProcess(burnContext, this);

                try
                {
                    // Read with the same FullErase flag as the erase itself, before it starts;
                    // ProcessFinished resets it to 0.
                    burnContext.EstimatedEraseTime = ((BurnAPIDevice) cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.GetEstimatedEraseTime (burnContext.FullErase);
                    eraseProcess.BurnEngineProgress = ((BurnAPIDevice) cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.EraseDisc (burnContext.FullErase);
                    // The thread starts before CanAbort is read from the engine progress.
                    eraseProcess.StartThread();
                    CanAbort = eraseProcess.BurnEngineProgress.CanAbort ();
                }
                catch (System.Exception)
                {
                    if (eraseProcess != null)
                    {
                        eraseProcess.Dispose();
                        eraseProcess = null;
                    }
                    CanAbort = false;
                    IsRunning = false;
                    if (burnContext != null)
                    {
                        burnContext.IsAbortable = false;
                        burnContext.ActionFailed(this);
                    }
                    return;
                }
                // Reached only when every engine call succeeded; the context's abortability
                // mirrors the engine's answer.
                IsRunning = true;
                burnContext.IsAbortable = CanAbort;
                burnContext.ActionRuns(this);
            }
            catch (System.Exception)
            {
                if (eraseProcess != null)
                {
                    eraseProcess.Dispose();
                    eraseProcess = null;
                }
                CanAbort = false;
                IsRunning = false;
                if (burnContext != null)
                {
                    burnContext.IsAbortable = false;
                    burnContext.ActionFailed(this);
                }
            }
        }

        public override void StartMultiBurning (uint count)
        {
            // There is nothing to do
        }

        #region IAction Members

        /// <summary>
        /// Requires a running action with a live process. Exceptions from the process abort are
        /// swallowed, so the caller sees no error.
        /// </summary>
        public override void Abort()
        {
            if (!IsRunning)
            {
                throw new System.InvalidOperationException("Action not started yet.");
            }

            if (eraseProcess == null)
            {
                throw new System.InvalidOperationException("Invalid internal state.");
            }

            try
            {
                eraseProcess.Abort();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Hides the base property with new; callers using the base type do not see Erase here.
        /// </summary>
        public new ActionType ActionType
        {
            get { return ActionType.Erase; }
        }

        /// <summary>
        /// Throws while running. Otherwise it zeroes EraseProgress, so a new run starts from 0.
        /// </summary>
        public void Prepare()
        {
            if (IsRunning == true)
            {
                Logger.Warn("It is not allowed to call Prepare on an already running action!");
                throw new InvalidOperationException("It is not allowed to call Prepare on an already running action!");
            }
            burnContext.EraseProgress = 0;
            Logger.Test("Erase action:  Prepare has been called");
        }

        /// <summary>
        /// Throws while running. Afterwards it zeroes progress and abortability, detaches the
        /// action, and disposes the erase process.
        /// </summary>
        public void Done()
        {
            if (IsRunning == true)
            {
                Logger.Warn("It is not allowed to mark a process as done, while it is still running!");
                throw new InvalidOperationException("It is not allowed to mark a process as done, while it is still running!");
            }
            burnContext.EraseProgress = 0;
            burnContext.IsAbortable = false;
            burnContext.CurrentAction = null;
            ReleaseManagedResources();
            Logger.Test("Erase action has been marked as done!");
        }

        /// <summary>
        /// The estimate, abort flags and IsRunning are cleared before the context is notified, so
        /// Done is accepted once notification happens.
        /// </summary>
        public void ProcessFinished(bool successfully)
        {
            burnContext.EstimatedEraseTime = 0;
            CanAbort = false;
            IsRunning = false;
            burnContext.IsAbortable = false;
            if (successfully)
            {
                burnContext.ActionSucceeded(this);
            }
            else
            {
                burnContext.ActionFailed(this);
            }
        }
        #endregion

        #region Dispose support
        private static void ReleaseUnmanagedResources()
        {
        }

        /// <summary>
        /// Null-checked, so calls from both Done and Dispose are harmless; it also clears the
        /// running and abort flags.
        /// </summary>
        private void ReleaseManagedResources()
        {
            if (eraseProcess != null)
            {
                eraseProcess.Dispose();
                eraseProcess = null;
                IsRunning = false;
                CanAbort = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, then the erase process.
            base.Dispose(disposing);
            if (disposing)
            {
                ReleaseManagedResources();
            }

            ReleaseUnmanagedResources();
        }
        #endregion
    }
}
