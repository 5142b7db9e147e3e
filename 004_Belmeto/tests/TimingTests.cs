/*
 * Tests the Belmeto.Diagnostics timing helpers: Measure and PerformanceCounterMeasure spans, the
 * process-wide PerformanceCounters table and its Display event, PerformanceCounter statistics, and
 * the log displayer. LogCapture hooks a MemoryAppender onto one named log4net logger so tests can
 * assert on rendered messages, then restores the logger and repository settings. The tests that
 * touch the shared table or the static tick scale use GUID-suffixed counter names. They
 * unsubscribe handlers and restore the scale in finally blocks, so later tests see the state they
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Belmeto.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Belmeto.Tests.Timed
{
    /// <summary>Turns Measure logging on for this namespace (read by DebugSettingReader).</summary>
    public class NDebugSettings : INDebugSettings
    {
        /// <summary>
        /// MeasureLogsWhenItsNamespaceHasDebugModeEnabled expects four Measure lines from Work,
        /// which lives in this namespace, and that rests on this field being Enabled.
        /// </summary>
        public static DebugMode DebugMode = DebugMode.Enabled;
    }

    public static class Work
    {
        public static void Measured()
        {
            // The outer span opens first and closes last, so the expected log is outer start,
            // inner start, inner time, outer time; the inner start line is expected to be indented
            // three spaces more.
            using (new Measure("outer"))
            using (new Measure("inner"))
            {
            }
        }
    }
}

namespace Belmeto.Tests
{
    /// <summary>
    /// Collects what one named logger of the default log4net repository writes, for the length of a
    /// test, then puts the logger and repository back as they were.
    /// </summary>
    public sealed class LogCapture : IDisposable
    {
        private readonly MemoryAppender _appender = new MemoryAppender();
        /// <summary>
        /// The cast holds only when the default repository is a log4net Hierarchy, and that
        /// repository is shared by the whole process.
        /// </summary>
        private readonly Hierarchy _hierarchy = (Hierarchy)LogManager.GetRepository();
        private readonly Logger _logger;
        private readonly Level _level, _threshold;
        private readonly bool _configured;

        public LogCapture(string loggerName)
        {
            // Level, threshold and Configured are copied before they are changed, so Dispose can
            // put back exactly what was there.
            _logger = (Logger)_hierarchy.GetLogger(loggerName);
            _level = _logger.Level;
            _threshold = _hierarchy.Threshold;
            _configured = _hierarchy.Configured;
            // Level.All on both the logger and the hierarchy threshold lets every event reach the
            // appender, whatever the configuration.
            _logger.Level = Level.All;
            _hierarchy.Threshold = Level.All;
            // An unconfigured log4net hierarchy treats every level as disabled, so without this
            // flag nothing would be captured.
            _hierarchy.Configured = true;
            _logger.AddAppender(_appender);
        }

        /// <summary>
        /// Each read builds a new array from the appender's current events, in the order they were
        /// logged.
        /// </summary>
        public string[] Lines => _appender.GetEvents().Select(e => e.RenderedMessage).ToArray();

        public void Dispose()
        {
            // The appender is detached before the settings are restored; its collected events stay
            // in it and are not cleared.
            _logger.RemoveAppender(_appender);
            _logger.Level = _level;
            _hierarchy.Threshold = _threshold;
            _hierarchy.Configured = _configured;
        }
    }

    /// <summary>
    /// xUnit does not run tests of one collection in parallel, and these tests change process-wide
    /// counters, the tick scale and log4net settings.
    /// </summary>
    [Collection(SerialCollection.Name)]
    public class TimingTests
    {
        [Fact]
        public void MeasuredSpansAreCountedAndShown()
        {
            string name = "measure-" + Guid.NewGuid().ToString("N");
            // Two spans of at least 5 ms each give a count of 2 and an elapsed time of at least 10
            // ms; the 1000 ms upper bound leaves room for a slow machine.
            for (int i = 0; i < 2; i++)
                using (new PerformanceCounterMeasure(name))
                    Thread.Sleep(5);
            PerformanceCounters.Add(name + "-ts", TimeSpan.FromMilliseconds(3));
            var shown = new List<Dictionary<string, PerformanceCounter>>();
            // The delegate is kept in a variable so the same instance can be removed in the
            // finally block.
            Action<Dictionary<string, PerformanceCounter>> display = shown.Add;
            PerformanceCounters.Display += display;
            try
            {
                PerformanceCounters.Instance.ShowByCount();
            }
            finally
            {
                PerformanceCounters.Display -= display;
            }

            // Single asserts that ShowByCount raised Display exactly once, and the key order
            // asserted is the order it handed over.
            var keys = shown.Single().Keys.Where(k => k.StartsWith(name)).ToList();
            Assert.Equal(new[] { name, name + "-ts" }, keys);
            var counter = shown[0][name];
            Assert.Equal(2, counter.Count);
            Assert.InRange(counter.Elapsed.TotalMilliseconds, 10, 1000);
            Assert.Equal(TimeSpan.FromMilliseconds(3), shown[0][name + "-ts"].Elapsed);
        }

        [Fact]
        public void SpansKeepTheirLengthAtAnotherCounterFrequency()
        {
            string name = "span-" + Guid.NewGuid().ToString("N");
            // TimeSpanTickScale is static, so it is saved here and restored in finally.
            double scale = PerformanceCounter.TimeSpanTickScale;
            Dictionary<string, PerformanceCounter> shown = null;
            Action<Dictionary<string, PerformanceCounter>> display = items => shown = items;
            PerformanceCounters.Display += display;
            try
            {
                // A 25 MHz counter: 2.5 counter ticks to one 100 ns tick.
                PerformanceCounter.TimeSpanTickScale = 2.5;
                // 3 ms is 30,000 TimeSpan ticks, or 75,000 counter ticks at scale 2.5; the
                // assertion holds only if the scale is applied the same way going in and coming
                // out.
                PerformanceCounters.Add(name, TimeSpan.FromMilliseconds(3));
                PerformanceCounters.Instance.Show();
                Assert.Equal(TimeSpan.FromMilliseconds(3), shown[name].Elapsed);
            }
            finally
            {
                PerformanceCounter.TimeSpanTickScale = scale;
                PerformanceCounters.Display -= display;
            }
        }

        [Fact]
        public void CounterKeepsMinMaxAverageAndTheLogShowsThem()
        {
            // Frequency is counter ticks per second, so f / 1000 is one millisecond; adding 2, 1
            // and 6 ms gives min 1, max 6, total 9 and average 9 / 3 = 3.
            long f = PerformanceCounter.Frequency;
            var counter = new PerformanceCounter("c");
            counter.Add(2 * f / 1000);
            counter.Add(f / 1000);
            counter.Add(6 * f / 1000);

            Assert.Equal(TimeSpan.FromMilliseconds(1), counter.Min);
            Assert.Equal(TimeSpan.FromMilliseconds(6), counter.Max);
            // Avgerage is the property's name as the counter class spells it.
            Assert.Equal(TimeSpan.FromMilliseconds(3), counter.Avgerage);
            using (var log = new LogCapture("TimingTests"))
            {
                // The displayer logs to the same named logger the capture listens on, a total line
                // first and then one line per counter.
                new PerformanceCountDisplayerLog(LogManager.GetLogger("TimingTests")).Show(new Dictionary<string, PerformanceCounter> { { "c", counter } });

                Assert.StartsWith("Total (PC): 00:00:00.0090000", log.Lines[0]);
                // The count is right-aligned in eight characters: seven spaces and the 3.
                Assert.EndsWith("c = 00:00:00.0090000 [       3] Max: 00:00:00.0060000, Min: 00:00:00.0010000, Average: 00:00:00.0030000", log.Lines[1]);
            }
        }

        [Fact]
        public void MeasureLogsWhenItsNamespaceHasDebugModeEnabled()
        {
            using (var log = new LogCapture("Measure"))
            {
                // Work is called from the Timed namespace, whose NDebugSettings switches Measure
                // logging on.
                Timed.Work.Measured();

                Assert.Equal(4, log.Lines.Length);
                Assert.Matches(@"start {9}# MEASURE: outer \(from Work\.Measured\)$", log.Lines[0]);
                Assert.Matches(@"start {12}# MEASURE: inner \(from Work\.Measured\)$", log.Lines[1]);
                // The padding before # differs between the inner and outer time lines (four spaces
                // against one).
                Assert.Matches(@"\d+μs    # MEASURE: inner", log.Lines[2]);
                Assert.Matches(@"\d+μs # MEASURE: outer", log.Lines[3]);
            }
        }
    }
}
