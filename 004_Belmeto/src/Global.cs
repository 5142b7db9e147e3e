using System;
using System.IO;
using System.Linq;
using log4net;

namespace Belmeto {
    /// <summary>
    /// Process-wide settings of the library.
    /// </summary>
    public static class Global {
        /// <summary>
        /// Default degree of parallelism of the task schedulers: one task per processor.
        /// </summary>
        public static int DefaultMaxTasks { get; set; } = Environment.ProcessorCount;

        /// <summary>
        /// Enables extra debug output of watchers, serializers and renderers.
        /// </summary>
        public static bool VerboseLog { get; set; }

        public static ILog Log { get; } = LogManager.GetLogger(nameof(Global));

        public static GlobalOptions Options { get; } = new GlobalOptions();

        public class GlobalOptions {
            public GitOptions Git { get; } = new GitOptions();
        }

        public class GitOptions {
            /// <summary>
            /// The Git Bash shell: Git for Windows' bash.exe under Program Files on Windows,
            /// elsewhere the bash found on PATH, else /bin/bash.
            /// </summary>
            public FileInfo Shell { get; set; } = DefaultShell();

            private static FileInfo DefaultShell() {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                    return new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Git", "bin", "bash.exe"));
                }

                string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
                return path.Split(Path.PathSeparator)
                           .Where(dir => dir.Length > 0)
                           .Select(dir => new FileInfo(Path.Combine(dir, "bash")))
                           .FirstOrDefault(file => file.Exists)
                       ?? new FileInfo("/bin/bash");
            }
        }
    }
}
