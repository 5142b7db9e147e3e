/*
 * Builds the process-wide Config from config.json, which lives under the common application data
 * folder in the CyveDex and CSV subfolders. CreateDefault makes a Config with its built-in values,
 * loads the config files it finds into it and installs it through Config.SetDefault, so it can
 * succeed only once per process. PathHelper and PathManager are created on first access and cached
 * in static fields.
 */
using System;
using log4net;
using Newtonsoft.Json;
using Belmeto;
using Belmeto.Configuration;
using Belmeto.IO;

namespace BrisaLia
{
	public class ConfigFactory
	{
		private static readonly ILog Log = LogManager.GetLogger ("ConfigFactory");

		public static readonly string[] RootDirChilds = {"CyveDex", "CSV"};
		public static readonly string[] ServerDirChilds = {"CyveDex", "CSV", "Server"};
		public static readonly string[] ToolsDirChilds = {"CyveDex", "CSV", "Tools"};

		public static PathHelper PathHelper
		{
			get
			{
				return _pathHelper ?? (_pathHelper = GetPathHelper ());
			}
		}

		public static ConfigFilePathManager PathManager
		{
			get
			{
				return _pathManager ?? (_pathManager = GetPathManager ());
			}
		}

		#region AppDataManager

		/// <summary>
		/// Builds its own PathHelper and path manager instead of using the cached properties. A
		/// second call throws inside Config.SetDefault.
		/// </summary>
		public static void CreateDefault()
		{
			var ph = new PathHelper (Environment.SpecialFolder.CommonApplicationData);
			ph.BaseChilds = RootDirChilds;
			var cfpManager = ConfigFilePathManager.CreateFrom (ph, "config.json", true);

			var settings = new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore,
				Formatting = Formatting.Indented
			};
			Config config = new Config ();
			// Logged before Load, so with Verbose on the log shows the built-in values next to the
			// loaded ones below.
			if (Defaults.Verbose) Log.Debug (JsonConvert.SerializeObject (config, settings));

			JsonConfigEx<Config> jsonConfig = new JsonConfigEx<Config> (cfpManager);
			jsonConfig.PathManager.GetAllConfigFiles (false, false).ForEach (Log.Debug);
			jsonConfig.Load (config, false);
			Log.Debug ("Common Config: " + JsonConvert.SerializeObject (config, settings));
			Config.SetDefault (config);
		}

		private static PathHelper GetPathHelper()
		{
			var ph = new PathHelper(Environment.SpecialFolder.CommonApplicationData);
			ph.BaseChilds = RootDirChilds;
			return ph;
		}

		private static ConfigFilePathManager GetPathManager()
		{
			return ConfigFilePathManager.CreateFrom(PathHelper, "config.json", true);
		}

		private static PathHelper _pathHelper;
		private static ConfigFilePathManager _pathManager;

		#endregion
	}
}
