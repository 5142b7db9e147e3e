/*
 * A name/value pair that must be non-null when constructed, though the settable properties accept
 * any value afterwards.
 */
using System;

namespace Belmeto.Net.Headers
{
    public class HeaderParameter
    {
        public HeaderParameter(string name, string value)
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
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
