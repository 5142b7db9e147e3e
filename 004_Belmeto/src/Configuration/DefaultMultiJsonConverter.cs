/*
 * Json.NET converter that reads and writes DirectoryInfo and FileInfo as a single JSON string
 * holding the path. ReadJson builds the object from a string token, and WriteJson writes FullName.
 * A relative path that is read in is therefore written back out as an absolute path.
 */
using System;
using System.IO;
using log4net;
using Newtonsoft.Json;

namespace Belmeto.Configuration
{
	public class DefaultMultiJsonConverter : JsonConverter
	{
		private static readonly ILog Log = LogManager.GetLogger("DefaultMultiJsonConverter");

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DirectoryInfo) || objectType == typeof(FileInfo);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType)
			{
				case JsonToken.String:
					// The path is only recorded, not checked for existence, because DirectoryInfo
					// and FileInfo do not touch the disk when constructed.
					var strValue = reader.Value.ToString();

					if (objectType == typeof(DirectoryInfo))
					{
						return new DirectoryInfo(strValue);
					}

					if (objectType == typeof(FileInfo))
					{
						return new FileInfo(strValue);
					}

					Log.Error($"Unknown type in {nameof(WriteJson)}: {objectType.Name}");
					return null;

				case JsonToken.Null:
					return null;
			}

			// Any token other than a string or null, such as a number or an object, reaches this
			// line and throws.
			throw new ArgumentOutOfRangeException($"Invalid TokenType ({reader.TokenType}");
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}
						   
			if (value is DirectoryInfo directory)
			{
				writer.WriteValue(directory.FullName);
				return;
			}

			if (value is FileInfo file)
			{
				writer.WriteValue(file.FullName);
				return;
			}

			Log.Error($"Unknown type in {nameof(WriteJson)}: {value.GetType().Name}");
			// Unsupported values are logged and then written as JSON null instead of throwing.
			writer.WriteNull();
		}
	}
}
