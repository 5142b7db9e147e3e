/*
 * Loads and saves a configuration object of type T as JSON, with the file paths supplied by a
 * ConfigFilePathManager. Load populates one existing target from each file the manager lists, in
 * the order returned, so later files override values set by earlier ones. Save writes only the
 * main file. Both use the Serializer settings, so nulls in a file do not overwrite values and
 * nulls and empty strings are left out on write.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Belmeto.Diagnostics;
using Belmeto.IO;

namespace Belmeto.Configuration
{
	public class JsonConfigEx<T>
	{
		private static readonly ILog Log = LogManager.GetLogger("JsonConfigEx");

		public JsonConfigEx(string configFile) : this(ConfigFilePathManager.CreateFromMainConfigFile(configFile))
		{

		}

		public JsonConfigEx(ConfigFilePathManager configFilePathManager)
		{
			if (configFilePathManager == null)
			{
				throw new ArgumentNullException(nameof(configFilePathManager));
			}

			this.PathManager = configFilePathManager;
		}

		[Obsolete]
		public string ConfigFile => this.MainConfigFile.FullName;


		public FileInfo MainConfigFile => this.PathManager.GetMainConfigFile(false);

		public ConfigFilePathManager PathManager { get; }

		public JsonSerializerSettings Serializer { get; set; } = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore,
			ContractResolver  = new EmptyStringToNullResolver()
		};

		/// <summary>
		/// All() stops at the first false and Select is lazy, so files after a failing one are
		/// never read, and the target keeps whatever was already populated. True means every listed
		/// file was either missing or parsed.
		/// </summary>
		public bool Load(T target, bool skipMain = false)
		{
			return this.PathManager
					   .GetAllConfigFiles(true, skipMain)
					   .Select(fileName => Load(fileName, target))
					   .All(success => success);
		}

		public void Save(T config)
		{
			// Save and Load both apply Serializer's settings.
			var serialized = JsonConvert.SerializeObject(config, Formatting.Indented, this.Serializer);
			// UTF8Encoding(false) writes no byte order mark; any existing main file is
			// overwritten.
			File.WriteAllText(this.PathManager.GetMainConfigFile(true).FullName, serialized, new UTF8Encoding(false));
		}

		public void SaveIfNotExist(T config)
		{
			if (!this.MainConfigFile.Exists)
			{
				this.Save(config);
			}
		}

		/// <summary>
		/// Returns true for a missing file, so optional files do not make Load fail.
		/// </summary>
		private bool Load(FileInfo file, T target)
		{
			if (file.Exists)
			{
				try
				{
#pragma warning disable SEC0116 // Path Tampering Unvalidated File Path
					JsonConvert.PopulateObject(File.ReadAllText(file.FullName, Encoding.UTF8), target, this.Serializer);
#pragma warning restore SEC0116 // Path Tampering Unvalidated File Path
				}
				catch (JsonSerializationException ex)
				{
					// JSON errors are shown through LimitedConsoleMessage. Other failures, such as
					// I/O errors, are only logged as warnings.
					LimitedConsoleMessage.Warning.WriteLine(Log, "Configuration Error: " + ex.Message);
					return false;
				}
				catch (Exception ex)
				{
					Log.Warn(ex.Message);
					return false;
				}
			}

			return true;
		}
	}
}
