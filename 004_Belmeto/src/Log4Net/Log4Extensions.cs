/*
 * Extension methods for log4net loggers that strip sensitive data from a message before writing it
 * at Debug level. A private helper masks values that follow a search text.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using Belmeto.Sys.Security;

namespace Belmeto.Log4Net
{
    public static class Log4Extensions
    {
        public static void DebugSensitive(this ILog log, object message)
        {
            DebugSensitive(log, message, null);
        }

        public static void DebugSensitive(this ILog log, object message, Exception exception)
        {
            // A null message writes nothing, even when an exception is given.
            if (message != null)
            {
                log.Debug(SensitiveData.Remove(message.ToString()), exception);
            }
        }

        /// <summary>
        /// Masks with '*' the text after each match of search in reference until a char in
        /// stopChars; masked must be at least as long as reference.
        /// </summary>
        private static void AsterixValue(string reference, StringBuilder masked, string search, char[] stopChars)
        {
            // Example: reference "pwd=abc;x", search "pwd=", stopChars {';'} turns masked into
            // "pwd=***;x".
            int i = 0;
            int refLen = reference.Length;
            do
            {
                // Each search starts where the last masked run stopped, so every occurrence is
                // masked. The search ignores case.
                i = reference.IndexOf(search, i, StringComparison.OrdinalIgnoreCase);
                if (i < 0)
                {
                    break;
                }
                i += search.Length;
                while (i < refLen)
                {
                    // Stop characters are read from masked, which matches reference except for
                    // positions already starred.
                    if (stopChars.Contains(masked[i]))
                    {
                        break;
                    }
                    masked[i] = '*';
                    ++i;
                }
            }
            while (i < refLen);
        }
    }
}
