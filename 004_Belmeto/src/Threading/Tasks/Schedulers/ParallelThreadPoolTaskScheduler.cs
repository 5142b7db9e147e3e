using System;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Provides a task scheduler that uses the thread pool to invoke tasks.
    /// </summary>
    public sealed class ParallelThreadPoolTaskScheduler : ParallelTaskSchedulerBase
    {
        /// <summary>
        /// Normal tasks run on pool threads; long-running ones keep the base behaviour of one
        /// background thread each.
        /// </summary>
        public override void ParallelInvoke(Action<Task> action, params Task[] tasks)
        {
            tasks.InvokeActionOnTasksThreadPooled(action);
        }
    }
}
