using System;
using System.Text;

namespace Belmeto.Text {
    /// <summary>
    /// Base32 with the RFC 4648 alphabet (A-Z, 2-7). Strings are written without '=' padding, as
    /// otpauth secrets are; padding is accepted and ignored when reading.
    /// </summary>
    public static class Base32 {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Every 5 bits give one character; a last partial group is padded with zero bits.
        /// Example: "foobar" gives "MZXW6YTBOI".
        /// </summary>
        public static string ToBase32String(byte[] bytes) {
            if (bytes == null) {
                throw new ArgumentNullException(nameof(bytes));
            }

            var sb = new StringBuilder((bytes.Length * 8 + 4) / 5);
            int buffer = 0;
            int bits = 0;
            foreach (byte b in bytes) {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5) {
                    bits -= 5;
                    sb.Append(Alphabet[(buffer >> bits) & 0x1F]);
                }
            }

            if (bits > 0) {
                sb.Append(Alphabet[(buffer << (5 - bits)) & 0x1F]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Letters are read case-insensitively; leftover bits that do not fill a byte are dropped.
        /// Any other character throws FormatException.
        /// </summary>
        public static byte[] FromBase32String(string s) {
            if (s == null) {
                throw new ArgumentNullException(nameof(s));
            }

            string text = s.TrimEnd('=');
            var result = new byte[text.Length * 5 / 8];
            int buffer = 0;
            int bits = 0;
            int index = 0;
            foreach (char c in text) {
                int value = Alphabet.IndexOf(char.ToUpperInvariant(c));
                if (value < 0) {
                    throw new FormatException($"Invalid Base32 character '{c}'.");
                }

                buffer = (buffer << 5) | value;
                bits += 5;
                if (bits >= 8) {
                    bits -= 8;
                    result[index++] = (byte) (buffer >> bits);
                }
            }

            return result;
        }
    }
}
