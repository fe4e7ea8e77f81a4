namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The virtual drive that burns to an image file and shows a mounted image as its disc.
    /// </summary>
    public abstract class ImageRecorder : OpticalDevice
    {
        protected ImageRecorder()
        {
            IsImageRecorder = true;
        }

        /// <summary>
        /// The image file the next burn to this recorder writes.
        /// </summary>
        public string DestinationImageFileName { get; set; }

        /// <summary>
        /// Reads the image of the given compilation and shows it as the disc in this recorder.
        /// </summary>
        public abstract void MountImage(ICompilation imageCompilation);
    }
}
