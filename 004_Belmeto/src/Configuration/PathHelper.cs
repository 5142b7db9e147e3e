/*
 * Builds file and folder paths under a few roots: the local, roaming and common application-data
 * folders and the executable's folder. Initialize must run exactly once, before any instance is
 * constructed. It creates the four shared instances and sets the child folders placed between the
 * root and the requested path. GetFilePath joins the root, the global children, the per-instance
 * children and the requested parts, and can create the parent folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Belmeto.Configuration
{
	public class PathHelper
	{
		/// <summary>
		/// Set by Initialize and checked by both constructors, so no instance can be built before
		/// Initialize, and Initialize cannot run twice.
		/// </summary>
		private static bool _initialized;

		/// <summary>
		/// Resolves the special folder through the string constructor first, then records which
		/// folder was used.
		/// </summary>
		public PathHelper(Environment.SpecialFolder specialFolder) : this(Environment.GetFolderPath(specialFolder))
		{
			this.SpecialFolder = specialFolder;
		}

		public PathHelper(string rootFolder)
		{
			if (!_initialized)
			{
				throw new ConfigurationErrorsException($"{nameof(PathHelper)} is not yet initialized!");
			}

			if (rootFolder == null)
			{
				throw new ArgumentNullException(nameof(rootFolder));
			}

			this.RootFolder = rootFolder;
		}

		public static PathHelper Common  { get; private set; }
		public static PathHelper Exe     { get; private set; }
		/// <summary>
		/// Applies to every instance except Exe, ahead of that instance's own BaseChilds.
		/// </summary>
		public static string[]   GlobalBaseChilds { get; set; }
		public static PathHelper Local   { get; private set; }
		public static PathHelper Roaming { get; private set; }

		public string[] BaseChilds { get; set; }

		/// <summary>
		/// True only for an instance made by CreateFromExe. GetFilePath tests identity with Exe
		/// rather than this flag.
		/// </summary>
		public bool IsExe { get; private set; }

		public string RootFolder { get; }

		/// <summary>
		/// Null when the instance was built from a plain path string.
		/// </summary>
		public Environment.SpecialFolder? SpecialFolder { get; }

		public static string EnsureFileFolder(string filePath)
		{
			var folder = Path.GetDirectoryName(filePath);
			if (folder != null && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}

			return filePath;
		}

		public static string GetExeDir()
		{
			return Path.GetDirectoryName(GetExePath());
		}

		public static string GetExePath()
		{
#pragma warning disable SEC0006 // Serializable class used in remoting without proper Demand
			var entryAssemblyLocation = EntryAssembly.Location;
			return entryAssemblyLocation == null ? null : entryAssemblyLocation.FullName;
#pragma warning restore SEC0006 // Serializable class used in remoting without proper Demand
		}

		public static void Initialize(string[] globalBaseChilds, string[] baseChilds)
		{
			if (_initialized)
			{
				throw new ConfigurationErrorsException($"{nameof(PathHelper)} is already initialized!");
			}

			// The flag is set before the instances are created because their constructors require
			// it.
			_initialized = true;

			Local   = new PathHelper(Environment.SpecialFolder.LocalApplicationData);
			Roaming = new PathHelper(Environment.SpecialFolder.ApplicationData);
			Common  = new PathHelper(Environment.SpecialFolder.CommonApplicationData);

			// If the executable folder cannot be found, Exe is the Local object itself. Local then
			// also skips the base children in GetFilePath, since it equals Exe.
			Exe = CreateFromExe(Local);

			GlobalBaseChilds = globalBaseChilds;

			SetBaseChilds(baseChilds);
		}

		/// <summary>
		/// Replaces the children on all four shared instances at once. Called before Initialize, it
		/// throws a NullReferenceException because Local is still null.
		/// </summary>
		public static void SetBaseChilds(params string[] childPath)
		{
			Local.BaseChilds   = childPath;
			Roaming.BaseChilds = childPath;
			Common.BaseChilds  = childPath;
			Exe.BaseChilds     = childPath;
		}

		/// <summary>
		/// Treats the whole combined path as a folder and creates it. GetFilePath(true, ...)
		/// creates only the parent of the path.
		/// </summary>
		public string AssertFolder(params string[] childPath)
		{
			var path = this.GetFilePath(childPath);
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		public string GetFilePath(bool createFolder, params string[] childPath)
		{
			var parts = new List<string> { this.RootFolder };

			// Reference comparison: the executable folder takes the child parts directly. For
			// example, Local with GlobalBaseChilds {"A"} and BaseChilds {"B"} maps "c.json" to
			// LocalAppData\A\B\c.json, while Exe maps it to exe-dir\c.json.
			if (this != Exe)
			{
				if (GlobalBaseChilds?.Length > 0)
				{
					parts.AddRange(GlobalBaseChilds);
				}

				if (this.BaseChilds?.Length > 0)
				{
					parts.AddRange(this.BaseChilds);
				}
			}

			parts.AddRange(childPath);

			// Path.Combine restarts at any rooted part, so an absolute entry in childPath discards
			// everything before it.
			var path = Path.Combine(parts.ToArray());
			if (createFolder) {
				EnsureFileFolder(path);
			}

			return path;
		}

		public string GetFilePath(params string[] childPath)
		{
			return this.GetFilePath(false, childPath);
		}

		[Obsolete("Use GetFilePath overload")]
		public string GetFilePathAndCreateFolder(params string[] childPath)
		{
			return this.GetFilePath(true, childPath);
		}

		/// <summary>
		/// Returns fallback unchanged when no executable folder is known; otherwise returns a new
		/// instance rooted there with IsExe set.
		/// </summary>
		private static PathHelper CreateFromExe(PathHelper fallback)
		{
			var folder = GetExeDir();
			if (folder == null)
			{
				return fallback;
			}

			if (fallback == null)
			{
				throw new ArgumentNullException(nameof(fallback));
			}

			return new PathHelper(folder)
			{
				IsExe = true,
			};
		}
	}
}
