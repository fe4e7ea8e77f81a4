namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A compilation of files and folders.
    /// </summary>
    public interface IDataCompilation : ICompilation
    {
        /// <summary>True when the burn leaves the disc open for another session.</summary>
        bool IsMultiSession { get; set; }
    }
}
