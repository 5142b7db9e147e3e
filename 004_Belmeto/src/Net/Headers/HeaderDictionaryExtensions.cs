using System;
using System.Collections.Generic;

namespace Belmeto.Net.Headers
{
    internal static class HeaderDictionaryExtensions
    {
        /// <summary>
        /// The value stored under the key, or the type's default when the key is missing.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
