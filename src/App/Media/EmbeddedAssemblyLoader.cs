using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;

namespace App.Media
{
  // Resolve can't find the coreDLL if it was in a dll
  internal class EmbeddedAssemblyLoader
  {
    /// <summary>
    /// Stays null until the static constructor loads it, so OnResourceResolve checks for null
    /// before searching its resources.
    /// </summary>
    static readonly Assembly coreAssembly;

    // Static c'tor to register for the resolve event.
    static EmbeddedAssemblyLoader()
    {
      // Both handlers are hooked before Assembly.Load below, so that load can be served from the
      // embedded resource.
      AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(OnResourceResolve);
      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
      Assembly executingAssembly = Assembly.GetExecutingAssembly();

      // The resource name is the simple assembly name with '&' appended, e.g. "Foo, Version=..."
      // becomes "Foo&".
      string coreDLL = GetResourceName(executingAssembly);
      coreAssembly = Assembly.Load(coreDLL);
    }

    // Assembly resolve event handler to load inlined dlls.
    static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
    {
      Assembly executingAssembly = Assembly.GetExecutingAssembly();
      string coreDLL = GetResourceName(executingAssembly);
      // Prefix match, so any version or culture suffix on the requested name still matches the
      // embedded assembly.
      if (args.Name.StartsWith(coreDLL))
      {
        System.IO.Stream stm = executingAssembly.GetManifestResourceStream(coreDLL);
        // Reads the whole resource stream into memory so the assembly loads from bytes rather than
        // from a file.
        byte[] data = ResourceStreamReader.ReadAll(97L, stm);
        return Assembly.Load(data);
      }
      // Returning null lets other resolve handlers or the default probing try the request.
      return null;
    }

    // Get full resource name
    static string GetResourceName(Assembly assembly)
    {
      string fulAssmName = assembly.FullName;
      int commaIndex = fulAssmName.IndexOf(',');
      if (commaIndex >= 0)
      {
        fulAssmName = fulAssmName.Substring(0, commaIndex);
      }
      // A name without a comma is used whole.
      return fulAssmName + '&';
    }

    // Resource resolve event handler
    static Assembly OnResourceResolve(Object sender, ResolveEventArgs args)
    {
      if (coreAssembly != null)
      {
        string[] names = coreAssembly.GetManifestResourceNames();
        foreach (string name in names)
        {
          if (name == args.Name)
          {
            return coreAssembly;
          }
        }
        // A resource the core assembly doesn't hold is left for other handlers.
        return null;
      }
      return coreAssembly;
    }

    // This method is required to force the class constructor to be called
    static internal void Initialize()
    {
    }
  }
}
