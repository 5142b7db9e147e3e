/*
 * Two IBytesConverter implementations: one hands the byte array back as the same reference in both
 * directions, and the other converts strings to and from UTF-8 bytes.
 */
using System.Text;

namespace Belmeto.Sys.Converters
{
    public class PasstrhoughBytesConverter : IBytesConverter<byte[]> {
        #region IBytesConverter<byte[]> Members

        public byte[] FromBytes(byte[] data) {
            return data;
        }

        public byte[] ToBytes(byte[] data) {
            return data;
        }

        #endregion
    }

    public class StringBytesConverter : IBytesConverter<string> {
        #region IBytesConverter<string> Members

        /// <summary>
        /// Invalid UTF-8 sequences decode to U+FFFD rather than throwing.
        /// </summary>
        public string FromBytes(byte[] data) {
            return Encoding.UTF8.GetString(data);
        }

        public byte[] ToBytes(string data) {
            return Encoding.UTF8.GetBytes(data);
        }

        #endregion
    }
}
