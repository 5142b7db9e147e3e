/*
 * Newtonsoft.Json converter that reads an IP address from a JSON string and writes it back as
 * text. A JSON null becomes a null reference, and a null reference is written as JSON null.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Belmeto.Json
{
    public class IPAddressConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Subclasses of IPAddress are accepted as well.
            return typeof(IPAddress).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.String:
                    // IPAddress.Parse throws a FormatException on text that is not an address, so
                    // bad input fails here and not later.
                    return IPAddress.Parse((reader.Value).ToString());
                case JsonToken.Null:
                    return null;
            }
            // Any other token, such as a number or an object, is rejected with this exception.
            throw new ArgumentOutOfRangeException($"Invalid TokenType ({reader.TokenType}", (Exception)null);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            var ipAddress = (IPAddress)value;
            // Interpolation calls ToString, giving the usual dotted IPv4 text or the compressed
            // IPv6 form.
            writer.WriteValue($"{ipAddress}");
        }
    }
}
