/*
 * Arguments for running a command through the configured Git shell: the file name and its
 * arguments are joined into one command line with Git escaping and passed after -c as a single
 * argument, which is then escaped for batch like other arguments.
 */
using System.IO;
using System.Linq;

namespace Belmeto.Diagnostics.Shell.Drivers
{
    public class GitBashProcessArgs : NProcessArgs
    {
        /// <summary>
        /// Read from Global.Options once, when the type is first used.
        /// </summary>
        static readonly string GitBash = Global.Options.Git.Shell.FullName;

        public GitBashProcessArgs(DirectoryInfo workingDirectory, string fileName, params string[] arguments)
            : base(workingDirectory, GitBash, new[] {
                "-c",
                ArgumentEscaping.ArgvToCommandLine(new[] {fileName}.Concat(arguments).Concat(new string[0]),
                    new ArgumentEscapeHandler(ArgumentEscaping.EscapeForGit))
            })
        {
            EscapeHandler = new ArgumentEscapeHandler(ArgumentEscaping.EscapeForBatch);
        }
        
        public GitBashProcessArgs(string fileName, string[] arguments)
            : this(null, fileName, arguments)
        {
        }

        public GitBashProcessArgs(string fileName)
            : this(null, fileName, new string[] {})
        {
        }

        [ArgsFactory]
        public static GitBashProcessArgs Create(DirectoryInfo workingDirectory, string fileName, params string[] arguments)
        {
            return new GitBashProcessArgs(workingDirectory, fileName, arguments);
        }
    }
}
