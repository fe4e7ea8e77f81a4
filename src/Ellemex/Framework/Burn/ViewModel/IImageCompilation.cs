namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A compilation that burns an image file.
    /// </summary>
    public interface IImageCompilation : ICompilation
    {
        string ImageFileName { get; set; }
    }
}
