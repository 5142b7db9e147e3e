/*
 * Reads and writes a single JSON data file. The static JsonFile class writes indented JSON and
 * creates the parent folder first. JsonFile<T> ties this to the main file of a
 * ConfigFilePathManager and uses its own Serializer settings. Loading populates an existing target
 * in place and reports failure as false instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Belmeto.Diagnostics;
using Belmeto.IO;

namespace Belmeto.Configuration
{
	public static class JsonFile
	{
		public static void Save<T>(FileInfo file, T data, JsonSerializerSettings serializerSettings = null)
		{
			if (file == null)
			{
				throw new ArgumentNullException(nameof(file));
			}

			var serialized = JsonConvert.SerializeObject(data, Formatting.Indented, serializerSettings);

			// When DirectoryName is null there is no folder to create, so the write goes straight
			// to the file.
			if (file.DirectoryName != null && !Directory.Exists(file.DirectoryName))
			{
				Directory.CreateDirectory(file.DirectoryName);
			}

			// Written as UTF-8 without a byte order mark, replacing any existing file.
			File.WriteAllText(file.FullName, serialized, new UTF8Encoding(false));
		}

		public static string Serialize<T>(T data, JsonSerializerSettings serializerSettings = null)
		{
			return JsonConvert.SerializeObject(data, Formatting.Indented, serializerSettings);
		}
	}

	public class JsonFile<T>
	{
		private static readonly ILog Log = LogManager.GetLogger("JsonFile");

		public JsonFile(string configFile) : this(new FileInfo(configFile))
		{

		}

		public JsonFile(ConfigFilePathManager configFilePathManager)
		{
			if (configFilePathManager == null)
			{
				throw new ArgumentNullException(nameof(configFilePathManager));
			}

			this.PathManager = configFilePathManager;
		}

		public JsonFile(FileInfo dataFile) : this(ConfigFilePathManager.CreateFromMainConfigFile(dataFile))
		{

		}

		/// <summary>
		/// Evaluated on each access, so Exists reflects the disk at that moment.
		/// </summary>
		public FileInfo DataFile => this.PathManager.GetMainConfigFile(false);

		public ConfigFilePathManager PathManager { get; }

		public JsonSerializerSettings Serializer { get; set; } = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver  = new EmptyStringToNullResolver()
		};

		/// <summary>
		/// Uses default Json.NET settings, not the Serializer property, so a null in the file does
		/// overwrite the target's value here. A missing file returns true and leaves the target
		/// unchanged.
		/// </summary>
		public static bool Load(FileInfo file, T target)
		{
			if (file.Exists)
			{
				try
				{
#pragma warning disable SEC0116 // Path Tampering Unvalidated File Path
					JsonConvert.PopulateObject(File.ReadAllText(file.FullName, Encoding.UTF8), target);
#pragma warning restore SEC0116 // Path Tampering Unvalidated File Path
				}
				catch (JsonSerializationException ex)
				{
					LimitedConsoleMessage.Warning.WriteLine(Log, $"Json Load Error: " + ex.Message);
					// The full exception with its stack trace goes only to the debug log; the
					// warning carries just the message.
					Log.Debug(ex.Message, ex);
					return false;
				}
				catch (Exception ex)
				{
					Log.Warn(ex.Message);
					Log.Debug(ex.Message, ex);
					return false;
				}
			}

			return true;
		}

		public bool Load(T target)
		{
			return Load(this.PathManager.GetMainConfigFile(false), target);
		}

		public void Save(T data)
		{
			// Passes the Serializer settings, so nulls and empty strings are omitted from the
			// written file.
			JsonFile.Save(this.PathManager.GetMainConfigFile(true), data, this.Serializer);
		}

		public void SaveIfNotExist(T data)
		{
			// Writes the given data only when the main file does not exist yet, leaving an
			// existing file untouched.
			if (!this.DataFile.Exists)
			{
				this.Save(data);
			}
		}

		public string Serialize(T data)
		{
			return JsonFile.Serialize(data, this.Serializer);
		}
	}
}
