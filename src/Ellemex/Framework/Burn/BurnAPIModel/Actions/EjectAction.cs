/*
 * Moves the disc tray of the target device through its burn engine handle, either asynchronously
 * from Start on a BackgroundWorker or synchronously through DoEject. Start registers the action
 * with the burn context: ActionStarting first, ActionRuns once the worker is launched. When the
 * worker completes, the engine result is stored in LastError.FinalResult, and ProcessFinished
 * reports success or failure to the context. Done may only follow once the action has stopped; it
 * clears the current action and disposes the worker. A tray move cannot be aborted, and the
 * context is told so for the whole run.
 */
using System;
using System.ComponentModel;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    internal sealed class EjectAction : ActionCommon, IAction, IActionInternal
    {
        /// <summary>
        /// Created anew by each Start and disposed by ReleaseManagedResources, so it is null before
        /// the first Start and after Done.
        /// </summary>
        private BackgroundWorker trayMoveThread;

        public EjectAction (BurnContext context)
            :
            base (context)
        {
        }

        /// <summary>
        /// Each path calls ReactOnPreconditionResult with the same value it returns, so listeners
        /// always hear the outcome.
        /// </summary>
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
                                      "EjectAction.CheckPrecondition",
                                      "It is not possible to eject the tray on the virtual \"Image Recorder\"!"
                                  }
                    );
                ReactOnPreconditionResult (false);
                return false;
            }
            ReactOnPreconditionResult (true);
            return true;
        }

        public override void Start ()
        {
            // A refused ActionStarting throws before anything is created, so no worker exists and
            // IsRunning stays unchanged.
            CheckPossibilityToStart ();
            if (burnContext.ActionStarting (this) == false)
            {
                throw new InvalidOperationException ("Cannot start new action");
            }
            try
            {
                // Set before the worker starts, so the context never offers an abort for this
                // action.
                burnContext.IsAbortable = false;
                trayMoveThread = new BackgroundWorker ();
                trayMoveThread.WorkerSupportsCancellation = false;
                trayMoveThread.WorkerReportsProgress = false;
                trayMoveThread.DoWork += MoveTray;
                trayMoveThread.RunWorkerCompleted += ProcessCompleted;
                trayMoveThread.RunWorkerAsync ();
                // Set only after RunWorkerAsync returns; a failure to launch lands in the catch
                // below with IsRunning false.
                IsRunning = true;
                burnContext.ActionRuns (this);
            }
            catch (Exception)
            {
                IsRunning = false;
                burnContext.ActionFailed (this);
            }
        }

        public override void StartMultiBurning (uint count)
        {
            // There is nothing to do
        }

        /// <summary>
        /// Runs MoveTray on the caller's thread with fresh event args, bypassing the worker,
        /// ActionStarting and ProcessFinished, so the context is not told about this tray move.
        /// </summary>
        internal bool DoEject ()
        {
            var result = true;
            var arguments = new DoWorkEventArgs (null);
            MoveTray (this, arguments);
            
            BurnError error = (BurnError) arguments.Result;
            if (error == BurnError.ErrorWrongDrive || error == BurnError.ErrorInvalidDevice)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Calls TrayMove with true and casts the returned code to BurnError. Any exception becomes
        /// ErrorDriveFailure, including the null reference that follows when the device is not a
        /// BurnAPIDevice.
        /// </summary>
        private void MoveTray (object sender, DoWorkEventArgs e)
        {
            BurnError result;
            try
            {
                Boolean bRetracted = true;
                var device = cachedTargetDevice as BurnAPIDevice;
                result = (BurnError)device.AssosiatedBurnEngineDeviceHandle.TrayMove (bRetracted);
            }
            catch (Exception)
            {
                result = BurnError.ErrorDriveFailure;
            }

            // On the worker this exception surfaces as e.Error in ProcessCompleted. That handler
            // records ErrorInvalidDevice for both codes.
            if (result == BurnError.ErrorWrongDrive || result == BurnError.ErrorInvalidDevice)
            {
                throw new InvalidOperationException ("Could not move tray!");
            }

            e.Result = result;
        }

        private void ProcessCompleted (object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                burnContext.LastError.FinalResult = BurnError.ErrorInvalidDevice;
                ProcessFinished (false);
                Logger.Error (new Object[] 
                                    {
                                       "Process.Traymove",
                                       "Process Error:" + e.Error.Message
                                    }
                );
            }
            else
            {
                // A null result returns without calling ProcessFinished, leaving IsRunning and the
                // context untouched.
                if (e.Result == null)
                {
                    return;
                }

                // Example: NoError leads to ActionSucceeded; ErrorDriveFailure is kept in
                // LastError and leads to ActionFailed.
                burnContext.LastError.FinalResult = (BurnError) e.Result;
                ProcessFinished ((BurnError) e.Result == BurnError.NoError);
                Logger.Debug (new Object[]
                                                      {
                                                          "Process.Traymove",
                                                          "Tray move completed!"
                                                      }
                    );
            }
        }

        /// <summary>
        /// IsRunning is cleared before the context is notified, because Done throws while it is
        /// still true.
        /// </summary>
        public void ProcessFinished (bool successfully)
        {
            IsRunning = false;
            if (successfully)
            {
                burnContext.ActionSucceeded (this);
            }
            else
            {
                burnContext.ActionFailed (this);
            }
        }

        #region IAction Members

        /// <summary>
        /// Hides the base property with new, so only callers using this type or IAction get Eject.
        /// </summary>
        public new ActionType ActionType
        {
            get
            {
                return ActionType.Eject;
            }
        }

        public void Prepare ()
        {
            // There is nothing to do
        }

        /// <summary>
        /// Throws while running. After that, it detaches the action from the context and disposes
        /// the worker.
        /// </summary>
        public void Done ()
        {
            if (IsRunning == true)
            {
                Logger.Warn ("It is not allowed to mark a process as done, while it is still running!");
                throw new InvalidOperationException ("It is not allowed to mark a process as done, while it is still running!");
            }
            burnContext.IsAbortable = false;
            burnContext.CurrentAction = null;
            ReleaseManagedResources ();
            Logger.Test ("Eject action has been marked as done!");
        }

        public override bool CanAbort
        {
            get { return false; }
        }

        public override void Abort ()
        {
            throw new InvalidOperationException ("It is not possible to abort a tray move action!");
        }

        #endregion

        #region Dispose support
        private static void ReleaseUnmanagedResources ()
        {
            // There are no unmanaged objects in this class.
        }

        /// <summary>
        /// Null-checked, so calling it from both Done and Dispose is harmless.
        /// </summary>
        private void ReleaseManagedResources ()
        {
            if (trayMoveThread != null)
            {
                trayMoveThread.Dispose ();
                trayMoveThread = null;
                IsRunning = false;
            }
        }

        protected override void Dispose (bool disposing)
        {
            // The base class is disposed first, then the worker.
            base.Dispose (disposing);
            if (disposing)
            {
                ReleaseManagedResources ();
            }

            ReleaseUnmanagedResources ();
        } 
        #endregion
    }
}
