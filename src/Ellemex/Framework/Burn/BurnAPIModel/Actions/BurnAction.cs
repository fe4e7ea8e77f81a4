/*
 * BurnAction burns a compilation onto a target device. It switches to a queue of work items run by
 * its own MultiActionManager when the copy source drive is also the target, or when
 * StartMultiBurning is asked for more than one copy. Start runs checks on the source and target
 * discs, then hands the compilation to a BurnProcess thread and reports each state change to the
 * BurnContext. The process calls ProcessFinished when it ends; with
 * AutomaticUserInteractionOnWrongMedia on, a failure may queue a wait-for-disc or erase item plus
 * a second burn instead of failing. Done must come only after the process has stopped; it resets
 * the context's progress fields and disposes the process.
 */
namespace Ellemex.Framework.Burn.BurnAPIModel.Actions
{
	using System;
	using System.Threading;
	using BurnAPIModel;
	using Burn.ViewModel;
	using Ellemex.Framework.Toolkit;

/// <summary>
/// CanAbort and the context's IsAbortable stay false until a BurnProcess thread has actually
/// started in Start, and go false again on failure, finish or Done.
/// </summary>
internal sealed class BurnAction : ActionCommon, IAction, IDisposable, IActionInternal
{
	/// <summary>
	/// The manager created here shares this action's BurnContext, so queued work items report to
	/// the same context as the action itself.
	/// </summary>
	public BurnAction (BurnContext context)
	: base (context)
	{
		this.CanAbort = false;
		context.IsAbortable = false;

		_multiActionManager = new MultiActionManager ();
		_multiActionManager.BurnContext = this.burnContext;
	}

	/// <summary>
	/// Fails when the base check fails, when the context has no compilation, or when the
	/// compilation's CanBurn rejects this context. Each path calls ReactOnPreconditionResult before
	/// returning. The silent flag only suppresses the missing-compilation warning.
	/// </summary>
	protected override bool CheckPrecondition (bool silent)
	{
		if (base.CheckPrecondition (silent) == false)
		{
			this.ReactOnPreconditionResult (false);
			return false;
		}

		// StartMultiBurning reads _cachedCompilation right after calling this method, so it is
		// stored here before any further check.
		_cachedCompilation = this.burnContext.Compilation;
		if (_cachedCompilation == null)
		{
			if (silent == false)
			{
				Logger.Warn ("BurnAction.CheckPossibilityToStart", "No compilation given.");
			}
			this.ReactOnPreconditionResult (false);
			return false;
		}

		if (_cachedCompilation.CanBurn (this.burnContext) == false)
		{
			this.ReactOnPreconditionResult (false);
			return false;
		}

		this.ReactOnPreconditionResult (true);
		return true;
	}

