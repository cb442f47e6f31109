/*
 * Resolves assembly loads the runtime cannot satisfy by loading copies embedded as manifest
 * resources in the executing assembly. Attach hooks ResolveAssembly onto the current AppDomain's
 * AssemblyResolve event once. Each request is checked against a cache of known misses, then
 * matched against assemblies already loaded, then read from resources, inflated with Deflate and
 * loaded with symbols when a symbol resource is mapped. Misses are cached so repeats return null
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        static object nullCacheLock = new object();
        /// <summary>
        /// Keys are full requested names from ResolveEventArgs.Name, so the same simple name with
        /// another version string gets its own entry; the lock exists because resolve requests can
        /// arrive from several threads.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps lowercase simple names, culture-prefixed for satellite requests, to resource names;
        /// lookups use the default case-sensitive string comparer.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as assemblyNames, only for entries that also embed debug symbols; a missing
        /// key just means loading without them.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            symbolNames.Add("costura", "costura.costura.pdb.compressed");
            assemblyNames.Add("mongodb.bson", "costura.mongodb.bson.dll.compressed");
            assemblyNames.Add("mongodb.driver.core", "costura.mongodb.driver.core.dll.compressed");
            assemblyNames.Add("mongodb.driver", "costura.mongodb.driver.dll.compressed");
            assemblyNames.Add("mongodb.libmongocrypt", "costura.mongodb.libmongocrypt.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("nlog", "costura.nlog.dll.compressed");
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll.compressed");
            assemblyNames.Add("seldarex_constants", "costura.seldarex_constants.dll.compressed");
            symbolNames.Add("seldarex_constants", "costura.seldarex_constants.pdb.compressed");
            assemblyNames.Add("dorsalix", "costura.dorsalix.dll.compressed");
            symbolNames.Add("dorsalix", "costura.dorsalix.pdb.compressed");
            assemblyNames.Add("fenronix", "costura.fenronix.dll.compressed");
            symbolNames.Add("fenronix", "costura.fenronix.pdb.compressed");
            assemblyNames.Add("daldator", "costura.daldator.dll.compressed");
            symbolNames.Add("daldator", "costura.daldator.pdb.compressed");
        }

        /// <summary>
        /// Null becomes the empty string, which is also an invariant culture's Name, so a request
        /// with no culture matches a neutral one.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var loadedAssemblies = currentDomain.GetAssemblies();
            foreach (var assembly in loadedAssemblies)
            {
                var assemblyName = assembly.GetName();
                if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }


        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            var array = new byte[81920];
            int count;
            while ((count = source.Read(array, 0, array.Length)) != 0)
            {
                destination.Write(array, 0, count);
            }
        }


        /// <summary>
        /// A ".compressed" resource is fully inflated into a MemoryStream rewound to 0, so the
        /// resource and deflate streams can be disposed before returning; other names return the
        /// raw resource stream.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var manifestResourceStream = executingAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(manifestResourceStream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    memStream.Position = 0;
                    return memStream;
                }
            }
            return executingAssembly.GetManifestResourceStream(fullName);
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
        /// Sizes the buffer from stream.Length, so it relies on a seekable stream such as the
        /// MemoryStream LoadStream returns.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// The key is the lowercased simple name, prefixed with the culture name when set: a
        /// neutral "NLog" gives "nlog", found without a symbol entry and loaded from bytes alone,
        /// while "Fenronix" gives "fenronix", which also loads its pdb; "Foo.resources" in culture
        /// "fr-FR" gives "fr-FR.foo.resources". Unmapped keys return null.
        /// </summary>
        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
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

        /// <summary>
        /// The cache check comes first so repeated misses stay cheap, and a loaded match is
        /// preferred over loading a second copy from resources.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var assemblyName = new AssemblyName(e.Name);
            var existingAssembly = ReadExistingAssembly(assemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Recorded before the retargetable load, so if that Assembly.Load raises
                    // AssemblyResolve again for this name the nested call returns null instead of
                    // recursing.
                    nullCache[e.Name] = true;
                }

                //It is important we do this after the null cache check
                if ((assemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(assemblyName);
                }

                if (assembly == null)
                {
                    return null;
                }
            }

            return assembly;
        }


        /// <summary>
        /// 0 until the first Attach, then 1; swapped atomically so concurrent callers cannot both
        /// register the handler.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// ModuleInitializer makes the runtime call Attach when the module initializes; the
        /// exchange turns later calls into no-ops.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            var currentDomain = AppDomain.CurrentDomain;


            currentDomain.AssemblyResolve += ResolveAssembly;

        }
    }
}
