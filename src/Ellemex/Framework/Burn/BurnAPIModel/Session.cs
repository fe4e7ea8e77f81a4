/*
 * Holds one session read from a disc: its index, volume name, file-system info and tracks. Each is
 * exposed to AbstractSession through an override that returns a matching public property with an
 * internal setter. SizeInByte is not stored; it is recomputed on every read by summing each
 * track's byte length.
 */
using System.Collections.ObjectModel;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using BurnAPILib;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	internal class Session : AbstractSession
	{
		#region constructor
		/// <summary>
		/// Without an index the session keeps the default index 0.
		/// </summary>
		internal Session()
		{
			_Tracks = new Collection<Track>();
		}

		internal Session(int index)
		{
			_SessionIndex = index;
			_Tracks = new Collection<Track>();
		}
		#endregion
		#region properties
		public override string VolumeName
		{
			get
			{
				return _VolumeName;
			}
		}
		public string _VolumeName
		{
			get;
			internal set;
		}

		public override int SessionIndex
		{
			get
			{
				return this._SessionIndex;
			}
		}
		public int _SessionIndex
		{
			get;
			internal set;
		}

		/// <summary>
		/// Calculated from the sizes of all tracks in this session.
		/// </summary>
		public override long SizeInByte
		{
			get
			{
				long sizeInByte = 0;
				// An empty session yields 0, and tracks of 1000, 2000 and 500 bytes yield 3500.
				if (this.Tracks.Count == 0)
				{
					return 0;
				}
				foreach (Track track in this.Tracks)
				{
					sizeInByte += track.OverallLength.Bytes;
				}
				return sizeInByte;
			}
		}

		/// <summary>
		/// @copydoc AbstractSession.FileSystemInfo
		/// </summary>
		public override FSInfo FileSystemInfo
		{
			get
			{
				return this._FileSystemInfo;
			}
		}
		public FSInfo _FileSystemInfo
		{
			get; internal set;
		}

		/// <summary>
		/// @copydoc AbstractSession.Tracks
		/// </summary>
		public override Collection<Track> Tracks
		{
			get
			{
				return this._Tracks;
			}
		}
		public Collection<Track> _Tracks
		{
			get;
			internal set;
		}
		#endregion
	}
}
