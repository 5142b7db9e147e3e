/*
 * Runs one fixed action serially. A call made while idle starts the action on a long-running task;
 * calls made while it runs only increment a rerun counter capped at MaxQueue. When a run ends, its
 * finally block either consumes one counted rerun and starts another run, or releases the one-slot
 * semaphore so the next call starts fresh.
 */
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks
{
    public class TaskSerializerSimple
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(TaskSerializerSimple));

        private readonly Action _action;
        private readonly Semaphore _lock;

        /// <summary>
        /// Counts reruns owed rather than holding queued items: five calls during one run with
        /// MaxQueue 2 leave this at 2.
        /// </summary>
        private int _queueCount;

        public TaskSerializerSimple(Action action)
        {
            _action = action;
            _lock = new Semaphore(1, 1);
        }

        public bool ClearQueueOnException { get; set; }

        public int MaxQueue { get; set; }

        public void Run()
        {
            // Under the same lock as the finished run's check, so a rerun is never counted just
            // after that run found no rerun and before it released the semaphore.
            lock (this)
            {
                if (_lock.WaitOne(0, true))
                    RunTask();
                else
                    lock (this)
                    {
                        if (_queueCount < MaxQueue)
                            _queueCount++;
                    }
            }
        }

        private void RunAction()
        {
            try
            {
                Log.Debug(nameof(RunAction));

                _action.Invoke();
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);

                if (ClearQueueOnException)
                    lock (this)
                    {
                        _queueCount = 0;
                    }

                // The exception is rethrown after clearing. The finally block still decides about
                // a rerun, and the exception ends up stored on the task.
                throw;
            }
            finally
            {
                var runTask = false;
                lock (this)
                {
                    if (_queueCount > 0)
                    {
                        _queueCount--;
                        runTask = true;
                    }
                    else
                        _lock.Release();
                }

                if (runTask)
                    RunTask();
            }
        }

        private void RunTask()
        {
            Task.Factory.StartNew(RunAction, TaskCreationOptions.LongRunning);
        }
    }
}
