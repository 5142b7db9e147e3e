using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Belmeto.Sys;

namespace Belmeto.Diagnostics.Shell
{
    /// <summary>
    /// Escape handlers that turn single arguments into command line text, and the join of them.
    /// </summary>
    public static class ArgumentEscaping
    {
        private static readonly Regex PosixSafe = new Regex(@"^[A-Za-z0-9_\-+=.,/:@%]+$", RegexOptions.Compiled);

        /// <summary>
        /// Joins the escaped arguments with single spaces.
        /// </summary>
        public static string ArgvToCommandLine(IEnumerable<string> arguments, ArgumentEscapeHandler escapeHandler)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            if (escapeHandler == null)
            {
                throw new ArgumentNullException(nameof(escapeHandler));
            }

            return string.Join(" ", arguments.Select(argument => escapeHandler(argument)));
        }

        /// <summary>
        /// Windows command line rules (as read by CommandLineToArgvW and the C runtime): an empty
        /// argument becomes "", a quote becomes \" with the backslashes before it doubled, and an
        /// argument with whitespace is quoted. Example: say "hi" gives "say \"hi\"".
        /// </summary>
        public static string EscapeForBatch(string argument)
        {
            if (string.IsNullOrEmpty(argument))
            {
                return "\"\"";
            }

            string escaped = Regex.Replace(argument, @"(\\*)""", @"$1$1\""");
            return escaped.EscapeCommandArgument();
        }

        /// <summary>
        /// POSIX shell rules, as read by Git Bash: an argument with anything but plain word
        /// characters is put in single quotes, and a single quote becomes '\''. Example: it's gives
        /// 'it'\''s'.
        /// </summary>
        public static string EscapeForGit(string argument)
        {
            if (string.IsNullOrEmpty(argument))
            {
                return "''";
            }

            if (PosixSafe.IsMatch(argument))
            {
                return argument;
            }

            return "'" + argument.Replace("'", @"'\''") + "'";
        }
    }
}
