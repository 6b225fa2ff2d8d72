/*
 * Loads an assembly that ships as an encoded manifest resource of the executing assembly and sends
 * resource lookups to it. The static constructor hooks the AppDomain's AssemblyResolve and
 * ResourceResolve events before calling Assembly.Load with the executing assembly's simple name
 * plus '&'. When the runtime cannot find that name, OnAssemblyResolve supplies it by decoding the
 * resource with StreamHelper.Decode. Calling the empty InitializeLoader forces the static
 * constructor to run.
 */
using System;
using System.IO;
using System.Reflection;

namespace DriverUpdate
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly Assembly resourceAssembly;

        static EmbeddedAssemblyLoader()
        {
            // The handlers must be registered first, because the Assembly.Load below depends on
            // OnAssemblyResolve.
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(EmbeddedAssemblyLoader.OnAssemblyResolve);
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = EmbeddedAssemblyLoader.GetResourcePrefix(executingAssembly);
            EmbeddedAssemblyLoader.resourceAssembly = Assembly.Load(resourceName);
        }

        public EmbeddedAssemblyLoader()
        {
        }

        internal static void InitializeLoader()
        {
        }

        /// <summary>
        /// Answers any request whose name starts with the prefix by reading the resource named
        /// exactly by the prefix; other names return null, so the normal load failure continues.
        /// </summary>
        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = EmbeddedAssemblyLoader.GetResourcePrefix(executingAssembly);
            if (args.Name.StartsWith(resourceName))
            {
                Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
                byte[] assemblyBytes = StreamHelper.Decode(97L, stream);
                return Assembly.Load(assemblyBytes);
            }
            return null;
        }

        /// <summary>
        /// Keeps the simple name before the first comma and appends '&amp;'; for example "App,
        /// Culture=neutral, PublicKeyToken=null" gives "App&amp;".
        /// </summary>
        private static string GetResourcePrefix(Assembly assembly)
        {
            string name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0)
            {
                name = name.Substring(0, comma);
            }
            return name + "&";
        }

        /// <summary>
        /// Returns the loaded assembly only when it contains a resource with exactly the requested
        /// name, and null otherwise.
        /// </summary>
        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (EmbeddedAssemblyLoader.resourceAssembly != null)
            {
                foreach (string resourceName in EmbeddedAssemblyLoader.resourceAssembly.GetManifestResourceNames())
                {
                    if (resourceName == args.Name)
                    {
                        return EmbeddedAssemblyLoader.resourceAssembly;
                    }
                }
                return null;
            }
            return EmbeddedAssemblyLoader.resourceAssembly;
        }
    }
}
