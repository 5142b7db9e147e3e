/*
 * Offers three shared writers: Message writes to standard output and logs at Info, while Warning
 * and Error write to standard error and log at Warn and Error. The console writers are captured
 * when the type is first used, so a later Console.SetOut or SetError does not redirect these
 * instances. Each WriteLine sends the text to every writer. The colored overload does this inside
 * a ColoredConsole scope, and the ILog overload also passes the text to the log at the instance's
 * level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;

namespace Belmeto.Diagnostics
{
    public class LimitedConsoleMessage : ILimitedConsoleMessage
    {
        private static readonly object StartupLock = new object();
        private static readonly TextWriter StdError;
        private static readonly TextWriter StdOut;

        static LimitedConsoleMessage()
        {
            StdError = Console.Error;
            StdOut = Console.Out;

            lock (StartupLock)
            {
                // Only fills the static properties if none has been set yet.
                if (Message == null)
                {
                    Message = new LimitedConsoleMessage(LogMethodsEnum.Info, StdOut);
                    Warning = new LimitedConsoleMessage(LogMethodsEnum.Warning, StdError);
                    Error = new LimitedConsoleMessage(LogMethodsEnum.Error, StdError);
                }
            }
        }

        private LimitedConsoleMessage(LogMethodsEnum logMethod, params TextWriter[] writers)
        {
            if (writers == null) throw new ArgumentNullException(nameof(writers));
            _logMethod = logMethod;
            // A null array throws; an empty one falls back to standard output.
            _writers = writers.Any() ? writers.ToList() : new List<TextWriter> { StdOut };
        }

        #region Static Properties

        /// <summary>
        /// Internal setters let code in this assembly swap an instance after startup.
        /// </summary>
        public static ILimitedConsoleMessage Error { get; internal set; }
        public static ILimitedConsoleMessage Message { get; internal set; }
        public static ILimitedConsoleMessage Warning { get; internal set; }

        #endregion

        public void WriteLine(string message)
        {
            // Null writers in the list are skipped.
            _writers.ForEach(w => w?.WriteLine(message));
        }

        public void WriteLine(ConsoleColor foregroundColor, string message)
        {
            using (new ColoredConsole(foregroundColor))
            {
                WriteLine(message);
            }
        }

        public void WriteLine(ILog log, string message)
        {
            _writers.ForEach(w => w?.WriteLine(message));

            // The console gets the text first; a null log only skips the logging.
            switch (_logMethod)
            {
                case LogMethodsEnum.Info:
                    log?.Info(message);
                    break;
                case LogMethodsEnum.Warning:
                    log?.Warn(message);
                    break;
                case LogMethodsEnum.Error:
                    log?.Error(message);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private readonly LogMethodsEnum _logMethod;

        private readonly List<TextWriter> _writers;

        private enum LogMethodsEnum
        {
            Info,
            Warning,
            Error
        }
    }
}
