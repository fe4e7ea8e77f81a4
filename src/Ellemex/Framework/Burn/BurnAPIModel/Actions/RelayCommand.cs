using System;
using System.Diagnostics;
using System.Windows.Input;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        readonly Action<Object> _execute;
        readonly Predicate<Object> _canExecute;

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand (Action<object> execute)
            :
            this(execute, null)
        {}

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand (Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            _execute = execute;
            _canExecute = canExecute;
        }

        [DebuggerStepThrough]
        public Boolean CanExecute (Object parameter)
        {
            // With no predicate the command can always execute.
            return _canExecute == null || _canExecute (parameter);
        }

        /// <summary>
        /// Only InvalidOperationException is caught; it is what the actions here throw when they
        /// cannot start or abort. It is logged, and CanExecuteChanged is raised so bound controls
        /// query CanExecute again. Other exceptions reach the caller.
        /// </summary>
        public void Execute (Object parameter)
        {
            try
            {
                _execute (parameter);
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error ("RelayCommand", "Can not execute command! Reason: " + ex.Message);
                RaiseCanExecuteChanged ();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged (this, EventArgs.Empty);
            }
        }
    }
}
