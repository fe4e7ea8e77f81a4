/*
 * Mounts an image compilation as a virtual disc in the image recorder. MountImage resets the
 * recognition status and starts a background worker, which reads the media type, layout, tracks,
 * CD-Text and size from the compilation into a DiscInfos. When the worker completes, that data
 * becomes a Disc, which is set as the current disc in the drive, and the recognition status is
 * updated. Only the worker held in _updateVirtualDiscThread may publish its result, so a newer
 * mount or a dispose causes older reads to be dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    public class BurnAPIImageRecorder : ImageRecorder
    {
        #region ImageRecorder Member

        /// <summary>
        /// Throws InvalidCastException when the compilation is not an ImageCompilation, null
        /// included; otherwise it returns at once and the disc appears later through
        /// UpdateVirtualDiscCompleted.
        /// </summary>
        public override void MountImage(ICompilation imageCompilation)
        {
            var imageComp = imageCompilation as ImageCompilation;

            if (imageComp == null)
            {
                throw new InvalidCastException("The given compilation is not a BurnAPI ImageCompilation!");
            }

            // A new worker is made on each call, so IsBusy is always false here and the image is
            // always read; a worker made by an earlier call is cancelled and disposed, and its
            // result is ignored.
            if (_updateVirtualDiscThread != null)
            {
                _updateVirtualDiscThread.CancelAsync();
                _updateVirtualDiscThread.Dispose();
            }
            _updateVirtualDiscThread = new BackgroundWorker();
            _updateVirtualDiscThread.WorkerSupportsCancellation = true;
            _updateVirtualDiscThread.WorkerReportsProgress = false;
            _updateVirtualDiscThread.DoWork += UpdateVirtualDisc;
            _updateVirtualDiscThread.RunWorkerCompleted += UpdateVirtualDiscCompleted;

            // Reset before the read starts, so observers see recognition as pending until the
            // completion handler sets NoDiscInDrive, DiscRecognized or Error.
            DiscRecognitionStatus = DiscRecognitionStatus.Undefined;

            if (!_updateVirtualDiscThread.IsBusy)
            {
                // The compilation travels as the worker argument and is read on the worker thread.
                _updateVirtualDiscThread.RunWorkerAsync(imageCompilation);
            }
            else
            {
                _updateVirtualDiscThread.CancelAsync();
            }
        }
        #endregion



        #region BurnAPI background thread, dont know why, but we have to do this in background, else this REALLY slows down the application

        /// <summary>
        /// Holds only the worker of the latest mount; the completion handler compares its sender
        /// against this field.
        /// </summary>
        private BackgroundWorker _updateVirtualDiscThread;

        /// <summary>
        /// Runs on the worker thread and checks for cancellation once, before reading, so a cancel
        /// that arrives during the read does not stop it; the DiscInfos read is wrapped in an
        /// UpdateDiscInfoResults as the worker result.
        /// </summary>
        private void UpdateVirtualDisc(object sender, DoWorkEventArgs eventArgs)
        {
            var worker = sender as BackgroundWorker;
            var imageComp = eventArgs.Argument as ImageCompilation;
            if (worker.CancellationPending)
            {
                eventArgs.Cancel = true;
                eventArgs.Result = null;
                return;
            }
            Disc.DiscInfos virtualDiscInfos = GetVirtualDiscInfos(imageComp);
            var results = new BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults();
            results.DiscInfos = virtualDiscInfos;
            eventArgs.Result = results;
        }

        private void UpdateVirtualDiscCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only the latest mount's read may set the disc.
            if (sender != _updateVirtualDiscThread)
            {
                return;
            }
            // Cancelled and failed reads both set the status to Error and leave the previous
            // CurrentDiscInDrive in place.
            if (e.Cancelled)
            {
                DiscRecognitionStatus = DiscRecognitionStatus.Error;
                Logger.Warn("BurnAPIImageRecorder.UpdateVirtualDiscCompleted", "UpdateVirtualDiscCompleted was canceled!");
            }
            else if (e.Error != null)
            {
                DiscRecognitionStatus = DiscRecognitionStatus.Error;
                Logger.Error("BurnAPIImageRecorder.UpdateVirtualDiscCompleted", "UpdateVirtualDiscCompleted Error:" + e.Error.Message);
            }
            else
            {
                // Turns the read data into a Disc; an image whose media type is NoMedia still
                // replaces the current disc but reports NoDiscInDrive.
                var result = e.Result as BurnAPIOpticalDevicesProvider.UpdateDiscInfoResults;
                Disc virtualDisc = CreateVirtualDisc(result.DiscInfos);
                if (virtualDisc != null)
                {
                    CurrentDiscInDrive = virtualDisc;
                }

                if (virtualDisc.CurrentMediaType == MediaType.NoMedia)
                {
                    DiscRecognitionStatus = DiscRecognitionStatus.NoDiscInDrive;
                }
                else
                {
                    DiscRecognitionStatus = DiscRecognitionStatus.DiscRecognized;
                }
            }

            Logger.Debug("BurnAPIOpticalDevicesProvider", "UpdateDiscInfosCompleted done!");
        }

        /// <summary>
        /// Only CD-type media, the single CD types or the CD family, with one or two sessions can
        /// count as audio; anything else returns false without reading tracks.
        /// </summary>
        private static bool IsAudioCD(ImageCompilation imageComp, Disc.DiscInfos virtualDiscInfos)
        {
            // Reads the track layout itself, apart from GetVirtualDiscInfos, and relies on
            // discLayout already holding the session and track counts.
            bool result = false;

            // fails when !(MediaType = CD && (numSession = 1 || 2))
            if ((virtualDiscInfos.currentMediaType == MediaType.CDROM
                || virtualDiscInfos.currentMediaType == MediaType.CDR
                || virtualDiscInfos.currentMediaType == MediaType.CDRW
                || virtualDiscInfos.currentMediaType == MediaType.CD) &&
                (virtualDiscInfos.discLayout.numSessions == 1
                || virtualDiscInfos.discLayout.numSessions == 2))
            {
                // For each track of session 1, an Audio track sets bDataTrack and any other type
                // raises videoTrackCounter, with isMixedMode set when that track is track 0; for
                // each track of session 2, secondSessionCounter counts it and a DataMode1 or
                // DataMode2 track sets bAudioTrack. Tracks in other sessions are ignored.
                bool bDataTrack = false;
                int videoTrackCounter = 0;
                bool bAudioTrack = false;
                bool isMixedMode = false;
                uint secondSessionCounter = 0;

                // Determine CD Type
                for (int i = 0; i < virtualDiscInfos.discLayout.numTracks; i++)
                {
                    int session;
                    int length;
                    int startLBA;
                    int userIndex;
                    TrackType trackType;
                    imageComp.GetTrackLayout(i, out session, out length, out startLBA, out userIndex, out trackType);

                    if (session == 1)
                    {
                        // first session
                        if (trackType == TrackType.Audio)
                        {
                            bDataTrack = true;
                        }
                        else
                        {
                            videoTrackCounter++;
                            if (i == 0)
                            {
                                isMixedMode = true;
                            }
                        }
                    }
                    else if (session == 2)//second session
                    {
                        secondSessionCounter++;
                        if (trackType == TrackType.DataMode1 || trackType == TrackType.DataMode2)
                        {
                            bAudioTrack = true;
                        }
                    }
                }

                // One session counts when an audio track exists and there is either no other track
                // or one other track at index 0. Example: Data, Audio, Audio gives a counter of 1
                // with isMixedMode, so true; Audio, Data gives 1 without it, so false.
                if ((virtualDiscInfos.discLayout.numSessions == 1))
                {
                    if ((bDataTrack) && (videoTrackCounter == 0)
                        || ((bDataTrack) && (videoTrackCounter == 1) && isMixedMode))
                    {
                        result = true;
                    }
                }
                else if ((virtualDiscInfos.discLayout.numSessions == 2))
                {
                    // Two sessions count only when session 1 has an audio track and session 2
                    // holds exactly one track, of a data mode.
                    if ((bDataTrack) && (bAudioTrack) && (secondSessionCounter == 1))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the DiscInfos on the worker thread; fields the image cannot supply get fixed
        /// defaults: empty speed sets and label, no copy protection and an Undefined disc type.
        /// </summary>
        private static Disc.DiscInfos GetVirtualDiscInfos(ImageCompilation imageComp)
        {
            Disc.DiscInfos virtualDiscInfos = new Disc.DiscInfos();
            virtualDiscInfos.currentReadSpeeds = new HashSet<long>();
            virtualDiscInfos.currentWriteSpeeds = new HashSet<long>();
            virtualDiscInfos.sessionsOnDisc = new List<AbstractSession>();
            virtualDiscInfos.cdTextTrackInfoList = new List<CDTextInformation>();
            virtualDiscInfos.volumeLabel = "";
            virtualDiscInfos.copyProtection = CopyProtectionStatus.NoProtection;
            virtualDiscInfos.currentDiscType = DiscType.Undefined;
            imageComp.GetMediaType(out virtualDiscInfos.currentMediaType);

            // DiscInformation               
            if (imageComp.ShallFinalize)
            {
                // The session is reported closed when the compilation is set to finalize, and open
                // otherwise.
                virtualDiscInfos.sessionStatus = SessionStatus.Closed;
            }
            else
            {
                virtualDiscInfos.sessionStatus = SessionStatus.Open;
            }

            // layout
            int numSessions;
            int numTracks;
            imageComp.GetDiscLayout(out numSessions, out numTracks);

            virtualDiscInfos.discLayout.numSessions = numSessions;
            virtualDiscInfos.discLayout.numTracks = numTracks;

            // Tracks
            int session;
            int length;
            int startLBA;
            int userIndex;
            TrackType trackTyp;
            // Must run after discLayout is filled above, since IsAudioCD reads its session and
            // track counts; the result marks every Track and decides whether CD-Text is read.
            bool bIsAudioCD = IsAudioCD(imageComp, virtualDiscInfos);

            for (int i = 0; i < numTracks; i++)
            {
                imageComp.GetTrackLayout(i, out session, out startLBA, out length, out userIndex, out trackTyp);
                Track track;

                // Session numbers are 1-based. A track whose session exceeds the list's count
                // starts a new session at index session - 1 with position 1, and later tracks of
                // that session take the next position. Example: sessions 1, 1, 2 give session 1
                // tracks at positions 1 and 2, and session 2 a track at position 1.
                if (virtualDiscInfos.sessionsOnDisc.Count < session)
                {
                    var s = new Session(session);
                    track = new Track(startLBA, length, userIndex, trackTyp, 1, bIsAudioCD);
                    s.Tracks.Add(track);
                    virtualDiscInfos.sessionsOnDisc.Insert(session - 1, s);
                }
                else
                {
                    int positionOnDisc = virtualDiscInfos.sessionsOnDisc[session - 1].Tracks.Count + 1;
                    track = new Track(startLBA, length, userIndex, trackTyp, positionOnDisc, bIsAudioCD);
                    virtualDiscInfos.sessionsOnDisc[session - 1].Tracks.Add(track);
                }

                if (bIsAudioCD)
                {
                    // Per-track CD-Text is added in track order, one entry per track, only for
                    // audio CDs.
                    virtualDiscInfos.cdTextTrackInfoList.Add(imageComp.GetCDTextTrackInformation(i));
                }
            }


            // Every session gets an empty volume name and a file system entry of Undefined type
            // with ISO9660 Level2, no UDF partition and UDF revision 1.50.
            foreach (Session s in virtualDiscInfos.sessionsOnDisc)
            {
                FSInfo fsInfo = new FSInfo();
                s._VolumeName = "";
                fsInfo.FSType = FSType.Undefined;
                fsInfo.ISO9660Mode = ISO9660Mode.Level2;
                fsInfo.UDFPartitionType = UDFPartitionType.None;
                fsInfo.UDFRevisionNumber = UDFRevisionNumber.Revision1_50;
                s._FileSystemInfo = fsInfo;
            }

            // CDText informations
            if (bIsAudioCD)
            {
                // For images that are not audio CDs, cdTextDiscInfo keeps its default value.
                virtualDiscInfos.cdTextDiscInfo = imageComp.GetCDTextDiscInformation();
            }

            //Size
            int size;
            imageComp.GetSize(out size);
            // An image has no fixed capacity: total is -1, used is the image size and free is 0.
            virtualDiscInfos.totalDiscCapacity = -1;
            virtualDiscInfos.usedDiscCapacity = size;
            virtualDiscInfos.freeDiscCapacity = 0;
            return virtualDiscInfos;
        }

        /// <summary>
        /// Copies the DiscInfos into a new Disc; the logical speed sets start empty, Sessions and
        /// CDTextTrackInformation wrap the lists built in GetVirtualDiscInfos, and capacity comes
        /// only from the used size.
        /// </summary>
        private static Disc CreateVirtualDisc(Disc.DiscInfos virtualDiscInfos)
        {
            //DiscInfos
            var virtualDisc = new Disc();
            virtualDisc.VolumeLabel = virtualDiscInfos.volumeLabel;
            virtualDisc.CopyProtection = virtualDiscInfos.copyProtection;
            virtualDisc.CurrentDiscType = virtualDiscInfos.currentDiscType;
            virtualDisc.CurrentMediaType = virtualDiscInfos.currentMediaType;
            virtualDisc.SessionStatus = virtualDiscInfos.sessionStatus;

            virtualDisc.CurrentReadSpeeds = virtualDiscInfos.currentReadSpeeds;
            virtualDisc.CurrentWriteSpeeds = virtualDiscInfos.currentWriteSpeeds;
            virtualDisc.LogicalReadSpeeds = new HashSet<float>();
            virtualDisc.LogicalWriteSpeeds = new HashSet<float>();

            //DiscLayout
            virtualDisc.DiscLayout = virtualDiscInfos.discLayout;

            // etc.
            virtualDisc.Sessions = new System.Collections.ObjectModel.Collection<AbstractSession>(virtualDiscInfos.sessionsOnDisc);
            virtualDisc.CDTextDiscInformation = virtualDiscInfos.cdTextDiscInfo;
            virtualDisc.CDTextTrackInformation = new System.Collections.ObjectModel.Collection<CDTextInformation>(virtualDiscInfos.cdTextTrackInfoList);

            // build the tracks list, we could as well loop through the sessions
            foreach (Session session in virtualDisc.Sessions)
            {
                // Tracks is filled flat in session order, so a track's index there follows its
                // session, then its position.
                foreach (Track track in session.Tracks)
                {
                    virtualDisc.Tracks.Add(track);
                }
            }

            // Capacity Infos
            virtualDisc.SetDiscImageCapacity(virtualDiscInfos.usedDiscCapacity);
            return virtualDisc;
        }
        #endregion

        #region Implementation of IDisposable pattern
        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {
            // Clearing the field also makes any read still running count as stale, since
            // UpdateVirtualDiscCompleted ignores a sender that no longer matches it; no cancel is
            // requested here.
            if (_updateVirtualDiscThread != null)
            {
                _updateVirtualDiscThread.Dispose();
                _updateVirtualDiscThread = null;
            }
        }

        private bool _disposed;

        /// <summary>
        /// Sealed, so subclasses extend cleanup through Dispose(bool); _disposed makes every call
        /// after the first do nothing.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();
                _disposed = true;
            }

        }
        #endregion
    }
}
