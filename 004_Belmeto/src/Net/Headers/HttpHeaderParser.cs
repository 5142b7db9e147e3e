/*
 * Regex-based parsing of Content-Type and Content-Disposition values into a main token and a
 * case-insensitive parameter dictionary. Content-Transfer-Encoding values are wrapped in an
 * EncodingHeader. Each regex is built lazily into a thread-static field, so each thread compiles
 * and keeps its own copy.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;

namespace Belmeto.Net.Headers
{
    public class HttpHeaderParser
    {
        /// <summary>
        /// Matches "type/subtype" at the start, where the subtype may carry "+suffix" parts. For
        /// example, "application/atom+xml; charset=utf-8" gives contenttype "application/atom+xml"
        /// and params "; charset=utf-8". The layout whitespace and # comment only work with
        /// IgnorePatternWhitespace.
        /// </summary>
        public static readonly string ContentTypePattern = @"
^
(?<contenttype>(?<type>[a-zA-Z_0-9-]+)/(?<subtype>(?:[a-zA-Z_0-9-]+(?:\+[a-zA-Z_0-9-]+)*))) # type / subtype
(?<params>.*)
$
";

        /// <summary>
        /// Takes the leading token, e.g. "attachment" from "attachment; filename=a.txt", and
        /// everything after it as params.
        /// </summary>
        private static readonly string ConstentDispositionPattern = @"
^
(?<type>[a-zA-Z_0-9-]+) # type / subtype
(?<params>.*)
$
";

        private static readonly ILog Log = LogManager.GetLogger("HttpHeaderParser");

        /// <summary>
        /// Each match is name=value, with the value running up to the next ';'. For example,
        /// 'charset = "utf-8" ; q=1' captures '"utf-8" ' before trimming.
        /// </summary>
        private static readonly string ParameterPattern = @"([a-zA-Z_0-9-]+)\s*=\s*([^;]+)";

        [ThreadStatic]
        private static Regex _rxContentDisposition;

        [ThreadStatic]
        private static Regex _rxContentType;

        [ThreadStatic]
        private static Regex _rxParameter;

        /// <summary>
        /// Created on the first use on each thread, so every new thread pays the compile cost once.
        /// </summary>
        private static Regex RxContentDisposition => _rxContentDisposition ?? (_rxContentDisposition = new Regex(ConstentDispositionPattern, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));

        private static Regex RxContentType => _rxContentType ?? (_rxContentType = new Regex(ContentTypePattern, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));

        private static Regex RxParameter => _rxParameter ?? (_rxParameter = new Regex(ParameterPattern, RegexOptions.Compiled));

        public ContentDispositionHeader ParseContentDispositionHeader(string headerValue)
        {
            Match m = RxContentDisposition.Match(headerValue);
            if (!m.Success)
            {
                return null;
            }
            // The params text still starts with ';', which is ignored because ParseParameters
            // picks out only name=value matches.
            var parameters = ParseParameters(m.Groups["params"].Value);
            return new ContentDispositionHeader(m.Groups["type"].Value, parameters);
        }

        public ContentTypeHeader ParseContentTypeHeader(string headerValue)
        {
            Match m = RxContentType.Match(headerValue);
            if (!m.Success)
            {
                return null;
            }
            var parameters = ParseParameters(m.Groups["params"].Value);
            return new ContentTypeHeader(m.Groups["contenttype"].Value, parameters);
        }

        public EncodingHeader ParseEncodingHeader(string headerValue)
        {
            // Never returns null; an unknown encoding shows up as a null Encoding on the result.
            return new EncodingHeader(headerValue);
        }

        public Dictionary<string, string> ParseParameters(string parameters)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            Match m = RxParameter.Match(parameters);
            while (m.Success)
            {
                // Add throws ArgumentException on a name repeated in any case, e.g. "a=1; A=2".
                // Values are trimmed and then stripped of surrounding quotes, so '"x y"' becomes
                // "x y".
                result.Add(m.Groups[1].Value.Trim(), m.Groups[2].Value.Trim().Trim('"'));
                m = m.NextMatch();
            }
            return result;
        }
    }
}
