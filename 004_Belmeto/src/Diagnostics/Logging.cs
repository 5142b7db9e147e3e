/*
 * Configures log4net once from log4net.config, found through EntryAssembly.GetFileFromRoot, and
 * watches that file for changes; the static constructor runs before the first GetLogger call here.
 */
using System.IO;
using log4net;
using log4net.Config;

namespace Belmeto.Diagnostics
{
    public class Logging
    {
        static Logging()
        {
            InitLog4();
        }

        public static ILog GetLogger(string name)
        {
            return LogManager.GetLogger(name);
        }

        private static void InitLog4()
        {
            var file = new FileInfo(EntryAssembly.GetFileFromRoot("log4net.config").FullName);
            XmlConfigurator.ConfigureAndWatch(file);
        }
    }
}
