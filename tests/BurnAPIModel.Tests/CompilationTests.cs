using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Ellemex.Framework.Burn.ViewModel;
using Xunit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Tests
{
    public class CompilationTests
    {
        /// <summary>
        /// Matches the engine's sector size, so the file lengths below are built as whole or
        /// partial sectors.
        /// </summary>
        const long SectorSize = 2048;

        static ImageCompilation NewImageCompilation()
        {
            // Built with no image recorder, unlike the factory test, which checks that a given
            // recorder is handed on.
            return (ImageCompilation)new BurnAPICompilationFactory(null).CreateImageCompilation();
        }

        [Fact]
        public void Factory_CreatesEachCompilation_AndGivesTheCopyImageToTheRecorder()
        {
            var recorder = new BurnAPIImageRecorder();
            var factory = new BurnAPICompilationFactory(recorder);

            var image = Assert.IsType<ImageCompilation>(factory.CreateImageCompilation());
            var data = Assert.IsType<DataCompilation>(factory.CreateDataCompilation());
            var audio = Assert.IsType<AudioCompilation>(factory.CreateAudioCompilation());
            var copy = Assert.IsType<CopyCompilation>(factory.CreateCopyCompilation());

            // The factory hands its recorder to the image compilation as is.
            Assert.Same(recorder, image.temporaryImageRecorder);
            Assert.Equal(MediaType.AnyMedia, Assert.Single(data.SupportedMediaTypes));
            Assert.Equal(new HashSet<MediaType> { MediaType.CD_R, MediaType.CD_RW }, audio.SupportedMediaTypes);
            // A copy is built around an inner image compilation. That image finalizes and neither
            // simulates nor verifies, and its file name is the one the recorder will write to.
            var copyImage = Assert.IsType<ImageCompilation>(copy.temporaryImageCompilation);
            Assert.True(copyImage.ShallFinalize);
            Assert.False(copyImage.ShallSimulate);
            Assert.False(copyImage.ShallVerify);
            Assert.Equal(copy.CopyOverImageFileName, recorder.DestinationImageFileName);
        }

        [Fact]
        public void CopyCompilation_NeedsASourceDrive_AndFitsTheMediaOfItsDisc()
        {
            var copy = (CopyCompilation)new BurnAPICompilationFactory(null).CreateCopyCompilation();
            var context = new BurnContext(new TestBurnModel());
            // With no source drive the copy cannot burn and fits no media.
            Assert.False(copy.CanBurn(context));
            Assert.Empty(copy.SupportedMediaTypes);

            // FakeDrive only fills the engine handle. The media the copy fits come from the disc
            // the source device reports, here a DVD-ROM.
            var source = new BurnAPIDevice { AssosiatedBurnEngineDeviceHandle = new FakeDrive() };
            source.CurrentDiscInDrive = new Disc { CurrentMediaType = MediaType.DiskTypeDvdRom };
            copy.SourceDrive = source;

            Assert.True(copy.CanBurn(context));
            // A source drive alone is not enough: without a context CanBurn is false.
            Assert.False(copy.CanBurn(null));
            // A DVD-ROM source gives every writable DVD type, single and double layer, plus
            // DVD-RAM.
            Assert.Equal(new HashSet<MediaType> { MediaType.DiskTypeDvdplus, MediaType.DiskTypeDvdPlusRw, MediaType.DiskTypeDvdplusDl, MediaType.DiskTypeDvdminus,
                MediaType.DiskTypeDvdminusRw, MediaType.DiskTypeDvdminusDl, MediaType.DiskTypeDvdRam }, copy.SupportedMediaTypes);
        }

        [Fact]
        public void ImageCompilation_ReadsTheLayoutOfItsImageFile()
        {
            // 5 * 2048 + 3 = 10243 bytes. The engine rounds up, (10243 + 2047) / 2048 = 6 sectors,
            // so the one Mode1 track and the size are both 6.
            using (var file = new TempImage(5 * SectorSize + 3))
            {
                var compilation = NewImageCompilation();
                ((IImageCompilation)compilation).ImageFileName = file.Path;

                compilation.GetDiscLayout(out int sessions, out int tracks);
                compilation.GetTrackLayout(0, out int session, out int start, out int readable, out int overall, out TrackType type);
                compilation.GetSize(out int size);
                compilation.GetMediaType(out MediaType media);

                // In order: one session, one track, session index 1, start 0, readable and overall
                // length 6, size 6.
                Assert.Equal(new[] { 1, 1, 1, 0, 6, 6, 6 }, new[] { sessions, tracks, session, start, readable, overall, size });
                Assert.Equal(TrackType.Mode1, type);
                // Six sectors is far under the engine's CD limit of 360000, and the model reports
                // that as MediaType.CD.
                Assert.Equal(MediaType.CD, media);
            }
        }

        [Fact]
        public void ImageCompilation_RefusesAMissingFile()
        {
            var compilation = NewImageCompilation();
            // A random name in the temporary folder that no file has.
            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // The engine's COMException comes through the setter. The compilation is then left
            // without an image, so asking for its media throws InvalidOperationException.
            Assert.Throws<COMException>(() => { compilation.ImageFileName = missing; });
            Assert.Throws<InvalidOperationException>(() => compilation.GetMediaType(out MediaType media));
        }

        /// <summary>
        /// Each row sits one sector above an engine limit. 360001 sectors (737282048 bytes) is past
        /// the CD limit and maps to DVD. 4173825 sectors (8547993600 bytes) is past the
        /// double-layer DVD limit and maps to BD.
        /// </summary>
        [Theory]
        [InlineData(360001, MediaType.DVD)]
        [InlineData(4173825, MediaType.BD)]
        public void ImageCompilation_MapsLargerImagesToTheirDiscFamily(long sectors, MediaType expected)
        {
            using (var file = new TempImage(sectors * SectorSize))
            {
                var compilation = NewImageCompilation();
                compilation.ImageFileName = file.Path;

                compilation.GetMediaType(out MediaType media);

                Assert.Equal(expected, media);
            }
        }

        [Theory]
        [InlineData(false, true, false)]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        public void ImageCompilation_CanBurnOnlyWithAContextAndAnImage(bool withContext, bool withImage, bool expected)
        {
            // A one-sector file; whether it is given to the compilation decides the image half of
            // CanBurn.
            using (var file = new TempImage(SectorSize))
            {
                var compilation = NewImageCompilation();
                if (withImage)
                {
                    compilation.ImageFileName = file.Path;
                }

                // A null context stands for no context; only the row with both a context and an
                // image expects true.
                Assert.Equal(expected, compilation.CanBurn(withContext ? new BurnContext(new TestBurnModel()) : null));
            }
        }
    }
}
