/*
 * Tests the erase and eject actions and the burn context that runs them, over a Rig whose target
 * is a FakeDrive. Each test starts an action and lets the worker's report run through the Rig's
 * pump with WaitForFinish. It then reads the result, the running and abortable flags and the
 * current action from the context. Engine results are steered through the FakeDrive: its tray
 * result, its failure flag, or ending its erase by hand.
 */
using System;
using Ellemex.Framework.Burn.ViewModel;
using Xunit;

namespace Ellemex.Framework.Burn.BurnAPIModel.Tests
{
    public class EraseEjectActionTests
    {
        /// <summary>
        /// "none" leaves no target device, and "recorder" targets the image recorder. The others
        /// target a drive that is empty or holds a readable or rewritable disc. Erase fits only the
        /// rewritable disc, while eject fits any drive, even an empty one.
        /// </summary>
        [Theory]
        [InlineData(ActionType.Erase, "none", false)]
        [InlineData(ActionType.Eject, "none", false)]
        [InlineData(ActionType.Erase, "recorder", false)]
        [InlineData(ActionType.Eject, "recorder", false)]
        [InlineData(ActionType.Erase, "empty", false)]
        [InlineData(ActionType.Erase, "readable", false)]
        [InlineData(ActionType.Erase, "rewritable", true)]
        [InlineData(ActionType.Eject, "empty", true)]
        public void Actions_CanStartOnlyOnATargetTheyFit(ActionType type, string target, bool canStart)
        {
            using (var rig = new Rig())
            {
                IAction action = type == ActionType.Erase ? rig.Erase : rig.Eject;
                if (target == "recorder")
                {
                    rig.Context.TargetDevice = new BurnAPIImageRecorder();
                }
                else if (target != "none")
                {
                    rig.UseDrive(target == "empty" ? (DiscType?)null : target == "readable" ? DiscType.DISC_READABLE : DiscType.Rewritable);
                }

                Assert.Equal(canStart, action.CanStart);
                if (!canStart)
                {
                    // A refused start throws and leaves the context idle instead of starting
                    // anything.
                    Assert.Throws<InvalidOperationException>(() => action.Start());
                    Assert.False(rig.Context.ActionIsRunning);
                }
            }
        }

        [Theory]
        [InlineData(BurnAPILib.BurnAPILib_BurnError.BurnAPI_NoError)]
        [InlineData(BurnAPILib.BurnAPILib_BurnError.BurnAPI_Erase_Error)]
        public void Erase_RunsThroughTheEraseProcess_AndReportsTheEnginesResult(BurnAPILib.BurnAPILib_BurnError engineResult)
        {
            using (var rig = new Rig())
            {
                FakeDrive drive = rig.UseDrive(DiscType.Rewritable);
                // FullErase on the context must reach the engine; FullEraseAsked records what
                // EraseDisc was given.
                rig.Context.FullErase = true;
                rig.Erase.Prepare();

                rig.Erase.Start();
                Assert.True(rig.Context.ActionIsRunning);
                // 60 is the fixed estimate FakeDrive returns. The context holds it once the erase
                // starts and clears it to 0 when it ends.
                Assert.Equal(60u, rig.Context.EstimatedEraseTime);
                // FakeEraseProgress keeps the erase open until this call sets its result and a
                // progress of 0.5 and signals its end.
                drive.Erase.End(engineResult, 0.5);
                rig.WaitForFinish();

                Assert.Equal(true, drive.FullEraseAsked);
                // The context's result is expected to be the engine's error converted by value to
                // BurnError.
                Assert.Equal((BurnError)engineResult, rig.Context.LastError.FinalResult);
                Assert.Equal(0.5, rig.Context.EraseProgress);
                Assert.False(rig.Context.ActionIsRunning);
                Assert.Equal(0u, rig.Context.EstimatedEraseTime);
                // Done releases the finished action, after which the context has no current
                // action.
                rig.Erase.Done();
                Assert.Null(rig.Context.CurrentAction);
            }
        }

        [Fact]
        public void Erase_AbortedByTheUser_EndsAsUserCancelled()
        {
            using (var rig = new Rig())
            {
                rig.UseDrive(DiscType.Rewritable);
                rig.Erase.Start();
                Assert.True(rig.Erase.CanAbort);

                // FakeEraseProgress.Abort ends the erase with BurnAPI_Aborted. The context is
                // expected to report that as UserCancelled and to stop being abortable.
                rig.Erase.Abort();
                rig.WaitForFinish();

                Assert.Equal(BurnError.UserCancelled, rig.Context.LastError.FinalResult);
                Assert.False(rig.Context.IsAbortable);
            }
        }

        [Fact]
        public void Erase_DisposedWhileRunning_StillEndsTheContextsAction()
        {
            using (var rig = new Rig())
            {
                rig.UseDrive(DiscType.Rewritable);
                rig.Erase.Start();

                ((IDisposable)rig.Erase).Dispose();
                rig.WaitForFinish();

                Assert.Equal(BurnError.UserCancelled, rig.Context.LastError.FinalResult);
                Assert.False(rig.Context.ActionIsRunning);
            }
        }

