namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The actions of one burn context.
    /// </summary>
    public interface IActionFactory
    {
        IAction Burn { get; }
        IAction Erase { get; }
        IAction Eject { get; }
    }
}
