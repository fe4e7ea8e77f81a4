using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	internal class Disc : OpticalMedia
	{
		DiscCapacity _capacity;
		LogicalCapacity _logicalCapacity;

		public Disc()
		{
			Tracks = new Collection<Track>();
			// The capacity fields stay null until SetCapacity or SetDiscImageCapacity runs.
			this._capacity.totalCapacity = null;
			this._capacity.usedCapacity = null;
			this._capacity.freeCapacity = null;
		}

		internal void SetCapacity(long total, long used, long free,long inUseOsInfo)
		{
			bool isRW = false;
			// This flag is set for all CD types, including CD-ROM, and is passed on as the first
			// PositionOnDisc argument.
			if (this.CurrentMediaType == MediaType.CD_R || this.CurrentMediaType == MediaType.CD_RW || this.CurrentMediaType == MediaType.CD_ROM)
			{
				isRW = true;
			}
			//  calc the available capacity for BD-IS-data-session
			if (this.CurrentDiscType == DiscType.Appendable || this.CurrentDiscType == DiscType.Blank || this.CurrentDiscType == DiscType.Erasable)
			{
				this._capacity.blankDataDiscCapacity = new PositionOnDisc(
					false			// isAudioData
					, false			// isSizeDependentOnFileSystem
				)
				{ Sectors = total };
			}
			else
			{
				this._capacity.blankDataDiscCapacity = new PositionOnDisc(false, false) { Sectors = 0 };
			}
			//  calc the available capacity for audio-session
			if (this.CurrentMediaType == MediaType.CD_R || this.CurrentMediaType == MediaType.CD_RW)
			{
				if (this.CurrentDiscType == DiscType.Appendable || this.CurrentDiscType == DiscType.Blank || this.CurrentDiscType == DiscType.Erasable)
				{
					this._capacity.blankAudioDiscCapacity = new PositionOnDisc(true, true) { Sectors = total };
				}
				else
				{
					this._capacity.blankAudioDiscCapacity = new PositionOnDisc(true, true) { Sectors = 0 };
				}
			}
			else
			{
				this._capacity.blankAudioDiscCapacity = new PositionOnDisc(true, true) { Sectors = 0 };
			}

			if (this.LogicalFormatType == LogicalFormatType.EnhancedCD)
			{
				// This needs at least one session; with none, indexing Sessions[0] throws.
				long sectorSize = Sessions[0].SizeInByte;
				this._capacity.totalCapacity = new PositionOnDisc(isRW, sectorSize, false/* SectorsAreFrames */) { Sectors = total }; // frames
				this._capacity.usedCapacity = new PositionOnDisc(isRW, sectorSize, false) { Sectors = used }; // frames
				// Only free capacity sets the third argument to true, unlike total and used.
				this._capacity.freeCapacity = new PositionOnDisc(isRW, sectorSize, true) { Sectors = free }; // frames
			}
			else if (this.LogicalFormatType == LogicalFormatType.CDExtra || this.LogicalFormatType == LogicalFormatType.CDMixedMode)
			{
				this._capacity.totalCapacity = new PositionOnDisc(isRW,  true/*isSizeDependentOnFilesystem*/) { Sectors = total }; // sectors
				this._capacity.usedCapacity = new PositionOnDisc(isRW, true) { Sectors = used }; // sectors
				this._capacity.freeCapacity = new PositionOnDisc(isRW, true) { Sectors = free }; // sectors
			}
			else
			{
				this._capacity.totalCapacity = new PositionOnDisc(isRW, false) { Sectors = total }; // sectors
				this._capacity.usedCapacity = new PositionOnDisc(isRW, false) { Sectors = used }; // sectors
				this._capacity.freeCapacity = new PositionOnDisc(isRW, false) { Sectors = free }; // sectors
			}

			long usedCapacityAsSum = 0;
			long totalUsedCapacityAsSum = 0;
			// The sum covers all tracks on the disc. If Tracks was replaced with null, this loop
			// throws.
			foreach (Track track in this.Tracks)
			{
				usedCapacityAsSum += track.OverallLength.Sectors;
				totalUsedCapacityAsSum += track.OverallLength.Bytes;
			}
			this._logicalCapacity.usedCapacityAsSum = new PositionOnDisc(isRW) { Sectors = usedCapacityAsSum, Bytes = totalUsedCapacityAsSum };
			// The OS figure is in bytes and is turned into 2048-byte sectors; for example, 4096000
			// bytes gives 2000 sectors. Integer division drops any partial sector.
			this._logicalCapacity.usedCapacityFromOS = new PositionOnDisc(isRW) { Sectors = inUseOsInfo / 2048, Bytes = inUseOsInfo };
		}
		/// <summary>
		/// Sets the capacity for the disc image
		/// </summary>
		internal void SetDiscImageCapacity(long used)
		{
			bool isRW = false;

			if (this.LogicalFormatType == LogicalFormatType.EnhancedCD)
			{
				isRW = true;
				long sectorSize = Sessions[0].SizeInByte;
				// For an image, total is -1 and free is 0, since there is no physical disc to
				// size.
				this._capacity.totalCapacity = new PositionOnDisc(true, sectorSize, false/* SectorsAreFrames */) { Sectors = -1 }; // frames. -1 justchecks for cd phrases no limit.
				this._capacity.usedCapacity = new PositionOnDisc(true, sectorSize, false) { Sectors = used }; // frames
				this._capacity.freeCapacity = new PositionOnDisc(true, sectorSize, true) { Sectors = 0 }; // frames
			}
			else if (this.LogicalFormatType == LogicalFormatType.CDExtra || this.LogicalFormatType == LogicalFormatType.CDMixedMode)
			{
				isRW = true;
				this._capacity.totalCapacity = new PositionOnDisc(true,  true/*isSizeDependentOnFilesystem*/) { Sectors = -1 }; // sectors
				this._capacity.usedCapacity = new PositionOnDisc(true, true) { Sectors = used }; // sectors
				this._capacity.freeCapacity = new PositionOnDisc(true, true) { Sectors = 0 }; // sectors
			}
			else
			{
				isRW = false;
				this._capacity.totalCapacity = new PositionOnDisc(false, false) { Sectors = -1 }; // sectors
				this._capacity.usedCapacity = new PositionOnDisc(false, false) { Sectors = used }; // sectors
				this._capacity.freeCapacity = new PositionOnDisc(false, false) { Sectors = 0 }; // sectors
			}

			long usedCapacityAsSum = 0;
			long totalUsedCapacityAsSum = 0;
			foreach (Track track in this.Tracks)
			{
				usedCapacityAsSum += track.OverallLength.Sectors;
				totalUsedCapacityAsSum += track.OverallLength.Bytes;
			}
			this._logicalCapacity.usedCapacityAsSum = new PositionOnDisc(isRW) { Sectors = usedCapacityAsSum, Bytes = totalUsedCapacityAsSum };
			// There is no OS information for an image, so sectors are marked -1.
			this._logicalCapacity.usedCapacityFromOS = new PositionOnDisc(isRW) { Sectors = -1 };
		}
		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.Capacity
		/// </summary>
		public DiscCapacity Capacity
		{
			get
			{
				return this._capacity;
			}
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.LogicalCapacity
		/// </summary>
		public LogicalCapacity LogicalCapacity
		{
			get
			{
				return this._logicalCapacity;
			}
		}

		/// <summary>
		/// Analyze the logical format type of a disc that contains one session.
		/// </summary>
		/// <returns>the logical format type</returns>
		LogicalFormatType AnalyzeSingleSessionDiscs()
		{
			int dataTrackCount = 0;
			int audioTrackCount = 0;
			int countTracks = 0;
			bool audioInFirstSession = false;
			LogicalFormatType mixedMaked = LogicalFormatType.Mixed;

			if (this.Sessions.Count == 0)
			{
				// With no sessions the result falls back to Mixed.
				return mixedMaked;  
			}

			foreach (Track track in this.Sessions[0].Tracks)
			{
				countTracks++;
				if (track.Type == TrackType.Mode1)
				{
					dataTrackCount++;
				}
				else if (track.Type == TrackType.Audio || track.Type == TrackType.PreGap_Audio)
				{
					audioTrackCount++;
					if (countTracks == 1)
					{
						// Set only when the very first track of the session is audio.
						audioInFirstSession = true;
					}
				}
			}
			if (dataTrackCount == 0 && audioTrackCount > 0)
			{
				// pure audio
				mixedMaked = LogicalFormatType.PureAudio;
			}
			else if (audioTrackCount == 0 && dataTrackCount > 0)
			{
				// pure data disc
				if (this.CurrentMediaType == MediaType.CD_R || this.CurrentMediaType == MediaType.CD_RW || this.CurrentMediaType == MediaType.CD_ROM || this.CurrentMediaType == MediaType.CD)
				{
					mixedMaked = LogicalFormatType.CDMixedMode;
				}
			}
			else if (audioTrackCount == 1 && audioInFirstSession == true && dataTrackCount > 0)
			{
				// CD Extra
				if (this.CurrentMediaType == MediaType.CD_R || this.CurrentMediaType == MediaType.CD_RW || this.CurrentMediaType == MediaType.CD_ROM || this.CurrentMediaType == MediaType.CD)
				{
					mixedMaked = LogicalFormatType.EnhancedCD;
				}
			}
			return mixedMaked;
		}

		/// <summary>
		/// Checks if a additinal session containing data was added to disc that used to be a cd-extra.
		/// </summary>
		/// <returns>Returns true if the has additionl data session is found, but thinks still are a cd extra</returns>
		bool CheckForCDExtra()
		{
			bool hasAdditionalDataSession = false;
			int dataTrackCount = 0;
			int audioTrackCount = 0;
			// This relies on DiscLayout.numSessions matching Sessions.Count; otherwise Sessions[1]
			// may be out of range.
			if (this.DiscLayout.numSessions == 2)
			{
				// Two sessions, the first one has to contain data tracks only
				foreach (Track track in this.Sessions[0].Tracks)
				{
					if (track.Type == TrackType.Mode1)
					{
						dataTrackCount++;
					}
					else if (track.Type == TrackType.Audio || track.Type == TrackType.PreGap_Audio)
					{
						audioTrackCount++;
					}
				}
				if (audioTrackCount == 0 && dataTrackCount > 0)
				{
					dataTrackCount = 0;
					audioTrackCount = 0;
					foreach (Track track in this.Sessions[1].Tracks)
					{
						if (track.Type == TrackType.Mode1)
						{
							dataTrackCount++;
						}
						else if (track.Type == TrackType.Audio || track.Type == TrackType.PreGap_Audio)
						{
							audioTrackCount++;
						}
					}
					// Check whether it is still a CD extra disc: A second session with one audio track exists
					if (dataTrackCount == 0 && audioTrackCount == 1)
					{
						if (this.CurrentMediaType == MediaType.CD_R || this.CurrentMediaType == MediaType.CD_RW || this.CurrentMediaType == MediaType.CD_ROM || this.CurrentMediaType == MediaType.CD)
						{
							hasAdditionalDataSession = true;
						}
					}
				}
			}
			return hasAdditionalDataSession;
		}

		/// <summary>
		/// Analyze the logical format type of a disc that contains multiple sessions.
		/// </summary>
		/// <returns>the logical format type</returns>
		LogicalFormatType AnalyzeMultiSessionDiscs()
		{
			bool hasDataTrack = false;
			LogicalFormatType mixedMaked = LogicalFormatType.Mixed;
			if (this.CheckForCDExtra())
			{
				// as droped since nod there data track and cd is still pure inherited to be used as cd extra
				mixedMaked = LogicalFormatType.CDExtra;
			}
			else
			{
				foreach (Session session in this.Sessions)
				{
					foreach (Track track in session.Tracks)
					{
						if (track.Type == TrackType.Mode1)
						{
							hasDataTrack = true;
						}
					}
				}
				// A multi-session disc without any Mode1 track is reported as Audio.
				if (!hasDataTrack)
				{
					//pure audio
					mixedMaked = LogicalFormatType.Audio;
				}
				else
				{
					// still mixed
					mixedMaked = LogicalFormatType.Mixed;
				}
			}
			return mixedMaked;
		}
		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.LogicalFormatType
		/// </summary>
		public LogicalFormatType LogicalFormatType
		{
			get
			{
				LogicalFormatType mixedMaked = LogicalFormatType.Mixed;

				// Generic media is checked first, because its state cannot be told.
				if (this.CurrentMediaType == MediaType.Generic)
				{
					// not sure if media is blank or appendable
					return LogicalFormatType.Unless;
				}
				// An SC session status wins over the session count.
				if (this.SessionStatus == SessionStatus.SC)
				{
					return LogicalFormatType.Blank;
				}
				if (this.DiscLayout.numSessions == 1)
				{
					mixedMaked = AnalyzeSingleSessionDiscs();
				}
				else if (this.DiscLayout.numSessions > 1)
				{
					mixedMaked = AnalyzeMultiSessionDiscs();
				}
				else
				{
					// seems the media is somehow not blank to "SessionStatus.SC" but the amount of sessions is "0".
					return LogicalFormatType.Blank;
				}
				return mixedMaked;
			}
		}
		#region Properties
		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.VolumeLabel
		/// </summary>
		public string VolumeLabel
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.SessionStatus
		/// </summary>
		public SessionStatus SessionStatus
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CurrentDiscType
		/// </summary>
		public DiscType CurrentDiscType
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CurrentMediaType
		/// </summary>
		public MediaType CurrentMediaType
		{
			get;
			internal set;
		}
		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CopyProtection
		/// </summary>
		public CopyProtectionStatus CopyProtection
		{
			get;
			internal set;
		}

		/// <summary>
		/// [deprecated] @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CurrentReadSpeeds
		/// </summary>
		public HashSet<long> CurrentReadSpeeds
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.LogicalReadSpeeds
		/// </summary>
		public HashSet<float> LogicalReadSpeeds
		{
			get;
			internal set;
		}

		/// <summary>
		/// [deprecated] @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CurrentWriteSpeeds
		/// </summary>
		public HashSet<long> CurrentWriteSpeeds
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.LogicalWriteSpeeds
		/// </summary>
		public HashSet<float> LogicalWriteSpeeds
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.DiscLayout
		/// </summary>
		public DiscLayout DiscLayout
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.Sessions
		/// </summary>
		public Collection<AbstractSession> Sessions
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.Tracks
		/// </summary>
		public Collection<Track> Tracks
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CDTextDiscInformation
		/// </summary>
		public CDTextInformation CDTextDiscInformation
		{
			get;
			internal set;
		}

		/// <summary>
		/// @copydoc Ellemex.Framework.Burn.ViewModel.OpticalMedia.CDTextTrackInformation
		/// </summary>
		public Collection<CDTextInformation> CDTextTrackInformation
		{
			get;
			internal set;
		}

		/// <summary>
		/// indicates if the media in the tray is eraseable 
		/// </summary>
		public bool IsEraseable
		{
			get
			{
				// Only the Erasable disc type counts; Appendable rewritable discs return false.
				return this.CurrentDiscType == DiscType.Erasable;
			}
		}
		#endregion
		/// <summary>
		/// should be used as struct for function calls in combination with optical device scanner
		/// </summary>
		internal struct DiscInfos
		{
			public string volumeLabel;
			public DiscType currentDiscType;
			public MediaType currentMediaType;
			public SessionStatus sessionStatus;
			public CopyProtectionStatus copyProtection;
			public HashSet<long> currentReadSpeeds;
			public HashSet<long> currentWriteSpeeds;
			public long totalDiscCapacity;
			public long usedDiscCapacity;
			public long freeDiscCapacity;
			public DiscLayout discLayout;
			public List<AbstractSession> sessionsOnDisc;
			public CDTextInformation cdTextDiscInfo;
			public List<CDTextInformation> cdTextTrackInfoList;
			public OpticalDevice affectedDrive;
			public OpticalDevice.MediaChangeMode changeMode;
		}
	}
}
