/*
 * Extension methods that convert between strings and bytes through Base64, hex, UTF-8 and URI
 * escaping.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BrisaLia {
    public static class StringExtensions {
        public static byte[] FromBase64(this string base64String) {
            if (base64String == null) throw new ArgumentNullException("base64String");
            return Convert.FromBase64String(base64String);
        }

        /// <summary>
        /// An odd length throws. Each pair of characters becomes one byte, so "0aff" gives {0x0A,
        /// 0xFF}. A pair that is not hex throws FormatException from byte.Parse.
        /// </summary>
        public static byte[] FromHexString(this string hex) {
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            return Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
        }

        public static byte[] GetUTF8Bytes(this string str) {
            if (str == null) throw new ArgumentNullException("str");
            return Encoding.UTF8.GetBytes(str);
        }

        public static string ToBase64(this byte[] data) {
            if (data == null) throw new ArgumentNullException("data");
            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Writes two lowercase digits per byte, so {0x0A, 0xFF} becomes "0aff" and round-trips
        /// through FromHexString.
        /// </summary>
        public static string ToHexString(this byte[] ba) {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Percent-encodes reserved characters; for example, a space becomes %20.
        /// </summary>
        public static string ToUriComponent(this string str) {
            return Uri.EscapeDataString(str);
        }
    }
}
