using System.Diagnostics;
using log4net;

namespace Belmeto.Log4Net
{
    /// <summary>
    /// Forwards Trace output to log4net at Debug level.
    /// </summary>
    public class Log4NetTraceListener : TraceListener
    {
        private readonly ILog _log;

        public Log4NetTraceListener()
        {
            // Uses the "logger" attribute if set, else a logger named "Trace".
            string loggerName = Attributes["logger"] ?? "Trace";
            _log = LogManager.GetLogger(loggerName);
        }

        public Log4NetTraceListener(string loggerName)
        {
            _log = LogManager.GetLogger(loggerName);
        }

        public Log4NetTraceListener(ILog log)
        {
            _log = log;
        }

        public override void Write(string message)
        {
            // Output is dropped when constructed with a null ILog.
            if (_log != null)
            {
                _log.Debug(message);
            }
        }

        public override void WriteLine(string message)
        {
            if (_log != null)
            {
                _log.Debug(message);
            }
        }
    }
}
