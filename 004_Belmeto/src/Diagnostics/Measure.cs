/*
 * Times a using block. When the DebugMode resolved for the caller's namespace with the "Measure"
 * prefix is Enabled, it logs a start line and an end line with the elapsed microseconds at Debug
 * level. A measure opened on a thread that already has one open joins that first measure's group:
 * it shares its Items list, whose index sets the indentation, and its color. Groups is keyed by
 * managed thread id and, like every list change, is guarded by LockObject. A measure must be
 * disposed on the thread that created it, and the outermost one removes the group entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;

namespace Belmeto.Diagnostics
{
    public class Measure : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger("Measure");

        private static readonly object LockObject = new object();

        private static readonly string MessagePrefix = "# MEASURE: ";

        private static readonly Dictionary<int, Measure> Groups = new Dictionary<int, Measure>();

        private static readonly ConsoleColor[] ForeColors = new[]
            {
                ConsoleColor.Cyan,
                ConsoleColor.Green,
                ConsoleColor.Yellow,
                ConsoleColor.Magenta,
                ConsoleColor.White,
                ConsoleColor.DarkRed,
                ConsoleColor.Gray,
                ConsoleColor.DarkCyan,
                ConsoleColor.DarkGreen,
                ConsoleColor.DarkMagenta
            };

        private readonly bool _skipIfShort;

        /// <summary>
        /// Frame 1 of a trace taken here is the code that called this constructor, which becomes
        /// CallingMethod.
        /// </summary>
        public Measure(string message, DebugMode mode = DebugMode.Auto)
            : this(message, mode, false, new StackTrace().GetFrame(1).GetMethod())
        {
        }

        public Measure(string message, bool skipIfShort, DebugMode mode = DebugMode.Auto)
            : this(message, mode, skipIfShort, new StackTrace().GetFrame(1).GetMethod())
        {
        }

        public Measure(string message, DebugMode mode, bool skipIfShort)
            : this(message, mode, skipIfShort, new StackTrace().GetFrame(1).GetMethod())
        {
        }

        protected Measure(string message, DebugMode mode, bool skipIfShort, MethodBase callingMethod)
        {
            // An explicit mode is kept as given; Auto is looked up through NDebugSettings fields
            // with the "Measure" prefix, such as "MeasureDebugMode".
            DebugMode = DebugSettingReader.GetSetting(callingMethod, mode, "Measure");

            CallingMethod = callingMethod;
            _skipIfShort = skipIfShort;

            lock (LockObject)
            {
                Message = message;
                var threadId = Thread.CurrentThread.ManagedThreadId;
                // ParentGroup is the thread's first open measure, not the nearest enclosing one.
                if (Groups.ContainsKey(threadId))
                {
                    ParentGroup = Groups[threadId];
                    Items = ParentGroup.Items;
                    GroupColor = ParentGroup.GroupColor;
                }
                else
                {
                    Groups[threadId] = this;
                    // Ten colors are chosen by thread id; thread 13 gives 13 % 10 = 3, which is
                    // Magenta.
                    GroupColor = ForeColors[threadId % ForeColors.Length];
                    Items = new List<Measure>();
                }

                Items.Add(this);

                // The start line is written before the stopwatch starts, so logging time is not
                // counted.
                if (DebugMode == DebugMode.Enabled)
                {
                    Log.Debug(string.Format(CultureInfo.InvariantCulture, "{0}        {1}{2} {3}", LineStart(" start "), MessagePrefix, Message, Method()));
                }
                StopWatch = new MicroStopwatch();
                StopWatch.Start();
            }
        }

        public MethodBase CallingMethod { get; set; }

        /// <summary>
        /// Message
        /// </summary>
        public string Message { get; set; }

        protected DebugMode DebugMode { get; set; }

        protected ConsoleColor GroupColor { get; set; }

        protected List<Measure> Items { get; set; }

        protected Measure ParentGroup { get; set; }

        protected MicroStopwatch StopWatch { get; set; }

        public void Dispose()
        {
            lock (LockObject)
            {
                if (DebugMode == DebugMode.Enabled)
                {
                    // With skipIfShort, runs shorter than one whole millisecond are not logged.
                    if (!_skipIfShort || StopWatch.ElapsedMilliseconds > 0)
                    {
                        Log.Debug(string.Format(CultureInfo.InvariantCulture, "{0} {1}{2} {3}", LineStart($" {StopWatch.ElapsedMicroseconds,11:N0}μs"), MessagePrefix, Message, Method()));
                    }
                }

                if (ParentGroup == null)
                {
                    Groups.Remove(Thread.CurrentThread.ManagedThreadId);
                }

                // Removing this entry lowers the index of later entries, so the next sibling gets
                // the same indent.
                Items.Remove(this);
            }
        }

        private string LineStart(string elapsed)
        {
            var sb = new StringBuilder();

            // Three spaces for each entry before this one; the third open measure gets six.
            var idx = Items.IndexOf(this);
            for (var i = 0; i < idx; i++)
            {
                sb.Append("   ");
            }

            // Counts the process threads the OS reports as Running at this moment, so the line
            // reads for example " 7/ 3" for thread 7 with three threads running.
            var threadCount = Process.GetCurrentProcess().Threads.OfType<ProcessThread>().Count(t => t.ThreadState == System.Diagnostics.ThreadState.Running);

            return string.Format(CultureInfo.InvariantCulture, "{0,2}/{1,2}{2}{3}",
                Thread.CurrentThread.ManagedThreadId,
                threadCount,
                elapsed,
                sb
                );
        }

        private string Method()
        {
            // Only the type's short name is shown, not its namespace.
            return string.Format("(from {0}.{1})", CallingMethod.DeclaringType.Name, CallingMethod.Name);
        }
    }
}
