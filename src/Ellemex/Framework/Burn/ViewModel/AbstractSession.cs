using System.Collections.ObjectModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// One session of a disc with its tracks.
    /// </summary>
    public abstract class AbstractSession
    {
        public abstract string VolumeName { get; }

        /// <summary>Number of the session on the disc, from 1.</summary>
        public abstract int SessionIndex { get; }

        public abstract long SizeInByte { get; }

        /// <summary>File system found in the session.</summary>
        public abstract FSInfo FileSystemInfo { get; }

        public abstract Collection<Track> Tracks { get; }
    }
}
