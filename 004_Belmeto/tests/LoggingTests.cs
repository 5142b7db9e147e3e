/*
 * Checks the log4net helpers against real output. The first test attaches a file appender to the
 * root logger, writes a masked connection string, a Trace line through LogTraceListener and a
 * dictionary dump, then detaches everything and reads the file. The second configures a
 * Log4NetTraceListener by attribute and reads its lines through LogCapture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Belmeto.Diagnostics;
using Belmeto.Log4Net;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Belmeto.Tests
{
    /// <summary>
    /// The test changes the process-wide log4net root, so it never runs beside other test classes.
    /// </summary>
    [CollectionDefinition(nameof(LoggingTests), DisableParallelization = true)]
    public class LoggingCollection
    {
    }

    [Collection(nameof(LoggingTests))]
    public class LoggingTests
    {
        [Fact]
        public void FileAppenderGetsMaskedTracedAndDumpedLines()
        {
            string file = Path.GetTempFileName();
            ILog log = Logging.GetLogger("LoggingTests");
            var root = ((Hierarchy)LogManager.GetRepository()).Root;
            IAppender appender = null;
            var listener = new LogTraceListener(log, LogTraceListener.WriteMode.Debug) { Enabled = true };
            try
            {
                // The callback hands back the file appender it builds, so finally can remove and
                // close it.
                Log4Helper.Configure(Level.Debug, level => appender = Log4Helper.GetFileAppender(level, new Log4Helper.FileAppenderSettings(file)));
                // Each masked value is replaced by as many stars as it has characters: db1, sa and
                // secret become 3, 2 and 6 stars.
                log.DebugSensitive("Server=db1;User ID=sa;Password=secret\nnext");
                Trace.Listeners.Add(listener);
                Trace.WriteLine("traced");
                log.Dump(new Dictionary<string, int> { { "one", 1 } });
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                root.RemoveAppender(appender);
                // Closing releases the file so it can be read and deleted below.
                appender?.Close();
            }

            string text = File.ReadAllText(file);
            File.Delete(file);
            Assert.Contains("Server=***;User ID=**;Password=******", text);
            Assert.DoesNotContain("secret", text);
            Assert.Contains("TRACE: traced", text);
            // Dump writes a header with the type and the count, then each entry indented by two
            // spaces.
            Assert.Contains("Dictionary<String,Int32> Count:1", text);
            Assert.Contains("  one=1", text);
        }

        [Fact]
        public void TraceListenerWritesToTheLoggerItsAttributeNames()
        {
            // A config file sets the attributes after the parameterless constructor has run.
            var listener = new Log4NetTraceListener();
            listener.Attributes["logger"] = "ConfiguredTrace";
            using (var log = new LogCapture("ConfiguredTrace"))
            {
                listener.WriteLine("traced by name");
                Assert.Equal(new[] { "traced by name" }, log.Lines);
            }
        }
    }
}
