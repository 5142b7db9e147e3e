/*
 * Concrete parameterized header whose main value can be read publicly.
 */
using System;
using System.Collections.Generic;

namespace Belmeto.Net.Headers
{
    public class ParameterizedHeader : GenericParameterizedHeader
    {
        public ParameterizedHeader(string value, Dictionary<string, string> parameters) : base(value, parameters)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }
        }

        /// <summary>
        /// The "new" property hides the protected base Value with a public read-only one that
        /// returns the same string.
        /// </summary>
        public new string Value => base.Value;
    }
}
