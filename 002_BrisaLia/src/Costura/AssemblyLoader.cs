/*
 * Lets the program load its dependencies from resources embedded in this assembly. Attach hooks
 * AppDomain.AssemblyResolve once. On each request, ResolveAssembly checks a cache of earlier
 * misses, then assemblies already loaded, matched by simple name and culture, and then the
 * embedded resources, which are deflate-compressed and may carry a symbols file. A name that
 * cannot be found is cached, so later requests for it return null at once.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura 
{
    static class AssemblyLoader
    {
        static readonly object nullCacheLock;
        /// <summary>
        /// Full names that failed to resolve. Access goes through nullCacheLock because resolve
        /// events can fire on several threads.
        /// </summary>
        static readonly Dictionary<string, bool> nullCache;
        /// <summary>
        /// Lowercased assembly key to resource name; symbolNames uses the same keys for symbol
        /// files.
        /// </summary>
        static readonly Dictionary<string, string> assemblyNames;
        static readonly Dictionary<string, string> symbolNames;
        /// <summary>
        /// 0 until Attach first runs, then 1; it is changed only through Interlocked.
        /// </summary>
        static int isAttached;

        static string CultureToString(CultureInfo culture)
        {
            // A null culture maps to "" so that it compares equal to a neutral culture's empty
            // name.
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name){
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies=currentDomain.GetAssemblies();

            foreach(var assembly in assemblies){
                var assemblyName=assembly.GetName();
                // Version and public key are ignored, so an already loaded assembly with the same
                // name and culture is returned whatever version was requested. The first match
                // wins.
                if (string.Equals(assemblyName.Name,name.Name, StringComparison.InvariantCultureIgnoreCase) && 
                    string.Equals(CultureToString(assemblyName.CultureInfo),CultureToString(name.CultureInfo),StringComparison.InvariantCultureIgnoreCase)) {
                    return assembly;
                }
            }
            return null;
        }

        
        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
          
            // Copies in chunks of up to 81920 bytes until Read returns 0.
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }
        
        static Stream LoadStream(string fullname)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();

            // A ".compressed" resource is inflated fully into memory, and the memory stream is
            // rewound to 0 so the caller reads from the start. The resource stream itself is
            // disposed here.
            if (fullname.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullname))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }
            // Other names return the raw resource stream, which is null when no resource has that
            // name.
            return executingAssembly.GetManifestResourceStream(fullname);
        }

        
        static Stream LoadStream(Dictionary<string,string> resourceNames, string name)
        {
            string resourceName;
            // Returns null when the key has no entry, which callers treat as "not embedded".
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }
        
        static byte[] ReadStream(Stream stream)
        {
            // The buffer is sized from Length, so the stream must report its length.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
        
        static Assembly ReadFromEmbeddedResources(Dictionary<string,string> assemblyNames, Dictionary<string,string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // The key is the lowercased name, prefixed by the culture for satellite assemblies.
            // For example, "Log4Net" with culture "de" gives "de.log4net".
            var name = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                name = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, name);
            }
            byte[] assemblyBytes;
            using (var stream = LoadStream(assemblyNames, name))
            {
                if (stream == null)
                {                          
                    // Null tells ResolveAssembly to record a miss.
                    return null;
                }           
                assemblyBytes = ReadStream(stream);
            }
            using (var stream = LoadStream(symbolNames, name))
            {
                // Symbols are optional; when present, they are loaded together with the assembly.
                if (stream != null)
                {
                    var symbolBytes = ReadStream(stream);
                    return Assembly.Load(assemblyBytes, symbolBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock) {
                // Returns early for names that already failed, so repeated requests do not repeat
                // the search.
                if (nullCache.ContainsKey(e.Name)){
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null) {
                return existingAssembly;
            }
            
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            
            if (assembly == null) {
                lock (nullCacheLock) {
                    // The miss is cached before the retargetable fallback, so that fallback is
                    // tried at most once per name.
                    nullCache[e.Name] = true;
                }

                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0) {
                    // This is needed to load retargetable assemblies
                    // See http://blogs.msdn.com/b/suzcook/archive/2003/05/29/57143.aspx
                    // In some cases it can fail with an invalid program, in which case we fall back to our
                    // normal target.
                    assembly = Assembly.Load(name);
                }
            }

            return assembly;
        }
        
        /// <summary>
        /// Keys must match the lowercased names built in ReadFromEmbeddedResources. Only brisalia has
        /// embedded symbols.
        /// </summary>
        static AssemblyLoader()
        {
            nullCacheLock = new object();
            nullCache = new Dictionary<string, bool>();
            assemblyNames=new Dictionary<string,string>();
            symbolNames=new Dictionary<string,string>();
            isAttached=0;
            // Each key maps to the name of its compressed resource in this assembly.
            assemblyNames.Add("brisalia", "costura.brisalia.dll.compressed");
            symbolNames.Add("brisalia", "costura.brisalia.pdb.compressed");
            assemblyNames.Add("jetbrains.annotations", "costura.jetbrains.annotations.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("belmeto.commandline", "costura.belmeto.commandline.dll.compressed");
            assemblyNames.Add("belmeto.console", "costura.belmeto.console.dll.compressed");
            assemblyNames.Add("belmeto", "costura.belmeto.dll.compressed");
        }

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first call adds the handler and
            // later calls return at once.
            if (Interlocked.Exchange(ref isAttached, 1) == 1) {
                return;
            }

            // The runtime raises this event only after its normal probing has failed to find an
            // assembly.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
