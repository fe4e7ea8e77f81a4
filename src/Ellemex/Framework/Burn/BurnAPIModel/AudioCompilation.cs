using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// An audio CD over the engine's audio compilation; it fits writable CD media only.
	/// </summary>
	public class AudioCompilation : AbstractCompilation
	{
		internal AudioCompilation()
			: base(new BurnAPILib.AudioCompilation())
		{
		}

		public override HashSet<MediaType> SupportedMediaTypes
		{
			get
			{
				return new HashSet<MediaType> { MediaType.CD_R, MediaType.CD_RW };
			}
		}

		/// <summary>
		/// @copydoc ICompilation.CanBurn()
		/// </summary>
		public override bool CanBurn(BurnContext context)
		{
			return context != null;
		}
	}
}
