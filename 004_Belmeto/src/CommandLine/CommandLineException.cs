using System;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// A command line that does not fit the options: unknown option, bad or missing value, missing
    /// required option, surplus word.
    /// </summary>
    internal class CommandLineException : Exception
    {
        public CommandLineException(string message) : base(message)
        {
        }

        public CommandLineException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
