/*
 * Holds a Content-Transfer-Encoding value. "base64", in any case, sets IsBase64; any other value
 * is looked up as a .NET text encoding. Encoding stays null for names .NET does not know.
 */
using System;
using System.Text;

namespace Belmeto.Net.Headers
{
    public class EncodingHeader : GenericHeader
    {
        public EncodingHeader(string value)
            : base(value)
        {
            if ("base64".Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                IsBase64 = true;
                // For base64, Encoding stays null.
                return;
            }
            try
            {
                Encoding = Encoding.GetEncoding(value);
            }
            catch (ArgumentException)
            {
                Encoding = null;
            }
        }

        public Encoding Encoding { get; set; }

        public bool IsBase64 { get; }
    }
}
