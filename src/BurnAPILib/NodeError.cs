/*
 * Result codes for a node operation; nodeOK is 0, and the three failures follow as 1 to 3.
 */
using System.Runtime.InteropServices;
namespace BurnAPILib
{
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.NodeError")]
    public enum NodeError
    {
        nodeOK,
        nodeUnexpectedError,
        nodeNameExistsInDirectory,
        nodeNameContainsForbiddenCharacters
    }
}
