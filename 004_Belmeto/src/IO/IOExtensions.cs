/*
 * Compares directories by the text of their full paths, ignoring case under the current culture; a
 * null on either side yields false. The string overload uses the string exactly as given, so a
 * relative path or one with a trailing separator does not match.
 */
using System;
using System.IO;

namespace Belmeto.IO {
    public static class IOExtensions {
        public static bool AreEquals(this DirectoryInfo a, DirectoryInfo b) {
            if(a == null || b == null) {
                return false;
            }

            return
                string.Compare(a.FullName, b.FullName, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        public static bool AreEquals(this DirectoryInfo a, string b) {
            if(a == null || b == null) {
                return false;
            }

            return
                string.Compare(a.FullName, b, StringComparison.CurrentCultureIgnoreCase) == 0;
        }
    }
}
