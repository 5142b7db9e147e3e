/*
 * Holds process-wide settings. One Config instance is installed through SetDefault and read
 * through Default, which logs and throws until it has been set.
 */
using System;
using Newtonsoft.Json;
using log4net;

namespace BrisaLia
{
	[JsonObject(MemberSerialization.OptIn)]
	public class Config
	{
		public static Config Default
		{
			get
			{
				if (_default == null) {
					Log.Error ("Config not initialized!");
					throw new Exception ("Config not initialized!");
				}
				return _default;
			}
		}

		/// <summary>
		/// Null throws ArgumentNullException and a second call throws, so the default stays fixed
		/// once it is set.
		/// </summary>
		public static void SetDefault(Config config)
		{
			if (config == null)
				throw new ArgumentNullException ("config");
			if (_default != null)
				throw new Exception ("Config is already configured!");
			_default = config;
		}

		private static readonly ILog Log = LogManager.GetLogger ("Config");

		private static Config _default;

		#region Instance

		[JsonProperty("server")]
		public string BaseServerUri
		{
			get;
			set;
		} = "https://server.example";

		#endregion
	}
}
