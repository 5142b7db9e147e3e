/*
 * Turns objects of T into UTF-8 encoded JSON bytes and back, using Newtonsoft.Json's default
 * settings.
 */
using System.Text;
using Newtonsoft.Json;
using Belmeto.Sys.Converters;

namespace Belmeto.Json
{
    public class JsonBytesConverter<T> : IBytesConverter<T> where T : class
    {
        public T FromBytes(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }

        public byte[] ToBytes(T data)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
        }
    }
}
