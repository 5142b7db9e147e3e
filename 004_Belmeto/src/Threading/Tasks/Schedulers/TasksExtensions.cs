/*
 * Two helpers that run an action for each task in a sequence and block until every call has
 * finished. Exceptions thrown by the action are collected and rethrown together as one
 * AggregateException. One helper starts a new thread per task; the other queues each call to the
 * thread pool and waits on an event set by whichever call finishes last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks.Schedulers
{
    internal static class TasksExtensions
    {
        public static void InvokeActionOnTasksThreaded(this IEnumerable<Task> tasks, Action<Task> action, bool isBackground = true)
        {
            if (tasks == null)
                throw new ArgumentNullException(nameof(tasks));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var exceptions = new List<Exception>();
            var threads = new List<Thread>();

            foreach (var task in tasks)
            {
                // Creates one thread per item with no cap, so a sequence of fifty tasks starts
                // fifty threads at once.
                var thread = new Thread(t =>
                {
                    try
                    {
                        action(task);
                    }
                    catch (Exception e)
                    {
                        lock (exceptions)
                            exceptions.Add(e);
                    }
                }) { IsBackground = isBackground };

                threads.Add(thread);
                thread.Start();
            }

            // Joining every thread before checking the list guarantees the list is complete and no
            // longer being written.
            foreach (var thread in threads)
                thread.Join();

            if (exceptions.Count > 0)
                throw new AggregateException(exceptions);
        }

        public static void InvokeActionOnTasksThreadPooled(this IEnumerable<Task> tasks, Action<Task> action)
        {
            if (tasks == null)
                throw new ArgumentNullException(nameof(tasks));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var taskArray = tasks.ToArray();
            var itemsCount = taskArray.Count();

            // Returning early is required: with zero items no callback would ever set the event,
            // and WaitOne would block forever.
            if (itemsCount == 0)
                return;

            using (var mre = new ManualResetEvent(false))
            {
                var remaining = itemsCount;
                var exceptions = new List<Exception>();

                foreach (var task in taskArray)
                    ThreadPool.UnsafeQueueUserWorkItem(
                        _ =>
                        {
                            try
                            {
                                action(task);
                            }
                            catch (Exception ex)
                            {
                                lock (exceptions)
                                    exceptions.Add(ex);
                            }
                            finally
                            {
                                // The countdown starts at the item count. For three items, the
                                // third decrement reaches zero and releases the waiter, whatever
                                // order the calls finish in.
                                if (Interlocked.Decrement(ref remaining) == 0)
                                    mre.Set();
                            }
                        },
                        null);

                mre.WaitOne();

                if (exceptions.Count > 0)
                    throw new AggregateException(exceptions);
            }
        }
    }
}
