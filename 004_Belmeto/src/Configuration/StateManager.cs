/*
 * Stores state objects as JSON in .NET isolated storage for the current user. The base class opens
 * read and write streams on the user store, trying the domain-scoped store first and the
 * assembly-scoped store second. StateManager<TState> serializes an instance through those streams
 * and uses a default file name when none is given.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using log4net;
using Newtonsoft.Json;

namespace Belmeto.Configuration
{
	public class StateManager
	{
		private static readonly ILog Log = LogManager.GetLogger("StateManager");

		private static DirectoryInfo _realDirectory;

		public static DirectoryInfo RealDirectory
		{
			get
			{
				// Cached after the first success. A failure leaves the cache null, so the next
				// access tries again.
				if (_realDirectory == null)
				{
					try
					{
						using (var store = GetIsolatedStorageFile())
						using (var stream = new IsolatedStorageFileStream("__dummy", FileMode.OpenOrCreate, store))
						{
							// A "__dummy" file is opened or created in the store only to get a
							// stream. The stream's private m_FullPath field, read by reflection,
							// reveals the store folder. If the field is absent, ?. yields null and
							// GetDirectoryName returns null, so nothing is cached.
							var fullPath = stream.GetType().GetField("m_FullPath", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(stream).ToString();
							var dir      = Path.GetDirectoryName(fullPath);
							if (dir != null)
							{
								_realDirectory = new DirectoryInfo(dir);
							}
						}
					}
					catch (Exception ex)
					{
						// Only the message is logged and null is returned to the caller.
						Log.Warn(ex.Message);
					}
				}

				return _realDirectory;
			}
		}

		public static Stream LoadStream(string filename)
		{
			// FileMode.Open throws if the file is not in the store; nothing here catches it.
			return new IsolatedStorageFileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read,
				GetIsolatedStorageFile());
		}

		public static Stream SaveStream(string filename)
		{
			// FileMode.Create replaces any existing file. FileShare.None keeps other openers out
			// until the stream is closed.
			return new IsolatedStorageFileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None,
				GetIsolatedStorageFile());
		}

		private static IsolatedStorageFile GetIsolatedStorageFile()
		{
			// Any exception from the domain-scoped store switches to the assembly-scoped store.
			try
			{
				return IsolatedStorageFile.GetUserStoreForDomain();
			}
			catch
			{
				return IsolatedStorageFile.GetUserStoreForAssembly();
			}
		}
	}

	public class StateManager<TState> : StateManager
	{
		public static void Load(string fileName, TState instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			using (var stream = LoadStream(fileName))
			using (var reader = new StreamReader(stream))
			{
				// Populates the caller's instance in place, so properties absent from the file
				// keep their current values. Errors, such as a missing file, propagate.
				JsonConvert.PopulateObject(reader.ReadToEnd(), instance);
			}
		}

		public static void Load(TState instance)
		{
			// Both default overloads share "StateOptions.json", so Load(instance) reads what
			// Save(instance) wrote.
			Load("StateOptions.json", instance);
		}

		public static void Save(string fileName, TState instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			using (var stream = SaveStream(fileName))
			{
				// Default Json.NET settings with indentation, not the Serializer settings used by
				// the configuration classes.
				var json = JsonConvert.SerializeObject(instance, Formatting.Indented);
				using (var writer = new StreamWriter(stream))
				{
					writer.Write(json);
				}
			}
		}

		public static void Save(TState instance)
		{
			Save("StateOptions.json", instance);
		}
	}
}
