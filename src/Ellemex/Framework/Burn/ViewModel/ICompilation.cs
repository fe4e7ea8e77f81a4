using System.Collections.Generic;

namespace Ellemex.Framework.Burn.ViewModel
{
    /// <summary>
    /// What a burn writes, and how.
    /// </summary>
    public interface ICompilation
    {
        /// <summary>The media this compilation can be burned to.</summary>
        HashSet<MediaType> SupportedMediaTypes { get; }

        /// <summary>True when the compilation can be burned in the given context.</summary>
        bool CanBurn(BurnContext context);

        /// <summary>Size of the compilation in sectors.</summary>
        void GetSize(out int size);

        bool ShallFinalize { get; set; }
        bool ShallSimulate { get; set; }
        bool ShallVerify { get; set; }
    }
}