	/// <summary>
	/// Runs count burns. A count of 1 goes through Start. Any other count is treated as a multi
	/// copy, so a count of 0 adds no extra iterations. It still queues one full copy.
	/// </summary>
	public override void StartMultiBurning (uint count)
	{
		//
		// special case when only one burning process needs to be started
		//
		if (1 == count)
		{
			// The caller sees a failure here only through LastError set to ActionInternalError and
			// the end-of-burning report; the exception is not rethrown.
			try
			{
				this.Start ();
			}
			catch (Exception)
			{
				this.ReportAboutEndOfBurning ();

				if (this.burnContext != null)
				{
					this.burnContext.LastError = new BurnContext.ActionFinishedArgs ();
					this.burnContext.LastError.FinalResult = BurnError.ActionInternalError;
				}
			}
		}
		else
		{
			// Unlike the single-copy path, the precondition is checked here explicitly and with
			// warnings enabled.
			if (this.CheckPrecondition (false) == false)
			{
				return;
			}

			//
			// currently multi burning is only supported for image copying process
			//
			if (_cachedCompilation as ICopyCompilation == null)
			{
				// For a non-copy compilation and any count other than 1, nothing is queued and
				// nothing is reported.
				return;
			}

			Logger.Warn (
				"BurnAction.StartMulti",
				"Starting a multi phase disc copy process!");

			// The first phase writes the source into the copy compilation's temporary image
			// recorder, which produces the image that every later burn2 item burns.
			WorkItem burn1 = new WorkItem
			{
				Compilation = _cachedCompilation,
				TargetDevice = (_cachedCompilation as CopyCompilation).temporaryImageRecorder,
				Phase = MultiBurnProcessPhase.Burn1,
				ActionIdentifier = WorkItem.ActionId.Burn,
			};

			// Ejects the target and waits for any disc of the compilation's supported media types
			// before the next burn.
			WorkItem waitForDisc = new WorkItem
			{
				Compilation = _cachedCompilation,
				TargetDevice = cachedTargetDevice,
				TargetMediaTypes = _cachedCompilation.SupportedMediaTypes,
				Phase = MultiBurnProcessPhase.WaitForAnyDisc,
				ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc,
			};

			// Burns the temporary image compilation, named by CopyOverImageFileName, onto the real
			// target device.
			WorkItem burn2 = new WorkItem
			{
				Compilation = (_cachedCompilation as CopyCompilation).temporaryImageCompilation,
				TargetDevice = cachedTargetDevice,
				TemporaryImageCompilationFileName = (_cachedCompilation as CopyCompilation).CopyOverImageFileName,
				Phase = MultiBurnProcessPhase.Burn2,
				ActionIdentifier = WorkItem.ActionId.Burn,
			};

			_multiActionManager.AddWorkItem (burn1);

			// Before the first burn2, an eject-and-wait step is queued only when the source drive
			// is the target; in that case the source disc must leave the drive first.
			if ((_cachedCompilation as ICopyCompilation).SourceDrive == cachedTargetDevice)
			{
				_multiActionManager.AddWorkItem (waitForDisc);
			}

			_multiActionManager.AddWorkItem (burn2);

			// Each count above 1 adds one more wait/burn2 pair: count=3 adds two. Together with the
			// first burn2 that makes three discs from one temporary image.
			while (1 < count--)
			{
				this._multiActionManager.AddWorkItemMultiBurn(waitForDisc);
				this._multiActionManager.AddWorkItemMultiBurn(burn2);
			}
			// All items are queued before the manager is started, so the whole sequence exists
			// before the first item runs.
			_multiActionManager.Start ();
		}
	}

