/*
 * Base for converters that look at the JSON before choosing which object to fill. The whole object
 * is buffered as a JObject, and a subclass's Create builds an instance from it. The serializer
 * then populates that instance's members from the buffered tokens.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belmeto.Json
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(T).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            var jObject = JObject.Load(reader);
            T target = Create(objectType, jObject);
            var r = jObject.CreateReader();
            // These copies make dates and floats inside the buffered object parse with the outer
            // reader's settings during Populate.
            r.Culture = reader.Culture;
            r.DateParseHandling = reader.DateParseHandling;
            r.DateTimeZoneHandling = reader.DateTimeZoneHandling;
            r.FloatParseHandling = reader.FloatParseHandling;
            serializer.Populate(r, target);
            return target;
        }

        protected abstract T Create(Type objectType, JObject jObject);

        /// <summary>
        /// Writing needs no special handling and goes straight to the serializer.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => serializer.Serialize(writer, value);
    }
}
