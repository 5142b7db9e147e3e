/*
 * Base for headers that keep their raw text value; it must not be null and only subclasses can
 * read it.
 */
using System;

namespace Belmeto.Net.Headers
{
    public abstract class GenericHeader
    {
        protected GenericHeader(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            Value = value;
        }

        protected string Value { get; }
    }
}
