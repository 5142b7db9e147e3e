using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Belmeto.Diagnostics.Shell
{
    /// <summary>
    /// Runs a command line program to its end and keeps its exit code and output lines, which an
    /// ICommandResultParser then reads.
    /// </summary>
    public class NCommandLineProcessRunner
    {
        /// <exception cref="ArgumentNullException">command</exception>
        public NCommandLineProcessRunner(NProcessArgs command)
        {
            StartInfo = new NProcessStartInfo(command);
        }

        public List<string> Error { get; } = new List<string>();

        public int? ExitCode { get; private set; }

        public List<string> Output { get; } = new List<string>();

        public NProcessStartInfo StartInfo { get; }

        /// <summary>
        /// Blocks until the program ends, then hands this runner to the parser, if one is given.
        /// Returns the exit code.
        /// </summary>
        public int Run(ICommandResultParser parser = null)
        {
            ProcessStartInfo psi = StartInfo.StartInfo;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;

            using (var process = new Process { StartInfo = psi })
            {
                // Both streams are read asynchronously, so a full stderr pipe cannot block the
                // program while stdout is read.
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (Error) Error.Add(e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // WaitForExit() without timeout also waits for the redirected streams to drain.
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }

            parser?.Parse(this);
            return ExitCode.Value;
        }
    }
}
