/*
 * A task scheduler that runs queued tasks in order on one foreground thread started in the
 * constructor. That thread consumes a blocking queue until adding is completed or the token is
 * cancelled. MaximumConcurrencyLevel reports the configured number, but queued tasks run only on
 * that single thread; inline requests run on whatever thread asks. Dispose stops the thread first
 * and only then disposes the queue.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    public class MyTaskScheduler : TaskScheduler, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(MyTaskScheduler));

        private readonly BlockingCollection<Task> _tasksCollection = new BlockingCollection<Task>();
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly Thread _mainThread;
        private readonly int _maxDegreeOfParallelism;
        private bool _disposed;

        public MyTaskScheduler() :
            this(Global.DefaultMaxTasks)
        {
        }

        public MyTaskScheduler(int maxDegreeOfParallelism)
        {
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
            _cancellationTokenSource = new CancellationTokenSource();
            // Because the thread is foreground, the process cannot exit while this loop is
            // running, which lasts until Dispose ends it.
            _mainThread = new Thread(Execute) { IsBackground = false };

            if (!_mainThread.IsAlive)
                _mainThread.Start();
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasksCollection.ToArray();
        }

        protected override void QueueTask(Task task)
        {
            if (task != null)
                _tasksCollection.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            Log.Debug($"{nameof(TryExecuteTaskInline)}: {task}");

            // Runs the task on the calling thread whether or not it was queued earlier.
            return TryExecuteTask(task);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            if (!_disposed)
            {
                _tasksCollection.CompleteAdding();

                // Gives the loop 100 ms to drain the remaining tasks after adding stops. If it has
                // not finished by then, cancellation ends the consuming enumeration, and tasks
                // still queued are never run.
                if (!_mainThread.Join(100))
                    _cancellationTokenSource.Cancel();

                _mainThread.Join();

                _tasksCollection.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// Executes the queued tasks
        /// </summary>
        private void Execute()
        {
            try
            {
                foreach (var task in _tasksCollection.GetConsumingEnumerable(_cancellationTokenSource.Token))
                    TryExecuteTask(task);
            }
            catch (OperationCanceledException e)
            {
                Log.Debug(e.Message);
            }
        }
    }
}
