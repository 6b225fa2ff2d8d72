/*
 * Loads an assembly carried as a manifest resource of the running assembly and lets it answer
 * resource lookups. The static constructor registers both resolve handlers before calling
 * Assembly.Load, so when the name is not found normally, OnAssemblyResolve reads that resource and
 * decodes it through ResourceDecoder. OnResourceResolve then returns the loaded assembly for any
 * resource name it contains.
 */
using System;
using System.IO;
using System.Reflection;

namespace MtpConnection
{
	internal class EmbeddedAssemblyLoader
	{
		private static readonly Assembly _embeddedAssembly;

		static EmbeddedAssemblyLoader()
		{
			AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string name = GetResourceName(executingAssembly);
			_embeddedAssembly = Assembly.Load(name);
		}

		/// <summary>
		/// Empty; calling it just ensures the static constructor has run.
		/// </summary>
		internal static void Initialize()
		{
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string resourceName = GetResourceName(executingAssembly);
			// A prefix match also accepts names that carry more text after the resource name.
			if (args.Name.StartsWith(resourceName))
			{
				Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
				byte[] assemblyBytes = ResourceDecoder.ReadResource(97L, stream);
				return Assembly.Load(assemblyBytes);
			}
			return null;
		}

    static string GetResourceName(Assembly assembly)
    {
      string fullName = assembly.FullName;
      int comma = fullName.IndexOf(',');
      if (comma >= 0)
      {
        fullName = fullName.Substring(0, comma);
      }
      // Example: a full name beginning "Foo, " gives "Foo&".
      return fullName + '&';
    }

    static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			if (_embeddedAssembly == null)
			{
				return null;
			}
			foreach (string resourceName in _embeddedAssembly.GetManifestResourceNames())
			{
				if (resourceName == args.Name)
				{
					return _embeddedAssembly;
				}
			}
			return null;
		}
	}
}
