/*
 * Base for headers made of a main value plus named parameters, such as a content type with its
 * charset. Both must be non-null. The dictionary is stored as given, so the caller's instance is
 * shared and not copied.
 */
using System;
using System.Collections.Generic;

namespace Belmeto.Net.Headers
{
    public abstract class GenericParameterizedHeader
    {
        protected GenericParameterizedHeader(string value, Dictionary<string, string> parameters)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
            Value = value;
            Parameters = parameters;
        }

        protected string Value { get; }

        public Dictionary<string, string> Parameters { get; }
    }
}
