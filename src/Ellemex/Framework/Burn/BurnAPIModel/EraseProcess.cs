using System;
using System.ComponentModel;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using BurnAPILib;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	/// <summary>
	/// Executes an ErasAction with BurnAPI.
	/// Erases and blanks a rewritable disc. The disc will have no file system and no volume label.
	/// </summary>
	internal sealed class EraseProcess : AbstractProcess<ISimpleProgress>
	{
		/// <summary>
		/// Progress is scaled before being passed through the int ReportProgress takes; for
		/// example, 0.123456 becomes 12345 and reads back as 0.12345.
		/// </summary>
		const double scaleFactor = 100000;
		ISimpleProgress burnEngineEraseProgress;
		public EraseProcess(BurnContext parent, EraseAction action)
			: base(parent, action)
		{
		}

		/// <summary>
		/// @copydoc AbstractProcess.Polling
		/// background worker side
		/// </summary>
		protected override void Polling(object sender, DoWorkEventArgs e)
		{
			// initialize burnEngineEraseProgress
			this.burnEngineEraseProgress = this.BurnEngineProgress;
			if (this.burnEngineEraseProgress == null)
			{
				throw new System.InvalidOperationException("No burnEngineEraseProgress given");
			}

			BackgroundWorker worker = sender as BackgroundWorker;
			double percentage = 0;
			double lastPercentage = 0;

			// Poll with separate waiting and cancel checking
			while (!this.burnEngineEraseProgress.WaitForThreadEnd(1000))
			{
				if (worker.CancellationPending)
				{
					break;
				}

				percentage = this.burnEngineEraseProgress.GetProgress();
				percentage *= scaleFactor;
				worker.ReportProgress((int)percentage);
				// A drop in progress is logged as the start of a new phase, not treated as an
				// error.
				if (lastPercentage > percentage)
				{
					Logger.Warn(string.Format("New erase phase started {0}", percentage / scaleFactor));
				}
				lastPercentage = percentage;
				Logger.Debug(string.Format("Erase progress {0}", percentage / scaleFactor));
			}
			// One last read after the loop ends, including after a cancel, so the final value
			// reaches the UI.
			percentage = this.burnEngineEraseProgress.GetProgress();
			percentage *= scaleFactor;
			worker.ReportProgress((int)percentage);
			Logger.Debug(string.Format("Erase progress {0}", percentage / scaleFactor));
		}

		/// <summary>
		/// Update the parent context.
		/// UI thread side
		/// </summary>
		protected override void UpdateProgress(object sender, ProgressChangedEventArgs e)
		{
			// This divides by the same factor used in Polling, giving back the engine's fraction.
			this.parentContext.EraseProgress = (double)e.ProgressPercentage / scaleFactor;
		}
	}

}
