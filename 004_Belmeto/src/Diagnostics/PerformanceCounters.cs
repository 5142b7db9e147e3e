/*
 * Keeps one process-wide set of named PerformanceCounter objects and reports it. Samples arrive
 * through the static Add overloads, which create a counter the first time a name is used. Show and
 * its ShowBy variants copy the set, sort it and hand the result to every Display subscriber. The
 * static constructor subscribes a log displayer, and ClearDisplayEventSubscribers drops it along
 * with any others.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;

namespace Belmeto.Diagnostics
{
    public class PerformanceCounters
    {
        /// <summary>
        /// A static field initializer, so the instance exists before the static constructor body
        /// runs.
        /// </summary>
        public static PerformanceCounters Instance = new PerformanceCounters();

        private static readonly ILog Log;

        static PerformanceCounters()
        {
            Log = LogManager.GetLogger("PerformanceCounters");
            Display += new PerformanceCountDisplayerLog(Log).Show;
        }

        private readonly ConcurrentDictionary<string, PerformanceCounter> _items = new ConcurrentDictionary<string, PerformanceCounter>();

        private PerformanceCounters()
        {
        }

        public static event Action<Dictionary<string, PerformanceCounter>> Display;

        public static void Add(string name, long ticks)
        {
            // GetOrAdd may run the factory more than once under a race, but only one counter is
            // kept per name, and that counter locks each sample.
            Instance._items.GetOrAdd(name, n => new PerformanceCounter(n)).Add(ticks);
        }

        /// <summary>
        /// The counters take OS counter ticks, so this overload converts the 100 ns TimeSpan ticks,
        /// while the Stopwatch one passes its own ticks straight through; it matches only if
        /// Stopwatch uses the same frequency.
        /// </summary>
        public static void Add(string name, TimeSpan elapsed)
        {
            // With a scale of 0.3, one millisecond (10,000 TimeSpan ticks) is stored as 3,000
            // counter ticks.
            Add(name, Convert.ToInt64(elapsed.Ticks * PerformanceCounter.TimeSpanTickScale));
        }

        public static void Add(string name, Stopwatch stopwatch)
        {
            Add(name, stopwatch.ElapsedTicks);
        }

        public static void ClearDisplayEventSubscribers()
        {
            Display = null;
        }

        public void Show()
        {
            ShowBy(p => p.Value.Ticks);
        }

        public void Show(Func<IEnumerable<KeyValuePair<string, PerformanceCounter>>, 
            IEnumerable<KeyValuePair<string, PerformanceCounter>>> query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // With no counters, no subscriber is called.
            if (!_items.Any())
            {
                return;
            }

            // A snapshot, so counters added during display do not change what subscribers see.
            var copyItems = new Dictionary<string, PerformanceCounter>(_items);
            copyItems = query(copyItems)
                .ToDictionary(p => p.Key, p => p.Value);
            OnDisplay(copyItems);
        }

        public void ShowBy(Func<KeyValuePair<string, PerformanceCounter>, object> order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            ShowBy(order, null);
        }

        public void ShowBy(Func<KeyValuePair<string, PerformanceCounter>, object> order,
                           Func<KeyValuePair<string, PerformanceCounter>, object> orderThen)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (orderThen != null)
            {
                // Sorting is descending on object keys, so the selectors must return comparable
                // values, such as the boxed longs used here.
                Show(items => items.OrderByDescending(order).ThenByDescending(orderThen));
            }
            else
            {
                Show(items => items.OrderByDescending(order));
            }
        }

        public void ShowByCount()
        {
            // Largest count first, with ties broken by total ticks.
            ShowBy(p => p.Value.Count, p => p.Value.Ticks);
        }

        private static void OnDisplay(Dictionary<string, PerformanceCounter> items)
        {
            // Does nothing when no subscriber is left.
            Display?.Invoke(items);
        }
    }
}
