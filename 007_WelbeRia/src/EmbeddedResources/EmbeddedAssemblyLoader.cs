/*
 * Loads an assembly that is stored as an encoded manifest resource inside the executing assembly.
 * The static constructor hooks both resolve events and then asks the runtime to load a name made
 * from the executing assembly's simple name plus '&'. The AssemblyResolve handler answers that
 * lookup by decoding the resource bytes and loading them. The result is kept so the
 * ResourceResolve handler can send later resource lookups to it. Calling Initialize only makes the
 * static constructor run once.
 */
using System.Reflection;

namespace EmbeddedResources
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly? ResourceAssembly;

        static EmbeddedAssemblyLoader()
        {
            // Both handlers are attached before the Assembly.Load below, because that load only
            // succeeds through AssemblyResolve.
            AppDomain.CurrentDomain.ResourceResolve += ResolveResourceByEvent;
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssemblyByEvent;


            var currentAssembly = Assembly.GetExecutingAssembly();
            var resourceName = GetResourceUniqueName(currentAssembly);

            ResourceAssembly = Assembly.Load(resourceName);
        }

        /// <summary>
        /// Triggers the static constructor that registers the resolve handlers.
        /// </summary>
        internal static void Initialize()
        {
        }

        private static Assembly? ResolveAssemblyByEvent(object? sender, ResolveEventArgs args)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();
            var resourceName = GetResourceUniqueName(currentAssembly);

            if (args.Name.StartsWith(resourceName))
            {
                var stream = currentAssembly.GetManifestResourceStream(resourceName);
                var assemblyRawBytes = PayloadDecoder.DecodeWithFallback(97L, stream);

                return Assembly.Load(assemblyRawBytes);
            }

            return null;
        }

        private static string  GetResourceUniqueName(Assembly currentAssembly)
        {
            var currentAssemblyFullName = currentAssembly.FullName;
            var indexOfSplitPoint = currentAssemblyFullName.IndexOf(',');

            if (indexOfSplitPoint >= 0)
                currentAssemblyFullName = currentAssemblyFullName[..indexOfSplitPoint];

            return currentAssemblyFullName + '&';
        }

        private static Assembly? ResolveResourceByEvent(object? sender, ResolveEventArgs args)
        {
            // Check if the assembly reference is valid
            if (ResourceAssembly == null) return ResourceAssembly;

            // Check inside the resources
            var resources = ResourceAssembly.GetManifestResourceNames();

            foreach (var resource in resources)
            {
                // Check if the resource exists
                if (resource != args.Name)
                    continue;

                // If the resource exists, return it
                return ResourceAssembly;
            }

            return null;
        }
    }
}
