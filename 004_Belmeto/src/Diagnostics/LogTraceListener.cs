/*
 * Forwards each Trace WriteLine to a log4net logger with a "TRACE: " prefix, at the level chosen
 * by Mode, but only while Enabled, which starts false. Write without a line end is dropped, and
 * with a null logger every message is dropped.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Belmeto.Diagnostics
{
    public class LogTraceListener : TraceListener
    {
        public enum WriteMode
        {
            Debug,
            Warn,
            Error
        }

        /// <summary>
        /// Defaults to logging at Warn.
        /// </summary>
        public LogTraceListener(ILog log)
            : this(log, WriteMode.Warn)
        {
        }

        public LogTraceListener(ILog log, WriteMode mode)
        {
            _log = log;
            Mode = mode;
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Debug, Warn or Error, to select the log level of the output. 
        /// </summary>
        public WriteMode Mode { get; set; }

        public override void Write(string message)
        {
            //Do nothing
        }

        public override void WriteLine(string message)
        {
            if (Enabled)
            {
                switch (Mode)
                {
                    case WriteMode.Debug:
                        _log?.Debug($"TRACE: {message}");
                        break;
                    case WriteMode.Warn:
                        _log?.Warn($"TRACE: {message}");
                        break;
                    case WriteMode.Error:
                        _log?.Error($"TRACE: {message}");
                        break;
                    default:
                        // Reached only for a Mode value outside the three named ones, for example
                        // one cast from an integer.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private readonly ILog _log;
    }
}
