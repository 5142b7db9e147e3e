using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Queued tasks are drained by the thread that queues them, so the call that starts a task can
    /// block until a whole batch has run.
    /// </summary>
    public abstract class ParallelTaskSchedulerBase : TaskScheduler, IParallelInvoker
    {
        /// <summary>
        /// Whether the current thread is processing work items.
        /// </summary>
        [ThreadStatic]
        private static Boolean currentThreadIsProcessingItems;


        private readonly Int32 maxDegreeOfParallelism;
        readonly LinkedList<Task> tasks = new LinkedList<Task>();

        /// <summary>
        /// The number of task processing runs that are active.
        /// </summary>
        private volatile Int32 runningOrQueuedCount;

        /// <summary>
        /// Initializes the scheduler with the given maximum concurrency level.
        /// </summary>
        /// <param name="maxDegreeOfParallelism">The maximum degree of parallelism provided by this scheduler.</param>
        protected ParallelTaskSchedulerBase(Int32 maxDegreeOfParallelism)
        {
            // Zero or negative levels are rejected.
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException("maxDegreeOfParallelism");

            this.maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        /// <summary>
        /// Task scheduler.
        /// </summary>
        protected ParallelTaskSchedulerBase()
            : this(Global.DefaultMaxTasks)
        {
        }

        public override Int32 MaximumConcurrencyLevel
        {
            get { return maxDegreeOfParallelism; }
        }

        #region IParallelInvoker Members

        public virtual void LongRunningTasksInvoke(Action<Task> action, params Task[] tasks)
        {
            tasks.InvokeActionOnTasksThreaded(action);
        }

        public abstract void ParallelInvoke(Action<Task> action, params Task[] tasks);

        #endregion

        /// <summary>
        /// Gets the tasks scheduled for this scheduler.
        /// </summary>
        /// <returns>An enumerable of all tasks queued to this scheduler.</returns>
        /// <exception cref="NotSupportedException">Thrown when the tasks cannot be retrieved.</exception>
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            Boolean lockTaken = false;
            try
            {
                // The lock is tried without waiting; if it is held, NotSupportedException is
                // thrown instead of blocking.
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
        /// Queues a task to the scheduler.
        /// </summary>
        /// <param name="task">The task to be queued.</param>
        protected override void QueueTask(Task task)
        {
            // The count is checked and raised under the lock that the drain loop lowers it under.
            lock (tasks)
            {
                tasks.AddLast(task);

                // At the limit, the task stays in the list and an active drain loop picks it up.
                if (runningOrQueuedCount >= maxDegreeOfParallelism)
                    return;

                runningOrQueuedCount++;
            }
            // Runs synchronously on the calling thread.
            RunTasks();
        }

        /// <summary>
        /// Tries to dequeue a task from the scheduler.
        /// </summary>
        /// <param name="task">The task to be dequeued.</param>
        /// <returns>Whether the task could be found and removed.</returns>
        protected override bool TryDequeue(Task task)
        {
            lock (tasks)
                return tasks.Remove(task);
        }

        /// <summary>
        /// Tries to execute a task synchronously on the scheduler.
        /// </summary>
        /// <param name="task">The task to be executed.</param>
        /// <param name="taskWasPreviouslyQueued">Whether the task was previously queued to the scheduler.</param>
        /// <returns>Whether the task could be executed on the scheduler.</returns>
        protected override Boolean TryExecuteTaskInline(Task task, Boolean taskWasPreviouslyQueued)
        {
            if (!currentThreadIsProcessingItems)
                return false;

            // A queued task is removed first so a drain loop does not pick it up a second time.
            if (taskWasPreviouslyQueued)
                TryDequeue(task);

            return TryExecuteTask(task);
        }

        /// <summary>
        /// Group the tasks into two categories: long running tasks and normal tasks.
        /// Long running tasks are handed to LongRunningTasksInvoke, because they may
        /// run for a long time or wait for long IO operations. Normal tasks are run
        /// in parallel in groups of at most the maximum degree of parallelism.
        /// </summary>
        private void RunTasks()
        {
            // Takes every queued task in one pass and only then runs them, so tasks queued later
            // wait for the next drain.
            var taskList = new List<Task>();
            var longRunningTasks = new List<Task>();

            // Process all available items in the queue.
            currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    // Try to dequeue a task from the local queue.
                    lock (tasks)
                    {
                        if (tasks.Count == 0)
                        {
                            // No more tasks remain to process for now, so exit.
                            runningOrQueuedCount--;
                            break;
                        }

                        // Get the next item from the queue
                        var task = tasks.First.Value;

                        if ((task.CreationOptions & TaskCreationOptions.LongRunning) != 0)
                            longRunningTasks.Add(task);
                        else
                            taskList.Add(task);

                        tasks.RemoveFirst();
                    }
                }

                // All long-running tasks start at once and must all finish before any normal task
                // starts.
                if (longRunningTasks.Count > 0)
                    LongRunningTasksInvoke(t => TryExecuteTask(t), longRunningTasks.ToArray());

                // if there are some normal tasks
                if (taskList.Count > 0)
                {
                    // run this in parallel
                    var taskGroups = taskList.GroupBy(task => taskList.IndexOf(task) / maxDegreeOfParallelism);

                    foreach (var taskGroup in taskGroups)
                        ParallelInvoke(t => TryExecuteTask(t), taskGroup.ToArray());
                }
            }
            finally
            {
                // We're done processing items on the current thread
                currentThreadIsProcessingItems = false;
            }
        }
    }
}
