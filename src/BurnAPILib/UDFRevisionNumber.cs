/*
 * UDF revision choices, valued 0 to 5 in declaration order, so numeric comparisons follow that
 * order.
 */
using System.Runtime.InteropServices;
namespace BurnAPILib
{
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.UDFRevisionNumber")]
    public enum UDFRevisionNumber
    {
        rev102,
        rev150,
        rev200,
        rev201,
        rev250,
        rev260
    }
}
