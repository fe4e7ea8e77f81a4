/*
 * Builds one burn, one erase and one eject action up front, all sharing the given BurnContext, and
 * exposes them as read-only properties.
 */
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    class BurnAPIActionFactory : IActionFactory
    {
        public IAction Burn { get; private set; }
        public IAction Erase { get; private set; }
        public IAction Eject { get; private set; }

        public BurnAPIActionFactory(BurnContext context)
        {
            Burn = new BurnAction(context);
            Erase = new EraseAction(context);
            Eject = new EjectAction(context);
        }
    }
}
