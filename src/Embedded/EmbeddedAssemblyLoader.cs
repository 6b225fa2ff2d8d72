/*
 * Loads an assembly stored as a compressed manifest resource inside the executing assembly and
 * serves resource lookups from it. The static constructor hooks the current AppDomain's
 * ResourceResolve and AssemblyResolve events first and then asks for an assembly named after the
 * executing assembly's simple name plus '&'. When the runtime cannot locate that name it raises
 * AssemblyResolve, and OnAssemblyResolve answers by decompressing the resource of the same name.
 * The loaded assembly is kept in a static field, which OnResourceResolve searches for requested
 * resource names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
namespace Embedded
{
	internal class EmbeddedAssemblyLoader
	{
		static EmbeddedAssemblyLoader()
		{
			// Both handlers must be attached before the Assembly.Load below, because that load is
			// resolved through OnAssemblyResolve.
			AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string resourceName = GetResourceName(executingAssembly);
			embeddedAssembly = Assembly.Load(resourceName);
		}

		public EmbeddedAssemblyLoader()
		{
		}

		/// <summary>
		/// The body is empty, but calling it forces the static constructor to run, so the embedded
		/// assembly is loaded at a chosen moment.
		/// </summary>
		internal static void Preload()
		{
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string resourceName = GetResourceName(executingAssembly);
			// StartsWith is used because args.Name is a full display name. For an executing
			// assembly "App, Version=…", the key is "App&", so a request for "App&, Version=…"
			// matches.
			if (args.Name.StartsWith(resourceName))
			{
				Stream stream = executingAssembly.GetManifestResourceStream(resourceName);
				byte[] assemblyBytes = ResourceDecompressor.Decompress(97L, stream);
				return Assembly.Load(assemblyBytes);
			}
			// Returning null leaves the request unresolved by this handler.
			return null;
		}

		/// <summary>
		/// Keeps the text before the first comma of FullName and appends '&amp;', for example "App,
		/// Culture=neutral" becomes "App&amp;".
		/// </summary>
		private static string GetResourceName(Assembly assembly)
		{
			string name = assembly.FullName;
			int comma = name.IndexOf(',');
			if (comma >= 0)
			{
				name = name.Substring(0, comma);
			}
			return name + '&';
		}

		private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			// A resource is claimed only when its exact name is among the embedded assembly's
			// manifest resources; otherwise null is returned.
			if (embeddedAssembly != null)
			{
				string[] manifestResourceNames = embeddedAssembly.GetManifestResourceNames();
				foreach (string resourceName in manifestResourceNames)
				{
					if (resourceName == args.Name)
					{
						return embeddedAssembly;
					}
				}
				return null;
			}
			return embeddedAssembly;
		}

		private static readonly Assembly embeddedAssembly;
	}
}
