/*
 * Counts of the sessions and tracks on a disc or mounted image.
 */
namespace Ellemex.Framework.Burn.ViewModel
{
    public struct DiscLayout
    {
        public int numSessions;
        public int numTracks;
    }
}
