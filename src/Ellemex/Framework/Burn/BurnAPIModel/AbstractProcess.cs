using System;
using System.Threading;
using System.ComponentModel;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Burn.BurnAPIModel
{

    /// <summary>
    /// This class simplifies the BurnEngine API and wrapps all
    /// synchronous and time consuming functions into Events for
    /// an asynchronous GUI.
    /// 
    /// Inherit this class to use the BurnEngineProgress polling stuff on
    /// any class you want and add your own XXXPhase progress stuff.
    /// 
    /// </summary>
    /// <typeparam name="T">the type to implement either ISimpleProgress or IBurnProgress</typeparam>
    abstract class AbstractProcess<T> : IDisposable
    {
        /// <summary>
        /// Protected, because some derived class may want to check if it's busy
        /// and wait for cancelation
        /// </summary>
        protected BackgroundWorker workerThread;

        protected BurnContext parentContext;
        protected IActionInternal parentAction;

        protected bool _disposed;

        #region abstract methods

        /// <summary>
        /// Implement this method in your derived class
        /// and simply update the IProgress status like
        /// BurnEngineProgress.EraseStatus = BurnEngineProgress.GetBlankingState();
        /// </summary>
        protected abstract void Polling(object sender, DoWorkEventArgs e);

        /// <summary>
        /// Implement this method in your derived class to update the
        /// Viewmodel with the burnstatus and progress 
        /// </summary>
        protected abstract void UpdateProgress(object sender, ProgressChangedEventArgs e);

        #endregion

        #region public & internal

        internal T BurnEngineProgress { get; set; }

        #endregion

        /// <summary>
        /// The action is told through ProcessFinished when the job ends; BurnEngineProgress starts
        /// as default and must be set by the derived class before StartThread or Abort, else both
        /// throw.
        /// </summary>
        protected AbstractProcess(BurnContext parent, IActionInternal action)
        {
            parentContext = parent;
            parentAction = action;
            BurnEngineProgress = default(T);

            // Worker Thread
            workerThread = new BackgroundWorker();
            // Cancellation must stay on, or the CancelAsync calls in Abort throw.
            workerThread.WorkerSupportsCancellation = true;
            workerThread.WorkerReportsProgress = true;
            // Polling runs on the pool thread, while UpdateProgress and ProcessCompleted are
            // raised through the context that was current when RunWorkerAsync was called, so the
            // view model should be touched only from those two.
            workerThread.DoWork += new DoWorkEventHandler(Polling);
            workerThread.ProgressChanged += new ProgressChangedEventHandler(UpdateProgress);
            workerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessCompleted);
        }

        /// <summary>
        /// Cancels an ongoing workerThread (polling)
        /// and abort the BurnEngineProgress
        /// </summary>
        internal void Abort()
        {
            if (BurnEngineProgress == null)
                throw new InvalidOperationException("No BurnEngineProgress given.");

            // cancel if busy
            if (workerThread.IsBusy)
            {
                // A progress object that is not an ISimpleProgress is treated as an IBurnProgress;
                // any other T gives a null reference here.
                if (BurnEngineProgress is ISimpleProgress)
                {
                    if ((BurnEngineProgress as ISimpleProgress).CanAbort())
                    {
                        (BurnEngineProgress as ISimpleProgress).Abort();
                        // The engine is aborted before the worker is cancelled, so polling sees an
                        // engine that is already stopping and the job ends with UserCancelled.
                        workerThread.CancelAsync();
                    }
                    else
                    {
                        // Just to let you know and proceed with ProcessFinished, maybe there is a better way?
                        Logger.Warn("EraseProcess.Abort", "Erasing is not abortable");
                    }
                }
                else
                {
                    (BurnEngineProgress as IBurnProgress).Abort();
                    workerThread.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Use this to start the worker thread in your derived
        /// class.
        /// </summary>
        internal void StartThread()
        {
            if (BurnEngineProgress == null)
                throw new InvalidOperationException("No BurnEngineProgress given.");

            if (BurnEngineProgress is ISimpleProgress)
            {
                // The UI is told up front whether the running job can be cancelled, before any
                // progress arrives.
                parentContext.IsAbortable = (BurnEngineProgress as ISimpleProgress).CanAbort();
            }
            else
            {
                // just set true! Burn is always abortable
                parentContext.IsAbortable = true;
            }

            // A BackgroundWorker cannot run twice at once; starting again while busy throws
            // instead of queuing a second poll.
            if (workerThread.IsBusy)
            {
                Logger.Debug("Process.StartThread", "Process already running.");
                throw new InvalidOperationException("Process already running.");
            }

            workerThread.RunWorkerAsync();
        }

        protected void ProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                // Only a burn has a detailed report; a simple job keeps whatever report was stored
                // before.
                if (BurnEngineProgress is IBurnProgress)
                {
                    parentContext.LastError.FinalErrorReport = (BurnEngineProgress as IBurnProgress).GetFinalErrorReport();
                }
                // A cancel always counts as UserCancelled, whatever the engine itself reports.
                parentContext.LastError.FinalResult = BurnError.UserCancelled;
                parentAction.ProcessFinished(false);
                Logger.Warn("Process.ProcessCompleted", "Process was canceled!");
            }
            else if (e.Error != null)
            {
                // An exception thrown in Polling lands here; e.Error holds it and the engine's
                // final error is not read.
                parentContext.LastError.FinalResult = BurnError.ProcessError;
                parentAction.ProcessFinished(false);
                Logger.Error("Process.ProcessCompleted", "Process Error:" + e.Error.Message);
            }
            else
            {

                // With no progress object nothing is reported to the action at all, so
                // ProcessFinished is not called in that case.
                if (BurnEngineProgress != null)
                {
                    BurnAPILib_BurnError error;
                    if (BurnEngineProgress is IBurnProgress)
                    {
                        parentContext.LastError.FinalErrorReport = (BurnEngineProgress as IBurnProgress).GetFinalErrorReport();
                        error = (BurnEngineProgress as IBurnProgress).GetFinalError();
                    }
                    else
                    {
                        error = (BurnEngineProgress as ISimpleProgress).GetFinalError();
                    }

                    parentContext.LastError.FinalResult = (BurnError)error;
                    // Success means exactly NoError; any other engine result reports failure.
                    parentAction.ProcessFinished(parentContext.LastError.FinalResult == BurnError.NoError);
                }
                Logger.Debug("BurnProcess.BurnProcessCompleted", "BurnProcess completed!");
            }

            // A Dispose during the poll left the engine's object for this point.
            if (_disposed)
            {
                ReleaseManagedResources();
            }
        }

        #region IDisposable Member

        private static void ReleaseUnmanagedResources()
        {
        }

        /// <summary>
        /// Order matters: polling is cancelled and the engine aborted first, then the worker
        /// disposed, and the COM object released last. A poll that still runs keeps the object,
        /// which ProcessCompleted releases once the poll has ended.
        /// </summary>
        private void ReleaseManagedResources()
        {
            // is the Thread still active, abort it!
            if (BurnEngineProgress != null)
            {
                Abort();
            }

            if (workerThread != null)
            {
                workerThread.Dispose();
            }
            
            // Finally cleanup by deleting the COM object code
            if (BurnEngineProgress != null && !workerThread.IsBusy)
            {
                // FinalReleaseComObject drops every runtime callable wrapper reference at once, so
                // any other holder of this object can no longer use it afterwards. Only a COM
                // object has such a wrapper; a managed progress object is just dropped.
                if (Marshal.IsComObject(BurnEngineProgress))
                {
                    Marshal.FinalReleaseComObject(BurnEngineProgress);
                }
                BurnEngineProgress = default(T);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated Dispose calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }

                AbstractProcess<T>.ReleaseUnmanagedResources();
                _disposed = true;
            }
        }
        #endregion


    }
}
