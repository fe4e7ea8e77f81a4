/*
 * Represents a disc-image compilation backed by a BurnAPI image compilation object that the
 * constructor creates. Setting ImageFileName passes the name to that engine object and, when a
 * temporary image recorder is attached, mounts the image on it. SupportedMediaTypes then derives
 * the allowed target media from the logical format of the disc that recorder reports in its drive.
 * The CD-Text getters and GetMediaType cast the engine object to its image interface and report
 * failures as framework exceptions. GetMediaType also collapses the engine's list of media types
 * into a single framework flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using BurnAPILib;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	public class ImageCompilation : AbstractCompilation, Ellemex.Framework.Burn.ViewModel.IImageCompilation
	{
		/// <summary>
		/// Assigned outside this class; when it is non-null, ImageFileName casts it to
		/// ImageRecorder to mount the image, and SupportedMediaTypes reads the disc it holds.
		/// </summary>
		internal OpticalDevice temporaryImageRecorder;
		/// <summary>
		/// A single set instance is cleared and refilled on every read of SupportedMediaTypes, so a
		/// set returned earlier changes on the next read.
		/// </summary>
		HashSet<MediaType> _supportedMediaTypes = new HashSet<MediaType>();
		string _imageFileName;
		internal ImageCompilation()
			: base(new BurnAPILib.ImageCompilation())
		{
		}

		/// <summary>Gets the list of supported media types.</summary>
		public override HashSet<MediaType> SupportedMediaTypes
		{
			get
			{
				this._supportedMediaTypes.Clear();
				// With no recorder or no disc in it, the result is an empty set.
				if (temporaryImageRecorder == null)
				{
					return this._supportedMediaTypes;
				}
				var optMedia = temporaryImageRecorder.CurrentDiscInDrive;
				if (optMedia == null)
				{
					return this._supportedMediaTypes;
				}
				// CD Extra and mixed-mode images map to the CD group flag, and audio images keep
				// the exact media type of the mounted disc. Every other format, including Mixed
				// and Blank, accepts any media.
				if (optMedia.LogicalFormatType == LogicalFormatType.CDExtra || optMedia.LogicalFormatType == LogicalFormatType.CDMixedMode)
				{
					this._supportedMediaTypes.Add(MediaType.CD);
				}
				else if (optMedia.LogicalFormatType == LogicalFormatType.Audio)
				{
					this._supportedMediaTypes.Add(optMedia.CurrentMediaType);
				}
				else
				{
					this._supportedMediaTypes.Add(MediaType.AnyMedia);
				}
				return this._supportedMediaTypes;
			}
		}

		/// <summary>
		/// This filename can also be used with BackupRestoreCompilation to restore the disc.
		/// </summary>
		public string ImageFileName
		{
			get
			{
				return this._imageFileName;
			}
			set
			{
				this._imageFileName = value;
				((BurnAPILib.IImageCompilation)this.PhysicalCompilation).SetImageFilename(this._imageFileName);
				
				// Mounting follows the engine call, so the engine compilation already holds the
				// new filename when MountImage receives this compilation.
				if(temporaryImageRecorder != null)
				{
					(this.temporaryImageRecorder as ImageRecorder).MountImage(this);
				}
				
				
				this.ReportPropertyChanged("ImageFileName");
			}
		}

		/// <summary>
		/// @copydoc ICompilation.CanBurn()
		/// </summary>
		public override bool CanBurn(BurnContext context)
		{
			// Only a context and a non-empty filename are checked here; neither the file nor the
			// target media is examined.
			if (context == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(this.ImageFileName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// @copydoc IImageCompilation.GetCDTextDiscInformation()
		/// </summary>
		public CDTextInformation GetCDTextDiscInformation()
		{
			CDTextInformation result = default(CDTextInformation);
			if (this.PhysicalCompilation == null)
			{
				Logger.Error(new object[]
				{
					"ImageCompilation.GetCDTextDiscInformation",
					"No BurnEngine Compilation given!"
				});
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
			// Only the image interface offers the CD-Text calls, so any other engine compilation
			// type is rejected with InvalidCastException rather than returning an empty result.
			if (this.PhysicalCompilation is BurnAPILib.IImageCompilation)
			{
				((BurnAPILib.IImageCompilation)this.PhysicalCompilation).GetCDTextDiscInformation(out result.artist, out result.title);
			}
			else
			{
				throw new InvalidCastException("This is not a BurnAPI ImageCompilation!");
			}
			return result;
		}

		/// <summary>
		/// @copydoc IImageCompilation.GetCDTextTrackInformation()
		/// </summary>
		public CDTextInformation GetCDTextTrackInformation(int trackIndex)
		{
			CDTextInformation result = default(CDTextInformation);
			if (this.PhysicalCompilation == null)
			{
				Logger.Error(new object[]
				{
					"ImageCompilation.GetCDTextTrackInformation",
					"No BurnEngine Compilation given!"
				});
				throw new InvalidOperationException("No BurnEngine Compilation given!");
			}
			if (this.PhysicalCompilation is BurnAPILib.IImageCompilation)
			{
				((BurnAPILib.IImageCompilation)this.PhysicalCompilation).GetCDTextTrackInformation((uint)trackIndex, out result.artist, out result.title);
			}
			else
			{
				throw new InvalidCastException("This is not a BurnAPI ImageCompilation!");
			}
			return result;
		}

		/// <summary>Determines the media type that depicts the content of the image.</summary>
		/// <param name="mediaType">Media type of the image.</param>
		/// <exception cref="T:System.InvalidOperationException">The image was not selected (<see cref="P:BurnAPIModel.AbstractCompilation.ImageFileName" /> property is empty).</exception>
		public void GetMediaType(out MediaType mediaType)
		{
			mediaType = MediaType.Unknown;
			// COM failures from the engine are logged and rethrown as InvalidOperationException.
			// Other exceptions pass through unchanged, such as the InvalidCastException from a
			// non-image compilation.
			try
			{
				BurnAPIMediaType[] burnAPIMediaTypes = ((BurnAPILib.IImageCompilation)this.PhysicalCompilation).GetMediaType();
				mediaType = ImageCompilation.MapToInternalMediaType(burnAPIMediaTypes);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				Logger.Warn(new object[]
				{
					"ImageCompilation.GetMediaType",
					"A call of GetMediaType on the image failed!"
				});
				throw new InvalidOperationException("A call of GetMediaType on the image failed!");
			}
		}
		#region Private methods
		/// <summary>
		/// Mapping the corresponding media from BurnAPI to internal VM mediatype-flags
		/// </summary>
		static MediaType MapToInternalMediaType(BurnAPIMediaType[] burnAPIMediaTypes)
		{
			var mediaType = MediaType.Unknown;
			// An empty list maps straight to DataMedia and skips the Generic check below.
			if (burnAPIMediaTypes.Length == 0)
			{
				return MediaType.DataMedia;
			}
			if (burnAPIMediaTypes.Length == 1)
			{
				// A single entry is cast numerically, so BurnAPI and framework media values must
				// match for single types.
				mediaType = (MediaType)burnAPIMediaTypes[0];
			}
			else
			{
				
				bool isCD = false;
				bool isDVD = false;
				bool isBD = false;
				bool isGeneric = false;
				// Each entry sets one family flag, and anything outside the CD, DVD and BD lists
				// marks the set as generic. For example, {CD_R, CD_RW} gives CD, {CD_R, DVD_P_R}
				// gives Unknown, and any unlisted entry gives AnyMedia whatever else is present.
				foreach (BurnAPIMediaType mediaTypeCombi in burnAPIMediaTypes)
				{
					if ((mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_CD_R) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_CD_RW) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_CD_ROM))
					{
						isCD = true;
						continue;
					}
					if ((mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_ROM) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_P_R) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_P_RW) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_P_R9) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_M_R) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_M_RW) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_M_R9) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_DVD_RAM))
					{
						isDVD = true;
						continue;
					}
					if ((mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_BD_R) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_BD_RE) || (mediaTypeCombi == BurnAPIMediaType.BurnAPI_MT_BD_ROM))
					{
						isBD = true;
						continue;
					}
					isGeneric = true;
				}
				if (isGeneric)
				{
					mediaType = (MediaType.AnyMedia);
					/* set any media type bit combi flag */
				}
				else if (isCD && !isDVD && !isBD)
				{
					mediaType = (MediaType.CD);
					/* bit combi flag for CDs */
				}
				else if (isDVD && !isCD && !isBD)
				{
					mediaType = (MediaType.DVD);
					/* bit combi flag for DVDs */
				}
				else if (isBD && !isCD && !isDVD)
				{
					mediaType = (MediaType.BD);
					/* bit combi flag for BDs */
				}
				else
				{
					mediaType = MediaType.Unknown;
					/* combination of CD with DVD and BD or DVD with BD */
				}
			}
			// This check runs after both branches, so a Generic value produced by the single-entry
			// cast is also reported as Unknown.
			if (mediaType == MediaType.Generic)
			{
				// deprecated, flag was returned by previous driver version
				// this situation could happen on some cd-groups showing DataMedia for flags of CD_R and CD_RW media types
				mediaType = MediaType.Unknown;
			}
			return mediaType;
		}
		#endregion
		#region dispose("pattern")
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion
	}
}
