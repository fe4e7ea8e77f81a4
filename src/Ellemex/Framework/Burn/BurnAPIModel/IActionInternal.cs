/*
 * Internal callback that tells an action its processing has ended and whether it succeeded.
 */
namespace Ellemex.Framework.Burn.BurnAPIModel
{
    internal interface IActionInternal
    {
        void ProcessFinished(bool successfully);
    }
}
