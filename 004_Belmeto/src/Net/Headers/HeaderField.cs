/*
 * One parsed header line. Parse splits "Name: value" at the first colon. The constructor then
 * recognizes Content-Type, Content-Disposition and Content-Transfer-Encoding by name, ignoring
 * case, and fills the matching typed property through HttpHeaderParser. Other headers keep only
 * Name and Value. The typed properties stay null for other headers, and also when a Content-Type
 * or Content-Disposition value fails the parser's pattern.
 */
using System;
using log4net;

namespace Belmeto.Net.Headers
{
    public class HeaderField
    {
        private static readonly ILog Log = LogManager.GetLogger("HeaderField");

        public HeaderField(string name, string value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            Name = name;
            Value = value;
            // Must run last, since it reads both Name and Value.
            ParseValue();
        }

        public ContentDispositionHeader ContentDisposition { get; private set; }

        public EncodingHeader ContentTransferEncoding { get; set; }

        public ContentTypeHeader ContentType { get; private set; }

        public string Name { get; }

        public string Value { get; }

        public static HeaderField Parse(string line)
        {
            // Splitting at the first colon keeps later colons in the value, e.g. in a quoted
            // parameter.
            int sep = line.IndexOf(':');
            if (sep < 0)
            {
                // A line without a colon throws a plain Exception.
                throw new Exception("Invalid header: " + line);
            }
            string name = line.Substring(0, sep).Trim();
            // Both parts are trimmed, so "X :  y " gives "X" and "y".
            string value = line.Substring(sep + 1).Trim();
            return new HeaderField(name, value);
        }

        private void ParseValue()
        {
            var parser = new HttpHeaderParser();
            if ("Content-Type".Equals(Name, StringComparison.OrdinalIgnoreCase))
            {
                ContentType = parser.ParseContentTypeHeader(Value);
                return;
            }
            if ("Content-Disposition".Equals(Name, StringComparison.OrdinalIgnoreCase))
            {
                ContentDisposition = parser.ParseContentDispositionHeader(Value);
                return;
            }
            if ("Content-Transfer-Encoding".Equals(Name, StringComparison.OrdinalIgnoreCase))
            {
                ContentTransferEncoding = parser.ParseEncodingHeader(Value);
            }
        }
    }
}
