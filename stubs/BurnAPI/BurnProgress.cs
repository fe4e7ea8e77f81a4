// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
using System;
using System.Threading;

namespace BurnAPILib
{
    /// <summary>
    /// Progress of one stand-in job. The job runs on its own thread and reports through Report and
    /// Finish; callers poll the IBurnProgress members as they would the engine's progress.
    /// </summary>
    internal sealed class BurnProgress : IBurnProgress
    {
        private readonly object _sync = new object();
        private readonly Action<BurnProgress> _job;
        private readonly Thread _thread;
        private volatile bool _abortRequested;
        private BurnAPILib_BurnPhase _phase = BurnAPILib_BurnPhase.BurnAPI_BurnPhase_Idle;
        private BurnAPILib_SubBurnPhase _subPhase = BurnAPILib_SubBurnPhase.BurnAPI_SubBurnPhase_Idle;
        private double _fraction;
        private uint _transferSpeed;
        private string _transferredItem = string.Empty;
        private BurnAPILib_BurnError _finalError = BurnAPILib_BurnError.BurnAPI_NoError;
        private string _finalErrorReport = string.Empty;

        private BurnProgress(Action<BurnProgress> job)
        {
            _job = job;
            _thread = new Thread(Run) { IsBackground = true, Name = "BurnAPI stand-in job" };
        }

        /// <summary>
        /// Starts the job on a new thread. The job must end by calling Finish.
        /// </summary>
        internal static BurnProgress Start(Action<BurnProgress> job)
        {
            var progress = new BurnProgress(job);
            progress._thread.Start();
            return progress;
        }

        /// <summary>
        /// A job that ends at once with the given error and report.
        /// </summary>
        internal static BurnProgress Fail(BurnAPILib_BurnError error, string report)
        {
            return Start(progress => progress.Finish(error, report));
        }

        /// <summary>
        /// Set by Abort; the job checks it between its steps.
        /// </summary>
        internal bool AbortRequested
        {
            get { return _abortRequested; }
        }

        internal void Report(BurnAPILib_BurnPhase phase, BurnAPILib_SubBurnPhase subPhase, double fraction, uint transferSpeed, string transferredItem)
        {
            lock (_sync)
            {
                _phase = phase;
                _subPhase = subPhase;
                _fraction = fraction;
                _transferSpeed = transferSpeed;
                _transferredItem = transferredItem ?? string.Empty;
            }
        }

        /// <summary>
        /// Ends the job in the Finished phase; only a successful job reaches full progress.
        /// </summary>
        internal void Finish(BurnAPILib_BurnError error, string report)
        {
            lock (_sync)
            {
                _phase = BurnAPILib_BurnPhase.BurnAPI_BurnPhase_Finished;
                _subPhase = BurnAPILib_SubBurnPhase.BurnAPI_SubBurnPhase_Idle;
                if (error == BurnAPILib_BurnError.BurnAPI_NoError)
                {
                    _fraction = 1.0;
                }
                _finalError = error;
                _finalErrorReport = report ?? string.Empty;
            }
        }

        private void Run()
        {
            try
            {
                _job(this);
            }
            catch (Exception ex)
            {
                Finish(BurnAPILib_BurnError.BurnAPI_InternalError, ex.Message);
            }
        }

        #region IBurnProgress

        public double GetCurrentBurnPhase(out BurnAPILib_BurnPhase CurrentPhase)
        {
            lock (_sync)
            {
                CurrentPhase = _phase;
                return _fraction;
            }
        }

        public uint GetCurrentTransferSpeed()
        {
            lock (_sync)
            {
                return _transferSpeed;
            }
        }

        public BurnAPILib_SubBurnPhase GetCurrentSubBurnPhase()
        {
            lock (_sync)
            {
                return _subPhase;
            }
        }

        /// <summary>
        /// The stand-in has no recorder, so no buffer state is available.
        /// </summary>
        public bool GetCurrentRecorderBufferState(out uint RecorderBufferSize, out uint RecorderBufferFilled)
        {
            RecorderBufferSize = 0;
            RecorderBufferFilled = 0;
            return false;
        }

        public string GetCurrentTransferredItem()
        {
            lock (_sync)
            {
                return _transferredItem;
            }
        }

        public void Abort()
        {
            _abortRequested = true;
        }

        /// <summary>
        /// Timeouts beyond int.MaxValue milliseconds wait without limit.
        /// </summary>
        public bool WaitForThreadEnd(uint TimeoutVal)
        {
            int timeout = TimeoutVal > int.MaxValue ? Timeout.Infinite : (int)TimeoutVal;
            return _thread.Join(timeout);
        }

        public BurnAPILib_BurnError GetFinalError()
        {
            lock (_sync)
            {
                return _finalError;
            }
        }

        public string GetFinalErrorReport()
        {
            lock (_sync)
            {
                return _finalErrorReport;
            }
        }

        #endregion
    }
}
