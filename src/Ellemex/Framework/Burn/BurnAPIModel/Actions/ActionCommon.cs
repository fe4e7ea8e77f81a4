using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Ellemex.Library.Extensions;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// Base for burn actions. It exposes Start and Abort as commands and re-evaluates them on every
    /// action state change of the shared context. Dispose must be called to unhook from the
    /// context.
    /// </summary>
    abstract class ActionCommon : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Never null after construction, because the constructor rejects null.
        /// </summary>
        protected BurnContext burnContext = null;
        /// <summary>
        /// Overwritten by every precondition check, so it reflects the device seen by the most
        /// recent check.
        /// </summary>
        protected OpticalDevice cachedTargetDevice = null;

        #region ctor

        /// <summary>
        /// Constructor
        /// Creates ActionCommon object.
        /// It throws an exception when context is null.
        /// </summary>
        /// <param name="context"></param>
        protected ActionCommon(BurnContext context)
        {
            // check input parameter
            if (context == null)
            {
                // Failing here keeps burnContext non-null, which the state-change handler and
                // Dispose rely on.
                throw new ArgumentNullException("context");
            }

            // cache context
            this.burnContext = context;

            // register for state change events
            this.burnContext.ActionStateChangedEvent += new BurnContext.ActionStateChangedEventHandler(OnActionStateChanged);
        }

        #endregion

        #region start, abort
        /// <summary>
        /// Starts up the action.
        /// (This function was once a normal public method. It was then changed into 
        /// an abstract method by inheriting from ActionCommon.)
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Starts up the action for multi burning.
        /// </summary>
        public abstract void StartMultiBurning(uint count);

        /// <summary>
        /// Abort the action.
        /// </summary>
        public abstract void Abort();
        #endregion

        #region ICommand properties
        /// <summary>
        /// ICommand that allows starting the action
        /// </summary>
        public ICommand StartCommand
        {
            get
            {
                if (startCommand == null)
                {
                    // Created once and cached, so a later RaiseCanExecuteChanged reaches the same
                    // instance the UI bound to. The casts in OnActionStateChanged depend on these
                    // always being RelayCommand.
                    startCommand = new RelayCommand(
                        param => this.Start(),
                        param => this.CanStart);
                }
                return startCommand;
            }
        }

        /// <summary>
        /// ICommand that allows aborting the action
        /// </summary>
        public ICommand AbortCommand
        {
            get
            {
                if (abortCommand == null)
                {
                    abortCommand = new RelayCommand(
                        param => this.Abort(),
                        param => this.CanAbort);
                }
                return abortCommand;
            }
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Called whenever the action state changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnActionStateChanged(object sender, EventArgs e)
        {
            // Runs silently because routine state changes are not warnings. It also refreshes
            // cachedTargetDevice.
            CheckPrecondition(true);

            // raise event to evaluate commands again
            ((RelayCommand)this.StartCommand).RaiseCanExecuteChanged();
            ((RelayCommand)this.AbortCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// React on available states 
        /// </summary>
        /// <param name="value">true if action can be executed, false otherwise</param>
        protected virtual void ReactOnPreconditionResult(bool value)
        {
            // Setting CanStart raises PropertyChanged only when the value actually changes.
            this.CanStart = value;
        }

        #endregion

        #region Precondition handling
        /// <summary>
        /// Checks the preconditions of an action without executing the action.
        /// </summary>
        /// <returns>true, if precondition allows to start the action, otherwise false</returns>
        protected virtual bool CheckPrecondition(bool silent)
        {
            // Read once into the field, so the null check and any later use see the same device
            // even if the context changes.
            this.cachedTargetDevice = burnContext.TargetDevice;
            if (this.cachedTargetDevice == null)
            {
                if (!silent)
                {
                    Logger.Warn("ActionCommon.CheckPrecondition", "No recorder selected.");
                }
                return false;
            }

            // Checked after the device, so with no recorder selected the logged reason is the
            // missing recorder.
            if (burnContext.ActionIsRunning)
            {
                if (!silent)
                {
                    Logger.Warn("ActionCommon.CheckPrecondition", "Another action is already running.");
                }
                return false;
            }

            // Logged even for silent checks.
            Logger.Test("ActionCommon.CheckPrecondition", "CheckingPrecondition returned TRUE");
            return true;
        }

        /// <summary>
        /// This function is called to check if an action can be started or not. If not, an exception is thrown.
        /// This function must be called within all <c>Start()</c> functions in inheriting classes.
        /// </summary>
        protected void CheckPossibilityToStart()
        {
            // evaluate precondition first
            if (!CheckPrecondition(false))
            {
                // The non-silent check has already logged the specific reason, so the message only
                // points to the log.
                throw new InvalidOperationException("Precondition failed, see log for details");
            }
        }

        /// <summary>
        /// Protected property indicating if the action is current running.
        /// </summary>
        protected bool IsRunning
        {
            get;
            set;
        }

        /// <summary>
        /// Accessor for property indicating if it is possible to start the action
        /// </summary>
        public bool CanStart
        {
            get
            {
                return this.canStart;
            }

            private set
            {
                // Notify only on a real change, to avoid redundant binding updates.
                if (this.canStart != value)
                {
                    this.canStart = value;
                    OnPropertyChanged("CanStart");
                }
            }
        }

        /// <summary>
        /// Accessor for property indicating if it is possible to abort the action
        /// </summary>
        public virtual bool CanAbort
        {
            get
            {
                return this.canAbort;
            }

            // Protected so subclasses decide when aborting is possible. The base class never sets
            // it, so it stays false otherwise.
            protected set
            {
                if (this.canAbort != value)
                {
                    this.canAbort = value;
                    OnPropertyChanged("CanAbort");
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raises the OnPropertyChanged event with the provided argument
        /// </summary>
        /// <param name="propertyName">The name of the changed property</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Dispose Pattern
        /// <summary>
        /// DTOR
        /// </summary>
        /// <remarks>Do not change this code. Put cleanup code in the "protected virtual void Dispose(bool disposing)" method</remarks>
        ~ActionCommon()
        {
            // The finalizer path only reports the missed Dispose. It does not touch burnContext.
            Dispose(false);
        }

        #region IDisposablePattern
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization keeps the finalizer from later reporting a missed Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <remarks>Do not change this code. Put cleanup code in the "protected virtual void Dispose(bool disposing)" method</remarks>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Reached only from the finalizer, where other managed objects may already be
            // finalized, so the context is left alone. For unsubscribing, a new delegate for the
            // same method and target compares equal to the one added, and removing it twice has no
            // effect.
            if (!disposing)
            {
                this.ObjectNotDisposedError();
                return;
            }

            // unregister for state change events
            this.burnContext.ActionStateChangedEvent -= new BurnContext.ActionStateChangedEventHandler(OnActionStateChanged);
        }
        #endregion IDisposablePattern

        #endregion Dispose Pattern

        #region private fields
        private RelayCommand startCommand = null;
        private RelayCommand abortCommand = null;
        /// <summary>
        /// Both start false, so the commands stay disabled until a subclass or
        /// ReactOnPreconditionResult changes them.
        /// </summary>
        private bool canStart = false;
        private bool canAbort = false;
        #endregion
    }
}
