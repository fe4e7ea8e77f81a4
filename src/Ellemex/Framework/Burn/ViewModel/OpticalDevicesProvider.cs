using System;
using System.Collections.ObjectModel;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// The list of drives, kept up to date as drives and discs come and go.
    /// </summary>
    public abstract class OpticalDevicesProvider : ObservableCollection<OpticalDevice>, IDisposable
    {
        /// <summary>
        /// Creates an image recorder with the given image compilation mounted, or with nothing
        /// mounted for null.
        /// </summary>
        public abstract OpticalDevice CreateImageRecorder(ICompilation imageComp);

        /// <summary>
        /// Reads the list of drives anew.
        /// </summary>
        public abstract void ForceUpdateDeviceInfos();

        public abstract void Dispose();
    }
}
