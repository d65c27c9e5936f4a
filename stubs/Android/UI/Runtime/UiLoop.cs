// The stand-in device's UI thread (Android's main looper): one thread running posted work in order, with a SynchronizationContext that posts to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidStub
{
	sealed class UiLoop : SynchronizationContext
	{
		readonly Queue<Tuple<Action, bool>> _queue = new Queue<Tuple<Action, bool>>();
		readonly Thread _thread;
		readonly Action<Exception> _onCrash;
		readonly Stopwatch _clock = Stopwatch.StartNew();
		long _lastActivity;
		int _pending;
		bool _stopped;
		// Pool threads that stay busy while the device starts (a test host keeps some blocked); they are not the device's work.
		readonly int _busyAtStart = BusyAtStart();

		internal UiLoop(Action<Exception> onCrash)
		{
			_onCrash = onCrash;
			_thread = new Thread(Run) { IsBackground = true, Name = "main" };
			_thread.Start();
		}

		internal bool Stopped {
			get { lock (_queue) return _stopped; }
		}

		internal bool IsCurrent {
			get { return Thread.CurrentThread == _thread; }
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			Enqueue(() => d(state));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			Invoke(() => d(state));
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		internal void Enqueue(Action action)
		{
			Enqueue(action, true);
		}

		/// <summary>Queues work; work that repeats on its own (camera frames) does not count when waiting for the device to settle.</summary>
		internal bool Enqueue(Action action, bool counts)
		{
			lock (_queue) {
				if (_stopped)
					return false;
				_queue.Enqueue(Tuple.Create(action, counts));
				if (counts) {
					_pending++;
					_lastActivity = _clock.ElapsedMilliseconds;
				}
				Monitor.PulseAll(_queue);
				return true;
			}
		}

		/// <summary>Runs the action on the UI thread and waits for it; its exception is thrown here.</summary>
		internal void Invoke(Action action)
		{
			if (IsCurrent) {
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim()) {
				var queued = Enqueue(() => {
					try {
						action();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set();
					}
				}, true);
				if (!queued)
					throw new InvalidOperationException("The device has stopped.");
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// Waits until, for quietMs, no counted work has waited or run on the UI thread and the
		/// thread pool has had nothing to do (background work such as decoding posts its result
		/// back), or at most maxMs.
		/// </summary>
		internal void Settle(int quietMs, int maxMs)
		{
			var end = _clock.ElapsedMilliseconds + maxMs;
			var caller = Math.Max(Thread.CurrentThread.IsThreadPoolThread ? 1 : 0, _busyAtStart);
			lock (_queue) {
				for (;;) {
					var now = _clock.ElapsedMilliseconds;
					if (now >= end || _stopped)
						return;
					if (!PoolIdle(caller))
						_lastActivity = now;
					else if (_pending == 0 && now - _lastActivity >= quietMs)
						return;
					Monitor.Wait(_queue, (int)Math.Min(end - now, 20));
				}
			}
		}

		static bool PoolIdle(int caller)
		{
			return ThreadPool.PendingWorkItemCount == 0 && BusyPoolThreads() <= caller;
		}

		/// <summary>The fewest pool threads busy over a few samples, so a short burst of other work is not counted.</summary>
		static int BusyAtStart()
		{
			var fewest = BusyPoolThreads();
			for (var i = 0; i < 5 && fewest > 0; i++) {
				Thread.Sleep(20);
				fewest = Math.Min(fewest, BusyPoolThreads());
			}
			return fewest;
		}

		static int BusyPoolThreads()
		{
			ThreadPool.GetAvailableThreads(out var available, out _);
			ThreadPool.GetMaxThreads(out var max, out _);
			return max - available;
		}

		/// <summary>Stops the thread, then gives the device's background work up to 3 s to end, so it does not run into the next device's start.</summary>
		internal void Stop()
		{
			lock (_queue) {
				_stopped = true;
				_queue.Clear();
				Monitor.PulseAll(_queue);
			}
			var caller = Math.Max(Thread.CurrentThread.IsThreadPoolThread ? 1 : 0, _busyAtStart);
			for (var waited = 0; waited < 3000 && !PoolIdle(caller); waited += 20)
				Thread.Sleep(20);
		}

		void Run()
		{
			SetSynchronizationContext(this);
			Tuple<Action, bool> next = null;
			for (;;) {
				lock (_queue) {
					if (next != null && next.Item2) {
						_pending--;
						_lastActivity = _clock.ElapsedMilliseconds;
						Monitor.PulseAll(_queue);
					}
					while (_queue.Count == 0 && !_stopped)
						Monitor.Wait(_queue);
					if (_stopped)
						return;
					next = _queue.Dequeue();
				}
				try {
					next.Item1();
				} catch (Exception e) {
					_onCrash(e);
				}
			}
		}
	}
}
