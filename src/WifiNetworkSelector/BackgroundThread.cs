using System;
using System.Collections.Concurrent;
using System.Threading;
using Zalrevel.Startup;

namespace WifiNetworkSelector
{
	/// <summary>
	/// Runs the wizard's work one piece at a time on a worker thread.
	/// </summary>
	internal class BackgroundThread : NotifyPropertyChangedBase
	{
		public static BackgroundThread Instance { get; } = new BackgroundThread();

		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private CancellationTokenSource cancellation = new CancellationTokenSource();
		private bool isRunning;

		private BackgroundThread()
		{
			new Thread(() =>
			{
				foreach (var job in queue.GetConsumingEnumerable())
				{
					job();
				}
			}) { IsBackground = true, Name = "BackgroundThread" }.Start();
		}

		public bool IsRunning
		{
			get { return isRunning; }
			private set
			{
				isRunning = value;
				NotifyPropertyChanged(() => IsRunning);
			}
		}

		/// <summary>
		/// done gets whether the work was canceled and what it threw. It is called once IsRunning
		/// is false again, on the enqueuing thread's SynchronizationContext when it has one.
		/// </summary>
		public void Enqueue(Action<CancellationToken> work, Action<bool, Exception> done)
		{
			var context = SynchronizationContext.Current;
			queue.Add(() =>
			{
				cancellation = new CancellationTokenSource();
				Exception error = null;
				IsRunning = true;
				try
				{
					work(cancellation.Token);
				}
				catch (Exception ex)
				{
					error = ex;
				}
				IsRunning = false;

				var canceled = cancellation.IsCancellationRequested;
				if (context != null)
				{
					context.Post(o => done(canceled, error), null);
				}
				else
				{
					done(canceled, error);
				}
			});
		}

		/// <summary>
		/// Cancels the token of the work that runs now.
		/// </summary>
		public void Cancel()
		{
			cancellation.Cancel();
		}
	}
}
