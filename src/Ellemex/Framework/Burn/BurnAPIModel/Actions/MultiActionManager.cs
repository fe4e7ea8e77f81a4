using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
    /// <summary>
    /// Runs queued work items one at a time on its own STA thread. Plain items run first.
    /// Multi-burn items are taken in pairs (erase, then burn) for each further copy, with a wait
    /// for a usable disc between copies. All BurnContext access goes through the dispatcher
    /// captured at construction.
    /// </summary>
    internal sealed class MultiActionManager : IDisposable, INotifyPropertyChanged
    {
        public BurnContext BurnContext { get; set; }

        /// <summary>
        /// Queue with requested work items
        /// </summary>
        private Queue<WorkItem> _workItems;
        /// <summary>
        /// Queue with requested work items for MultiActionManager::UserChoice.BurnWithMultiBurn
        /// </summary>
        private Queue<WorkItem> _workItemsMultiBurn;
        /// <summary>
        /// Work item currently executed
        /// </summary>
        private WorkItem _currentWorkItem;

        private MediaType _currentlyInsertedMediaType;
        /// <summary>
        /// Guards both queues. The worker holds it while it moves a multi-burn pair, but not
        /// during the disc-ready wait, which needs the dispatcher.
        /// </summary>
        private Object _syncWorkItemsAccess;

        private Thread _workItemProcessor;
        private Boolean _inShutDownMode; 
        /// <summary>
        /// PhaseFinishedHandler, MediaChange, Stop or disposal set this to release the worker after
        /// each item. As an AutoResetEvent it stays signalled until a single WaitOne consumes it.
        /// </summary>
        private AutoResetEvent _phaseFinished;
        private Dispatcher _localDispatcher;

        private bool _disposed;
        private bool _isDisposing;

        private System.Threading.ThreadState _managerState;
        /// <summary>
        /// PropertyChanged is raised on the thread that sets the value; for Running and Stopped
        /// that is the worker thread.
        /// </summary>
        public System.Threading.ThreadState ManagerState
        {
            get { return _managerState; }
            set
            {
                _managerState = value;
                OnPropertyChanged("ManagerState");
            }
        }

        public Boolean RestartAfterFinished { get; set; }

        private OpticalDevice _orgiginalTargetdevice;
        private ICompilation _orgiginalCompilation;
        /// <summary>
        /// A DependencyPropertyDescriptor value-changed subscription holds its handler strongly, so
        /// every AddValueChanged needs a matching RemoveValueChanged.
        /// </summary>
        private DependencyPropertyDescriptor _mediaWatch;

        private static bool _throwOnInvalidPropertyName;

        public MultiActionManager()
        {
            _managerState = System.Threading.ThreadState.Unstarted;
            RestartAfterFinished = false;
            _syncWorkItemsAccess = new object();
            _workItems = new Queue<WorkItem>();
            _workItemsMultiBurn = new Queue<WorkItem>();
            _phaseFinished = new AutoResetEvent(false);
            // Dispatcher.CurrentDispatcher creates a dispatcher if the thread has none. The
            // manager must therefore be constructed on the thread that owns BurnContext and its
            // devices.
            _localDispatcher = Dispatcher.CurrentDispatcher;
            _mediaWatch = DependencyPropertyDescriptor.FromProperty (OpticalDevice.CurrentDiscInDriveProperty, typeof (OpticalDevice));
        }

        /// <summary>
        /// A Thread object cannot be restarted, so a new one is made whenever the previous worker
        /// has finished and cleared _workItemProcessor.
        /// </summary>
        private Thread ThreadFactory()
        {
            var result = new Thread(ProcessWorkItems);
            result.SetApartmentState(ApartmentState.STA);
            return result;
        }

        /// <summary>
        /// Saves the current target device and compilation so they can be restored after the queue
        /// has run. Calling this while the worker is still running makes Thread.Start throw
        /// ThreadStateException.
        /// </summary>
        public void Start()
        {
            if (BurnContext == null)
            {
                throw new InvalidOperationException ("BurnContext can not be null!");
            }

            _orgiginalTargetdevice = BurnContext.TargetDevice;
            _orgiginalCompilation = BurnContext.Compilation;
            if (_workItemProcessor == null)
            {
                _workItemProcessor = ThreadFactory();
            }
            _inShutDownMode = false;
            _workItemProcessor.Start();
        }

        /// <summary>
        /// Does not wait for the worker. Clearing the queues and setting _phaseFinished lets the
        /// worker leave its WaitOne and exit the loop. The worker still restores the original
        /// context afterwards.
        /// </summary>
        public void Stop()
        {
            // stop processing and housekeep queues
            ManagerState = System.Threading.ThreadState.AbortRequested;
            _inShutDownMode = true;
            _mediaWatch.RemoveValueChanged (BurnContext.TargetDevice, MediaChange);
            lock (_syncWorkItemsAccess)
            {
                _workItems.Clear();
                _workItemsMultiBurn.Clear();
            }
            _phaseFinished.Set();
        }
    
        /// <summary>
        /// Items are processed in FIFO order, always before any multi-burn items.
        /// </summary>
        public void AddWorkItem(WorkItem workItem)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }

            lock (_syncWorkItemsAccess)
            {
                _workItems.Enqueue(workItem);
            }
        }

        /// <summary>
        /// Multi-burn items must arrive as erase, burn pairs, because they are dequeued two at a
        /// time.
        /// </summary>
        public void AddWorkItemMultiBurn(WorkItem workItem)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }

            lock (_syncWorkItemsAccess)
            {
                _workItemsMultiBurn.Enqueue(workItem);
            }
        }

        private void ProcessWorkItems()
        {
            ManagerState = System.Threading.ThreadState.Running;

            Execute(
                    () =>
                    {
                        // Counts copies made from the multi-burn queue; each pair moved adds one.
                        BurnContext.CopyNumber = 0;
                    }
            );

            Int32 itemCount = 0;
            Int32 multiItemCount = 0;

            lock (_syncWorkItemsAccess)
            {
                itemCount = _workItems.Count;
                multiItemCount = _workItemsMultiBurn.Count;
            }

            // A single leftover multi-burn item never starts a copy. For example, with 5 items two
            // copies run and one item stays queued.
            while (! _inShutDownMode && (itemCount != 0 || multiItemCount >= 2))
            {
                // The wait runs outside the lock: it calls the dispatcher, whose thread may be
                // waiting for the lock in AddWorkItem.
                if (itemCount == 0)
                {
                    WaitForDiscRecognitionStatus (DiscRecognitionStatus.Ready); // Wait for eject to be done and disc is available
                }
                lock (_syncWorkItemsAccess)
                {
                    if (_workItems.Count > 0)
                    {
                        _currentWorkItem = _workItems.Dequeue();
                    }
                    else if (2 <= _workItemsMultiBurn.Count)
                    {
                        var erase = _workItemsMultiBurn.Dequeue();
                        var burn = _workItemsMultiBurn.Dequeue();
                        // AddWorkItem takes the same lock again. Monitor locks are reentrant on
                        // one thread, so this does not deadlock.
                        AddWorkItem (erase);
                        AddWorkItem (burn);
                        Execute (
                            () =>
                            {
                                BurnContext.CopyNumber += 1;
                            }
                                );
                        itemCount = _workItems.Count;
                        multiItemCount = _workItemsMultiBurn.Count;
                        // Loops back so the pair is taken from _workItems on the next pass.
                        continue;
                    }
                }

                // nothing to do at the moment, so wait a little and don't eat on the cpu
                if (_currentWorkItem == null)
                {
                    Thread.Sleep(100);
                    lock (_syncWorkItemsAccess)
                    {
                        itemCount = _workItems.Count;
                        multiItemCount = _workItemsMultiBurn.Count;
                    }
                    continue;
                }

                if (_currentWorkItem.TargetDevice == null)
                {
                    throw new InvalidOperationException("Invalid workItem in Queue!");
                }
                
                Execute(
                        () =>
                        {
                            BurnContext.Compilation = _currentWorkItem.Compilation;
                            BurnContext.TargetDevice = _currentWorkItem.TargetDevice;
                            // Subscribed for every item and removed after WaitOne, so exactly one
                            // handler is attached while an item runs.
                            BurnContext.ActionFinished += PhaseFinishedHandler;
                            BurnContext.MultiBurnProcessPhase = _currentWorkItem.Phase;
                            // A non-empty temporary file name requires the compilation to be an
                            // ImageCompilation; otherwise the cast below throws.
                            if (! String.IsNullOrEmpty (_currentWorkItem.TemporaryImageCompilationFileName))
                            {
                                ((ImageCompilation)BurnContext.Compilation).ImageFileName = _currentWorkItem.TemporaryImageCompilationFileName;
                            }
                            try
                            {
                                switch (_currentWorkItem.ActionIdentifier)
                                {
                                    case WorkItem.ActionId.Burn:
                                        BurnContext.Actions.Burn.Start();
                                        break;
                                    case WorkItem.ActionId.Erase:
                                        BurnContext.Actions.Erase.Start();
                                        break;
                                    case WorkItem.ActionId.Eject:
                                        BurnContext.Actions.Eject.Start();
                                        break;
                                    case WorkItem.ActionId.EjectAndWaitForDisc:
                                        // BD is reported as the detected media type in the first
                                        // WaitForDisc notice sent by PhaseFinishedHandler.
                                        _currentlyInsertedMediaType = MediaType.BD;
                                        // need Ejection and remount to check if media is inserted into the drive (device).
                                        BurnContext.Actions.Eject.Start();
                                        break;
                                    default:
                                        throw new InvalidOperationException("unknown action identifier!");
                                }
                            }
                            catch (Exception)
                            {
                                // Stop clears the queues and sets _phaseFinished, so the WaitOne
                                // below returns at once and the loop ends.
                                Stop ();
                                if (BurnContext != null)
                                {
                                    BurnContext.LastError = new BurnContext.ActionFinishedArgs();
                                    BurnContext.LastError.FinalResult = BurnError.ErrorUnknownError;
                                }
                            }
                        }
                    );

                // Device is now processing. Wait until the phase is finished.
                // This event is set in event handler if phase has finished processing.
                _phaseFinished.WaitOne();

                // event handler is no longer needed
                BurnContext.ActionFinished -= PhaseFinishedHandler;

                // Processing of current workitem is completed or media has been removed.
                Thread.Sleep (100);

                // maybe we have to wait until disc is empty
                if (WorkItem.ActionId.Erase == _currentWorkItem.ActionIdentifier && BurnContext.LastError != null && BurnContext.LastError.FinalResult == BurnError.NoError)
                {
                    // Applies only after a successful erase. It waits up to about 10 seconds for
                    // the disc to report an empty session before the next item starts.
                    WaitForSessionStatus (SessionStatus.Empty); 
                }

                lock (_syncWorkItemsAccess)
                {
                    itemCount = _workItems.Count;
                    multiItemCount = _workItemsMultiBurn.Count;
                }

            }

            // Skipped during disposal. After Stop or a normal finish, the original device and
            // compilation are put back and MultiJobCompleted is raised.
            if (!_isDisposing)
            {
                Execute (
                         () =>
                         {
                             // restore orginal values
                             BurnContext.TargetDevice = _orgiginalTargetdevice;
                             BurnContext.Compilation = _orgiginalCompilation;
                             BurnContext.CopyNumber = 0;
                             BurnContext.MultiBurnProcessPhase = MultiBurnProcessPhase.NoMultiProcess;
                             object nothing = null;
                             BurnContext.OnUserInteraction (UserInteractionInputType.MultiJobCompleted, ref nothing);
                         }
                    );
            }
            
            // Cleared so the next Start creates a fresh thread.
            _workItemProcessor = null;
            ManagerState = System.Threading.ThreadState.Stopped;
            if (_isDisposing)
            {
                _phaseFinished.Close();
            }
        }

        /// <summary>
        /// Polls every 500 ms on the dispatcher. It returns when the status matches or after about
        /// 10 seconds (roughly 20 polls), without telling the caller which.
        /// </summary>
        private void WaitForDiscRecognitionStatus (DiscRecognitionStatus waitFor)
        {
            // Thread.Sleep is not sufficient to block all asynchronous events concerning the target device,
            // which is not needed for this execution anymore.
            var startTime = DateTime.Now;
            var currentStatus = DiscRecognitionStatus.NotReady;
            do
            {
                Thread.Sleep(500);
                Execute (
                          () =>
                          {
                              currentStatus = BurnContext.TargetDevice.DiscRecognitionStatus;
                          }
                      );
            } while (TimeSpan.FromTicks (DateTime.Now.Ticks - startTime.Ticks) <= TimeSpan.FromSeconds (10) && waitFor != currentStatus);
        }

        /// <summary>
        /// Uses the same polling as WaitForDiscRecognitionStatus. With no disc in the drive the
        /// last read status is kept, starting from None.
        /// </summary>
        private void WaitForSessionStatus (SessionStatus waitFor)
        {
            // Thread.Sleep is not sufficient to block all asynchronous events concerning the target device,
            // which is not needed for this execution anymore.
            var startTime = DateTime.Now;
            var currentStatus = SessionStatus.None;
            do
            {
                Thread.Sleep (500);
                Execute (
                          () =>
                          {
                              if (BurnContext.TargetDevice.CurrentDiscInDrive != null)
                              {
                                  currentStatus = BurnContext.TargetDevice.CurrentDiscInDrive.SessionStatus;
                              }
                          }
                      );
            } while (TimeSpan.FromTicks (DateTime.Now.Ticks - startTime.Ticks) <= TimeSpan.FromSeconds (10) && waitFor != currentStatus);
        }

        /// <summary>
        /// Runs the action synchronously on the captured dispatcher. Dispatcher.Invoke blocks the
        /// worker until the action completes, so values written inside are visible afterwards.
        /// </summary>
        private void Execute (Action action)
        {
            if (_localDispatcher.CheckAccess ())
            {
                action.Invoke();
            }
            else
            {
                _localDispatcher.Invoke (action);
            }
        }

        /// <summary>
        /// Raised through BurnContext.ActionFinished when an item's action ends.
        /// </summary>
        private void PhaseFinishedHandler (object sender, BurnContext.ActionFinishedArgs args)
        {
            if (_currentWorkItem.ActionIdentifier == WorkItem.ActionId.EjectAndWaitForDisc) // Work item to wait for new media needs more attention
            {
                if (_currentWorkItem.TargetMediaTypes.Count == 0 || (_currentWorkItem.TargetMediaTypes.Count == 1 && 
                    (_currentWorkItem.TargetMediaTypes.Contains( MediaType.DVD) || _currentWorkItem.TargetMediaTypes.Contains( MediaType.None  )))) // Use is interested in any media
                {
                    // For now the use of this command is not supported, so a fallback to eject command needed
                    Logger.Error ("MultiActionManager.PhaseFinishedHandler", "ActionId.EjectAndWaitForDisc --> no media type specified to wait for!");
                    _phaseFinished.Set ();
                    return;
                }

                // DetectedMediaType here is the value set when the item started, not a value read
                // from the drive.
                var mediaInfo = new BurnContext.WaitForMediaInfo();
                mediaInfo.DetectedMediaType = _currentlyInsertedMediaType;
                mediaInfo.ExpectedMediaTypes = _currentWorkItem.TargetMediaTypes;
                Object nothing = mediaInfo;
                BurnContext.OnUserInteraction(UserInteractionInputType.WaitForDisc, ref nothing); // Inform the user, that the device waintg for a disc
                // For a wait item with target types, the worker stays blocked until MediaChange
                // accepts a disc or until Stop or disposal sets the event.
                _mediaWatch.AddValueChanged (BurnContext.TargetDevice, MediaChange); // Add event handler to detect, if a disc is inserted
            }
            else
            {
                _phaseFinished.Set (); // Announce processing is finished for execution thread
            }
        }

        /// <summary>
        /// Reads the device from BurnContext rather than from sender. An empty tray does nothing
        /// and a usable disc ends the wait. Any other disc prompts the user again and is ejected
        /// unless it reports BD.
        /// </summary>
        private void MediaChange (object sender, EventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException ("sender");
            }
            
            OpticalDevice targetDevice = BurnContext.TargetDevice;
            if (targetDevice != null && targetDevice.CurrentDiscInDrive != null)
            {
                if (IsInsertedDiscUsable (targetDevice.CurrentDiscInDrive)) // if so, leave busy state and return control to the user 
                {
                    Object nothing = null;
                    BurnContext.OnUserInteraction (UserInteractionInputType.DiscInserted, ref nothing);
                    // Detached before the worker is released, so later media changes no longer
                    // reach this handler.
                    _mediaWatch.RemoveValueChanged (BurnContext.TargetDevice, MediaChange);
                    _phaseFinished.Set();
                    return;
                }

                // Wait for claimed media and remove the unwanted media
                var mediaInfo = new BurnContext.WaitForMediaInfo();
                mediaInfo.DetectedMediaType = targetDevice.CurrentDiscInDrive.CurrentMediaType;
                mediaInfo.ExpectedMediaTypes = _currentWorkItem.TargetMediaTypes;
                Object data = mediaInfo;
                if (MediaType.BD != targetDevice.CurrentDiscInDrive.CurrentMediaType &&
                    MediaType.DVD != targetDevice.CurrentDiscInDrive.CurrentMediaType &&
                    targetDevice.CurrentDiscInDrive.CurrentMediaType != MediaType.None) // No empty tray
                {
                    BurnContext.OnUserInteraction(UserInteractionInputType.DiscInserted, ref data); // Inform user, that a disc has been inserted into the device
                    BurnContext.OnUserInteraction (UserInteractionInputType.InvalidMedia, ref data);// Need to eject new inserted medium, because it is not supported.
                }

                Object nothing1 = data;
                BurnContext.OnUserInteraction(UserInteractionInputType.WaitForDisc, ref nothing1);// Inform the user, that the device waintg for a disc

                // automatically eject inserted medium. Openning the tray safes some milliseconds waitung time when disc
                // has been requested.
                if (targetDevice.CurrentDiscInDrive.CurrentMediaType != MediaType.BD)
                {
                    (BurnContext.Actions.Eject as EjectAction).DoEject();
                }
            }
        }

        /// <summary>
        /// An inserted BD, DVD or None is always rejected. Expected types are checked in order, and
        /// the first BD, DVD or None among them stops the search. An empty expected set yields
        /// false.
        /// </summary>
        private Boolean IsInsertedDiscUsable (OpticalMedia insertedDisc)
        {
            Boolean isMediaInTrayOk = false;
            if (insertedDisc == null)
            {
                throw new ArgumentNullException ("insertedDisc");
            }

            if (insertedDisc.CurrentMediaType == MediaType.BD ||
                        insertedDisc.CurrentMediaType == MediaType.DVD ||
                        insertedDisc.CurrentMediaType == MediaType.None) // No valid media in device
            {
                return false;
            }

            foreach (MediaType expectedMedia in _currentWorkItem.TargetMediaTypes)
            {
                if (expectedMedia == MediaType.BD || expectedMedia == MediaType.DVD)
                {
                    break; // Media in device is BD or DVD. Call back to user to return a concrete burnable media in tray
                }
                if (expectedMedia == MediaType.None)
                {
                    break; // Media specified may not be inserted
                }
                // Formats should maitch: BD with BD or DVD with DVD, abstract types are divided in the second figure by 100
                Int32 expectedFormatType = (int) expectedMedia / 100;
                Int32 insertedFormatType = (int) insertedDisc.CurrentMediaType / 100;
                // Only this group compares families; every other expected type needs an exact
                // match. For DVDMinus, DVDPlus and DVDDouble, the inserted disc must be in group
                // 1, 2 or 3 respectively and must not equal 100, 200 or DVDDoubleMinus
                // respectively.
                if (expectedFormatType == 4 ) // Searching for a DVD
                {
                    // This value accepts any inserted type that passed the check above.
                    if ((Int32)expectedMedia == 403) // just DVD requested
                    {
                        isMediaInTrayOk = true;
                    }
                    else if ((Int32)expectedMedia == (Int32)MediaType.DVDMinus && insertedFormatType == 1 && (Int32)insertedDisc.CurrentMediaType != 100)  // a DVD+/- only
                    {
                        // DVD+/- is seen just a DVD (R)/(RW)
                        isMediaInTrayOk = true;
                    }
                    else if ((Int32)expectedMedia == (Int32)MediaType.DVDPlus && insertedFormatType == 2 && (Int32)insertedDisc.CurrentMediaType != 200) // DVD+ R/RW
                    {
                        isMediaInTrayOk = true;
                    
                    }
                    else if ((Int32)expectedMedia == (Int32)MediaType.DVDDouble && insertedFormatType == 3 && (Int32)insertedDisc.CurrentMediaType != (Int32)MediaType.DVDDoubleMinus)
                    {
                        isMediaInTrayOk = true;
                    
                    }
                }
                else if( insertedDisc.CurrentMediaType == expectedMedia)
                {
                        isMediaInTrayOk = true;
                }

                if (isMediaInTrayOk)
                {
                    break;
                }
            }
            return isMediaInTrayOk;
        }

        #region Implement INotifyPropertyChanged interface
        // Should there be changes to this interface in future, the related code in ViewModelBase may be used.

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        private void OnPropertyChanged(string propertyName)
        {
            VerifyPropertyName(propertyName);

            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough] 
        private void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (_throwOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
                else
                {
                    Logger.Error("MultiActionManager:VerifyPropertyName", msg);
                }
            }
        } 
        #endregion 

        

        #region Dispose support
        private static void ReleaseUnmanagedResources()
        {
            // There are no unmanaged objects in this class.
        }

        private void ReleaseManagedResources()
        {
            // Applies only while the worker exists. It marks shutdown and disposal so the worker
            // skips the context restore, then releases its WaitOne; the worker closes the event
            // when it ends.
            if (_workItemProcessor != null)
            {
                _inShutDownMode = true;
                _isDisposing = true;
                _phaseFinished.Set();
            }
            if (BurnContext != null && BurnContext.TargetDevice != null)
            {
                _mediaWatch.RemoveValueChanged (BurnContext.TargetDevice, MediaChange);
            }
            if (!_isDisposing)
            {
                _phaseFinished.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed, so repeated Dispose calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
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
