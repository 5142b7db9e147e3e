/*
 * Stopwatch that reports elapsed time in microseconds and refuses to be constructed without a
 * high-resolution counter.
 */
using System;
using System.Diagnostics;

namespace Belmeto.Diagnostics
{
    public class MicroStopwatch : Stopwatch
    {
        private readonly double _microSecPerTick = 1000000D / Frequency;

        public MicroStopwatch()
        {
            if (!IsHighResolution)
            {
                throw new Exception("On this system the high-resolution performance counter is not available");
            }
        }

        public long ElapsedMicroseconds
        {
            get
            {
                // Truncates toward zero; at 10,000,000 ticks per second a tick is 0.1 μs, so 25
                // ticks give 2.
                return (long)(ElapsedTicks * _microSecPerTick);
            }
        }
    }
}
