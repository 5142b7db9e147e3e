using System.Diagnostics;
using log4net;

namespace Belmeto.Log4Net
{
    /// <summary>
    /// Forwards Trace output to log4net at Debug level.
    /// </summary>
    public class Log4NetTraceListener : TraceListener
    {
        private ILog _log;
        private readonly bool _byAttribute;

        public Log4NetTraceListener()
        {
            // Uses the "logger" attribute if set, else a logger named "Trace". A config file fills
            // the attributes in after construction, so the logger is looked up at the first write.
            _byAttribute = true;
        }

        public Log4NetTraceListener(string loggerName)
        {
            _log = LogManager.GetLogger(loggerName);
        }

        public Log4NetTraceListener(ILog log)
        {
            _log = log;
        }

        private ILog Log => _byAttribute && _log == null ? _log = LogManager.GetLogger(Attributes["logger"] ?? "Trace") : _log;

        public override void Write(string message)
        {
            // Output is dropped when constructed with a null ILog.
            if (Log != null)
            {
                Log.Debug(message);
            }
        }

        public override void WriteLine(string message)
        {
            if (Log != null)
            {
                Log.Debug(message);
            }
        }

        protected override string[] GetSupportedAttributes()
        {
            return new[] { "logger" };
        }
    }
}
