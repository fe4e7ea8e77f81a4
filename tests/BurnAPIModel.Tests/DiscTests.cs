/*
 * Checks how a Disc derives its logical format and its capacities from media type, disc type,
 * session status and track layout. The discs are built by Discs.Make from a short layout string.
 */
using Ellemex.Framework.Burn.ViewModel;
using Xunit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Tests
{
    public class DiscTests
    {
        /// <summary>
        /// Sessions are split by ';' and tracks by ','. So "M;A" is a data session then an audio
        /// session and expects CDExtra, while "M,A" puts both tracks in one session and expects
        /// Mixed.
        /// </summary>
        [Theory]
        [InlineData(MediaType.CD_R, SessionStatus.SC, "M", LogicalFormatType.Blank)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "", LogicalFormatType.Blank)]
        [InlineData(MediaType.Generic, SessionStatus.SC, "M", LogicalFormatType.Unless)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "A,A", LogicalFormatType.PureAudio)]
        [InlineData(MediaType.CD_ROM, SessionStatus.Closed, "M", LogicalFormatType.CDMixedMode)]
        [InlineData(MediaType.DiskTypeDvdplus, SessionStatus.Closed, "M", LogicalFormatType.Mixed)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "A,M", LogicalFormatType.EnhancedCD)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "M,A", LogicalFormatType.Mixed)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "M;A", LogicalFormatType.CDExtra)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "A;A", LogicalFormatType.Audio)]
        [InlineData(MediaType.CD_R, SessionStatus.Closed, "A;M", LogicalFormatType.Mixed)]
        public void LogicalFormatType_FollowsTheMediaSessionsAndTracks(MediaType media, SessionStatus status, string layout, LogicalFormatType expected)
        {
            // The CD_R and Generic rows with "M" and status SC differ only in media: CD_R expects
            // Blank, while Generic gives Unless even where an open session would give Blank.
            Disc disc = Discs.Make(media, DiscType.DISC_READABLE, status, layout);

            Assert.Equal(expected, disc.LogicalFormatType);
        }

        /// <summary>
        /// Blank capacity follows the disc type. A rewritable disc counts all 1000 sectors as blank
        /// for both data (2048 bytes each) and audio (2352 each). A write-once DVD counts them for
        /// data only, and a readable disc for neither.
        /// </summary>
        [Theory]
        [InlineData(MediaType.CD_RW, DiscType.Rewritable, SessionStatus.SC, "", 1000, 1000, 2352, 0, 0)]
        [InlineData(MediaType.DiskTypeDvdplus, DiscType.WriteOnce, SessionStatus.SC, "", 1000, 0, 2048, 0, 0)]
        [InlineData(MediaType.CD_ROM, DiscType.DISC_READABLE, SessionStatus.Closed, "M", 0, 0, 2352, 10, 20480)]
        [InlineData(MediaType.CD_R, DiscType.DISC_READABLE, SessionStatus.Closed, "A,M", 0, 0, 44000, 20, 44000)]
        public void SetCapacity_SizesTheDiscByItsTypeAndFormat(MediaType media, DiscType type, SessionStatus status, string layout,
            long blankData, long blankAudio, long bytesPerSector, long trackSectors, long trackBytes)
        {
            Disc disc = Discs.Make(media, type, status, layout);

            // The arguments are 1000 total, 400 used and 600 free sectors, plus 4096100 bytes. The
            // expected OS figure gives those bytes as 2000 sectors, since 4096100 / 2048 rounds
            // down to 2000.
            disc.SetCapacity(1000, 400, 600, 4096100);

            DiscCapacity capacity = disc.Capacity;
            Assert.Equal(new[] { blankData, blankData * 2048, blankAudio, blankAudio * 2352 }, new[]
            {
                capacity.blankDataDiscCapacity.Sectors, capacity.blankDataDiscCapacity.Bytes,
                capacity.blankAudioDiscCapacity.Sectors, capacity.blankAudioDiscCapacity.Bytes
            });
            // In the first three rows the CD discs count 2352 bytes per sector and the DVD 2048.
            Assert.Equal(new[] { 1000, 1000 * bytesPerSector, 400, 400 * bytesPerSector, 600, 600 * bytesPerSector }, new[]
            {
                capacity.totalCapacity.Sectors, capacity.totalCapacity.Bytes, capacity.usedCapacity.Sectors,
                capacity.usedCapacity.Bytes, capacity.freeCapacity.Sectors, capacity.freeCapacity.Bytes
            });
            LogicalCapacity logical = disc.LogicalCapacity;
            // The sum of tracks counts 10 sectors per track. "M" gives 10 * 2048 = 20480 bytes;
            // "A,M" gives 10 * 2352 + 10 * 2048 = 44000 bytes over 20 sectors.
            Assert.Equal(new[] { trackSectors, trackBytes, 2000, 4096100 }, new[]
            {
                logical.usedCapacityAsSum.Sectors, logical.usedCapacityAsSum.Bytes,
                logical.usedCapacityFromOS.Sectors, logical.usedCapacityFromOS.Bytes
            });
        }
    }
}
