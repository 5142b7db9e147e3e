/*
 * Splits a media type such as "text/html" at its single slash into two parts and rejects anything
 * that is not exactly two non-empty parts. From those parts it precomputes boolean flags for
 * common type families. An optional charset parameter is kept as text and is also resolved to an
 * Encoding when the runtime supports that name. All values are set once in the constructor and are
 * read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belmeto.Net.Headers
{
    public class ContentTypeHeader : GenericParameterizedHeader
    {
        public ContentTypeHeader(string contentType, Dictionary<string, string> parameters) : base(contentType, parameters)
        {
            if (contentType == null)
                throw new ArgumentNullException(nameof(contentType));

            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            var parts = contentType.Split('/');

            // Exactly one slash is required: "text" gives one part and "a/b/c" gives three, so
            // both are rejected here. "text/" passes this check but fails the empty check below.
            if (parts.Length != 2)
                throw new ArgumentException("Invalid contentType!", nameof(contentType));

            DiscretType = parts[0];
            CompositeType = parts[1];

            if (String.IsNullOrEmpty(DiscretType))
                throw new ArgumentException("DiscretType can not be emtpy!", nameof(contentType));

            if (String.IsNullOrEmpty(CompositeType))
                throw new ArgumentException("CompositeType can not be emtpy!", nameof(contentType));

            IsMultipart = DiscretType.Equals("multipart", StringComparison.OrdinalIgnoreCase);
            IsText = DiscretType.Equals("text", StringComparison.OrdinalIgnoreCase);
            IsApplication = DiscretType.Equals("application", StringComparison.OrdinalIgnoreCase);

            IsJson = CompositeType.Equals("json", StringComparison.OrdinalIgnoreCase);
            // Matches plain "xml" and any "+xml" suffix, so "application/atom+xml" sets IsXml
            // while "application/xmlfoo" does not.
            IsXml = CompositeType.Equals("xml", StringComparison.OrdinalIgnoreCase) || CompositeType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase);

            // Without a charset parameter, both Charset and CharsetEncoding stay null; an
            // unsupported charset keeps its name but leaves CharsetEncoding null.
            if (parameters.TryGetValue("charset", out var charset))
            {
                Charset = charset;

                try
                {
                    CharsetEncoding = Encoding.GetEncoding(Charset);
                }
                catch (ArgumentException)
                {
                    // Encoding not supported by operating system
                    CharsetEncoding = null;
                }
            }
        }

        public string Charset { get; }

        public Encoding CharsetEncoding { get; }

        public string CompositeType { get; }

        public string ContentType => Value;

        public string DiscretType { get; }

        public bool IsApplication { get; }

        public bool IsJson { get; }

        public bool IsMultipart { get; }

        public bool IsText { get; }

        public bool IsXml { get; }
    }
}
