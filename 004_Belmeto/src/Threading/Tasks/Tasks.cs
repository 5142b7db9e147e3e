/*
 * Exposes one shared ParallelTaskFactory and the scheduler selected by its UseThreadPool setting.
 */
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks
{
    public static class Tasks
    {
        public static ParallelTaskFactory Factory { get; } = new ParallelTaskFactory();

        public static TaskScheduler Scheduler => Factory.Scheduler;
    }
}
