using System;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers {

    /// <summary>
    /// Interface for invokers
    /// </summary>
    public interface IParallelInvoker {

        /// <summary>
        /// Handle a task launching using a custom scheduler
        /// </summary>
        /// <param name="action">if specified it calls the method to prepare task instance</param>
        /// <param name="tasks">Optional tasks (if specified "long runner" not called)</param>
        void LongRunningTasksInvoke(Action<Task> action, Task[] tasks);

        /// <summary>
        /// Handle a task launching using a custom scheduler
        /// </summary>
        /// <param name="action">if specified it calls the method to prepare task instance</param>
        /// <param name="tasks">Optional tasks (if specified "long runner" not called)</param>
        void ParallelInvoke(Action<Task> action, params Task[] tasks);
    }
}
