// Plain stand-in for the native BurnAPI COM engine, which drives real optical drives that this
// machine lacks.
namespace BurnAPILib
{
    /// <summary>
    /// Keeps the source drive it is given; without drives it has nothing to read, so its layout
    /// stays empty.
    /// </summary>
    public class CopyCompilationClass : StandInCompilation, CopyCompilation
    {
        public CopyCompilationClass()
            : base("a disc copy")
        {
        }

        /// <summary>
        /// The device last given to SetSourceDrive.
        /// </summary>
        internal IOpticalDevice SourceDrive { get; private set; }

        public void SetSourceDrive(IOpticalDevice device)
        {
            SourceDrive = device;
        }
    }
}
