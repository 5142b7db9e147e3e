/*
 * Configures log4net in one of two ways: with a Debug-level file appender writing to a given file,
 * or from an XML file that log4net watches for changes. Both first set
 * Log4Helper.ResetAppendersOnConfigure to false.
 */
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Belmeto.Log4Net;

namespace BrisaLia {
    public static class Log4ConfigHelper {
        public static void ConfigureDetailLog(string targetLogFile) {
            Log4Helper.ResetAppendersOnConfigure = false;
            Log4Helper.Configure(Level.Debug, level => {
                FileAppender appender = Log4Helper.GetFileAppender(level, new Log4Helper.FileAppenderSettings(targetLogFile)) as FileAppender;
                Debug.Assert(appender != null, "appender != null");
                // ActivateOptions runs after ImmediateFlush is changed so that the appender
                // applies it.
                appender.ImmediateFlush = true;
                appender.ActivateOptions();
                return appender;
            });
        }

        public static void ConfigureWatcher(string log4NetConfigFullName) {
            Log4Helper.ResetAppendersOnConfigure = false;
            XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigFullName));
        }
    }
}
