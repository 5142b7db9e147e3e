using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Runs queued tasks on thread pool threads, never more than the given number at a time. Wait
    /// blocks until every queued task, including tasks queued while waiting, has run.
    /// </summary>
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        /// <summary>
        /// Whether the current thread is one of this scheduler's workers.
        /// </summary>
        [ThreadStatic]
        private static bool currentThreadIsProcessingItems;

        private readonly int maxDegreeOfParallelism;
        private readonly LinkedList<Task> tasks = new LinkedList<Task>();

        /// <summary>
        /// Workers currently draining the queue.
        /// </summary>
        private int runningWorkers;

        /// <summary>
        /// Tasks queued and not yet finished or dequeued; guarded by the tasks lock.
        /// </summary>
        private int pendingTasks;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");

            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel
        {
            get { return maxDegreeOfParallelism; }
        }

        /// <summary>
        /// Blocks until no task is queued or running. Must not be called from a task of this
        /// scheduler, which would wait for itself.
        /// </summary>
        public void Wait()
        {
            lock (tasks)
            {
                while (pendingTasks > 0)
                    Monitor.Wait(tasks);
            }
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                Monitor.TryEnter(tasks, ref lockTaken);
                if (lockTaken)
                    return tasks.ToArray();
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(tasks);
            }
        }

        /// <summary>
        /// Queues the task and starts another worker while fewer than the limit are running.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            lock (tasks)
            {
                tasks.AddLast(task);
                pendingTasks++;
                if (runningWorkers >= maxDegreeOfParallelism)
                    return;

                runningWorkers++;
            }

            ThreadPool.UnsafeQueueUserWorkItem(_ => RunTasks(), null);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (tasks)
            {
                if (!tasks.Remove(task))
                    return false;

                TaskDone();
                return true;
            }
        }

        /// <summary>
        /// Only worker threads run tasks inline, so the limit holds; a queued task is taken out of
        /// the queue first, so it cannot run twice.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!currentThreadIsProcessingItems)
                return false;

            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;

            return TryExecuteTask(task);
        }

        /// <summary>
        /// A worker runs queued tasks one after another until the queue is empty.
        /// </summary>
        private void RunTasks()
        {
            currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (tasks)
                    {
                        if (tasks.Count == 0)
                        {
                            runningWorkers--;
                            break;
                        }

                        task = tasks.First.Value;
                        tasks.RemoveFirst();
                    }

                    try
                    {
                        TryExecuteTask(task);
                    }
                    finally
                    {
                        lock (tasks)
                            TaskDone();
                    }
                }
            }
            finally
            {
                currentThreadIsProcessingItems = false;
            }
        }

        /// <summary>
        /// Called under the tasks lock when a task left the scheduler.
        /// </summary>
        private void TaskDone()
        {
            pendingTasks--;
            if (pendingTasks == 0)
                Monitor.PulseAll(tasks);
        }
    }
}
