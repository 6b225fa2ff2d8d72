using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
namespace Embedded
{
	/// <summary>
	/// Loads the assembly embedded in this one and answers the runtime's assembly and resource
	/// lookups from it.
	/// </summary>
	internal class EmbeddedAssemblyLoader
	{
		static EmbeddedAssemblyLoader()
		{
			// Both handlers are attached before Assembly.Load, so the load below can be satisfied
			// by OnAssemblyResolve.
			AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
			AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string text = GetResourceName(executingAssembly);
			embeddedAssembly = Assembly.Load(text);
		}

		public EmbeddedAssemblyLoader()
		{
		}

		internal static void Preload()
		{
		}

		private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string text = GetResourceName(executingAssembly);
			// Matches by prefix, so a requested name that carries version and culture details
			// still matches.
			if (args.Name.StartsWith(text))
			{
				Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
				// The resource is stored compressed and must be expanded before it can be loaded.
				byte[] array = ResourceDecompressor.Decompress(97L, manifestResourceStream);
				return Assembly.Load(array);
			}
			return null;
		}

		private static string GetResourceName(Assembly assembly)
		{
			string text = assembly.FullName;
			int num = text.IndexOf(',');
			if (num >= 0)
			{
				text = text.Substring(0, num);
			}
			return text + '&';
		}

		private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
		{
			// Claims a resource only when the embedded assembly lists that exact name; otherwise
			// returns null.
			if (embeddedAssembly != null)
			{
				string[] manifestResourceNames = embeddedAssembly.GetManifestResourceNames();
				foreach (string text in manifestResourceNames)
				{
					if (text == args.Name)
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
