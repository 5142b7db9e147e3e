using System;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Provides a task scheduler that uses dedicated threads to invoke tasks.
    /// </summary>
    public sealed class ParallelDedicatedThreadsTaskScheduler : ParallelTaskSchedulerBase
    {
        /// <summary>
        /// Gets or sets a value that determines whether to use background or foreground threads.
        /// </summary>
        public bool UseForegroundThreads { get; set; }

        /// <summary>
        /// Every task gets a new thread, background unless UseForegroundThreads is set; the call
        /// returns after all of them end.
        /// </summary>
        public override void LongRunningTasksInvoke(Action<Task> action, params Task[] tasks)
        {
            tasks.InvokeActionOnTasksThreaded(action, !UseForegroundThreads);
        }

        /// <summary>
        /// Normal tasks also get one new thread each, so a group of N tasks starts N threads.
        /// </summary>
        public override void ParallelInvoke(Action<Task> action, params Task[] tasks)
        {
            InternalTasksInvoke(action, tasks);
        }

        void InternalTasksInvoke(Action<Task> action, Task[] tasks)
        {
            tasks.InvokeActionOnTasksThreaded(action, !UseForegroundThreads);
        }
    }
}
