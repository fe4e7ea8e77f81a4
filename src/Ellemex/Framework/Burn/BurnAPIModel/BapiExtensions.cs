using System.Collections.Generic;
using BurnAPILib;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// Family of extension functions related to BurnAPI objects.
	/// </summary>
	internal static class BapiExtensions
	{
		/// <summary>
		/// First element is the start node, subsequent elements are the siblings after that node.
		/// </summary>
		public static IEnumerable<BurnAPILib.INode> EnumerateSiblings(this BurnAPILib.INode startNode)
		{
			var node = startNode;
			// A null start node gives an empty sequence. The sequence is lazy, so each Next is
			// read only as the caller iterates.
			while (node != null)
			{
				yield return node;
				node = node.Next;
			}
		}
	}
}
