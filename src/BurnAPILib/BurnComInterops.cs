/*
 * Declares two COM interop enums; TypeIdentifier makes the runtime treat each as equivalent to the
 * same-named type of the type library with that identifier. Members take implicit values counting
 * up from zero.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace BurnAPILib
{
    #region Enums and Constants
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPICopyProtectionStatus")]
    public enum BurnAPICopyProtectionStatus
    {
        BurnAPI_NoCopyProtection,
        BurnAPI_CSS,
        BurnAPI_AACS,
        BurnAPI_Other,
        BurnAPI_CopyProtectionStatusNotAvailable
    }

    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.BurnAPIDiscStatus")]
    public enum BurnAPIDiscStatus
    {
        BurnAPI_NoDisc,
        BurnAPI_SilverDisc,
        BurnAPI_RandomAccessMedia,
        BurnAPI_Writable,
        BurnAPI_Rewritable,
        /// <summary>
        /// Value 5; inserting a member earlier would shift every following value.
        /// </summary>
        BurnAPI_StatusNotAvailable
    }
    #endregion

}
