/*
 * Exercises the threading helpers: the task serializers, the parallel and single-thread
 * schedulers, the directory walker and the folder watcher, plus a bounded scheduler and
 * QueuedThreads in a class that runs alone. Overlap measures concurrency: each Work call bumps a
 * live counter, records the highest value seen and counts finished calls, so Max shows how many
 * ran at once and Done how many ran. Waits use timeouts so that a hang fails the test instead of
 * blocking it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belmeto.IO;
using Belmeto.Threading;
using Belmeto.Threading.Tasks;
using Belmeto.Threading.Tasks.Schedulers;
using Xunit;

namespace Belmeto.Tests
{
    /// <summary>
    /// Tests that change or read process-wide state (default task scheduler, log4net loggers, the
    /// image viewer, performance counters) run alone, after the others.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SerialCollection
    {
        public const string Name = "Process-wide state";
    }

    /// <summary>Runs work and records the highest number of runs at the same time.</summary>
    internal class Overlap
    {
        private int _current;
        /// <summary>
        /// Max is updated under a lock and Done with Interlocked, so both can be read once the work
        /// has finished.
        /// </summary>
        public int Max, Done;

        public void Work()
        {
            int now = Interlocked.Increment(ref _current);
            lock (this)
                Max = Math.Max(Max, now);
            // The sleep keeps each call alive long enough for concurrent calls to overlap.
            Thread.Sleep(5);
            Interlocked.Decrement(ref _current);
            Interlocked.Increment(ref Done);
        }
    }

    public class ThreadingTests
    {
        [Fact]
        public void SerializerKeepsOrderPastAFaultUnlessToldToClearAndDropsOverruns()
        {
            var order = new ConcurrentQueue<int>();
            // Item 2 throws, yet 3, 4 and 5 still run afterwards in the order given.
            var serializer = new TaskSerializer<int>(i =>
            {
                Thread.Sleep(1);
                order.Enqueue(i);
                if (i == 2)
                    throw new InvalidOperationException("fault");
            }) { MaxSize = 10 };
            var done = new ManualResetEventSlim();
            for (int i = 0; i < 6; i++)
                serializer.Run(i);
            // Queued after the six items, so done is set only once all of them have run.
            serializer.Run(done.Set);
            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, order);

            var faulted = new ManualResetEventSlim();
            var cleared = new ConcurrentQueue<int>();
            // Every item waits for faulted and then throws; with ClearQueueOnException, the fault
            // of item 0 drops items 1 and 2, which are still waiting.
            var clearing = new TaskSerializer<int>(i => { faulted.Wait(5000); cleared.Enqueue(i); throw new InvalidOperationException("fault"); })
                { MaxSize = 10, ClearQueueOnException = true };
            for (int i = 0; i < 3; i++)
                clearing.Run(i);
            faulted.Set();
            var after = new ManualResetEventSlim();
            // Queues after.Set again and again until one of them runs, for up to five seconds.
            Assert.True(SpinWait.SpinUntil(() => { clearing.Run(after.Set); return after.Wait(20); }, 5000));
            Assert.Equal(new[] { 0 }, cleared);

            var gate = new ManualResetEventSlim();
            var ran = new ConcurrentQueue<int>();
            var last = new ManualResetEventSlim();
            // With no MaxSize, a plain request made while one is running is refused, but one
            // marked ProcessRequired is accepted.
            var noQueue = new TaskSerializer<int>(i => { gate.Wait(5000); ran.Enqueue(i); });
            Assert.True(noQueue.Run(new ActionInfo<int>(noQueue.DefaultParameterizedAction, 1)));
            Assert.False(noQueue.Run(new ActionInfo<int>(noQueue.DefaultParameterizedAction, 2)));
            Assert.True(noQueue.Run(new ActionInfo<int>(noQueue.DefaultParameterizedAction, 3) { ProcessRequired = true }));
            Assert.True(noQueue.Run(new ActionInfo<int>(i => last.Set(), 4) { ProcessRequired = true }));
            gate.Set();
            Assert.True(last.Wait(5000));
            // Item 2 was refused, and item 4 ran a different action that only set last.
            Assert.Equal(new[] { 1, 3 }, ran);

            var overlap = new Overlap();
            // One call runs while at most two wait, so of five quick calls only three run, and
            // never at once.
            var simple = new TaskSerializerSimple(overlap.Work) { MaxQueue = 2 };
            for (int i = 0; i < 5; i++)
                simple.Run();
            Assert.True(SpinWait.SpinUntil(() => overlap.Done == 3, 5000));
            Assert.Equal(1, overlap.Max);
        }

        [Fact]
        public void ParallelAndSingleThreadSchedulersRunEveryTask()
        {
            var factory = new ParallelTaskFactory();
            using (var single = new MyTaskScheduler())
            {
                foreach (var scheduler in new[] { ParallelTaskFactory.DedicatedThreadsScheduler, ParallelTaskFactory.ThreadPoolScheduler, (TaskScheduler)single })
                {
                    // Every third task asks for LongRunning; results are read in array order, so
                    // completion order does not matter.
                    var tasks = Enumerable.Range(0, 6)
                        .Select(i => factory.StartNew(() => i * 2, CancellationToken.None, i % 3 == 0 ? TaskCreationOptions.LongRunning : TaskCreationOptions.None, scheduler))
                        .ToArray();
                    Assert.True(Task.WaitAll(tasks, 5000), scheduler.GetType().Name);
                    Assert.Equal(new[] { 0, 2, 4, 6, 8, 10 }, tasks.Select(t => t.Result));
                }
            }
        }

        [Fact]
        public void DirectoryWalkerFindsEveryVisibleFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "walker-" + Guid.NewGuid().ToString("N"));
            string extra = root + "-extra";
            // The walker should report each folder below root except the hidden one and what sits
            // under stop.
            foreach (var folder in new[] { "a/a1/a11", "a/a2", "b", ".hidden/inside", "stop/below" })
                Directory.CreateDirectory(Path.Combine(root, folder));
            Directory.CreateDirectory(Path.Combine(extra, "e1"));
            try
            {
                var found = new ConcurrentBag<string>();
                using (var walker = new DirectoryWalker(root))
                {
                    walker.DirectoryFound += (sender, args) =>
                    {
                        found.Add(args.Directory.FullName.Replace(extra, "X").Replace(root, "R"));
                        // Cancel on stop keeps its subfolder out but still reports stop itself.
                        args.Cancel = args.Directory.Name == "stop";
                        // Extra folders can be added from a handler; the extra tree is walked,
                        // while a folder that does not exist is not reported.
                        if (args.Directory.Name == "b")
                            args.MoreDirectories = new List<DirectoryInfo> { new DirectoryInfo(extra), new DirectoryInfo(extra + "-missing") };
                    };
                    walker.Run();
                }

                // The bag has no order, so both sides are compared after an ordinal sort; the
                // expected paths use / as the separator.
                Assert.Equal(new[] { "R", "R/a", "R/a/a1", "R/a/a1/a11", "R/a/a2", "R/b", "R/stop", "X", "X/e1" }, found.OrderBy(f => f, StringComparer.Ordinal));
            }
            finally
            {
                Directory.Delete(root, true);
                Directory.Delete(extra, true);
            }
        }

        [Fact]
        public void FolderWatcherRunsItsActionOnAChange()
        {
            string root = Path.Combine(Path.GetTempPath(), "watch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                var changed = new BlockingCollection<string>();
                using (var watcher = new FolderWatcher(root, e => changed.Add(e.Name)))
                {
                    // Enabled first, so the write below is seen.
                    watcher.IsEnabled = true;
                    File.WriteAllText(Path.Combine(root, "new.txt"), "x");

                    Assert.True(changed.TryTake(out var name, 5000));
                    Assert.Equal("new.txt", name);
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }

    /// <summary>Alone, so that a busy thread pool does not hide the concurrency.</summary>
    [Collection(SerialCollection.Name)]
    public class SchedulerBoundTests
    {
        [Fact]
        public void LimitedSchedulerNeverRunsMoreThanItsLevel()
        {
            var overlap = new Overlap();
            var scheduler = new LimitedConcurrencyLevelTaskScheduler(3);
            for (int i = 0; i < 24; i++)
                Task.Factory.StartNew(overlap.Work, CancellationToken.None, TaskCreationOptions.None, scheduler);

            // Wait runs on another task with a timeout, so a hang fails instead of blocking.
            Assert.True(Task.Run(() => scheduler.Wait()).Wait(10000));
            Assert.Equal(24, overlap.Done);
            // At least two shows that tasks did overlap, and at most three that the level held.
            Assert.InRange(overlap.Max, 2, 3);
        }

        [Fact]
        public void QueuedThreadsAreBoundedAndTheDefaultSchedulerCanBeReplaced()
        {
            var overlap = new Overlap();
            Utilities.QueuedThreads(Enumerable.Range(0, 12).ToList(), o => overlap.Work(), 3);
            Assert.Equal(12, overlap.Done);
            Assert.InRange(overlap.Max, 2, 3);

            // Setting a scheduler with level 1 as the default is expected to throw.
            Assert.Throws<Exception>(() => Utilities.SetDefaultTaskScheduler(new LimitedConcurrencyLevelTaskScheduler(1)));
            var original = TaskScheduler.Default;
            var limited = new LimitedConcurrencyLevelTaskScheduler(64);
            try
            {
                Utilities.SetDefaultTaskScheduler(limited);
                // StartNew without a scheduler lands on the replaced default.
                var ranOn = Task.Factory.StartNew(() => TaskScheduler.Current);
                Assert.True(ranOn.Wait(5000));
                Assert.Same(limited, ranOn.Result);
                Assert.Same(limited, TaskScheduler.Default);
            }
            finally
            {
                // The default is process-wide, so it is put back even if an assertion fails.
                Utilities.SetDefaultTaskScheduler(original);
            }
            Assert.Same(original, TaskScheduler.Default);
        }
    }
}
