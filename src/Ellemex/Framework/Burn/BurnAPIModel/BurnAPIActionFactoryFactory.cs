/*
 * Each call creates a new BurnAPIActionFactory bound to the given context.
 */
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    class BurnAPIActionFactoryFactory : IActionFactoryFactory
    {
        public IActionFactory CreateActionFactory(BurnContext context)
        {
            return new BurnAPIActionFactory(context);
        }
    }
}
