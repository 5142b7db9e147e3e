/*
 * Masks values that follow known connection-string keys. Every character after a key is replaced
 * with '*' up to the first terminator character. Items holds the key patterns and can be extended;
 * IsEnabled turns masking off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belmeto.Sys.Security {
    public static class SensitiveData {
        public class Pattern {
            public Pattern(string search, params char[] until) {
                Search = search;
                Until = until;
            }

            public string Search { get; set; }
            public char[] Until { get; set; }
        }

        public static readonly List<Pattern> Items = new();
        public static bool IsEnabled { get; set; } = true;

        static SensitiveData() {
            Items.Add(new Pattern("Initial Catalog=", ';', '"', '\r', '\n'));
            Items.Add(new Pattern("Server=", ';', '"', '\r', '\n'));
            Items.Add(new Pattern("User ID=", ';', '"', '\r', '\n'));
            Items.Add(new Pattern("Password=", ';', '"', '\r', '\n'));
        }

        public static string Remove(string s) {
            if(!IsEnabled) {
                return s;
            }

            StringBuilder sb = new(s);
            Items.ForEach(x =>
                {
                    // Searches run on the unchanged input string while writes go to the builder,
                    // so every pattern sees the original text. Lengths stay equal, so the indexes
                    // line up.
                    FillAsterix(ref s, sb, x);
                });

            return sb.ToString();
        }

        private static void FillAsterix(ref string reference, StringBuilder s, Pattern info) {
            var start = 0;
            int pathLimit = reference.Length;
            do {
                // Matching ignores case. For example, "Server=db1;Password=x\"" becomes
                // "Server=***;Password=*\"". Each search resumes at the terminator where the last
                // mask stopped.
                start = reference.IndexOf(info.Search, start, StringComparison.OrdinalIgnoreCase);
                if(start < 0) {
                    break;
                }

                start += info.Search.Length;
                // If no terminator follows a key, masking runs to the end of the string.
                for(; start < pathLimit; start++) {
                    if(info.Until.Contains(s[start])) {
                        break;
                    }

                    s[start] = '*';
                }
            }

            while(start < pathLimit);
        }
    }
}
