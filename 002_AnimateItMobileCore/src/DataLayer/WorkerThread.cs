using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AnimateItMobile.Core.DataLayer
{
    /// <summary>
    /// Runs queued callbacks one at a time on a single dedicated thread, so work that must stay on
    /// one thread goes through here.
    /// </summary>
    public class WorkerThread : IDisposable
    {
        private Thread _thread;
        private bool _isDisposed = false;
        private ConcurrentQueue<WorkItem> _workItems = new ConcurrentQueue<WorkItem>();

        private class WorkItem
        {
            public Barrier barrier;
            public Func<object> action;
            public object result;
            public Exception error;
        }

        public WorkerThread()
        {
            _thread = new Thread(ThreadRun);
            _thread.Start();
        }

        public void Dispose()
        {
            // Only sets a flag and the thread is not joined. The loop still runs the items already
            // queued, so their callers are released, and then stops.
            _isDisposed = true;
        }

        private void ThreadRun(object state)
        {
            while (!_isDisposed || !_workItems.IsEmpty)
            {
                // Each item gets a two-party barrier, so the caller waits until the result is
                // stored.
                while (_workItems.TryDequeue(out WorkItem item))
                {
                    // An exception from the callback is handed to the waiting caller, which
                    // throws it.
                    try
                    {
                        item.result = item.action();
                    }
                    catch (Exception e)
                    {
                        item.error = e;
                    }
                    item.barrier.SignalAndWait();
                }
                // Sleep(0) only yields, so an idle worker keeps spinning.
                Thread.Sleep(0);
            }
        }

        /// <summary>
        /// Invokes the specified callback on the WorkerThread and blocks until complete.
        /// If we're already on the right thread, executes synchronously.
        /// </summary>
        public T Invoke<T>(Func<T> callback)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("WorkerThread");
            }
            // Calls made from the worker thread run inline; queuing them would deadlock while the
            // worker waits on its own barrier.
            if (Thread.CurrentThread.ManagedThreadId == _thread.ManagedThreadId)
            {
                return callback();
            }
            var item = new WorkItem
            {
                barrier = new Barrier(2),
                action = () => callback(),
            };
            _workItems.Enqueue(item);
            item.barrier.SignalAndWait();
            if (item.error != null)
                ExceptionDispatchInfo.Throw(item.error);
            return (T)item.result;
        }

        public void Invoke(Action callback)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("WorkerThread");
            }

            if (Thread.CurrentThread.ManagedThreadId == _thread.ManagedThreadId)
            {
                 callback();
                 return;
            }

            var item = new WorkItem
            {
                barrier = new Barrier(2),
                action = () => {
                    callback();
                    return null;
                }
            };
            _workItems.Enqueue(item);
            item.barrier.SignalAndWait();
            if (item.error != null)
                ExceptionDispatchInfo.Throw(item.error);
        }
    }
}
