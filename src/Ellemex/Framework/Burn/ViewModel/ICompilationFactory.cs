namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// Makes the compilations of a burn model.
    /// </summary>
    public interface ICompilationFactory
    {
        ICompilation CreateImageCompilation();
        ICompilation CreateAudioCompilation();
        ICompilation CreateCopyCompilation();
        IDataCompilation CreateDataCompilation();
    }
}
