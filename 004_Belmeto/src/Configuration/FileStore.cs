/*
 * Static helpers that read and write a whole object as JSON in a file, using default Json.NET
 * settings. Load logs and swallows any failure and falls back to a fresh instance. Save logs a
 * failure and then rethrows it to the caller.
 */
using System;
using System.IO;
using log4net;
using Newtonsoft.Json;

namespace Belmeto.Configuration
{
	public static class FileStore
	{
		private static readonly ILog Log = Belmeto.Diagnostics.Logging.GetLogger("Configuration");

		public static T Load<T>(string fileName) where T : class, new()
		{
			var retval = default(T);
			try
			{
				using (var fileStream = new FileStream(fileName, FileMode.Open))
				{
					using (var reader = new StreamReader(fileStream))
					{
						retval = JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("FileStore Load error!", ex);
			}

			// A missing file, invalid JSON or a JSON literal null all end here with a new T(), so
			// Load never returns null.
			return retval ?? new T();
		}

		public static void Save<T>(T obj, string fileName)
		{
			try
			{
				using (var fileStream = new FileStream(fileName, FileMode.Create))
				{
					using (var writer = new StreamWriter(fileStream))
					{
						writer.Write(JsonConvert.SerializeObject(obj));
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warn("FileStore Save error!", ex);
				throw;
			}
		}
	}
}
