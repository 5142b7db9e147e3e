/*
 * Resolves assemblies that the runtime cannot find by loading them from manifest resources
 * embedded in this assembly. Attach hooks ResolveAssembly into the current AppDomain once. Each
 * request first checks a cache of names already known to be missing, then reuses a matching
 * assembly already loaded in the domain, then looks the name up in the tables filled by the static
 * constructor. A found resource is inflated into memory and loaded together with its symbol
 * resource when one exists. A miss is recorded in the cache, so later requests for the same name
 * return null at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    [ExcludeFromCodeCoverage]
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, which every resolve call reads and misses write; the two resource
        /// tables are written only in the static constructor.
        /// </summary>
        static readonly object nullCacheLock = new object();
        /// <summary>
        /// Holds full requested names (e.Name) whose lookup found no embedded resource; the bool
        /// value only marks presence.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps the culture-prefixed lower-case simple name to a resource name; symbolNames holds
        /// matching .pdb resources for only some of those keys.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Is 0 until Attach first runs and 1 afterwards; it is swapped atomically so the handler
        /// is added only once.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Turns a null culture into the empty string so it compares equal to a neutral culture's
        /// empty Name.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Matches by simple name and culture only, ignoring version and public key token, and
        /// returns the first such assembly in the domain.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (!String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (!String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                return assembly;
            }

            return null;
        }

        /// <summary>
        /// Copies in 80 KB chunks until Read returns 0 at the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resources ending in .compressed are deflate data. They are inflated fully into a
        /// MemoryStream rewound to 0, so the caller gets a seekable stream with a known Length
        /// while the resource and deflate streams are disposed here.
        /// </summary>
        static Stream LoadStream(string fullname)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            if (fullname.EndsWith(".compressed"))
            {
                using (var stream = thisAssembly.GetManifestResourceStream(fullname))
                using (var decompress = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var target = new MemoryStream();
                    CopyTo(decompress, target);
                    target.Position = 0;
                    return target;
                }
            }

            // Other names return the raw resource stream, which is null when no such resource
            // exists.
            return thisAssembly.GetManifestResourceStream(fullname);
        }

        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from Length, which the MemoryStream from LoadStream provides, and fills
        /// it with one Read.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Keys are the lower-case simple name, prefixed by a non-empty culture name, e.g.
            // culture "de" and "Belmeto.UI" give "de.belmeto.ui".
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }

            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }

                assemblyData = ReadStream(stream);
            }

            // Symbols are optional: with a matching pdb resource the assembly is loaded with debug
            // symbols, otherwise from the image bytes alone.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // Names that already failed return null at once, skipping the domain scan and the
            // resource lookup.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            var requestedAssemblyName = new AssemblyName(e.Name);

            // An assembly already loaded with the same name and culture is returned first, so an
            // embedded copy is not loaded a second time.
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }
                // Retargetable references with no embedded copy go to the default loader. The name
                // is already in nullCache, so a nested resolve event for it returns null instead
                // of recursing.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }
            return assembly;
        }

        /// <summary>
        /// Keys must match the culture-prefixed lower-case form built in ReadFromEmbeddedResources;
        /// only brisalia.common and brisalia also have symbol resources.
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("brisalia.common", "costura.brisalia.common.dll.compressed");
            symbolNames.Add("brisalia.common", "costura.brisalia.common.pdb.compressed");
            assemblyNames.Add("brisalia", "costura.brisalia.dll.compressed");
            symbolNames.Add("brisalia", "costura.brisalia.pdb.compressed");
            assemblyNames.Add("jetbrains.annotations", "costura.jetbrains.annotations.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("belmeto.commandline", "costura.belmeto.commandline.dll.compressed");
            assemblyNames.Add("belmeto.console", "costura.belmeto.console.dll.compressed");
            assemblyNames.Add("belmeto", "costura.belmeto.dll.compressed");
            assemblyNames.Add("belmeto.ui", "costura.belmeto.ui.dll.compressed");
        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first call sees 0 and subscribes,
            // and every later or concurrent call returns here.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }        
    }
}
