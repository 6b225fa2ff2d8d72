using System;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;

[assembly: A.AssemblyInfoAttribute("ZipScrambled=f1bb9f27-5883-4067-b7c3-1657cc16fd51")]
namespace A
{
    [AttributeUsage(AttributeTargets.Assembly)]
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is ignored. The attribute only has to exist on the assembly.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }

    class ScrambledAssemblyLoader
    {
        static private readonly Assembly loadedAssembly = null;

        /// <summary>
        /// The handlers are registered before Assembly.Load(s). That load of the name built from
        /// the resource is only satisfied through OnAssemblyResolve, so swapping the order makes
        /// the load fail.
        /// </summary>
        static ScrambledAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);

			Assembly exe = Assembly.GetExecutingAssembly();
			string s = GetResourceName(exe);

            loadedAssembly = Assembly.Load(s);
        }

        /// <summary>
        /// Empty on purpose. Calling it forces the static constructor to run, which installs the
        /// resolvers.
        /// </summary>
        internal static void EnsureLoaded()
        {

        }

        // Ask the resolver for a named assembly
        static private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
			Assembly a = Assembly.GetExecutingAssembly();
			string s = GetResourceName(a);
			// Prefix match, because args.Name carries the full display name (version, culture,
			// token) after the simple name.
			if(args.Name.StartsWith(s))
			{
				Stream resourceStream = a.GetManifestResourceStream(s);
				// Decodes the stream into raw image bytes, which are then loaded straight from
				// memory.
				byte[] rawAssembly = ResourceDecoder.Decode(97, resourceStream);

				Assembly ret = Assembly.Load(rawAssembly);
				return ret;
			}

			return null;
        }

		static string GetResourceName(Assembly assembly)
		{
			string s = assembly.FullName;
			int i = s.IndexOf(',');
			if (i >= 0)
				s = s.Substring(0, i);
			return s + '&';
		}

        static private Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {

            // Null while the static constructor is still running. Resource requests during that
            // window fall through to null.
            if(loadedAssembly != null)
            {
                foreach(string resName in loadedAssembly.GetManifestResourceNames())
                {
                    // Exact, case-sensitive match against the loaded assembly's resource names.
                    if(resName == args.Name)
                    {
                        return loadedAssembly;
                    }
                }
            }

            return null;
        }
    }
}
