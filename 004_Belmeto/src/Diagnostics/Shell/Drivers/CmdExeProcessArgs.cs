/*
 * Arguments for running a file through the command interpreter named by COMSPEC: Create(dir,
 * "build.bat", "-v") yields that interpreter with the arguments /c, build.bat and -v, escaped for
 * batch when they are turned into a command line.
 */
using System;
using System.IO;
using System.Linq;

namespace Belmeto.Diagnostics.Shell.Drivers
{
    public class CmdExeProcessArgs : NProcessArgs
    {
        /// <summary>
        /// Expanded once, when the type is first used.
        /// </summary>
        static readonly string CmdExe = Environment.ExpandEnvironmentVariables("%COMSPEC%");

        public CmdExeProcessArgs(DirectoryInfo workingDirectory, string fileName, params string[] arguments)
            : base(workingDirectory, CmdExe, new[] {"/c", fileName}.Concat(arguments).ToArray())
        {
            EscapeHandler = new ArgumentEscapeHandler(ArgumentEscaping.EscapeForBatch);
        }

        public CmdExeProcessArgs(string fileName, string[] arguments) : this(null, fileName, arguments)
        {
        }

        public CmdExeProcessArgs(string fileName) : this(null, fileName, new string[] {})
        {
        }

        /// <summary>
        /// Marked so that ArgsFactoryAttribute.Methods lists it.
        /// </summary>
        [ArgsFactory]
        public static CmdExeProcessArgs Create(DirectoryInfo workingDirectory, string fileName, params string[] arguments)
        {
            return new CmdExeProcessArgs(workingDirectory, fileName, arguments);
        }
    }
}
