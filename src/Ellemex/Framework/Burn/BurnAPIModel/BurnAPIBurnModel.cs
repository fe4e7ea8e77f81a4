using System;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    public class BurnAPIBurnModel : IBurnModel, IDisposable
    {
        /// <summary>
        /// Construct and initialize everything
        /// </summary>
        public BurnAPIBurnModel()
        {
            OpticalDevicesProvider = new BurnAPIOpticalDevicesProvider();
            ActionFactoryFactory = new BurnAPIActionFactoryFactory();
            // The image recorder is created once here and shared by every compilation the factory
            // makes, so a virtual disc can be mounted before burning.
            CompilationFactory = new BurnAPICompilationFactory(OpticalDevicesProvider.CreateImageRecorder(null));
        }

        /// <summary>
        /// Same for all burn models, know about existing devices and creates new recorders
        /// </summary>
        public OpticalDevicesProvider OpticalDevicesProvider { get; private set; }

        /// <summary>
        /// BurnAPI model returns the BurnAPIFactory, that knows how to construct BurnAPIProcesses
        /// </summary>
        public IActionFactoryFactory ActionFactoryFactory { get; private set; }

        /// <summary>
        /// Compilations are model specific and this factory returns model specific Compilations.
        /// </summary>
        public ICompilationFactory CompilationFactory { get; private set; }

        #region IDisposable Member

        private bool bDisposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!bDisposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();
                bDisposed = true;
            }
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {
            // Only the device provider is disposed; the factories hold no resources of their own.
            OpticalDevicesProvider.Dispose();
        }

        #endregion
    }
}
