/*
 * Finds the first property with a given name anywhere in a JSON text, at any nesting depth, and
 * deserializes its value to T.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Belmeto.Json
{
    public static class JsonExtensions
    {
        public static T DeserializeProp<T>(string propertyName, string json)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }
            if (json != null)
            {
                using (var reader = new StringReader(json))
                using (var jsonTextReader = new JsonTextReader(reader))
                {
                    // Tokens are scanned in document order, so with duplicate or nested names the
                    // first occurrence wins. The name match is case-sensitive.
                    while (jsonTextReader.Read())
                    {
                        if ((jsonTextReader.TokenType == JsonToken.PropertyName)
                            && string.Equals(jsonTextReader.Value as string, propertyName, StringComparison.Ordinal))
                        {
                            // Moves from the property-name token to the value token that the
                            // serializer then reads.
                            jsonTextReader.Read();
                            var serializer = new JsonSerializer();
                            return serializer.Deserialize<T>(jsonTextReader);
                        }
                    }
                }
            }
            // A null json or a missing property gives default(T), e.g. null for a class or 0 for
            // int.
            return default(T);
        }
    }
}
