/*
 * Runs queued actions one at a time, in submission order, each as a long-running task. A one-slot
 * semaphore marks whether a chain is active: the caller that takes it starts the chain. Each
 * finished action's continuation then either starts the next queued item or releases the slot.
 * Callers arriving while the chain is busy are queued up to MaxSize, or regardless of size if the
 * item sets ProcessRequired; otherwise the item is dropped and Run returns false.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Belmeto.Threading.Tasks
{
    public class TaskSerializer<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(TaskSerializer<T>));

        private readonly BlockingCollection<ActionInfo<T>> _actionQueue = new BlockingCollection<ActionInfo<T>>();
        private readonly Semaphore _lock;

        public TaskSerializer()
        {
            _lock = new Semaphore(1, 1);
        }

        public TaskSerializer(Action<T> defaultParameterizedAction) :
            this()
        {
            DefaultParameterizedAction = defaultParameterizedAction;
        }

        public TaskSerializer(Action defaultAction) :
            this()
        {
            DefaultAction = defaultAction;
        }

        public bool ClearQueueOnException { get; set; }

        public Action DefaultAction { get; set; }

        public Action<T> DefaultParameterizedAction { get; set; }

        /// <summary>
        /// Defaults to zero, so while an action runs, every item without ProcessRequired is
        /// rejected unless this is raised.
        /// </summary>
        public int MaxSize { get; set; }

        public void Run()
        {
            if (DefaultAction == null)
                throw new ArgumentNullException(nameof(DefaultAction));

            Run(DefaultAction);
        }

        public void Run(T param)
        {
            if (DefaultParameterizedAction == null)
                throw new ArgumentNullException(nameof(DefaultParameterizedAction));

            Run(DefaultParameterizedAction, param);
        }

        public void Run(Action action)
        {
            Run(new ActionInfo<T>(action));
        }

        public void Run(Action<T> action, T param)
        {
            Run(new ActionInfo<T>(action, param));
        }

        public bool Run(ActionInfo<T> actionInfo)
        {
            if (actionInfo == null)
                throw new ArgumentNullException(nameof(actionInfo));

            // Under the same lock as HandleNext, so an action is never added just after the running
            // chain found the queue empty and before it released the semaphore.
            lock (this)
            {
                // A non-blocking take: success means no chain is active, so this call enqueues the
                // item and starts the chain itself.
                if (_lock.WaitOne(0, true))
                {
                    _actionQueue.Add(actionInfo);
                    QueueNext();
                }
                else
                {
                    var ret = actionInfo.ProcessRequired;
                    if (!ret)
                        lock (this)
                        {
                            // With MaxSize 2 and two items already waiting, a Count of 2 is not
                            // below 2, so the new item is dropped.
                            if (_actionQueue.Count < MaxSize)
                                ret = true;
                        }

                    if (ret)
                        _actionQueue.Add(actionInfo);
                    else
                    {
                        if (Global.VerboseLog)
                            Log.Debug("Action overrun (ignored)");

                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs after every action whether it succeeded or faulted, so one failure does not stop
        /// the chain unless ClearQueueOnException empties the queue.
        /// </summary>
        private void HandleNext(Task task)
        {
            lock (this)
            {
                // Drains the whole queue after a failure; the check below then finds it empty and
                // releases the semaphore.
                if (task.IsFaulted && ClearQueueOnException)
                    while (_actionQueue.TryTake(out _)) { }

                if (_actionQueue.Any())
                    QueueNext();
                else
                    _lock.Release();
            }
        }

        private void QueueNext()
        {
            // Both callers add or confirm an item under the same lock just before calling here, so
            // this take finds one.
            if (!_actionQueue.TryTake(out var actionInfo))
                throw new Exception("Can not take from queue!?!");

            var task = Task.Factory.StartNew(actionInfo.Invoke, TaskCreationOptions.LongRunning);

            // Reading t.Exception here marks the fault as observed, and it is logged rather than
            // rethrown.
            task.ContinueWith(t => Log.Error(t.Exception?.Message, t.Exception), TaskContinuationOptions.OnlyOnFaulted);

            task.ContinueWith(HandleNext);
        }
    }
}
