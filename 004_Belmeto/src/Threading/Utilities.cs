/*
 * Static helpers for threads and task scheduling. They run a callback for each list item on its
 * own thread, with at most a given number alive at once. They also replace the process default
 * task scheduler through reflection on private framework fields, and poll until no thread-pool
 * worker threads are busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Belmeto.Threading.Tasks.Schedulers;

namespace Belmeto.Threading
{
    public class Utilities
    {
        public static void QueuedThreads<T>(List<T> list, ParameterizedThreadStart threadProc)
        {
            QueuedThreads(list, threadProc, 8);
        }

        public static void QueuedThreads<T>(List<T> list, ParameterizedThreadStart threadProc, int maxConcurrentThreads)
        {
            using (var finished = new ManualResetEvent(false))
            using (var semaphore = new Semaphore(maxConcurrentThreads, maxConcurrentThreads))
            {
                var remaining = list.Count();
                var itemCount = list.Count();

                foreach (var item in list)
                {
                    // Blocks the loop once maxConcurrentThreads items are running; each finishing
                    // thread's Release lets the next item start. With 20 items and the default of
                    // 8, the ninth item waits until one of the first eight finishes.
                    if (semaphore.WaitOne())
                    {
                        var thread = new Thread(o =>
                        {
                            try
                            {
                                threadProc(o);
                            }
                            catch (Exception)
                            {
                                // A throwing item only ends its own thread's work; it still counts
                                // as finished below.
                            }
                            finally
                            {
                                semaphore.Release();

                                if (Interlocked.Decrement(ref remaining) == 0)
                                    finished.Set();
                            }
                        });

                        thread.Start(item);
                    }
                    else
                    {
                        throw new Exception("Unexcpected semaphore wait value!");
                    }
                }

                // Skipped for an empty list, where no thread would ever set the event.
                if (itemCount > 0)
                    finished.WaitOne();
            }
        }

        public static void SetDefaultTaskScheduler(TaskScheduler taskScheduler)
        {
            // Only this scheduler type is checked; any other TaskScheduler passes whatever its
            // concurrency level.
            if (taskScheduler is LimitedConcurrencyLevelTaskScheduler && (taskScheduler as LimitedConcurrencyLevelTaskScheduler).MaximumConcurrencyLevel <= 1)
                throw new Exception("Default Task Scheduler MaximumConcurrencyLevel must be greater than one due Process.Start() hang problem!");

            // Depends on private field names inside the framework's TaskScheduler and TaskFactory.
            // On a runtime without them this lookup returns null, and the throw below follows.
            var pi = typeof(TaskScheduler).GetField("s_defaultTaskScheduler", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly);
            if (pi == null)
                throw new ArgumentNullException("pi", "No s_defaultTaskScheduler field found in TaskScheduler reflect class!");

            pi.SetValue(null, taskScheduler);

            // Task.Factory keeps its own scheduler field, so that field is also set to
            // TaskScheduler.Default, which is read after the replacement above.
            var tf = Task.Factory;
            tf.GetType()
              .InvokeMember("m_defaultScheduler",
              System.Reflection.BindingFlags.SetField | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly,
              null,
              tf,
              new object[] { TaskScheduler.Default });
        }

        public static void WaitAllCompleted()
        {
            // Rejected on pool threads because the calling thread would count itself as busy, and
            // the loop could never end.
            if (Thread.CurrentThread.IsThreadPoolThread)
                throw new Exception("This method can not be used from a thread pool thread!");

            int maxWorkerThreads;
            int maxCompletionPortThreads;
            while (true)
            {
                ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxCompletionPortThreads);
                int availableWorkerThreads;
                ThreadPool.GetAvailableThreads(out availableWorkerThreads, out maxCompletionPortThreads);
                // Busy workers are the maximum minus the available count. With 100 maximum and 97
                // available, 3 are busy, so the loop sleeps 50 ms and checks again.
                if (maxWorkerThreads - availableWorkerThreads == 0)
                    break;

                Thread.Sleep(50);
            }
        }
    }
}