        [Fact]
        public void Erase_FailsThroughTheContext_WhenTheEngineCannotStartIt()
        {
            using (var rig = new Rig())
            {
                // EraseDisc now throws COMException, so the erase fails as it starts.
                rig.UseDrive(DiscType.Rewritable).EngineFails = true;

                rig.Erase.Start();

                // No WaitForFinish is needed: the finished event has already been raised when
                // Start returns, and the action can be started again.
                Assert.True(rig.Finished.IsSet);
                Assert.Equal(BurnError.ActionInternalError, rig.Context.LastError.FinalResult);
                Assert.False(rig.Context.ActionIsRunning);
                Assert.False(rig.Context.IsAbortable);
                Assert.True(rig.Erase.CanStart);
            }
        }

        [Fact]
        public void Context_DoesNotReportAnEarlierActionsError_ForTheNextAction()
        {
            using (var rig = new Rig())
            {
                FakeDrive drive = rig.UseDrive(DiscType.Rewritable);
                drive.TrayMoveResult = BurnAPILib.BurnAPILib_BurnError.BurnAPI_TrayMoveError;
                rig.Eject.Start();
                rig.WaitForFinish();
                Assert.Equal(BurnError.ErrorDriveFailure, rig.Context.LastError.FinalResult);

                // Reset so that the next check sees only the erase's finish, not the eject's.
                rig.Finished.Reset();
                drive.EngineFails = true;
                rig.Erase.Start();

                Assert.True(rig.Finished.IsSet);
                // The erase's failure replaces the earlier ErrorDriveFailure instead of being
                // hidden by it.
                Assert.Equal(BurnError.ActionInternalError, rig.Context.LastError.FinalResult);
            }
        }

        /// <summary>
        /// A tray error and a COMException from TrayMove both end as ErrorDriveFailure. The tray
        /// moves once in every row, since FakeDrive counts the call before it throws.
        /// </summary>
        [Theory]
        [InlineData(BurnAPILib.BurnAPILib_BurnError.BurnAPI_NoError, false, BurnError.NoError)]
        [InlineData(BurnAPILib.BurnAPILib_BurnError.BurnAPI_TrayMoveError, false, BurnError.ErrorDriveFailure)]
        [InlineData(BurnAPILib.BurnAPILib_BurnError.BurnAPI_NoError, true, BurnError.ErrorDriveFailure)]
        public void Eject_MovesTheTray_AndReportsTheResult(BurnAPILib.BurnAPILib_BurnError trayMoveResult, bool engineFails, BurnError expected)
        {
            using (var rig = new Rig())
            {
                // An empty drive is enough for an eject.
                FakeDrive drive = rig.UseDrive(null);
                drive.TrayMoveResult = trayMoveResult;
                drive.EngineFails = engineFails;

                rig.Eject.Start();
                rig.WaitForFinish();

                Assert.Equal(1, drive.TrayMoves);
                Assert.Equal(expected, rig.Context.LastError.FinalResult);
                Assert.False(rig.Context.ActionIsRunning);
                rig.Eject.Done();
                Assert.Null(rig.Context.CurrentAction);
            }
        }

        [Fact]
        public void Context_RefusesASecondActionWhileOneRuns()
        {
            using (var rig = new Rig())
            {
                rig.UseDrive(DiscType.Rewritable);
                // The eject's report back waits in the pump's queue until WaitForFinish runs it,
                // so the eject is still the current action below.
                rig.Eject.Start();

                Assert.False(rig.Erase.CanStart);
                Assert.Throws<InvalidOperationException>(() => rig.Erase.Start());
                // The context's own start check refuses the erase too and leaves the eject
                // current.
                Assert.False(rig.Context.ActionStarting(rig.Erase));
                Assert.Same(rig.Eject, rig.Context.CurrentAction);

                rig.WaitForFinish();
                Assert.True(rig.Erase.CanStart);
            }
        }

        [Fact]
        public void Context_AsksTheUserThroughItsListener()
        {
            var context = new BurnContext(new TestBurnModel());
            object data = "inserted disc";
            // With no listener the context answers None.
            Assert.Equal(UserInteractionReturnType.None, context.OnUserInteraction(UserInteractionInputType.InvalidMedia, ref data));

            // The listener sees the input type and data and may replace both the data and the
            // answer. Both come back to the caller, the data through ref.
            context.UserInteraction += (sender, e) =>
            {
                Assert.Equal(UserInteractionInputType.InvalidMedia, e.InputType);
                Assert.Equal("inserted disc", e.Data);
                e.Data = "other disc";
                e.Answer = UserInteractionReturnType.DoIt;
            };

            Assert.Equal(UserInteractionReturnType.DoIt, context.OnUserInteraction(UserInteractionInputType.InvalidMedia, ref data));
            Assert.Equal("other disc", data);
        }
    }
}
