using System.Collections.Generic;
using System.IO;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// A copy of the disc in the source drive over the engine's copy compilation. When the source
	/// is also the target, the copy is first burned to the temporary image recorder as
	/// CopyOverImageFileName, then that image is burned through temporaryImageCompilation.
	/// </summary>
	public class CopyCompilation : AbstractCompilation, ICopyCompilation
	{
		OpticalDevice _sourceDrive;
		OpticalDevice _temporaryImageRecorder;

		/// <summary>
		/// The image compilation that burns the temporary image in the second phase of a copy.
		/// </summary>
		internal Ellemex.Framework.Burn.ViewModel.IImageCompilation temporaryImageCompilation;

		internal CopyCompilation()
			: base(new BurnAPILib.CopyCompilation())
		{
			this.CopyOverImageFileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		}

		/// <summary>
		/// The recorder the first phase of a copy burns to; it is given CopyOverImageFileName as
		/// its destination.
		/// </summary>
		internal OpticalDevice temporaryImageRecorder
		{
			get
			{
				return this._temporaryImageRecorder;
			}
			set
			{
				this._temporaryImageRecorder = value;
				var imageRecorder = value as ImageRecorder;
				if (imageRecorder != null)
				{
					imageRecorder.DestinationImageFileName = this.CopyOverImageFileName;
				}
			}
		}

		/// <summary>
		/// The temporary image file of this copy.
		/// </summary>
		public string CopyOverImageFileName
		{
			get;
			private set;
		}

		/// <summary>
		/// The drive that holds the disc to copy; the engine reads from its device.
		/// </summary>
		public OpticalDevice SourceDrive
		{
			get
			{
				return this._sourceDrive;
			}
			set
			{
				this._sourceDrive = value;
				var device = value as BurnAPIDevice;
				((BurnAPILib.ICopyCompilation)this.PhysicalCompilation).SetSourceDrive(device == null ? null : device.AssosiatedBurnEngineDeviceHandle);
				this.ReportPropertyChanged("SourceDrive");
			}
		}

		/// <summary>
		/// The copy fits the writable media types of the source disc's family (CD, DVD or BD, by
		/// the hundreds of its media type); nothing while no disc is read.
		/// </summary>
		public override HashSet<MediaType> SupportedMediaTypes
		{
			get
			{
				var supportedMediaTypes = new HashSet<MediaType>();
				if (this._sourceDrive != null && this._sourceDrive.CurrentDiscInDrive != null)
				{
					switch ((int)this._sourceDrive.CurrentDiscInDrive.CurrentMediaType / 100)
					{
						case 1:
							supportedMediaTypes.UnionWith(new[] { MediaType.CD_R, MediaType.CD_RW });
							break;
						case 2:
							supportedMediaTypes.UnionWith(new[] { MediaType.DiskTypeDvdplus, MediaType.DiskTypeDvdPlusRw, MediaType.DiskTypeDvdplusDl,
								MediaType.DiskTypeDvdminus, MediaType.DiskTypeDvdminusRw, MediaType.DiskTypeDvdminusDl, MediaType.DiskTypeDvdRam });
							break;
						case 3:
							supportedMediaTypes.UnionWith(new[] { MediaType.DiskTypeBdR, MediaType.DiskTypeBdRe });
							break;
					}
				}
				return supportedMediaTypes;
			}
		}

		/// <summary>
		/// @copydoc ICompilation.CanBurn()
		/// </summary>
		public override bool CanBurn(BurnContext context)
		{
			return context != null && this._sourceDrive != null;
		}
	}
}
