/*
 * Writes the counters to a log at Debug level. The first line gives the total elapsed time and the
 * counter frequency. Each counter then gets a line with its name right-aligned in 40 characters,
 * optional microseconds, its elapsed time and its count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Belmeto.Diagnostics
{
    public class PerformanceCountDisplayerLog : IPerformanceCountDisplayer
    {
        public PerformanceCountDisplayerLog(ILog log)
        {
            _log = log;
        }

        public bool Microsec { get; set; }

        public void Show(Dictionary<string, PerformanceCounter> items)
        {
            _log.Debug(
                $"Total (PC): {TimeSpan.FromTicks(items.Values.Sum(pc => pc.Elapsed.Ticks)):c} (Freq:{PerformanceCounter.Frequency})");

            foreach (var key in items.Keys)
            {
                var counter = items[key];
                var stats = string.Empty;
                // Max, Min and Average are shown only for counters with more than one sample,
                // where they can differ.
                if (counter.Count > 1)
                {
                    stats = $" Max: {counter.Max}, Min: {counter.Min}, Average: {counter.Avgerage:c}";
                }

                var mics = Microsec ? $"{counter.Microseconds,15:N0}μs " : string.Empty;
                _log.Debug(
                    $"  {key,40} = {mics}{counter.Elapsed:c} [{counter.Count,8:N0}]{stats}");
            }
        }

        private readonly ILog _log;
    }
}
