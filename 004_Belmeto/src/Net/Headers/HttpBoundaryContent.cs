/*
 * Reads one part of a MIME multipart body. Lines are collected until one marks the end: either a
 * line starting with "--" plus the boundary id, or any line a caller-supplied predicate accepts.
 * The result carries the collected text, the line that ended it, and whether input ran out first.
 */
using System;
using System.IO;
using System.Text;

namespace Belmeto.Net.Headers
{
    public class HttpBoundaryContent
    {
        public static ParseResult Read(TextReader reader, string boundaryId)
        {
            if (boundaryId == null)
            {
                throw new ArgumentNullException("boundaryId");
            }
            // StartsWith also matches the closing delimiter "--id--", so the caller tells a final
            // part from the next one by EndLine.
            string boundaryLine = "--" + boundaryId;
            return Read(reader, line => line.StartsWith(boundaryLine, StringComparison.Ordinal));
        }

        public static ParseResult Read(TextReader reader, Func<string, bool> endDetection)
        {
            if (endDetection == null)
            {
                throw new ArgumentNullException("endDetection");
            }
            var raw = new StringBuilder();
            bool isEof = false;
            string endLine = null;
            for (;;)
            {
                // The end line is taken from the reader but not added to the content.
                string line = reader.ReadLine();
                if (line == null)
                {
                    // At end of input, EndLine stays null, IsEof is true, and the text read so far
                    // is still returned.
                    isEof = true;
                    break;
                }
                if (endDetection(line))
                {
                    endLine = line;
                    break;
                }
                // ReadLine strips CRLF or LF, and AppendLine adds Environment.NewLine, so line
                // ends come out in the platform form.
                raw.AppendLine(line);
            }
            // Remove crlf
            if (raw.Length >= Environment.NewLine.Length)
            {
                // Drops the trailing newline that AppendLine added after the last line, so "a"
                // then the boundary yields "a".
                raw.Length -= Environment.NewLine.Length;
            }
            // Empty input gives an empty Content, never null.
            return new ParseResult(raw.ToString()) { IsEof = isEof, EndLine = endLine };
        }

        public class ParseResult
        {
            public ParseResult(string content)
            {
                if (content == null)
                {
                    throw new ArgumentNullException("content");
                }
                Content = content;
            }

            public string Content { get; }

            public string EndLine { get; set; }

            public bool IsEof { get; set; }
        }
    }
}
