using System;

namespace Belmeto.Diagnostics
{
    /// <summary>
    /// Shared lock object for console output, taken by ColoredConsole and LockColoredConsoleAppender.
    /// </summary>
    internal class CommonLockers
    {
        public static object Console = new object();
    }
}
