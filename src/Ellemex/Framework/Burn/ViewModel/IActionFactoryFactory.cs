namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Makes the actions of one burn context.
    /// </summary>
    public interface IActionFactoryFactory
    {
        IActionFactory CreateActionFactory(BurnContext context);
    }
}
