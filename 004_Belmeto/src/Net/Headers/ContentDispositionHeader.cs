/*
 * Wraps a parsed Content-Disposition value and its parameters. It exposes whether the disposition
 * type is attachment and what the filename parameter holds, both fixed in the constructor.
 */
using System;
using System.Collections.Generic;

namespace Belmeto.Net.Headers
{
    public class ContentDispositionHeader : GenericParameterizedHeader
    {
        public ContentDispositionHeader(string type, Dictionary<string, string> parameters) :
            base(type, parameters)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));

            // The match ignores case, so "Attachment" and "ATTACHMENT" both set this flag, while
            // "inline" leaves it false.
            IsAttachment = type.Equals("attachment", StringComparison.OrdinalIgnoreCase);
            FileName = parameters.GetOrDefault("filename");
        }

        public string FileName { get; }

        public bool IsAttachment { get; }
    }
}
