/*
 * Turns an NProcessArgs into a ProcessStartInfo: the constructor rejects null and makes the
 * command read-only, and StartInfo is built on first access and then cached, filling in the
 * working directory, file name and an escaped argument line.
 */
using System;
using System.Diagnostics;

namespace Belmeto.Diagnostics.Shell
{
    public class NProcessStartInfo
    {
        private ProcessStartInfo _startInfo;

        /// <exception cref="ArgumentNullException">command</exception>
        public NProcessStartInfo(NProcessArgs command)
        {
            Command = command;
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            Command.SetReadonly();
        }

        public NProcessArgs Command { get; }

        protected virtual ArgumentEscapeHandler DefaultEscapeHandler { get; } = new ArgumentEscapeHandler(ArgumentEscaping.EscapeForBatch);

        /// <summary>
        /// Subclasses may supply a preconfigured instance; GetStartInfo fills and returns that same
        /// object.
        /// </summary>
        protected virtual ProcessStartInfo InternalStartInfo { get; } = new ProcessStartInfo();

        public ProcessStartInfo StartInfo
        {
            get { return _startInfo ?? (_startInfo = GetStartInfo()); }
        }

        private ProcessStartInfo GetStartInfo()
        {
            var psi = InternalStartInfo;
            psi.WorkingDirectory = Command.WorkingDirectory?.FullName;
            psi.FileName = Command.FileName;
            // Batch escaping is the fallback when the command has no EscapeHandler of its own.
            psi.Arguments = ArgumentEscaping.ArgvToCommandLine(Command.Arguments, Command.EscapeHandler ?? DefaultEscapeHandler);
            return psi;
        }
    }
}
