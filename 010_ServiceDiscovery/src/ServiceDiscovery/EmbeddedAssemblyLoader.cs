/*
 * Serves an assembly packed as a manifest resource of the executing assembly. The static
 * constructor hooks AssemblyResolve and ResourceResolve, then loads the assembly by its resource
 * name. The runtime routes that load to the AssemblyResolve handler, which reads the resource
 * bytes. ResourceResolve then sends resource requests to the loaded assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace ServiceDiscovery
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly embedAssembly;

        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string resource = GetAssemblyResourceName(currentAssembly);
            embedAssembly = Assembly.Load(resource); // Load the embedded assembly.
        }

        /// <summary>
        /// Calling this forces the static constructor to run once, which registers both handlers
        /// and loads the embedded assembly.
        /// </summary>
        internal static void EnsureInitialized()
        {
        }

        private static Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            string resource = GetAssemblyResourceName(currentAssembly);
            // A prefix match lets a request that carries version or culture details after the
            // resource name still resolve.
            if (args.Name.StartsWith(resource))
            {
                Stream? stream = currentAssembly.GetManifestResourceStream(resource);
                byte[] binary = ResourceStreamReader.ReadBytes(97L, stream);
                return Assembly.Load(binary); // Load the embedded assembly.
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the assembly resource from the given assembly
        /// </summary>
        /// <param name="assembly">The assembly to get the resource name from</param>
        /// <returns>The assembly resource name</returns>
        private static string GetAssemblyResourceName(Assembly assembly)
        {
            var assemblyName = assembly.FullName;
            // Only the simple name before the first comma is kept, and "&" is appended. A FullName
            // of "Foo, Version=..., Culture=neutral" gives "Foo&", and a name with no comma is
            // used whole.
            int commaIndex = assemblyName.IndexOf(',');
            if (commaIndex >= 0)
            {
                assemblyName = assemblyName.Substring(0, commaIndex);
            }

            return $"{assemblyName}&";
        }

        private static Assembly? CurrentDomain_ResourceResolve(object? sender, ResolveEventArgs args)
        {
            if (embedAssembly == null)
            {
                return embedAssembly;
            }

            // Returns the embedded assembly only when it holds a resource with exactly the
            // requested name, so any other resource lookup falls through to null.
            string[] resources = embedAssembly.GetManifestResourceNames();
            for (int i = 0; i < resources.Length; ++i)
            {
                string resource = resources[i];
                if (resource == args.Name)
                {
                    return embedAssembly;
                }
            }

            return null;
        }
    }
}
