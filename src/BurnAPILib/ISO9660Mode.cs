/*
 * Selects plain ISO 9660 naming or the Joliet extension; the values are 0 and 1.
 */
using System.Runtime.InteropServices;
namespace BurnAPILib
{
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.ISO9660Mode")]
    public enum ISO9660Mode
    {
        isoModeStandard,
        isoModeJoliet
    }
}
