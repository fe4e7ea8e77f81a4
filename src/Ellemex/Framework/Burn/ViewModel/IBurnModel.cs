using System;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// A burn model: its drives, the actions it offers and the compilations it makes.
    /// </summary>
    public interface IBurnModel : IDisposable
    {
        OpticalDevicesProvider OpticalDevicesProvider { get; }
        IActionFactoryFactory ActionFactoryFactory { get; }
        ICompilationFactory CompilationFactory { get; }
    }
}
