/*
 * Runs callbacks one at a time on a dedicated named thread that hosts a WPF Dispatcher loop. The
 * thread starts lazily on first use. InvokeAsync queues work and returns at once, while Invoke
 * waits for the result and calls the callback directly when already on the queue thread.
 */
using IXDEFEN.Core;
using System;
using System.Linq;
using System.Windows.Threading;

namespace MainApp.Library
{
	internal class SerialQueue : Disposable
	{
		private readonly string _name;
		private readonly Lazy<Dispatcher> _threadDispatcher;

		public SerialQueue(string name)
		{
			_name = name;
			_threadDispatcher = new Lazy<Dispatcher>(() => CreateDispatcher());
		}

		private Dispatcher ThreadDispatcher => _threadDispatcher.Value;

		private Dispatcher CreateDispatcher()
		{
			Dispatcher dispatcher = null;

			// The event makes CreateDispatcher wait until the new thread has captured its
			// dispatcher, so the returned value is set by then.
			using (var threadStartedEvent = new System.Threading.ManualResetEventSlim(false))
			{
				new System.Threading.Thread(() =>
				{
					dispatcher = Dispatcher.CurrentDispatcher;
					threadStartedEvent.Set();
					Dispatcher.Run();
				})
				{
					Name = _name
				}.Start();

				threadStartedEvent.Wait();
			}

			return dispatcher;
		}

		protected override void Dispose(bool disposing)
		{
			if (_threadDispatcher != null)
			{
				// Reading Value here also creates the thread if it was never used. InvokeShutdown
				// ends Dispatcher.Run, and Join waits for the thread to exit.
				_threadDispatcher.Value.InvokeShutdown();
				_threadDispatcher.Value.Thread.Join();
			}
		}

		public bool IsInQueue
		{
			get { return System.Threading.Thread.CurrentThread == ThreadDispatcher.Thread; }
		}

		public void InvokeAsync(Action callback)
		{
			ThreadDispatcher.InvokeAsync(callback);
		}

		public void Invoke(Action callback)
		{
			if (IsInQueue)
			{
				callback();
			}
			else
			{
				ThreadDispatcher.Invoke(callback);
			}
		}

		public TResult Invoke<TResult>(Func<TResult> callback)
		{
			if (IsInQueue)
			{
				return callback();
			}
			else
			{
				return ThreadDispatcher.Invoke(callback);
			}
		}

		internal void AssertIsInQueue()
		{
		}
	}
}
