using System;
using System.IO;
using System.Reflection;

namespace Belmeto {
    /// <summary>
    /// The process entry assembly (the program's exe), read fresh on every call.
    /// </summary>
    public static class EntryAssembly {
        /// <summary>
        /// The entry assembly file, or null when there is no managed entry assembly (for example
        /// when the process was started from native code) or it was loaded without a location.
        /// </summary>
        public static FileInfo Location {
            get {
                string location = Assembly.GetEntryAssembly()?.Location;
                return string.IsNullOrEmpty(location) ? null : new FileInfo(location);
            }
        }

        /// <summary>
        /// Simple name of the entry assembly, e.g. "BrisaLia.Tools"; without one (a native or test
        /// host), the friendly name of the application domain.
        /// </summary>
        public static string Name => Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;

        /// <summary>
        /// A file beside the entry assembly; without one, beside the application base folder.
        /// </summary>
        public static FileInfo GetFileFromRoot(string name) {
            if (name == null) {
                throw new ArgumentNullException(nameof(name));
            }

            string root = Location?.DirectoryName ?? AppDomain.CurrentDomain.BaseDirectory;
            return new FileInfo(Path.Combine(root, name));
        }
    }
}
