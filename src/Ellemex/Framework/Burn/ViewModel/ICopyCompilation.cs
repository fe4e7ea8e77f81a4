namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A compilation that copies the disc in the source drive.
    /// </summary>
    public interface ICopyCompilation : ICompilation
    {
        OpticalDevice SourceDrive { get; set; }
    }
}
