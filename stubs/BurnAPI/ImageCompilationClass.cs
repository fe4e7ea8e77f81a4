// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace BurnAPILib
{
    /// <summary>
    /// An image compilation read from the image file itself: 2048-byte sectors in one session with
    /// one Mode1 data track. BurnToImage copies the image file to the target file.
    /// </summary>
    public class ImageCompilationClass : StandInCompilation, ImageCompilation
    {
        private const long SectorSize = 2048;
        private const int ChunkSize = 64 * 1024;
        private const uint MaxCDSectors = 360000;
        private const uint MaxDVDSectors = 2295104;
        private const uint MaxDVDDoubleLayerSectors = 4173824;
        private const string NoImageReport = "No image file has been set.";

        private string _imageFileName;
        private uint _sectorCount;

        public ImageCompilationClass()
            : base("an image compilation")
        {
        }

        private bool HasImage
        {
            get { return _imageFileName != null; }
        }

        /// <summary>
        /// Reads the length of the image file. A file that cannot be read leaves the compilation
        /// without an image and throws COMException.
        /// </summary>
        public void SetImageFilename(string imageFileName)
        {
            _imageFileName = null;
            _sectorCount = 0;
            if (string.IsNullOrEmpty(imageFileName))
            {
                throw new COMException("No image file name given.");
            }

            long length;
            try
            {
                using (var image = new FileStream(imageFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    length = image.Length;
                }
            }
            catch (Exception ex) when (IsFileError(ex))
            {
                throw new COMException("The image file '" + imageFileName + "' cannot be read: " + ex.Message, ex);
            }

            _imageFileName = imageFileName;
            _sectorCount = (uint)((length + SectorSize - 1) / SectorSize);
        }

        public override void GetDiscLayout(out uint NumSessions, out uint NumTracks)
        {
            NumSessions = HasImage ? 1u : 0u;
            NumTracks = HasImage ? 1u : 0u;
        }

        public override uint GetSize()
        {
            return _sectorCount;
        }

        public override void GetTrackLayout(uint TrackIndex, out uint SessionIndex, out uint TrackStartAddress, out uint ReadableTrackLength, out uint OverallTrackLength, out BurnAPITrackType TT)
        {
            if (!HasImage || TrackIndex > 0)
            {
                base.GetTrackLayout(TrackIndex, out SessionIndex, out TrackStartAddress, out ReadableTrackLength, out OverallTrackLength, out TT);
                return;
            }
            SessionIndex = 1;
            TrackStartAddress = 0;
            ReadableTrackLength = _sectorCount;
            OverallTrackLength = _sectorCount;
            TT = BurnAPITrackType.BurnAPI_DataMode1;
        }

        public void GetCDTextDiscInformation(out string pArtist, out string pTitle)
        {
            pArtist = string.Empty;
            pTitle = string.Empty;
        }

        public void GetCDTextTrackInformation(uint TrackIndex, out string pArtist, out string pTitle)
        {
            pArtist = string.Empty;
            pTitle = string.Empty;
        }

        /// <summary>
        /// The media the image fits, chosen by its size.
        /// </summary>
        public BurnAPIMediaType[] GetMediaType()
        {
            if (!HasImage)
            {
                throw new COMException(NoImageReport);
            }
            if (_sectorCount <= MaxCDSectors)
            {
                return new[] { BurnAPIMediaType.BurnAPI_MT_CD_R, BurnAPIMediaType.BurnAPI_MT_CD_RW };
            }
            if (_sectorCount <= MaxDVDSectors)
            {
                return new[]
                {
                    BurnAPIMediaType.BurnAPI_MT_DVD_P_R, BurnAPIMediaType.BurnAPI_MT_DVD_M_R,
                    BurnAPIMediaType.BurnAPI_MT_DVD_P_RW, BurnAPIMediaType.BurnAPI_MT_DVD_M_RW,
                    BurnAPIMediaType.BurnAPI_MT_DVD_RAM
                };
            }
            if (_sectorCount <= MaxDVDDoubleLayerSectors)
            {
                return new[] { BurnAPIMediaType.BurnAPI_MT_DVD_P_R9, BurnAPIMediaType.BurnAPI_MT_DVD_M_R9 };
            }
            return new[] { BurnAPIMediaType.BurnAPI_MT_BD_R, BurnAPIMediaType.BurnAPI_MT_BD_RE };
        }

        /// <summary>
        /// Copies the image file to ImageFile on the job's thread.
        /// </summary>
        public override IBurnProgress BurnToImage(string ImageFile)
        {
            if (!HasImage)
            {
                return BurnProgress.Fail(BurnAPILib_BurnError.BurnAPI_NoSource, NoImageReport);
            }
            string source = _imageFileName;
            return BurnProgress.Start(progress => CopyImage(progress, source, ImageFile));
        }

        private static void CopyImage(BurnProgress progress, string source, string target)
        {
            // Until the image is open a failure is a reading failure, after that a writing one.
            var error = BurnAPILib_BurnError.BurnAPI_ReadingFailed;
            string report = string.Empty;
            try
            {
                using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, ChunkSize))
                {
                    error = BurnAPILib_BurnError.BurnAPI_WritingFailed;
                    using (var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, ChunkSize))
                    {
                        error = CopyChunks(progress, input, output, source);
                    }
                }
            }
            catch (Exception ex) when (IsFileError(ex))
            {
                report = ex.Message;
            }

            // A target that was not completely written is not left behind.
            if (error != BurnAPILib_BurnError.BurnAPI_NoError && File.Exists(target))
            {
                File.Delete(target);
            }
            progress.Finish(error, report);
        }

        /// <summary>
        /// Copies the image chunk by chunk, reporting after each one, until the end or an abort.
        /// </summary>
        private static BurnAPILib_BurnError CopyChunks(BurnProgress progress, FileStream input, FileStream output, string source)
        {
            var buffer = new byte[ChunkSize];
            long total = input.Length;
            long copied = 0;
            var clock = Stopwatch.StartNew();
            progress.Report(BurnAPILib_BurnPhase.BurnAPI_BurnPhase_Writing, BurnAPILib_SubBurnPhase.BurnAPI_SubBurnPhase_WriteUserData, 0.0, 0, source);
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (progress.AbortRequested)
                {
                    return BurnAPILib_BurnError.BurnAPI_Aborted;
                }
                output.Write(buffer, 0, read);
                copied += read;
                progress.Report(BurnAPILib_BurnPhase.BurnAPI_BurnPhase_Writing, BurnAPILib_SubBurnPhase.BurnAPI_SubBurnPhase_WriteUserData, (double)copied / total, BytesPerSecond(copied, clock.Elapsed), source);
            }
            return BurnAPILib_BurnError.BurnAPI_NoError;
        }

        private static uint BytesPerSecond(long bytes, TimeSpan elapsed)
        {
            if (elapsed.TotalSeconds <= 0)
            {
                return 0;
            }
            double speed = bytes / elapsed.TotalSeconds;
            return speed >= uint.MaxValue ? uint.MaxValue : (uint)speed;
        }

        private static bool IsFileError(Exception ex)
        {
            return ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException
                || ex is NotSupportedException;
        }
    }
}
