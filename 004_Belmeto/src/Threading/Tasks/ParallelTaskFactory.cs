/*
 * A TaskFactory whose base default scheduler is the shared thread-pool parallel scheduler, with
 * continuations set to execute synchronously. Both scheduler instances are static and created
 * lazily on first access, so all factories share them. The Scheduler property picks one of them
 * from UseThreadPool, but it does not change the scheduler the base factory was constructed with.
 */
using Belmeto.Threading.Tasks.Schedulers;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks
{
    public class ParallelTaskFactory : TaskFactory
    {
        private static readonly Lazy<ParallelDedicatedThreadsTaskScheduler> dedicatedThreadsScheduler = new Lazy<ParallelDedicatedThreadsTaskScheduler>(() => new ParallelDedicatedThreadsTaskScheduler());
        private static readonly Lazy<ParallelThreadPoolTaskScheduler> threadPoolScheduler = new Lazy<ParallelThreadPoolTaskScheduler>(() => new ParallelThreadPoolTaskScheduler());

        private bool useForeGroundThreads;

        public ParallelTaskFactory() : base(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.ExecuteSynchronously, ThreadPoolScheduler)
        {
        }

        public static ParallelDedicatedThreadsTaskScheduler DedicatedThreadsScheduler => dedicatedThreadsScheduler.Value;

        public static ParallelThreadPoolTaskScheduler ThreadPoolScheduler => threadPoolScheduler.Value;

        public TaskScheduler Scheduler => UseThreadPool ? ThreadPoolScheduler : DedicatedThreadsScheduler;

        public bool UseForeGroundThreads
        {
            get => useForeGroundThreads;

            set
            {
                useForeGroundThreads = value;
                // Writes through to the shared dedicated-threads scheduler, so setting this on one
                // factory changes thread mode for every user of that scheduler.
                DedicatedThreadsScheduler.UseForegroundThreads = useForeGroundThreads;
            }
        }

        public bool UseThreadPool { get; set; }
    }
}
