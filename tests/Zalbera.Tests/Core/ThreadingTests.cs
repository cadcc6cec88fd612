namespace Zalbera.Tests.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Linq;
	using System.Threading;
	using Crestron.Zalbera.Common.Impl.Canvas;
	using Crestron.Zalbera.Presentation.Core.Utilities.Threading;
	using Xunit;

	public class ThreadingTests
	{
		private static readonly TimeSpan Bound = TimeSpan.FromSeconds(10);

		[Fact]
		public void CommandGuardRefusesWhileAHandleIsOpen()
		{
			var guard = new CommandGuard();

			Assert.True(guard.TryExecute(out long first));
			Assert.Equal(1L, first);
			Assert.False(guard.TryExecute(out long refused));
			Assert.Equal(0L, refused);

			// Execute issues a handle even while one is open; both must complete before TryExecute succeeds.
			long second = guard.Execute();
			guard.Complete(first);
			Assert.False(guard.TryExecute(out _));
			guard.Complete(second);
			Assert.True(guard.TryExecute(out long third));
			Assert.Equal(3L, third);
		}

		[Fact]
		public void PendingTransactionTimesOutAndCompletedOneDoesNot()
		{
			var manager = new TransactionManager<TransactionInfo>();
			var timedOut = new ConcurrentQueue<string>();
			var done = new ManualResetEventSlim();
			Action<TransactionInfo, TaskResult> onTimeout = (t, r) => { timedOut.Enqueue(t.TransactionId); done.Set(); };
			Action completed = () => { };

			Assert.True(manager.StartTransaction(new TransactionInfo("a"), completed, "fail-a", onTimeout, 100));
			Assert.True(manager.StartTransaction(new TransactionInfo("b"), completed, "fail-b", onTimeout, 300));

			Assert.Same(completed, manager.CompleteWithSuccess<Action>(new TransactionInfo("a")));
			Assert.True(done.Wait(Bound));

			Assert.Equal(new[] { "b" }, timedOut.ToArray());
			// Gone after its timeout: nothing left to complete. The callback runs on its own task,
			// which may start before the timeout thread has removed the entry.
			Thread.Sleep(200);
			Assert.Null(manager.CompleteWithFailure<string>(new TransactionInfo("b")));
		}

		[Fact]
		public void DuplicateTransactionIdIsRefusedAndKeepsTheFirstCallbacks()
		{
			var manager = new TransactionManager<TransactionInfo>();
			Action<TransactionInfo, TaskResult> onTimeout = (t, r) => { };

			Assert.True(manager.StartTransaction(new TransactionInfo("id"), "first", "first-fail", onTimeout, 5000));
			Assert.False(manager.StartTransaction(new TransactionInfo("id"), "second", "second-fail", onTimeout, 5000));

			Assert.Equal("first-fail", manager.CompleteWithFailure<string>(new TransactionInfo("id")));
		}

		[Fact]
		public void TransactionsSharingADeadlineAllStartAndAllTimeOut()
		{
			// Threads released together start transactions with the same timeout, so some of them
			// share a deadline (the clock ticks in microseconds here, in milliseconds on Windows).
			const int threads = 4, rounds = 200;
			var manager = new TransactionManager<TransactionInfo>();
			var all = new CountdownEvent(threads * rounds);
			var failures = new ConcurrentQueue<Exception>();
			Action<TransactionInfo, TaskResult> onTimeout = (t, r) => all.Signal();
			var barrier = new Barrier(threads);

			var workers = Enumerable.Range(0, threads).Select(n => new Thread(() =>
			{
				for (int i = 0; i < rounds; i++)
				{
					barrier.SignalAndWait(Bound);
					try { Assert.True(manager.StartTransaction(new TransactionInfo(n + "." + i), "ok", "fail", onTimeout, 300)); }
					catch (Exception e) { failures.Enqueue(e); }
				}
			})).ToList();
			workers.ForEach(w => w.Start());
			workers.ForEach(w => w.Join(Bound));

			Assert.Empty(failures);
			Assert.True(all.Wait(Bound));
		}
	}
}
