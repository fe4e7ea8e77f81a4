using System;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// IBurnModel for tests, built from the BurnAPI provider and factories. Only the optical
    /// devices provider is disposed.
    /// </summary>
    class UnitTestBurnModel : IBurnModel
    {
        public UnitTestBurnModel()
        {
            OpticalDevicesProvider = new BurnAPIOpticalDevicesProvider(new object());
            ActionFactoryFactory = new BurnAPIActionFactoryFactory();
            CompilationFactory = new BurnAPICompilationFactory(null);
        }

        public Ellemex.Framework.Burn.ViewModel.OpticalDevicesProvider OpticalDevicesProvider
        {
            get;
            private set;
        }

        public Ellemex.Framework.Burn.ViewModel.IActionFactoryFactory ActionFactoryFactory
        {
            get;
            private set;
        }

        public Ellemex.Framework.Burn.ViewModel.ICompilationFactory CompilationFactory
        {
            get;
            private set;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members

        #region Dispose Pattern Implementation

        /// <summary>
        /// Disposes of the managed and unmanaged resources used.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops, so the devices provider is
            // disposed at most once.
            if (!bDisposed)
            {
                // Dispose(bool) is private and only called from Dispose() with true, and the class
                // has no finalizer, so this branch always runs.
                if (disposing)
                {
                    //Release all the references to disposable members here
                    ReleaseManagedResources();
                }

                //Release all the references to unmanaged resources here
                ReleaseUnmanagedResources();

                bDisposed = true;
            }
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {
            // The constructor always sets this and the setter is private, so it cannot be null
            // here.
            this.OpticalDevicesProvider.Dispose();

        }
        private bool bDisposed;

        #endregion
    }
}
