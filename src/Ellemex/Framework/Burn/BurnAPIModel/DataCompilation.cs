using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// A compilation of files and folders over the engine's data compilation; it fits any media.
	/// </summary>
	public class DataCompilation : AbstractCompilation, IDataCompilation
	{
		bool _isMultiSession;

		internal DataCompilation()
			: base(new BurnAPILib.DataCompilation())
		{
		}

		public override HashSet<MediaType> SupportedMediaTypes
		{
			get
			{
				return new HashSet<MediaType> { MediaType.AnyMedia };
			}
		}

		/// <summary>
		/// @copydoc IDataCompilation.IsMultiSession
		/// </summary>
		public bool IsMultiSession
		{
			get
			{
				return this._isMultiSession;
			}
			set
			{
				this._isMultiSession = value;
				this.ReportPropertyChanged("IsMultiSession");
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
