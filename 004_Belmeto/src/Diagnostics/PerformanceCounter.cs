/*
 * Accumulates samples, in Windows performance-counter ticks, for one named counter: total ticks,
 * count, minimum and maximum. These are exposed as TimeSpans or as seconds, milliseconds and
 * microseconds. The static constructor reads the counter frequency and derives how many such ticks
 * make one 100 ns TimeSpan tick.
 */
using System;
using System.Runtime.InteropServices;

namespace Belmeto.Diagnostics
{
    public class PerformanceCounter
    {
        static PerformanceCounter()
        {
            QueryPerformanceFrequency(out Frequency);
            FrequencyD = Frequency;

            // A frequency of 3,000,000 gives a scale of 0.3, so 3,000 counter ticks convert to
            // 10,000 TimeSpan ticks, which is one millisecond.
            TimeSpanTickScale = FrequencyD / TimeSpan.TicksPerSecond;
        }

        public PerformanceCounter(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Needs Count above zero; with no samples the integer division throws.
        /// </summary>
        public TimeSpan Avgerage => TimeSpan.FromTicks(TimeSpanTick(Ticks / Count));

        public long Count { get; private set; }

        public TimeSpan Elapsed => TimeSpan.FromTicks(TimeSpanTick(Ticks));

        public TimeSpan Max => TimeSpan.FromTicks(TimeSpanTick(_max));

        /// <summary>
        /// Ticks divided by counter ticks per microsecond; at 3,000,000 per second, 6,000 ticks
        /// give 2,000 μs.
        /// </summary>
        public double Microseconds => Ticks / (Frequency / 1000000d);

        public double MilliSeconds => Ticks / (Frequency / 1000d);

        public TimeSpan Min => TimeSpan.FromTicks(TimeSpanTick(_min));

        public string Name { get; }

        public double Seconds => Ticks / FrequencyD;

        public long Ticks { get; private set; }

        public static long TimeSpanTick(long osTick)
        {
            // Convert.ToInt64 rounds to the nearest whole tick instead of truncating.
            return Convert.ToInt64(osTick / TimeSpanTickScale);
        }

        /// <summary>
        /// The first sample sets the minimum. Min and Max stay 0 until a sample arrives, and the
        /// maximum starts at 0, so negative samples never become it. Concurrent Add calls on one
        /// name take turns.
        /// </summary>
        public void Add(long tick)
        {
            lock (_addLock)
            {
                Ticks += tick;
                if (Count == 0 || tick < _min)
                {
                    _min = tick;
                }
                if (tick > _max)
                {
                    _max = tick;
                }
                Count++;
            }
        }

        public static readonly long Frequency;
        public static readonly double FrequencyD;
        /// <summary>
        /// Also used by PerformanceCounters.Add to turn TimeSpan ticks back into counter ticks.
        /// </summary>
        public static double TimeSpanTickScale;

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        private readonly object _addLock = new object();
        private long _max = 0;
        private long _min = 0;
    }
}
