/*
 * Holds the CD-Text artist and title of a disc or of one track.
 */
namespace Ellemex.Framework.Burn.ViewModel
{
    public struct CDTextInformation
    {
        public string artist;
        public string title;
    }
}
