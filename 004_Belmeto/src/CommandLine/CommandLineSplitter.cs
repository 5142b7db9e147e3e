using System.Collections.Generic;
using System.Text;

namespace Belmeto.CommandLine
{
    /// <summary>
    /// Splits a command line into words the way Windows programs do: white space separates words
    /// outside double quotes; 2n backslashes before a quote give n backslashes and the quote opens or
    /// closes quoting; 2n+1 give n backslashes and a literal quote; other backslashes are plain. In the
    /// first word (the program path) backslashes are always plain.
    /// </summary>
    internal static class CommandLineSplitter
    {
        public static List<string> Split(string commandLine)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, started = false;
            int i = 0;

            while (i < commandLine.Length)
            {
                char c = commandLine[i];
                if (!quoted && char.IsWhiteSpace(c))
                {
                    if (started) words.Add(word.ToString());
                    word.Clear();
                    started = false;
                    i++;
                    continue;
                }

                started = true;
                if (c == '\\' && words.Count > 0)
                {
                    int count = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        count++;
                        i++;
                    }
                    bool beforeQuote = i < commandLine.Length && commandLine[i] == '"';
                    word.Append('\\', beforeQuote ? count / 2 : count);
                    if (beforeQuote && count % 2 == 1)
                    {
                        word.Append('"');
                        i++;
                    }
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    i++;
                }
                else
                {
                    word.Append(c);
                    i++;
                }
            }

            if (started) words.Add(word.ToString());
            return words;
        }
    }
}
