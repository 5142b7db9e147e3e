/*
 * Parses a multipart message step by step on one reader: HttpHeaderList.Parse reads a header
 * block, HttpBoundaryContent.Read reads up to the next boundary line, and the two alternate
 * through the parts. The other tests cover folded header lines, an end-line predicate, and
 * parameter and charset handling on single fields.
 */
using System;
using System.IO;
using System.Linq;
using Belmeto.Net.Headers;
using Xunit;

namespace Belmeto.Tests
{
    public class HeaderTests
    {
        [Fact]
        public void MultipartMessageParsesHeadersAndParts()
        {
            // The boundary parameter sits on a folded continuation line and still reaches the
            // content type.
            var reader = new StringReader(
                "Content-Type: multipart/mixed;\r\n boundary=\"XYZ\"; charset=utf-8\r\n\r\n" +
                "--XYZ\r\nContent-Disposition: attachment; filename=\"a b.txt\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
                "aGVs\r\nbG8=\r\n--XYZ--\r\n");

            var header = HttpHeaderList.Parse(reader);
            var contentType = header.Headers["content-type"].Single().ContentType;
            Assert.True(contentType.IsMultipart);
            Assert.Equal("XYZ", contentType.Parameters["boundary"]);
            Assert.Equal("utf-8", contentType.CharsetEncoding.WebName);

            // Nothing stands before the first boundary, so this only moves the reader past --XYZ.
            Assert.Equal("--XYZ", HttpBoundaryContent.Read(reader, "XYZ").EndLine);
            var part = HttpHeaderList.Parse(reader);
            Assert.True(part.Headers[0].ContentDisposition.IsAttachment);
            Assert.Equal("a b.txt", part.Headers[0].ContentDisposition.FileName);
            Assert.True(part.Headers[1].ContentTransferEncoding.IsBase64);

            var body = HttpBoundaryContent.Read(reader, "XYZ");
            // Body lines are joined with Environment.NewLine, and the line break before the
            // closing boundary is left out.
            Assert.Equal("aGVs" + Environment.NewLine + "bG8=", body.Content);
            Assert.Equal("--XYZ--", body.EndLine);
        }

        [Fact]
        public void FoldedLinesJoinAndAFoldedFirstLineIsRefused()
        {
            var result = HttpHeaderList.Parse(new StringReader("X-Long: one\r\n\ttwo\r\n  three\r\nEND\r\nrest"), line => line == "END");
            // Continuation lines are joined with their leading whitespace kept.
            Assert.Equal("one\ttwo  three", result.Headers.Single().Value);
            Assert.Equal("END", result.EndLine);
            // The predicate stopped at END with "rest" still unread.
            Assert.False(result.IsEof);

            Assert.Throws<ArgumentException>(() => HttpHeaderList.Parse(" X-Folded: one\r\nA: b\r\n\r\n"));
        }

        [Fact]
        public void ParameterNamesMatchInAnyCaseAndUnknownCharsetsGiveNull()
        {
            Assert.Equal("utf-8", HeaderField.Parse("Content-Type: text/plain; Charset=UTF-8").ContentType.CharsetEncoding.WebName);
            var contentType = HeaderField.Parse("Content-Type: text/plain; charset=no-such-charset").ContentType;
            Assert.Equal("no-such-charset", contentType.Charset);
            // The raw name is kept, while an unknown charset gives no encoding.
            Assert.Null(contentType.CharsetEncoding);

            var encoding = HeaderField.Parse("Content-Transfer-Encoding: quoted-printable").ContentTransferEncoding;
            Assert.False(encoding.IsBase64);
            Assert.Null(encoding.Encoding);
        }
    }
}