	/// <summary>
	/// There are two paths. When the copy source drive equals the target, Start only queues three
	/// items on the manager and returns, and it runs none of the checks below. Otherwise it runs
	/// the checks in order and starts a BurnProcess thread.
	/// </summary>
	public override void Start ()
	{
		cachedTargetDevice = this.burnContext.TargetDevice;
		_cachedCompilation = burnContext.Compilation;

		// This branch lies outside the try block, so exceptions raised while building its work
		// items propagate to the caller.
		if (_cachedCompilation as ICopyCompilation != null &&
			(_cachedCompilation as ICopyCompilation).SourceDrive == cachedTargetDevice)
		{
			Logger.Warn (
				"BurnAction.Start",
				"Source and target device are the same!Starting a multi phase disc copy process!");

			this._originalTargetDevice = this.cachedTargetDevice;
			this._originalCompilation = this._cachedCompilation;


			// This is the same three-step sequence as in StartMultiBurning, but waitForDisc is
			// always queued because this branch runs only when source and target match.
			WorkItem burn1 = new WorkItem
			{
				Compilation = _cachedCompilation,
				TargetDevice = (_cachedCompilation as CopyCompilation).temporaryImageRecorder,
				Phase = MultiBurnProcessPhase.Burn1,
				ActionIdentifier = WorkItem.ActionId.Burn,
			};

			WorkItem waitForDisc = new WorkItem
			{
				Compilation = _cachedCompilation,
				TargetDevice = cachedTargetDevice,
				TargetMediaTypes = _cachedCompilation.SupportedMediaTypes,
				Phase = MultiBurnProcessPhase.WaitForAnyDisc,
				ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc,
			};

			WorkItem burn2 = new WorkItem
			{
				Compilation = (_cachedCompilation as CopyCompilation).temporaryImageCompilation,
				TargetDevice = cachedTargetDevice,
				TemporaryImageCompilationFileName = (_cachedCompilation as CopyCompilation).CopyOverImageFileName,
				Phase = MultiBurnProcessPhase.Burn2,
				ActionIdentifier = WorkItem.ActionId.Burn,
			};

			this._multiActionManager.AddWorkItem (burn1);
			this._multiActionManager.AddWorkItem (waitForDisc);
			this._multiActionManager.AddWorkItem (burn2);
			this._multiActionManager.Start ();
			return;
		}

		try
		{
			// Any exception from here on goes to the outer catch, which resets the flags and
			// reports ActionFailed if the context has a current action.
			this.CheckPossibilityToStart ();

			#region >>> Check, whether media is copy protected

			// An AACS-protected source disc ends the action before ActionStarting;
			// IsAACSCopyProtected has already set LastError and stopped the manager or reported
			// the end.
			if (this.IsAACSCopyProtected ())
			{
				return;
			}
			#endregion

			#region Check, whether the finalized CD in target will reuse by the process
			// When a disc is already in the target, the user is asked about it first. Only a
			// Cancel answer ends the action, with LastError set to InvalidParameter; any other
			// answer continues.
			if (this.cachedTargetDevice != null && this.cachedTargetDevice.CurrentDiscInDrive != null)
			{
				var mediaInfo = new BurnContext.WaitForMediaInfo ();
				mediaInfo.DetectedMediaType = this.cachedTargetDevice.CurrentDiscInDrive.CurrentMediaType;
				object returnVal = mediaInfo;
				var retval = this.burnContext.OnUserInteraction (UserInteractionInputType.ActionHasFinalizedMedium, ref returnVal);
				switch (retval)
				{
					case UserInteractionReturnType.Cancel:
						{
                            // If the manager is running, the cancel is handled by stopping it;
                            // otherwise the end of burning is reported here.
                            if (_multiActionManager.ManagerState == System.Threading.ThreadState.Running)
							{
								this._multiActionManager.Stop ();
							}
							else
							{
								this.ReportAboutEndOfBurning ();
							}

							this.burnContext.LastError = new BurnContext.ActionFinishedArgs ();
							this.burnContext.LastError.FinalResult = BurnError.InvalidParameter;
							return;
						}
					default:
						break;
				}
			}
			#endregion

			#region Check Rewriting Possibility for Random Access Media
			// A false result means the user declined to overwrite a random access disc; the helper
			// has already set LastError.
			if (this.CheckRewritingPosibilityForRandomAccessMedia () == false)
			{
				return;
			}
			#endregion

			// The checks above end the action before the context is told it is starting. From here
			// on, failures are reported through ActionFailed.
			if (this.burnContext.ActionStarting (this) == false)
			{
				throw new InvalidOperationException ("Cannot start new action");
			}

			#region check Non-Finalized CDRW
			// CDRWInTAONonFinalizedState has no case of its own in ProcessFinished, so it reaches
			// the default branch and the action fails even with automatic interaction on.
			if (this.AreEraseAndBurnRestartedForNonFinalizedCDRW () == true)
			{
				return;
			}
			#endregion

			//
			// we want to create an image file
			//
			if (this.cachedTargetDevice.IsImageRecorder == true)
			{
				// IsImageRecorder must agree with the runtime type; a mismatch throws and ends in
				// the outer failure path.
				if ((this.cachedTargetDevice as ImageRecorder) == null)
				{
					Logger.Error ("ImageCompilation.BurnCompilation", "Used recorder seems not to be a valid Image Recorder!");
					throw new InvalidOperationException ("Used recorder seems not to be a valid Image Recorder!");
				}
				var imageRecorder = cachedTargetDevice as ImageRecorder;
				// A destination already set on the recorder is kept. The context's
				// ImageRecorderFileName is only a fallback, and an empty one throws.
				if (string.IsNullOrEmpty (imageRecorder.DestinationImageFileName))
				{
					var imageFileName = this.burnContext.ImageRecorderFileName;
					if (string.IsNullOrEmpty (imageFileName))
					{
						throw new InvalidOperationException ("A valid Image File name has to be given for the image recorder.");
					}
					imageRecorder.DestinationImageFileName = imageFileName;
				}
			}
			// The process is created before BurnCompilation because the compilation receives it by
			// ref and can configure or replace it before the thread starts.
			this._burnProcess = new BurnProcess (this.burnContext, this);
			try
			{
				(_cachedCompilation as AbstractCompilation).BurnCompilation (cachedTargetDevice, ref this._burnProcess);

				this._burnProcess.StartThread ();
			}
			catch (Exception)
			{
				// This inner catch covers setup and thread start. It disposes the partly built
				// process and reports failure without rethrowing, so the outer catch is not
				// reached.
				if (this._burnProcess != null)
				{
					this._burnProcess.Dispose ();
				}
				this._burnProcess = null;
				this.CanAbort = false;
				this.IsRunning = false;
				this.burnContext.IsAbortable = false;

				if (this.burnContext.CurrentAction != null)
				{
					this.burnContext.ActionFailed (this);
				}
				return;
			}

			// Abort becomes possible only once the thread is running, and ActionRuns tells the
			// context the burn is under way.
			this.CanAbort = true;
			this.IsRunning = true;
			this.burnContext.IsAbortable = true;
			this.burnContext.ActionRuns (this);
		}
		catch (Exception)
		{
			if (this._burnProcess != null)
			{
				this._burnProcess.Dispose ();
			}
			this._burnProcess = null;
			this.CanAbort = false;
			this.IsRunning = false;
			this.burnContext.IsAbortable = false;

			if (this.burnContext.CurrentAction != null)
			{
				this.burnContext.ActionFailed (this);
			}
		}
	}


