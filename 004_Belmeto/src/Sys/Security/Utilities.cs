using System.Security.Cryptography;
using System.Text;

namespace Belmeto.Sys.Security {
    internal static class Utilities {
        /// <summary>
        /// SHA-256 of the UTF-8 bytes of the text, as 64 lowercase hex characters.
        /// </summary>
        public static string ComputeSHA256(string text) {
            using (SHA256 sha = SHA256.Create()) {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
