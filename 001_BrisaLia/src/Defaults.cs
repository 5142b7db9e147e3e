/*
 * Process-wide switches for debug output, logging and request timeouts. Setting SuperVerbose also
 * copies the value into PemKeyUtils.verbose.
 */
using BrisaLia.Cryptography;

namespace BrisaLia {
    public class Defaults {
        private static bool _superVerbose = false;

        public static bool Debug { get; set; } = false;
        /// <summary>
        /// In milliseconds: 15 * 1000 is 15 seconds, used as HttpWebRequest.Timeout.
        /// </summary>
        public static int RequestTimeout { get; set; } = 15 * 1000;
        public static bool Verbose { get; set; } = false;
        public static bool IsLogOnlyConsole { get; set; }

        public static bool SuperVerbose {
            get { return _superVerbose; }
            set {
                _superVerbose = value;
                PemKeyUtils.verbose = _superVerbose;
            }
        }
    }
}
