/*
 * Loads an assembly that is stored as an encoded manifest resource of the executing assembly and
 * answers resource lookups from it. The static constructor subscribes both AppDomain handlers
 * before it calls Assembly.Load, so OnAssemblyResolve serves that load by decoding the resource
 * through CompressedStreamReader.
 */
using System;
using System.IO;
using System.Reflection;




#region Compressed Resource Management
namespace App.Embedded
{

internal class EmbeddedAssemblyLoader
	{
	private static readonly Assembly resourceAssembly;

	static EmbeddedAssemblyLoader()
		{
		AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
		AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

		Assembly assembly = Assembly.GetExecutingAssembly();

		// A full name beginning "App, Version=..." gives "App&". The same string names both the
		// assembly to load and the manifest resource that holds it.
		string resourceName = GetResourceName(assembly);

		resourceAssembly = Assembly.Load(resourceName);
		}

	public EmbeddedAssemblyLoader()
		{
		}

	/// <summary>
	/// Calling this empty method runs the static constructor if it has not run yet.
	/// </summary>
	internal static void Preload()
		{
		}

	private static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
		{
		Assembly assembly = Assembly.GetExecutingAssembly();
		string resourceName = GetResourceName(assembly);

		// StartsWith still matches a requested name that has version or culture parts after the
		// simple name.
		if (args.Name.StartsWith(resourceName))
			{
			Stream stream = assembly.GetManifestResourceStream(resourceName);
			byte[] data = CompressedStreamReader.DecodeStream(97, stream);
			return Assembly.Load(data);
			}

		return null;
		}

	private static String GetResourceName(Assembly assembly)
		{
		String name = assembly.FullName;
		int index = name.IndexOf(',');
		if (index >= 0)
			{
			name = name.Substring(0, index);
			}

		return name + '&';
		}

	private static Assembly OnResourceResolve(Object sender, ResolveEventArgs args)
		{
		if (resourceAssembly != null)
			{
			foreach (String name in resourceAssembly.GetManifestResourceNames())
				{
				if (name == args.Name)
					{
					return resourceAssembly;
					}
				}

			return null;
			}
		else
			{
			return resourceAssembly;
			}
		}
	}
}
#endregion
