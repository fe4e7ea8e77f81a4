using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The disc in a drive, or the image mounted in the image recorder, as the UI shows it.
    /// </summary>
    public interface OpticalMedia
    {
        DiscCapacity Capacity { get; }
        LogicalCapacity LogicalCapacity { get; }
        LogicalFormatType LogicalFormatType { get; }
        string VolumeLabel { get; }
        SessionStatus SessionStatus { get; }
        DiscType CurrentDiscType { get; }
        MediaType CurrentMediaType { get; }
        CopyProtectionStatus CopyProtection { get; }
        /// <summary>[deprecated] Read speeds as the engine reports them.</summary>
        HashSet<long> CurrentReadSpeeds { get; }
        /// <summary>Read speeds as multiples of the media's 1x speed.</summary>
        HashSet<float> LogicalReadSpeeds { get; }
        /// <summary>[deprecated] Write speeds as the engine reports them.</summary>
        HashSet<long> CurrentWriteSpeeds { get; }
        /// <summary>Write speeds as multiples of the media's 1x speed.</summary>
        HashSet<float> LogicalWriteSpeeds { get; }
        DiscLayout DiscLayout { get; }
        Collection<AbstractSession> Sessions { get; }
        /// <summary>All tracks, in session order.</summary>
        Collection<Track> Tracks { get; }
        CDTextInformation CDTextDiscInformation { get; }
        Collection<CDTextInformation> CDTextTrackInformation { get; }
        bool IsEraseable { get; }
    }
}
