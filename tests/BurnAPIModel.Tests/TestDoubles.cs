/*
 * Test doubles for the BurnAPI model. They cover a burn model with only erase and eject actions, a
 * synchronization context that runs posted work on the waiting thread, and a Rig that ties both to
 * a BurnContext. There are also a builder for laid-out discs, temporary image files, and engine
 * doubles for a drive and its erase. A test sets the Rig's target to a FakeDrive through UseDrive,
 * starts an action, and calls WaitForFinish. That call pumps what the worker posts back until the
 * context raises ActionFinished, while FakeDrive and FakeEraseProgress let the test choose engine
 * results.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Tests
{
    /// <summary>
    /// A burn model with the erase and eject actions and the BurnAPI compilations, without drives.
    /// </summary>
    sealed class TestBurnModel : IBurnModel, IActionFactoryFactory
    {
        /// <summary>
        /// There is no device provider; tests set the context's target device by hand.
        /// </summary>
        public OpticalDevicesProvider OpticalDevicesProvider { get { return null; } }
        public IActionFactoryFactory ActionFactoryFactory { get { return this; } }
        /// <summary>
        /// The compilation factory is given no image recorder.
        /// </summary>
        public ICompilationFactory CompilationFactory { get; } = new BurnAPICompilationFactory(null);

        public IActionFactory CreateActionFactory(BurnContext context)
        {
            // Each context gets its own erase and eject actions bound to it; there is no burn
            // action.
            return new Factory { Erase = new EraseAction(context), Eject = new EjectAction(context) };
        }

        public void Dispose() { }

        sealed class Factory : IActionFactory
        {
            public IAction Burn { get { return null; } }
            public IAction Erase { get; set; }
            public IAction Eject { get; set; }
        }
    }

    /// <summary>
    /// Runs what the workers post back on the thread that waits for them, as a dispatcher does.
    /// </summary>
    sealed class PumpContext : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback d, object state)
        {
            // Posted work only goes into the queue and runs when RunUntil takes it, on the thread
            // calling RunUntil. Send is not overridden, so it runs its callback at once on the
            // calling thread.
            _queue.Add(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            // Returning itself keeps every copy on the same queue. The base class would return a
            // new context that posts work to the thread pool, past the pump.
            return this;
        }

        /// <summary>
        /// Runs queued work until done is set, and returns false once the timeout has passed. done
        /// is checked only between items, so if it is set without anything being posted, that is
        /// seen when the wait in TryTake runs out.
        /// </summary>
        public bool RunUntil(ManualResetEventSlim done, TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            Action work;
            while (!done.IsSet)
            {
                // The timeout covers the whole wait, so each take waits only for what is left of
                // it.
                TimeSpan left = timeout - clock.Elapsed;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                if (_queue.TryTake(out work, left))
                {
                    work();
                }
            }
            return true;
        }
    }

    /// <summary>
    /// A burn context on the test model whose workers report back through a PumpContext.
    /// </summary>
    sealed class Rig : IDisposable
    {
        /// <summary>
        /// Captured so that Dispose can put it back. SetSynchronizationContext affects only the
        /// current thread, so the Rig must be disposed on the thread that built it.
        /// </summary>
        readonly SynchronizationContext _previous = SynchronizationContext.Current;
        readonly PumpContext _pump = new PumpContext();

        public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
        public readonly BurnContext Context = new BurnContext(new TestBurnModel());

        public Rig()
        {
            SynchronizationContext.SetSynchronizationContext(_pump);
            // WaitForFinish pumps until this handler sets Finished. Tests that read Finished
            // without waiting rely on the event having been raised inside Start.
            Context.ActionFinished += (sender, e) => Finished.Set();
        }

        public IAction Erase { get { return Context.Actions.Erase; } }
        public IAction Eject { get { return Context.Actions.Eject; } }

        /// <summary>
        /// Targets a drive that holds a disc of the given type or none, over an engine double.
        /// </summary>
        public FakeDrive UseDrive(DiscType? discType)
        {
            var drive = new FakeDrive();
            var device = new BurnAPIDevice { AssosiatedBurnEngineDeviceHandle = drive };
            if (discType.HasValue)
            {
                // The media is always CD_RW and only the disc type varies; a null type leaves the
                // drive empty.
                device.CurrentDiscInDrive = new Disc { CurrentDiscType = discType.Value, CurrentMediaType = MediaType.CD_RW };
            }
            Context.TargetDevice = device;
            return drive;
        }

        public void WaitForFinish()
        {
            // Ten seconds bounds each wait, so a hanging action fails the test with
            // TimeoutException instead of blocking it.
            if (!_pump.RunUntil(Finished, TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException("The action did not finish.");
            }
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(_previous);
        }
    }

    /// <summary>
    /// Discs laid out as "A,M;A": sessions split by ';', tracks by ',', A audio and M Mode 1, each
    /// track 10 sectors long.
    /// </summary>
    static class Discs
    {
        public static Disc Make(MediaType media, DiscType type, SessionStatus status, string layout)
        {
            var disc = new Disc
            {
                CurrentMediaType = media,
                CurrentDiscType = type,
                SessionStatus = status,
                Sessions = new Collection<AbstractSession>()
            };
            // An empty layout gives no sessions. Splitting "" would instead give one session with
            // a single track, which is Mode1 because it is not "A".
            string[] sessions = layout.Length == 0 ? new string[0] : layout.Split(';');
            for (int i = 0; i < sessions.Length; i++)
            {
                var session = new Session(i + 1);
                foreach (string kind in sessions[i].Split(','))
                {
                    // Any kind but "A" is Mode1. Track numbers restart at 1 in each session, and
                    // each track also goes into the disc's flat track list.
                    var track = new Track(0, 10, 10, kind == "A" ? TrackType.Audio : TrackType.Mode1, session.Tracks.Count + 1, false);
                    session.Tracks.Add(track);
                    disc.Tracks.Add(track);
                }
                disc.Sessions.Add(session);
            }
            // The counts match what was built; "A,M;A" gives 2 sessions and 3 tracks.
            disc.DiscLayout = new DiscLayout { numSessions = sessions.Length, numTracks = disc.Tracks.Count };
            return disc;
        }
    }

    /// <summary>
    /// An image file of the given length in the temporary folder, deleted on Dispose.
    /// </summary>
    sealed class TempImage : IDisposable
    {
        /// <summary>
        /// GetTempFileName creates an empty file, so the constructor opens the file rather than
        /// creating it.
        /// </summary>
        public readonly string Path = System.IO.Path.GetTempFileName();

        public TempImage(long length)
        {
            using (var file = new FileStream(Path, FileMode.Open, FileAccess.Write))
            {
                // The image compilation engine sizes its layout from this length alone.
                file.SetLength(length);
            }
        }

        public void Dispose()
        {
            // Run by the using blocks, so the file is removed even when an assertion inside fails.
            File.Delete(Path);
        }
    }

    /// <summary>
    /// The engine's drive: the tray and the erase do what the test sets; nothing else is used.
    /// </summary>
    sealed class FakeDrive : IOpticalDevice
    {
        public BurnAPILib_BurnError TrayMoveResult = BurnAPILib_BurnError.BurnAPI_NoError;
        public bool EngineFails;
        public int TrayMoves;
        public bool? FullEraseAsked;
        public readonly FakeEraseProgress Erase = new FakeEraseProgress();

        public BurnAPILib_BurnError TrayMove(bool Eject)
        {
            // Counted before the failure check, so a tray move that throws still counts as one.
            TrayMoves++;
            if (EngineFails)
            {
                throw new COMException("tray");
            }
            return TrayMoveResult;
        }

        public uint GetEstimatedEraseTime(bool FullErase)
        {
            // A fixed estimate, which the erase tests expect to find on the context.
            return 60;
        }

        public ISimpleProgress EraseDisc(bool FullErase)
        {
            // Throws before FullEraseAsked is set, so it stays null when the engine fails.
            if (EngineFails)
            {
                throw new COMException("erase");
            }
            FullEraseAsked = FullErase;
            return Erase;
        }

        /// <summary>
        /// Members the tests do not expect the model to call throw, so any such call fails the
        /// test.
        /// </summary>
        public string GetVendorName() { throw new NotImplementedException(); }
        public string GetProductName() { throw new NotImplementedException(); }
        public string GetFirmwareRev() { throw new NotImplementedException(); }
        public string GetDriveLetter() { throw new NotImplementedException(); }
        public string GetBusName() { throw new NotImplementedException(); }
        public string GetCDRomID() { throw new NotImplementedException(); }
        public BurnAPIDriveStatus GetDriveStatus() { throw new NotImplementedException(); }
        public BurnAPILib_BurnError LockTray(bool LockIt) { throw new NotImplementedException(); }
        public uint[] GetCurrentReadSpeeds() { throw new NotImplementedException(); }
        public uint[] GetCurrentWriteSpeeds() { throw new NotImplementedException(); }
        public BurnAPIMediaType[] GetWritableMediaTypes() { throw new NotImplementedException(); }
        public BurnAPIMediaType[] GetReadableMediaTypes() { throw new NotImplementedException(); }
        public BurnAPICopyProtectionStatus GetCopyProtectionStatus() { throw new NotImplementedException(); }
        public BurnAPIMediaType GetDiscType() { throw new NotImplementedException(); }
        public void GetDiscStatus(out BurnAPIDiscStatus DiscStatus, out BurnAPISessionStatus SessionStatus) { throw new NotImplementedException(); }
        public void GetDiscLayout(out uint NumSessions, out uint NumTracks) { throw new NotImplementedException(); }
        public void GetDiscCapacity(out uint TotalCapacity, out uint UsedCapacity, out uint FreeCapacity) { throw new NotImplementedException(); }
        public void GetTrackLayout(uint TrackIndex, out uint SessionIndex, out uint TrackStartAddress, out uint ReadableTrackLength, out uint OverallTrackLength, out BurnAPITrackType TrackType) { throw new NotImplementedException(); }
        public void GetCDTextDiscInformation(out string Artist, out string Title) { throw new NotImplementedException(); }
        public void GetCDTextTrackInformation(uint TrackIndex, out string Artist, out string Title) { throw new NotImplementedException(); }
        public BurnAPILib_BurnError GetDriveCapabilityStr(BurnAPIDriveCapability SomeValue, out string String) { throw new NotImplementedException(); }
        public string GetMountPoint() { throw new NotImplementedException(); }
    }

    /// <summary>
    /// The engine's erase: it runs until the test ends it, or until it is aborted.
    /// </summary>
    sealed class FakeEraseProgress : ISimpleProgress
    {
        readonly ManualResetEventSlim _ended = new ManualResetEventSlim();
        BurnAPILib_BurnError _finalError;
        double _progress;

        /// <summary>
        /// Sets the result and progress first, then signals the end that WaitForThreadEnd waits
        /// for.
        /// </summary>
        public void End(BurnAPILib_BurnError error, double progress)
        {
            _finalError = error;
            _progress = progress;
            _ended.Set();
        }

        public double GetProgress() { return _progress; }
        /// <summary>
        /// A TimeoutVal of uint.MaxValue becomes -1, which ManualResetEventSlim.Wait takes as no
        /// timeout.
        /// </summary>
        public bool WaitForThreadEnd(uint TimeoutVal) { return _ended.Wait((int)TimeoutVal); }
        public BurnAPILib_BurnError GetFinalError() { return _finalError; }
        public bool CanAbort() { return true; }
        /// <summary>
        /// Aborting, which CanAbort always allows, ends the erase with BurnAPI_Aborted and keeps
        /// the progress reached so far.
        /// </summary>
        public void Abort() { End(BurnAPILib_BurnError.BurnAPI_Aborted, _progress); }
    }
}
