/*
 * Sets up log4net in code. AutoConfigure loads XML configuration from a log4net.config beside the
 * entry assembly, or otherwise from the default source. In debug mode it adds a colored console
 * appender at Debug level on top. Configure attaches appenders built by factory delegates to the
 * root logger and sets the root level. The console and file factories share one pattern layout
 * whose thread column comes from ThreadNumPatternConverter.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Filter;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Util;
using Belmeto.Configuration;

namespace Belmeto.Log4Net
{
    public static class Log4Helper
    {
        /// <summary>
        /// When true, Configure clears the whole repository configuration, including appenders
        /// loaded from XML, before adding its own. Otherwise appenders pile up, so calling
        /// Configure twice adds two console appenders.
        /// </summary>
        public static bool ResetAppendersOnConfigure { get; set; } = false;
        /// <summary>
        /// Factory given to Configure; returning null adds no appender for that level.
        /// </summary>
        public delegate IAppender CreateAppenderAction(Level level);
        public static void AutoConfigure(IStandardOptions options)
        {
            // A null options object counts as non-debug.
            AutoConfigure(options?.Debug == true);
        }

        public static void AutoConfigure(bool isDebugMode)
        {
            // When the entry assembly's directory is unknown, the file lookup is skipped and only
            // the default configuration is tried.
            string dir = EntryAssembly.Location?.DirectoryName;
            bool configured = false;
            if (dir != null)
            {
                var log4NetConfigTarget = new System.IO.FileInfo(System.IO.Path.Combine(dir, "log4net.config"));
                if (log4NetConfigTarget.Exists)
                {
                    XmlConfigurator.Configure(log4NetConfigTarget);
                    configured = true;
                }
            }
            if (!configured)
            {
                // Falls back to log4net's standard source, the log4net section of the
                // application's config file.
                XmlConfigurator.Configure();
            }
            if (isDebugMode)
            {
                // Runs after the XML setup, so the console appender is added to it and the root
                // level becomes Debug, unless ResetAppendersOnConfigure clears that setup first.
                ConfigureDiag(Level.Debug);
            }
        }

        public static void Configure(Level level, params CreateAppenderAction[] appenderActions)
        {
            var h = (Hierarchy)LogManager.GetRepository();
            if (ResetAppendersOnConfigure)
            {
                h.ResetConfiguration();
            }
            // With Level.Off no factory is called, but the root level is still set to Off below,
            // which silences logging.
            if (level != Level.Off)
            {
                foreach (CreateAppenderAction act in appenderActions)
                {
                    IAppender app = act(level);
                    if (app != null)
                    {
                        h.Root.AddAppender(app);
                    }
                }
            }

            h.Root.Level = level;
            // Marks the repository as configured even when no XML was loaded.
            h.Configured = true;
        }

        public static void ConfigureDiag(Level level)
        {
            Configure(level, GetColorConsoleAppender);
        }

        public static IAppender GetColorConsoleAppender(Level level)
        {
            // Off yields no appender, and Configure then skips it.
            if (level == Level.Off)
            {
                return null;
            }
            PatternLayout olayout = GetDefaultPatternLayout();
            var consol = new LockColoredConsoleAppender
            {
                Layout = olayout
            };

            // level range Debug - Fatal
            consol.AddFilter(Activate(new LevelRangeFilter { LevelMin = Level.Debug, LevelMax = Level.Fatal }));
            // The range filter accepts events from Debug through Fatal and denies the rest, and
            // DenyAllFilter ends the chain. The level argument does not narrow this range; the
            // root level set by Configure does.
            consol.AddFilter(new DenyAllFilter());
            // Each level gets its own color mapping, and each mapping is activated before it is
            // added.
            consol.AddMapping(Activate(new LockColoredConsoleAppender.LevelColors { Level = Level.Debug, ForeColor = ColoredConsoleAppender.Colors.HighIntensity }));
            consol.AddMapping(Activate(new LockColoredConsoleAppender.LevelColors { Level = Level.Info, ForeColor = ColoredConsoleAppender.Colors.White }));
            consol.AddMapping(Activate(new LockColoredConsoleAppender.LevelColors { Level = Level.Warn, ForeColor = ColoredConsoleAppender.Colors.Yellow | ColoredConsoleAppender.Colors.HighIntensity }));
            consol.AddMapping(Activate(new LockColoredConsoleAppender.LevelColors { Level = Level.Error, ForeColor = ColoredConsoleAppender.Colors.Purple | ColoredConsoleAppender.Colors.HighIntensity }));
            consol.AddMapping(Activate(new LockColoredConsoleAppender.LevelColors { Level = Level.Fatal, ForeColor = ColoredConsoleAppender.Colors.White | ColoredConsoleAppender.Colors.HighIntensity, BackColor = ColoredConsoleAppender.Colors.Red | ColoredConsoleAppender.Colors.HighIntensity }));
            // Activation comes last because the appender reads the layout, filters and mappings
            // set above at this point.
            consol.ActivateOptions();
            return consol;
        }

        public static PatternLayout GetDefaultPatternLayout()
        {
            // The level is right-aligned to 5 characters and the time shows milliseconds. The
            // thread column is left-aligned to 9 characters. The logger name's last segment is
            // padded and cut to 20 characters.
            var olayout = new PatternLayout("%5level %d{HH:mm:ss.fff} [%-9threadnum] %20.20logger{1} - %message%newline");
            // The custom %threadnum token must be registered before ActivateOptions parses the
            // pattern.
            olayout.AddConverter(new ConverterInfo
            {
                Type = typeof(ThreadNumPatternConverter),
                Name = "threadnum"
            });
            olayout.ActivateOptions();
            return olayout;
        }

        public static IAppender GetFileAppender(Level level, FileAppenderSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            if (level == Level.Off)
            {
                return null;
            }
            // A null file path yields no appender, whereas a null settings object throws.
            if (settings.File == null)
            {
                return null;
            }
            PatternLayout olayout = GetDefaultPatternLayout();

            var appender = new FileAppender
            {
                Layout = olayout
            };
            // Unlike the console appender, the lower bound is the level passed in, so Level.Info
            // keeps Info through Fatal in the file.
            appender.AddFilter(Activate(new LevelRangeFilter { LevelMin = level, LevelMax = Level.Fatal }));
            appender.AddFilter(new DenyAllFilter());

            appender.AppendToFile = settings.AppendToFile;
            appender.Encoding = settings.Encoding;
            appender.LockingModel = settings.LockingModel;
            appender.File = settings.File;
            // Opens the file with the settings copied above, which must all be set before this
            // call.
            appender.ActivateOptions();
            return appender;
        }

        public static void LogExceptions(this ILog log, Exception exception)
        {
            // A null exception returns before log is checked, so a null log with a null exception
            // does not throw.
            if (exception == null)
            {
                return;
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                // Only the direct inner exceptions are logged, one Error entry each. A nested
                // AggregateException among them becomes a single entry.
                foreach (Exception inner in aggregateException.InnerExceptions)
                {
                    log.Error(inner.Message, inner);
                }
            }
            else
            {
                log.Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Activates an option handler and returns it, so it can be created, activated and passed
        /// in one expression.
        /// </summary>
        private static T Activate<T>(T optionHandler) where T : IOptionHandler
        {
            optionHandler.ActivateOptions();
            return optionHandler;
        }

        /// <summary>
        /// Options that GetFileAppender copies onto a FileAppender; by default it appends to the
        /// file in UTF-8.
        /// </summary>
        public class FileAppenderSettings
        {
            public FileAppenderSettings(string file)
            {
                File = file;
            }

            public bool AppendToFile { get; set; } = true;

            /// <summary>
            /// UTF-8 without a byte order mark.
            /// </summary>
            public System.Text.Encoding Encoding { get; set; } = new System.Text.UTF8Encoding(false);

            public string File { get; set; }

            public FileAppender.LockingModelBase LockingModel { get; set; }
        }
    }
}
