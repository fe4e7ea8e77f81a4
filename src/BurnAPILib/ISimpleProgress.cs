/*
 * Handle for a running operation: poll GetProgress or block on WaitForThreadEnd, then read
 * GetFinalError.
 */
using System.Runtime.InteropServices;

namespace BurnAPILib
{
    [ComImport, Guid("8073F112-B5F3-49E1-9BA2-E43C61D81C88"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface ISimpleProgress
    {
        double GetProgress();

        bool WaitForThreadEnd([In] uint TimeoutVal);

        BurnAPILib_BurnError GetFinalError();

        bool CanAbort();

        void Abort();
    }
}
