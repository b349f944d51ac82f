/*
 * Checks that a started ActionsUIService passes only faulted actions from the queue to the action
 * UI. It enqueues one failing action and one succeeding action, then waits until both have
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Actions;
using MainApp.Services;
using Xunit;

namespace MainApp.Tests
{
	public class ActionsUIServiceTests
	{
		/// <summary>
		/// Records every action the service shows, so the test can count them and read the shown
		/// action's error title.
		/// </summary>
		private class RecordingActionUI : IActionUI
		{
			public readonly List<IRunningAction> Shown = new List<IRunningAction>();

			public void Show(IRunningAction action) => Shown.Add(action);
		}

		[Fact]
		public void ShowsTheActionUIForAFaultedActionOnly()
		{
			var queue = new ActionsQueue();
			var actionUI = new RecordingActionUI();
			new ActionsUIService(queue, actionUI).Start();
			// There is one signal per enqueued action, so the wait ends only after both the
			// failing work and the succeeding work have finished.
			var finished = new CountdownEvent(2);

			foreach (var work in new Action[] { () => throw new InvalidOperationException("failed"), () => { } })
			{
				queue.Enqueue("Check Health", "Unable to check health", new object[0], work)
					.WhenStarted(action => action.Promise.WhenFinished(() => finished.Signal()));
			}

			// The ten-second bound stops a stalled queue from hanging the run: Wait then returns
			// false and the assertion fails.
			Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
			// Single fails if the successful action was shown as well, or if the faulted one never
			// was.
			var shown = Assert.Single(actionUI.Shown);
			Assert.Equal("Unable to check health", shown.ErrorTitle);
		}
	}
}