	/// <summary>
	/// Returns true, after ending the action as failed through ProcessFinished, only for a CD-RW in
	/// the target that is not blank, not fully erased and not finalized. For example, a blank CD-RW
	/// returns false and the burn continues, while a CD-RW holding an unfinalized session returns
	/// true.
	/// </summary>
	private bool AreEraseAndBurnRestartedForNonFinalizedCDRW ()
	{
		if (this.cachedTargetDevice.CurrentDiscInDrive == null
			|| DiscType.CDRW != this.cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType
			|| LogicalFormatType.BlankMedium == this.cachedTargetDevice.CurrentDiscInDrive.LogicalFormatType
			|| LogicalFormatType.FullyErasedMedium == this.cachedTargetDevice.CurrentDiscInDrive.LogicalFormatType
			|| SessionStatus.Finalized == this.cachedTargetDevice.CurrentDiscInDrive.SessionStatus)
		{
			return false;
		}

		this.burnContext.LastError = new BurnContext.ActionFinishedArgs();
		this.burnContext.LastError.FinalResult = BurnError.CDRWInTAONonFinalizedState;
		this.ProcessFinished (false);

		return true;
	}

	/// <summary>
	/// Returns true without asking when there is no disc, or when the disc is not random access, or
	/// is blank or fully erased. Otherwise the tray is locked while the user is asked about
	/// overwriting and unlocked afterwards. DoIt or Ok continues. Any other answer stops the
	/// manager or reports the end, sets InvalidParameter and returns false.
	/// </summary>
	private bool CheckRewritingPosibilityForRandomAccessMedia ()
	{
		if (null == this.cachedTargetDevice.CurrentDiscInDrive
			|| DiscType.RandomAccess != this.cachedTargetDevice.CurrentDiscInDrive.CurrentDiscType
			|| LogicalFormatType.BlankMedium == this.cachedTargetDevice.CurrentDiscInDrive.LogicalFormatType
			|| LogicalFormatType.FullyErasedMedium == this.cachedTargetDevice.CurrentDiscInDrive.LogicalFormatType)
		{
			return true;
		}

	((BurnAPIDevice) this.cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.LockTray (true);

		object obj = null;
		var ret = this.burnContext.OnUserInteraction (
			UserInteractionInputType.ActionWantRandomWriteMedium,
			ref obj);

	((BurnAPIDevice) this.cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.LockTray (false);

		if (UserInteractionReturnType.DoIt == ret
			|| UserInteractionReturnType.Ok == ret)
		{
			return true;
		}

        if (this._multiActionManager.ManagerState == ThreadState.Running)
		{
			this._multiActionManager.Stop ();
		}
		else
		{
			this.ReportAboutEndOfBurning ();
		}

		this.burnContext.LastError = new BurnContext.ActionFinishedArgs ();
		this.burnContext.LastError.FinalResult = BurnError.InvalidParameter;
		return false;
	}

	/// <summary>
	/// Only copy compilations are checked. The source drive is inspected, not the target; an AACS
	/// disc there stops the manager or reports the end, sets CannotCopyOpticalMediaWithAACS and
	/// returns true.
	/// </summary>
	private bool IsAACSCopyProtected ()
	{
		if (_cachedCompilation as ICopyCompilation == null)
		{
			return false;
		}
		var sourceDrive = (_cachedCompilation as ICopyCompilation).SourceDrive;
		if (sourceDrive.CurrentDiscInDrive != null
			&& CopyProtectionStatus.AACS == sourceDrive.CurrentDiscInDrive.CopyProtection)
		{
            if (this._multiActionManager.ManagerState == ThreadState.Running)
			{
				this._multiActionManager.Stop ();
			}
			else
			{
				this.ReportAboutEndOfBurning ();
			}

			this.burnContext.LastError = new BurnContext.ActionFinishedArgs ();
			this.burnContext.LastError.FinalResult = BurnError.CannotCopyOpticalMediaWithAACS;
			return true;
		}
		return false;
	}

	/// <summary>
	/// While the context is in the WaitForAnyDisc phase there is no burn thread, so only the
	/// manager is stopped. Otherwise aborting needs a running action with a process and throws
	/// without one. Exceptions from the process abort are swallowed, and the flag and phase updates
	/// after it are then skipped.
	/// </summary>
	public override void Abort ()
	{
		if (this._multiActionManager != null
			&& MultiBurnProcessPhase.WaitForAnyDisc == this.burnContext.MultiBurnProcessPhase)
		{
			this._multiActionManager.Stop ();
		}
		else
		{
			if (this.IsRunning == false)
			{
				throw new InvalidOperationException ("Action not started yet.");
			}

			if (this._burnProcess == null)
			{
				throw new InvalidOperationException ("Invalid internal state.");
			}
			try
			{
				if (this._multiActionManager != null
					&& this._multiActionManager.ManagerState == ThreadState.Running)
				{
					// This makes the next ReportAboutEndOfBurning skip its finished notification
					// even if the manager has stopped by then; that call clears the flag again.
					this.IsMultiActionManagerReporting = true;
				}
				this._burnProcess.Abort ();

				this.CanAbort = false;
				this.burnContext.MultiBurnProcessPhase = MultiBurnProcessPhase.Aborted;
			}
			catch (Exception)
			{
			}
		}
	}

	public ActionType ActionType
	{
		get
		{
			return ActionType.Burn;
		}
	}

	/// <summary>
	/// Prepare only resets BurnProgress, and it throws on a running action.
	/// </summary>
	public void Prepare ()
	{
		if (this.IsRunning)
		{
			Logger.Warn ("It is not allowed to call Prepare on an already running action!");
			throw new InvalidOperationException ("It is not allowed to call Prepare on an already running action!");
		}
		this.burnContext.BurnProgress = 0;
		Logger.Test ("Burn action:  Prepare has been called");
	}

	/// <summary>
	/// Done clears the image recorder's destination, so the next image burn takes its file name
	/// from the context again. It then resets the context's progress and phase fields and current
	/// action, and disposes the process.
	/// </summary>
	public void Done ()
	{
		if (this.IsRunning)
		{
			Logger.Warn ("It is not allowed to mark a process as done, while it is still running!");
			throw new InvalidOperationException ("It is not allowed to mark a process as done, while it is still running!");
		}

		if (this.cachedTargetDevice.IsImageRecorder == true)
		{
			var imageRecorder = cachedTargetDevice as ImageRecorder;
			imageRecorder.DestinationImageFileName = "";
		}
		this.burnContext.BurnProgress = 0;
		this.burnContext.CurrentBurnPhase = BurnPhase.None;
		this.burnContext.CurrentSubBurnPhase = SubBurnPhase.None;
		this.burnContext.CurrentRecorderBufferState = new BurnContext.RecorderBufferState ();
		this.burnContext.TransferItem = "";
		this.burnContext.TransferSpeed = 0;
		this.burnContext.IsAbortable = false;
		this.burnContext.CurrentAction = null;

		if (this._burnProcess != null)
		{
			this._burnProcess.Dispose ();
			this._burnProcess = null;
			this.IsRunning = false;
			this.CanAbort = false;
		}

		Logger.Test ("Burn action has been marked as done!");
	}

	/// <summary>
	/// On success it reports ActionSucceeded and the end. On failure without
	/// AutomaticUserInteractionOnWrongMedia it reports ActionFailed. With that option on, the
	/// switch on LastError picks a recovery item wf; a non-null wf leads to a retry, and a null wf
	/// fails the action.
	/// </summary>
	public void ProcessFinished (bool successfully)
	{
		this.CanAbort = false;
		this.IsRunning = false;
		this.burnContext.IsAbortable = false;

		if (successfully == true)
		{
			this.burnContext.ActionSucceeded (this);
			this.ReportAboutEndOfBurning ();
			return;
		}

		if (this.burnContext.AutomaticUserInteractionOnWrongMedia == true)
		{
			Logger.Debug ("BurnAction.ProcessFinished", "Wrong media type found!Starting the wait for disc process!");
			WorkItem wf = null;
			switch (this.burnContext.LastError.FinalResult)
			{
				case BurnError.InvalidOpticalMediaType:
				case BurnError.NoMediumPresent:
				{
					// A CD-RW in the drive is sent to the DiscNotEmpty branch, so the erase path
					// can run.
					if (this.cachedTargetDevice.CurrentDiscInDrive != null
						&& this.cachedTargetDevice.CurrentDiscInDrive.CurrentMediaType == MediaType.CdRwMedia)
					{
						Logger.Warn ("BurnAction.ProcessFinished", "Try to erase CD-RW");
						goto case BurnError.DiscNotEmpty;
					}
					else
					{
						// Only a missing medium gets a wait-for-medium prompt here; an invalid
						// media type goes straight to the eject-and-wait item.
						if (BurnError.NoMediumPresent == this.burnContext.LastError.FinalResult)
						{
							var mediaInfo = new BurnContext.WaitForMediaInfo ();
							mediaInfo.DetectedMediaType = this.cachedTargetDevice.CurrentDiscInDrive == null
								? MediaType.NoMedia
								: this.cachedTargetDevice.CurrentDiscInDrive.CurrentMediaType;
							mediaInfo.ExpectedMediaTypes = this._cachedCompilation.SupportedMediaTypes;
							mediaInfo.ReasonForWait = this.burnContext.LastError.FinalResult;
							object returnVal = mediaInfo;
							this.burnContext.OnUserInteraction (UserInteractionInputType.ActionWaitForMedium, ref returnVal);
						}

						wf = new WorkItem
						{
							Compilation = this._cachedCompilation,
							TargetDevice = this.cachedTargetDevice,
							TargetMediaTypes = this._cachedCompilation.SupportedMediaTypes,
							Phase = MultiBurnProcessPhase.WaitForAnyDisc,
							ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc,
						};
					}
				}
				break;

				case BurnError.DiscNotEmpty:
				{
					var dataCompilation = this._cachedCompilation as IDataCompilation;
					// Erasing is offered only when the compilation will not append a session, and
					// only for an erasable disc in the drive. Otherwise no work item is built and
					// the action ends as failed.
					if (dataCompilation == null || dataCompilation.IsMultiSession == false)
					{
						var mediaType = cachedTargetDevice.CurrentDiscInDrive;
						if (mediaType != null && mediaType.IsEraseable == true)
						{
							// GetSize gives the compilation size in sectors, which is compared
							// with the disc's blank capacity. For example, 400000 source sectors
							// against 350000 target sectors skips the erase prompt and fails with
							// InvalidDiskArea.
							Int32 sizeSector = 0;
							this._cachedCompilation.GetSize (out sizeSector);

							long capacity = mediaType.Capacity.blankDataDiscCapacity.Sectors;

							if (sizeSector > capacity)
							{
								// The original DiscNotEmpty report is kept inside the new message
								// text.
								var desc = this.burnContext.LastError.FinalErrorReport;

								this.burnContext.LastError = new BurnContext.ActionFinishedArgs
								{
									FinalErrorReport = "KM BurnAPIModel: capacity of erasable target disc is too low (thus no need to erase)\n\tsource sectors[" + sizeSector + "]\n\ttarget sectors[" + capacity + "]\nOriginal report for DiscNotEmpty:\n" + desc,
									FinalResult = BurnError.InvalidDiskArea,
								};
								// InvalidDiskArea goes to the default case: the manager is
								// stopped and the action fails.
								goto default;
							}

							((BurnAPIDevice) this.cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.LockTray (true);

							object obj = null;
							var ret = this.burnContext.OnUserInteraction (
										UserInteractionInputType.ActionWantErase,
										ref obj);

							((BurnAPIDevice) this.cachedTargetDevice).AssosiatedBurnEngineDeviceHandle.LockTray (false);

							// Accepting builds an erase item. Declining stops a running manager
							// and sets InvalidParameter, and with wf null the action fails.
							if (UserInteractionReturnType.DoIt == ret
								|| UserInteractionReturnType.Ok == ret)
							{
								wf = new WorkItem
								{
									Compilation = this._cachedCompilation,
									TargetDevice = this.cachedTargetDevice,
									Phase = MultiBurnProcessPhase.EraseCD,
									ActionIdentifier = WorkItem.ActionId.Erase,
								};
							}
							else
							{
								if (this._multiActionManager.ManagerState == ThreadState.Running)
								{
									this._multiActionManager.Stop ();
								}
								this.burnContext.LastError.FinalResult = BurnError.InvalidParameter;
							}
						}
					}
				}
				break;

				// The user is prompted with the reason, then an eject-and-wait item is built;
				// unlike the other wait items, it sets no TargetMediaTypes.
				case BurnError.MediumNotSupportedForBufferUnderrunTest:
				case BurnError.ReloadMedium:
				{
					var mediaInfo = new BurnContext.WaitForMediaInfo ();
					mediaInfo.DetectedMediaType = this.cachedTargetDevice.CurrentDiscInDrive.CurrentMediaType;
					mediaInfo.ExpectedMediaTypes = this._cachedCompilation.SupportedMediaTypes;
					mediaInfo.ReasonForWait = this.burnContext.LastError.FinalResult;
					object returnVal = mediaInfo;
					this.burnContext.OnUserInteraction (UserInteractionInputType.ActionWaitForMedium, ref returnVal);

					wf = new WorkItem
					{
						Compilation = this._cachedCompilation,
						TargetDevice = this.cachedTargetDevice,
						Phase = MultiBurnProcessPhase.WaitForAnyDisc,
						ActionIdentifier = WorkItem.ActionId.EjectAndWaitForDisc,
					};
				}
				break;

				// A disc change cannot resolve these errors. The manager is stopped, and with wf
				// null the action fails.
				case BurnError.UserRejectedMediaSwitchAsNotAllowed:
				case BurnError.CannotCopyOpticalMediaWithAACS:
				case BurnError.CannotAccessSourceMedium:
				case BurnError.CannotBurnWithoutImageFile:
				case BurnError.BufferUnderrun:
				{
					Logger.Warn ("BurnAction.ProcessFinished", "Error Occured!");
					if (this._multiActionManager.ManagerState == ThreadState.Running)
					{
						this._multiActionManager.Stop ();
					}
				}
				break;

				// InvalidParameter is the result set earlier when the user cancels or declines;
				// besides stopping the manager, this case resets the multi-burn phase.
				case BurnError.InvalidParameter:
				{
					Logger.Warn ("BurnAction.ProcessFinished", "Aborted!");
					if (this._multiActionManager.ManagerState == ThreadState.Running)
					{
						this._multiActionManager.Stop ();
					}
					this.burnContext.MultiBurnProcessPhase = MultiBurnProcessPhase.None;
				}
				break;

				default:
				{
					Logger.Warn (
						"BurnAction.ProcessFinished",
						"Wrong media type found!" +
						"AutomaticUserInteractionOnWrongMedia is turned on, BUT the" +
						"problem can not be solved here automatically!");
					if (this._multiActionManager.ManagerState == ThreadState.Running)
					{
						this._multiActionManager.Stop ();
					}
				}
				break;
			}

			if (wf != null)
			{
				// The retry burn2 reuses the original compilation and target, unlike the copy
				// sequence's burn2, which burns a temporary image.
				WorkItem burn2 = new WorkItem
				{
					Compilation = this._cachedCompilation,
					TargetDevice = this.cachedTargetDevice,
					Phase = MultiBurnProcessPhase.Burn2,
					ActionIdentifier = WorkItem.ActionId.Burn,
				};

				// The context sees this attempt as succeeded, not failed, since the job continues
				// through the queued items.
				this.burnContext.ActionSucceeded (this);

				this._multiActionManager.AddWorkItem (wf);
				this._multiActionManager.AddWorkItem (burn2);

				// When this runs inside an active manager sequence, the items are only added and
				// the manager is not started again.
				if (this._multiActionManager.ManagerState != ThreadState.Running)
				{
					this._multiActionManager.Start ();
				}
			}
			else
			{
				Logger.Warn (
					"BurnAction.ProcessFinished",
					"AutomaticUserInteractionOnWrongMedia" +
					"has been enabled BUT the problem can not be solved with" +
					"user interaction!");

				this.burnContext.ActionFailed (this);
				this.ReportAboutEndOfBurning ();
			}
			return;
		}
		else
		{
			this.burnContext.ActionFailed (this);
			this.ReportAboutEndOfBurning ();
		}
	}

	/// <summary>
	/// ActionBurnProcessFinished is sent only when the manager is stopped or unstarted and Abort
	/// has not requested a skip; while the manager runs, nothing is sent. The skip flag is cleared
	/// on every call.
	/// </summary>
	private void ReportAboutEndOfBurning ()
	{
		if (ThreadState.Stopped == this._multiActionManager.ManagerState
			|| ThreadState.Unstarted == this._multiActionManager.ManagerState)
		{
			if (this.IsMultiActionManagerReporting == false)
			{
				object obj = null;
				this.burnContext.OnUserInteraction (
					UserInteractionInputType.ActionBurnProcessFinished, ref obj);
			}
		}
		this.IsMultiActionManagerReporting = false;
	}

	#region additional Code


	private static void ReleaseUnmanagedResources ()
	{
	}

	private void ReleaseManagedResources ()
	{
		if (this._multiActionManager != null)
		{
			this._multiActionManager.Dispose ();
		}
		if (this._burnProcess != null)
		{
			this._burnProcess.Dispose ();
			this._burnProcess = null;
			this.IsRunning = false;
			this.CanAbort = false;
		}
	}

	/// <summary>
	/// The manager and any burn process are released only when disposing is true;
	/// ReleaseUnmanagedResources frees nothing.
	/// </summary>
	protected override void Dispose (bool disposing)
	{
		base.Dispose (disposing);

		if (disposing)
		{
			this.ReleaseManagedResources ();
		}
		ReleaseUnmanagedResources ();
	}

	/// <summary>
	/// Set by CheckPrecondition and Start, and read by every later step, including the recovery
	/// items in ProcessFinished.
	/// </summary>
	ICompilation _cachedCompilation = null;

	private BurnProcess _burnProcess = null;
	private MultiActionManager _multiActionManager = null;
	private OpticalDevice _originalTargetDevice = null;
	private ICompilation _originalCompilation = null;
	/// <summary>
	/// Set by Abort, then read and cleared by ReportAboutEndOfBurning.
	/// </summary>
	private bool IsMultiActionManagerReporting = false;

	#endregion
}
}
