/*
 * Parses a header block into HeaderField entries. Lines are read up to the first empty line, the
 * end of input, or a caller-detected end line. Folded continuation lines are joined onto the
 * header before them, and each joined line goes to HeaderField.Parse. The list adds a
 * case-insensitive name lookup, and ParseResult also returns the raw text and the unfolded lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;

namespace Belmeto.Net.Headers
{
    public class HttpHeaderList : List<HeaderField>
    {
        private static readonly ILog Log = LogManager.GetLogger("HttpHeaderList");

        /// <summary>
        /// Returns every field with that name in list order, ignoring case, or an empty sequence
        /// when none match.
        /// </summary>
        public new IEnumerable<HeaderField> this[string index] => this.Where(f => f.Name.Equals(index, StringComparison.OrdinalIgnoreCase));

        public static List<string> FixHeaderLines(List<string> lines)
        {
            if (lines == null)
            {
                throw new ArgumentNullException("lines");
            }
            var result = new List<string>();
            string combinedLine = null;
            foreach (string line in lines)
            {
                // Parse never passes an empty line, because it stops at the first one; other
                // callers get an exception.
                if (string.IsNullOrEmpty(line))
                {
                    throw new ArgumentException("Line can not be empty!");
                }
                char firstChar = line[0];
                if ((firstChar == ' ') || (firstChar == '\t'))
                {
                    // A continuation line with no header before it has nothing to join onto.
                    if (combinedLine == null)
                    {
                        throw new ArgumentException("Invalid first header line! " + line);
                    }
                    // Unfolding removes only the line break (RFC 5322, 2.2.3), so the leading
                    // space or tab stays.
                    combinedLine += line;
                }
                else
                {
                    // A new header flushes the previous joined one, so ["A: 1", " 2", "B: 3"]
                    // gives ["A: 1 2", "B: 3"].
                    if (combinedLine != null)
                    {
                        result.Add(combinedLine);
                    }
                    combinedLine = line;
                }
            }
            // Flushes the last header; an empty input list yields an empty result.
            if (combinedLine != null)
            {
                result.Add(combinedLine);
            }
            return result;
        }

        public static ParseResult Parse(string rawHeader)
        {
            // Round-trips the string through UTF-8 bytes so the reader-based overload can parse
            // it.
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(rawHeader)))
            using (var tr = new StreamReader(ms))
            {
                return Parse(tr);
            }
        }

        public static ParseResult Parse(TextReader reader)
        {
            return Parse(reader, null);
        }

        public static ParseResult Parse(TextReader reader, Func<string, bool> endDetection)
        {
            var result = new HttpHeaderList();
            var headerLines = new List<string>();
            var raw = new StringBuilder();
            bool isEof = false;
            string endLine = null;
            for (;;)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    isEof = true;
                    break;
                }
                if (string.IsNullOrEmpty(line))
                {
                    // The blank line after the headers is consumed and not stored, leaving the
                    // reader at the first body line. EndLine stays null and IsEof false.
                    break;
                }
                // The empty-line check comes first, so a blank line always ends the headers, even
                // if endDetection would accept it.
                if ((endDetection != null) && endDetection(line))
                {
                    endLine = line;
                    break;
                }
                // raw keeps the lines as read, before unfolding, each ended by
                // Environment.NewLine.
                raw.AppendLine(line);
                headerLines.Add(line);
            }
            // Unfolding happens before parsing, so AllLines holds one entry per header and not the
            // physical lines.
            headerLines = FixHeaderLines(headerLines);
            foreach (string headerLine in headerLines)
            {
                // A line without a colon makes HeaderField.Parse throw, which aborts the whole
                // parse.
                result.Add(HeaderField.Parse(headerLine));
            }
            return new ParseResult(result, raw.ToString(), headerLines) { IsEof = isEof, EndLine = endLine };
        }

        /// <summary>
        /// Content here is the raw header text, not a message body.
        /// </summary>
        public class ParseResult
        {
            public ParseResult(HttpHeaderList headers, string content, List<string> allLines)
            {
                if (headers == null)
                {
                    throw new ArgumentNullException("headers");
                }
                if (content == null)
                {
                    throw new ArgumentNullException("content");
                }
                if (allLines == null)
                {
                    throw new ArgumentNullException("allLines");
                }
                Headers = headers;
                Content = content;
                AllLines = allLines;
            }

            public List<string> AllLines { get; }

            public string Content { get; }

            public string EndLine { get; set; }

            public HttpHeaderList Headers { get; }

            public bool IsEof { get; set; }
        }
    }
}
