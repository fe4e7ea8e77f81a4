using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// This class is responsible for creating model specific implementations
    /// of compilations, such as BurnAPI MediaCompilations
    /// </summary>
    public class BurnAPICompilationFactory : ICompilationFactory
    {
        /// <summary>
        /// Initializes the compilation factory with the image recorder.
        /// We need this to temporaryly mount created BurnAPIImageCompilations.
        /// </summary>
        public BurnAPICompilationFactory(OpticalDevice imageRecorder)
        {
            ImageRecorder = imageRecorder;
        }

        internal OpticalDevice ImageRecorder { get; private set; }

        #region ICompilationFactory Member

        public ICompilation CreateImageCompilation()
        {
            // Each image compilation gets the shared recorder so it can mount itself temporarily.
            return new ImageCompilation() { temporaryImageRecorder = ImageRecorder };
        }

        public ICompilation CreateAudioCompilation()
        {
            return new AudioCompilation();
        }

        public ICompilation CreateCopyCompilation()
        {
            // Copy compilation is just a image compilation but forced to finalize and neither to simulate nor to verify
            ICompilation compilation = CreateImageCompilation();
            // A copy is written exactly as read: closed, for real and without a verify pass.
            compilation.ShallFinalize = true;
            compilation.ShallSimulate = false;
            compilation.ShallVerify = false;

            var result = new CopyCompilation();
            result.temporaryImageRecorder = this.ImageRecorder;
            result.temporaryImageCompilation = compilation as IImageCompilation;
            return result;
        }

        public IDataCompilation CreateDataCompilation()
        {
            return new DataCompilation();
        }


        #endregion
    }
}
