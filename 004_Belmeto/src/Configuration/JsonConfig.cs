/*
 * Configuration wrapper over JsonConfigEx. Its obsolete parameterless Load reads only the main
 * config file into a new T, with default Json.NET settings rather than the Serializer property.
 */
#pragma warning disable 618 // Suppress obsolete message warning, for now
using System;
using System.IO;
using System.Text;
using log4net;
using Newtonsoft.Json;

namespace Belmeto.Configuration
{
	public class JsonConfig<T> : JsonConfigEx<T> where T : new()
	{
		private static readonly ILog Log = LogManager.GetLogger("JsonConfig");

		public JsonConfig(string configFile) : base(configFile)
		{
		}

		[Obsolete]
		public new T Load()
		{
			var retVal = new T();
			// A missing file is not an error; the defaults from new T() are returned.
			if (File.Exists(this.ConfigFile))
			{
				try
				{
#pragma warning disable SEC0116 // Path Tampering Unvalidated File Path
					JsonConvert.PopulateObject(File.ReadAllText(this.ConfigFile, Encoding.UTF8), retVal);
#pragma warning restore SEC0116 // Path Tampering Unvalidated File Path
				}
				catch (Exception ex)
				{
					Log.Warn(ex.Message, ex);
					// A populate that fails partway may already have set some properties, so a
					// fresh instance replaces it.
					retVal = new T();
				}
			}

			return retVal;
		}
	}
}
#pragma warning restore 618
