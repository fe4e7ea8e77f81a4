/*
 * UDF partition layout choice; partitionAutoSelect is 0, so it is what a zeroed field holds.
 */
using System.Runtime.InteropServices;
namespace BurnAPILib
{
    [TypeIdentifier("415E2259-CA16-4549-BBCA-01A304DF7FC4", "BurnAPILib.UDFPartitionType")]
    public enum UDFPartitionType
    {
        partitionAutoSelect,
        partitionPhysical,
        partitionVirtual,
        partitionSparable
    }
}
