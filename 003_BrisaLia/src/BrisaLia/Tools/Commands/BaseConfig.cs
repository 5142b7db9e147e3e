/*
 * Holds the tool's settings-file values and uses them to fill in whatever a command left empty on
 * its command line. Instance loads the JSON file on first access and caches it. Commands then pass
 * themselves to HandleKeyNameValidation and HandleTenantValidation from their validation step. Key
 * handling sets RSAKeyPair's default key pair, which the commands' run steps read afterwards.
 */
using System;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Belmeto.Configuration;
using BrisaLia.Cryptography;
using BrisaLia.Tools.Configuration;
using BrisaLia.Tools;

namespace BrisaLia.Tools.Commands
{
	/// <summary>
	/// With opt-in serialization, only the four JsonProperty members are read from the file, so
	/// TenantGuid_ and TenantOrCity are never loaded.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	class BaseConfig :
		IKeyNameOption,
		ITenantOption
	{
		static readonly ILog Log = LogManager.GetLogger(nameof(BaseConfig));

		#region Singleton

		public BaseConfig() { }

		static BaseConfig _instance;
		public static BaseConfig Instance
		{
			// Loaded on first read and kept for the rest of the process, so later edits to the
			// file are not seen.
			get { return _instance ?? (_instance = Load()); }
		}

		#endregion

		#region Config properties

		[JsonProperty("city")]
		public string City { get; set; }

		[JsonProperty("key")]
		public string KeyName { get; set; }

		[JsonProperty("keyPath")]
		public string KeyPath { get; set; }

		[JsonProperty("tenant")]
		public string Tenant { get; set; }

		#endregion

		#region Own Properties

		public Guid TenantGuid_
		{
			get;
			set;
		}

		public string TenantOrCity
		{
			get
			{
				// A non-empty GUID is shown in hyphenated "D" form; Guid.Empty falls back to City,
				// which may itself be null.
				return TenantGuid_ == Guid.Empty ? City : TenantGuid_.ToString("D");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Resolves the key in priority order: command-line key name, command-line key path, config
		/// key path, config key name, then the only key in the store. Sets RSAKeyPair.Default as a
		/// side effect.
		/// </summary>
		public void HandleKeyNameValidation(IKeyNameOption target)
		{
			if (target == null) return;

			if (string.IsNullOrWhiteSpace(target.KeyPath))
			{
				target.KeyPath = this.KeyPath;
			}

			// An explicit key name wins over any path: the PEM file is loaded only when no name
			// was given, and the loaded pair's own name then becomes the key name.
			if (string.IsNullOrWhiteSpace(target.KeyName) && !string.IsNullOrWhiteSpace(target.KeyPath))
			{
				Log.Debug(string.Format("Load key from {0}", target.KeyPath));
				var keyPair = RSAKeyPairFile.Load(new System.IO.FileInfo(target.KeyPath));
				RSAKeyPair.SetDefaultKeyPair(keyPair);
				target.KeyName = keyPair.Name;
			}

			if (string.IsNullOrWhiteSpace(target.KeyName))
			{
				target.KeyName = this.KeyName;
			}

			// Keyname is still empty, try to autoselect
			if (string.IsNullOrWhiteSpace(target.KeyName))
			{
				Log.Debug(ConfigFactory.PathHelper.GetFilePath());
				var keyList = KeyPairList.Create<KeyPairList>();
				Log.Debug(string.Format("Keys found: {0}", keyList.Count));
				// Auto-selection needs exactly one key in the store; zero keys or several keys is
				// an error rather than a guess.
				if (keyList.Count == 1)
				{
					var kp = keyList.First();
					Log.Debug(string.Format("Autoload key from store: {0}", kp.Name));
					RSAKeyPair.SetDefaultKeyPair(kp);
				}
				else if (keyList.Count == 0)
				{
					throw new Exception("key name not specified and no keys found!");
				}
				else
				{
					throw new Exception("key name not specified and multiple keys found!");
				}
				target.KeyName = RSAKeyPair.Default.Name;
			}
			else if (RSAKeyPair.Default == null)
			{
				Log.Debug(string.Format("Autoload key with name: {0}", target.KeyName));
				var kp = RSAKeyPairFile.Load(target.KeyName);
				RSAKeyPair.SetDefaultKeyPair(kp);
			}

			// The key must be loaded by now
			if (RSAKeyPair.Default == null)
			{
				throw new Exception("Unexpected error: key not loaded");
			}

			// Log the thumbprints of the loaded key files
			var kpFile = RSAKeyPair.Default as RSAKeyPairFile;
			if (kpFile != null)
			{
				if (kpFile.KeyTypes.HasFlag(RSAKeyType.Private)) Log.Debug("private:" + kpFile.Path.Private.Thumbprint);
				if (kpFile.KeyTypes.HasFlag(RSAKeyType.Public)) Log.Debug("public:" + kpFile.Path.Public.Thumbprint);
			}
		}

		public void HandleTenantValidation(ITenantOption target)
		{
			if (target == null) return;

			// If exactly one of Tenant and City came from the command line, the settings file is
			// not consulted. Otherwise (neither or both), empty fields are filled from the file.
			if ((string.IsNullOrWhiteSpace(target.Tenant))
				!= (string.IsNullOrWhiteSpace(target.City)))
			{
				// one of them is ok
			}
			else
			{
				if (string.IsNullOrWhiteSpace(target.Tenant))
				{
					target.Tenant = this.Tenant;
				}
				if (string.IsNullOrWhiteSpace(target.City))
				{
					target.City = this.City;
				}
			}

			// Exactly one must remain. Example: the command line gives neither and the file gives
			// both, so both get filled and this throws.
			if (string.IsNullOrWhiteSpace(target.Tenant)
				== (string.IsNullOrWhiteSpace(target.City)))
			{
				throw new Exception("Only Tenant OR City is required!");
			}

			if (!string.IsNullOrWhiteSpace(target.Tenant))
			{
				Guid guid;
				// Format "D" accepts only 32 hex digits in hyphenated 8-4-4-4-12 groups, so braces
				// or bare digits fail.
				if (!Guid.TryParseExact(target.Tenant, "D", out guid))
				{
					throw new Exception("Tenant guid format is invalid!");
				}
				target.TenantGuid_ = guid;
			}
			else
			{
				target.TenantGuid_ = Guid.Empty;
			}
		}

		static BaseConfig Load()
		{
			var cfg = new JsonConfigEx<BaseConfig>(ConfigFactory.PathManager);
			var config = new BaseConfig();
			cfg.Load(config, false);
			return config;
		}

		#endregion
	}
}
