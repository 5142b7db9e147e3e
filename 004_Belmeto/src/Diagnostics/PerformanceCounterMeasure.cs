/*
 * Times a using block with the Windows performance counter. On Dispose it adds the elapsed counter
 * ticks to the shared PerformanceCounters entry named at construction, and each Dispose call adds
 * one more sample.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace Belmeto.Diagnostics
{
    public class PerformanceCounterMeasure : IDisposable
    {
        public static System.Collections.Generic.List<long> Items = new System.Collections.Generic.List<long>();
        private static readonly ILog Log = LogManager.GetLogger("PerformanceCounterMeasure");

        public PerformanceCounterMeasure(string name)
        {
            this._name = name;
            QueryPerformanceCounter(out _ticks);
        }

        private readonly string _name;
        private readonly long _ticks;

        [DllImport("Kernel32.dll")]
        internal static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        public void Dispose()
        {
            long stopTicks;
            QueryPerformanceCounter(out stopTicks);
            // Raw counter ticks, in the same units as PerformanceCounter.Frequency.
            var elapsed = stopTicks - _ticks;
            PerformanceCounters.Add(_name, elapsed);
        }
    }
}
