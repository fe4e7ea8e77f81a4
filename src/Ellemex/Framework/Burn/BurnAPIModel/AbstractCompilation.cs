using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// Base of the BurnAPI compilations: wraps the engine's compilation, which holds the content,
	/// its layout and the finalize flag, and burns it.
	/// </summary>
	public abstract class AbstractCompilation : ICompilation, INotifyPropertyChanged, IDisposable
	{
		bool _shallSimulate;
		bool _shallVerify;
		bool _disposed;

		protected AbstractCompilation(BurnAPILib.ICompilation physicalCompilation)
		{
			PhysicalCompilation = physicalCompilation;
		}

		#region properties
		/// <summary>
		/// The engine's compilation.
		/// </summary>
		internal BurnAPILib.ICompilation PhysicalCompilation
		{
			get;
			private set;
		}

		/// <summary>
		/// @copydoc ICompilation.SupportedMediaTypes
		/// </summary>
		public abstract HashSet<MediaType> SupportedMediaTypes
		{
			get;
		}

		/// <summary>
		/// Kept by the engine, which closes the disc after the burn when it is set.
		/// </summary>
		public bool ShallFinalize
		{
			get
			{
				return this.PhysicalCompilation.GetFinalizeDisc();
			}
			set
			{
				this.PhysicalCompilation.SetFinalizeDisc(value);
				this.ReportPropertyChanged("ShallFinalize");
			}
		}

		/// <summary>
		/// A simulated burn runs without writing.
		/// </summary>
		public bool ShallSimulate
		{
			get
			{
				return this._shallSimulate;
			}
			set
			{
				this._shallSimulate = value;
				this.ReportPropertyChanged("ShallSimulate");
			}
		}

		/// <summary>
		/// A verified burn reads the written disc back.
		/// </summary>
		public bool ShallVerify
		{
			get
			{
				return this._shallVerify;
			}
			set
			{
				this._shallVerify = value;
				this.ReportPropertyChanged("ShallVerify");
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// @copydoc ICompilation.CanBurn()
		/// </summary>
		public abstract bool CanBurn(BurnContext context);

		/// <summary>
		/// Size of the compilation in sectors, as the engine lays it out.
		/// </summary>
		public void GetSize(out int size)
		{
			size = (int)this.PhysicalCompilation.GetSize();
		}

		public void GetDiscLayout(out int numSessions, out int numTracks)
		{
			uint sessions;
			uint tracks;
			this.PhysicalCompilation.GetDiscLayout(out sessions, out tracks);
			numSessions = (int)sessions;
			numTracks = (int)tracks;
		}

		/// <summary>
		/// One track of the layout, by zero-based index, in the engine's order of outputs.
		/// </summary>
		public void GetTrackLayout(int trackIndex, out int sessionIndex, out int startAddress, out int readableLength, out int overallLength, out TrackType trackType)
		{
			uint session;
			uint start;
			uint readable;
			uint overall;
			BurnAPILib.BurnAPITrackType engineTrackType;
			this.PhysicalCompilation.GetTrackLayout((uint)trackIndex, out session, out start, out readable, out overall, out engineTrackType);
			sessionIndex = (int)session;
			startAddress = (int)start;
			readableLength = (int)readable;
			overallLength = (int)overall;
			trackType = (TrackType)engineTrackType;
		}
		#endregion

		#region internal methods
		/// <summary>
		/// Starts the engine's burn and hands its progress to the burn process: to the image
		/// recorder's destination file, or to the drive, writing unless simulating.
		/// </summary>
		internal virtual void BurnCompilation(OpticalDevice device, ref BurnProcess burnProcess)
		{
			if (device.IsImageRecorder)
			{
				burnProcess.BurnEngineProgress = this.PhysicalCompilation.BurnToImage(((ImageRecorder)device).DestinationImageFileName);
			}
			else
			{
				burnProcess.BurnEngineProgress = this.PhysicalCompilation.Burn(((BurnAPIDevice)device).AssosiatedBurnEngineDeviceHandle, !this.ShallSimulate, this.ShallVerify);
			}
		}
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected void ReportPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		#region dispose("pattern")
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the engine's compilation; only a COM object has a wrapper to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing && this.PhysicalCompilation != null && Marshal.IsComObject(this.PhysicalCompilation))
				{
					Marshal.FinalReleaseComObject(this.PhysicalCompilation);
				}
				this.PhysicalCompilation = null;
				_disposed = true;
			}
		}
		#endregion
	}
}
