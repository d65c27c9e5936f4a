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

		internal UiLoop(Action<Exception> onCrash)
		{
			_onCrash = onCrash;
			_thread = new Thread(Run) { IsBackground = true, Name = "main" };
			_thread.Start();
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
		internal void Enqueue(Action action, bool counts)
		{
			lock (_queue) {
				if (_stopped)
					return;
				_queue.Enqueue(Tuple.Create(action, counts));
				if (counts) {
					_pending++;
					_lastActivity = _clock.ElapsedMilliseconds;
				}
				Monitor.PulseAll(_queue);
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
				Enqueue(() => {
					try {
						action();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>Waits until no counted work has been waiting or running for quietMs, or at most maxMs.</summary>
		internal void Settle(int quietMs, int maxMs)
		{
			var end = _clock.ElapsedMilliseconds + maxMs;
			lock (_queue) {
				for (;;) {
					var now = _clock.ElapsedMilliseconds;
					if (now >= end || _stopped)
						return;
					var quietFor = now - _lastActivity;
					if (_pending == 0 && quietFor >= quietMs)
						return;
					Monitor.Wait(_queue, (int)Math.Min(end - now, 20));
				}
			}
		}

		internal void Stop()
		{
			lock (_queue) {
				_stopped = true;
				_queue.Clear();
				Monitor.PulseAll(_queue);
			}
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
