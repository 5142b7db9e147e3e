/*
 * log4net colored console appender that holds the shared console lock for each event. It also
 * restores the console colors afterwards, so colored log lines neither interleave with nor recolor
 * other output that takes the same lock.
 */
using System;
using log4net.Appender;
using log4net.Core;
using Belmeto.Diagnostics;

namespace Belmeto.Log4Net
{
    internal class LockColoredConsoleAppender : ColoredConsoleAppender
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            lock (CommonLockers.Console)
            {
                ConsoleColor backColor = Console.BackgroundColor;
                ConsoleColor foreColor = Console.ForegroundColor;
                try
                {
                    // Starts a new line if other output left the cursor mid-line; redirected output
                    // has no cursor.
                    if (!Console.IsOutputRedirected && Console.CursorLeft != 0)
                    {
                        Console.WriteLine();
                    }
                    base.Append(loggingEvent);
                }
                finally
                {
                    // This runs in finally, so the earlier colors come back even when the base
                    // appender throws.
                    Console.BackgroundColor = backColor;
                    Console.ForegroundColor = foreColor;
                }
            }
        }
    }
}
