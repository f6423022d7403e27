/*
 * Checks the shared background worker. Run queues the work with a done callback that records
 * whether the work was canceled, what it threw, and whether the worker still reported running. It
 * then waits up to five seconds for that callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace WifiNetworkSelector.Tests
{
	public class BackgroundThreadTests
	{
		private static Tuple<bool, Exception, bool> Run(Action<CancellationToken> work, Action whileRunning = null)
		{
			var done = new TaskCompletionSource<Tuple<bool, Exception, bool>>();
			// IsRunning is read inside the callback, so Item3 shows whether the worker had already
			// stopped when done was raised.
			BackgroundThread.Instance.Enqueue(work, (canceled, ex) => done.SetResult(Tuple.Create(canceled, ex, BackgroundThread.Instance.IsRunning)));
			whileRunning?.Invoke();
			Assert.True(done.Task.Wait(5000));
			return done.Task.Result;
		}

		[Fact]
		public void DoneGetsWhatTheWorkThrewOnceItHasStopped()
		{
			var error = new InvalidOperationException("failed");

			var result = Run(token => { throw error; });

			Assert.False(result.Item1);
			Assert.Same(error, result.Item2);
			Assert.False(result.Item3);
		}

		[Fact]
		public void CancelCancelsTheRunningWork()
		{
			var started = new ManualResetEventSlim();

			// The work blocks on the token's wait handle, so it can finish early only through
			// Cancel. The five-second timeout bounds a hang.
			var result = Run(token => { started.Set(); token.WaitHandle.WaitOne(5000); }, () =>
			{
				Assert.True(started.Wait(5000));
				Assert.True(BackgroundThread.Instance.IsRunning);
				BackgroundThread.Instance.Cancel();
			});

			Assert.True(result.Item1);
			Assert.Null(result.Item2);
		}
	}
}
