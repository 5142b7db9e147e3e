/*
 * Extension helpers for strings and StringBuilder: quoting command-line arguments, parsing
 * hexadecimal, taking bounded prefixes and suffixes, splitting lines and converting case. The case
 * converters decompose text to Unicode form D and walk it one char at a time through an iterator.
 * They then recompose it to form C, so accents survive.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Belmeto.Sys {
    public static class StringExtensions {
        private static CultureInfo culture = CultureInfo.CurrentCulture;

        #region Instance methods

        public static bool Contains(this StringBuilder sb, string value) {
            // A null builder gives false; the whole buffer is turned into a string on each call.
            return sb != null && sb.ToString().Contains(value);
        }

        /// <summary>
        /// Because if you pass "c:\some\path\" and quote it like this: 
        /// "\"" + arg + "\"", you end up escaping the trailing quote because
        /// of the trailing "\" + "\"". This method deals with such situations
        /// by checking for this and quoting it like "\"c:\some\path\\\"" instead.
        /// It also takes into consideration CLR's special way of parsing quotes.
        /// @see http://msdn.microsoft.com/en-us/library/system.diagnostics.processstartinfo.arguments.aspx
        /// </summary>
        /// <param name="arg">The command argument</param>
        /// <returns>An argument quoted so that it ends up as one last parameter.</returns>
        public static string EscapeCommandArgument(this string arg) {
            // Only an argument that contains whitespace matches: it is wrapped in quotes and its
            // trailing backslashes are doubled, so c:\my path\ becomes "c:\my path\\". Arguments
            // without whitespace come back unchanged and unquoted.
            return Regex.Replace(arg, @"^(.*\s.*?)(\\*)$", "\"$1$2$2\"");
        }

        /// <summary>
        /// Converts the specified hex string to a byte array.
        /// </summary>
        /// <param name="hex">The hex.</param>
        /// <returns></returns>
        public static byte[] HexToByteArray(this string hex) {
            // Reads two characters at each even index, so 0aFF gives {0x0A, 0xFF} and an empty
            // string gives an empty array; an odd length throws when the final Substring runs past
            // the end.
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        public static long HexToInt(this string hex) {
            // Parses the text as a 32-bit value and then widens it, so ffffffff gives -1 rather
            // than 4294967295, and more than eight digits overflows.
            return Convert.ToInt32(hex, 16);
        }

        public static long HexToLong(this string hex) {
            return Convert.ToInt64(hex, 16);
        }

        public static string Left(this string value, int maxLength) {
            if (value == null) {
                return null;
            }

            if (maxLength < 0) {
                throw new ArgumentOutOfRangeException("maxLength");
            }

            // Keeps the first min(length, maxLength) chars: abcdef with 3 gives abc, and with 10
            // gives the whole string.
            value = value.Substring(0, Math.Min(value.Length, maxLength));

            return value;
        }

        public static string NullIfEmpty(this string value) {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static string NullIfWhiteSpace(this string value) {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        public static string Right(this string value, int maxLength) {
            if (value == null) {
                return null;
            }

            if (maxLength < 0) {
                throw new ArgumentOutOfRangeException("maxLength");
            }

            int length = Math.Min(value.Length, maxLength);

            // Starts length chars before the end: abcdef with 2 gives ef.
            value = value.Substring(value.Length - length, length);
            return value;
        }

        public static List<string> SplitLines(this StringBuilder sb, bool removeEmpty = false) {
            return SplitLines(sb?.ToString(), removeEmpty);
        }

        public static List<string> SplitLines(this string str, bool removeEmpty = false) {
            // Null in gives null out; an empty string gives an empty list rather than a list with
            // one empty line.
            if (str == null) {
                return null;
            }

            List<string> res = new List<string>();
            if (removeEmpty) {
                // Trimming first removes blank lines at the start and the end before the per-line
                // filter runs.
                str = str.Trim();
            }
            if (str != string.Empty) {
                // Splitting on \n and trimming a trailing \r handles both LF and CRLF: a\r\n\r\nb
                // gives a, an empty line and b, or just a and b when removeEmpty is set. A lone \r
                // is not treated as a break.
                var result = str.Split('\n').Select(s => s.TrimEnd(new[] {'\r'}));

                if (removeEmpty) {
                    result = result.Where(s => !string.IsNullOrWhiteSpace(s));
                }

                res.AddRange(result);
            }

            return res;
        }

        public static string ToCamelCase(this string s) {
            return s == null ? null : string.Concat(s.CharsToCamelCaseUnicode()).Normalize(NormalizationForm.FormC);
        }

        public static string ToTitleCase(this string s) {
            return s == null ? null : string.Concat(s.CharsToTitleCaseUnicode()).Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Spaces and hyphens are dropped and start a new word, as does any uppercase letter; the
        /// first char emitted is lowercased and each later word start is uppercased, so hello
        /// world-foo becomes helloWorldFoo.
        /// </summary>
        private static IEnumerable<char> CharsToCamelCaseUnicode(this string s) {
            var normalized = s.Normalize(NormalizationForm.FormD);
            bool caseToggle = true;
            bool lastWhite = true;
            foreach (char ch in normalized) {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (unicodeCategory == UnicodeCategory.UppercaseLetter) {
                    lastWhite = true;
                }

                if (ch == ' ' || ch == '-') {
                    lastWhite = true;
                    continue;
                }

                if (lastWhite && !caseToggle) {
                    yield return char.ToUpper(ch);
                } else {
                    yield return char.ToLower(ch);
                }

                caseToggle = false;
                lastWhite = false;
            }
        }

        /// <summary>
        /// Uses the same word rules without the first-char exception, so hello world-foo becomes
        /// HelloWorldFoo and letters that are already uppercase stay uppercase.
        /// </summary>
        private static IEnumerable<char> CharsToTitleCaseUnicode(this string s) {
            var normalized = s.Normalize(NormalizationForm.FormD);
            bool lastWhite = true;
            foreach (char ch in normalized) {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(ch);
                if (unicodeCategory == UnicodeCategory.UppercaseLetter) {
                    lastWhite = true;
                }

                if (ch == ' ' || ch == '-') {
                    lastWhite = true;
                    continue;
                }

                if (lastWhite) {
                    yield return char.ToUpper(ch);
                } else {
                    yield return char.ToLower(ch);
                }

                lastWhite = false;
            }
        }

        /// <summary>
        /// Decomposes the text, drops nonspacing marks such as combining accents, and recomposes
        /// it, so café becomes cafe.
        /// </summary>
        private static string RemoveDiacritics(string text) {
            var normalized = text.Normalize(NormalizationForm.FormD);
            var filtered = normalized
                .Where(ch => char.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark);

            return string.Concat(filtered)
                .Normalize(NormalizationForm.FormC);
        }

        #endregion
    }
}
