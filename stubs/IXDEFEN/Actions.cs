// Stand-in for the maker's Actions and ActionsUI libraries: a queue that runs its work one action at
// a time on a background thread, and a UI that shows a failed action's error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Actions
{
	public interface IPromise
	{
		void WhenFinished(Action callback);
		void WhenFaulted(Action<Exception> callback);
	}

	public interface IRunningAction
	{
		string Title { get; }
		string ErrorTitle { get; }
		IEnumerable<object> Targets { get; }
		IPromise Promise { get; }
	}

	public interface IFuture
	{
		void WhenStarted(Action<IRunningAction> callback);
	}

	public class QueuedActionEventArgs : EventArgs
	{
		public QueuedActionEventArgs(IFuture future)
		{
			Future = future;
		}

		public IFuture Future { get; }
	}

	public interface IActionsQueue
	{
		event EventHandler<QueuedActionEventArgs> ActionQueued;

		IEnumerable<IRunningAction> RunningActions { get; }

		IFuture Enqueue(string title, string errorTitle, IEnumerable<object> targets, Action work);
	}

	public interface IActionUI
	{
		void Show(IRunningAction action);
	}

	public class ActionsQueue : IActionsQueue, IDisposable
	{
		private readonly BlockingCollection<QueuedAction> _queue = new BlockingCollection<QueuedAction>();
		private readonly List<IRunningAction> _runningActions = new List<IRunningAction>();

		public ActionsQueue()
		{
			new Thread(Run) { IsBackground = true, Name = "Actions queue" }.Start();
		}

		public event EventHandler<QueuedActionEventArgs> ActionQueued;

		public IEnumerable<IRunningAction> RunningActions
		{
			get { lock (_runningActions) return _runningActions.ToArray(); }
		}

		public IFuture Enqueue(string title, string errorTitle, IEnumerable<object> targets, Action work)
		{
			var action = new QueuedAction(title, errorTitle, targets.ToArray(), work);
			ActionQueued?.Invoke(this, new QueuedActionEventArgs(action));
			_queue.Add(action);
			return action;
		}

		private void Run()
		{
			foreach (var action in _queue.GetConsumingEnumerable())
			{
				lock (_runningActions) _runningActions.Add(action);
				action.Run(() => { lock (_runningActions) _runningActions.Remove(action); });
			}
		}

		public void Dispose() => _queue.CompleteAdding();

		private class QueuedAction : IFuture, IRunningAction, IPromise
		{
			private readonly Action _work;
			private readonly List<Action> _whenStarted = new List<Action>();
			private readonly List<Action> _whenFinished = new List<Action>();
			private bool _isStarted;
			private bool _isFinished;
			private Exception _exception;

			public QueuedAction(string title, string errorTitle, object[] targets, Action work)
			{
				Title = title;
				ErrorTitle = errorTitle;
				Targets = targets;
				_work = work;
			}

			public string Title { get; }
			public string ErrorTitle { get; }
			public IEnumerable<object> Targets { get; }
			public IPromise Promise => this;

			public void Run(Action onEnd)
			{
				Settle(ref _isStarted, _whenStarted);
				try
				{
					_work();
				}
				catch (Exception exception)
				{
					_exception = exception;
				}
				onEnd();
				Settle(ref _isFinished, _whenFinished);
			}

			public void WhenStarted(Action<IRunningAction> callback) => When(ref _isStarted, _whenStarted, () => callback(this));

			public void WhenFinished(Action callback) => When(ref _isFinished, _whenFinished, callback);

			public void WhenFaulted(Action<Exception> callback) => When(ref _isFinished, _whenFinished, () =>
			{
				if (_exception != null)
					callback(_exception);
			});

			/// <summary>
			/// Runs the callback at once when the state is already reached, else keeps it for then.
			/// </summary>
			private void When(ref bool reached, List<Action> callbacks, Action callback)
			{
				lock (callbacks)
				{
					if (!reached)
					{
						callbacks.Add(callback);
						return;
					}
				}
				callback();
			}

			private void Settle(ref bool reached, List<Action> callbacks)
			{
				Action[] pending;
				lock (callbacks)
				{
					reached = true;
					pending = callbacks.ToArray();
					callbacks.Clear();
				}
				foreach (var callback in pending)
					callback();
			}
		}
	}
}

namespace ActionsUI
{
	using Actions;

	public class StackedActionUI : IActionUI
	{
		public void Show(IRunningAction action)
		{
			action.Promise.WhenFaulted(exception =>
				Application.Current.Dispatcher.BeginInvoke((Action)(() =>
					MessageBox.Show(exception.Message, action.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error))));
		}
	}
}
