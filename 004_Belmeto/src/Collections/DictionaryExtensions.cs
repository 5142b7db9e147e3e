using System;
using System.Collections.Generic;

namespace Belmeto.Collections
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Calls the action with each key and value, in the dictionary's enumeration order.
        /// </summary>
        public static void ForEach<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException(nameof(dictionary));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                action(pair.Key, pair.Value);
            }
        }
    }
}
