using System.Windows.Input;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A job on the context's target device. Prepare before Start, Done after it has finished.
    /// </summary>
    public interface IAction
    {
        void Start();
        /// <summary>Runs the action for the given number of discs.</summary>
        void StartMultiBurning(uint count);
        void Abort();
        void Prepare();
        void Done();
        ActionType ActionType { get; }
        bool CanStart { get; }
        bool CanAbort { get; }
        ICommand StartCommand { get; }
        ICommand AbortCommand { get; }
    }
}
