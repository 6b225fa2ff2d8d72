/*
 * Makes an assembly kept as a manifest resource of this assembly loadable and answers resource
 * lookups from it. The static constructor registers both resolve handlers before it calls
 * Assembly.Load with a name built by GetFileName. Normal probing cannot find that name, so the
 * runtime raises AssemblyResolve, which reads the resource of that name, passes its bytes through
 * BackupStreamCodec and loads the result. ResourceResolve then returns the loaded assembly for any
 * resource name it lists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace MobileSync
{
    class EmbeddedAssemblyLoader
    {
        static readonly Assembly ilAssembly;
        static EmbeddedAssemblyLoader()
        {
            // Both handlers must be in place before the Assembly.Load below, or its lookup could
            // not be answered.
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(CurrentDomain_ResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Assembly asm = Assembly.GetExecutingAssembly();
            string fileName = GetFileName(asm);

            ilAssembly = Assembly.Load(fileName);
        }

        /// <summary>
        /// Calling it runs the static constructor if it has not run yet; the method body itself
        /// does nothing.
        /// </summary>
        internal static void InitializeLoader()
        {
        }
        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string fileName = GetFileName(assembly);
            
            // Matches by prefix, so any requested name that begins with the built name, whatever
            // follows it, gets the decoded resource. All other names return null and are left to
            // other handlers.
            if (args.Name.StartsWith(fileName)) 
            {
                Stream stream = assembly.GetManifestResourceStream(fileName);
                byte[] bytes = BackupStreamCodec.DecodeWithFallback(97L, stream);
                return Assembly.Load(bytes);
            }
            return null;
        }

        static string GetFileName(Assembly assembly)
        {
            string fileName = assembly.FullName;
            int i = fileName.IndexOf(',');
            if (i >= 0)
            {
                fileName = fileName.Substring(0, i);
            }

            fileName = fileName + '&';
            
            return fileName;
        }

        /// <summary>
        /// Returns ilAssembly only for a resource name it lists, and null otherwise. While the
        /// static constructor is still running, ilAssembly is null, so the result is null.
        /// </summary>
        static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {
            if (ilAssembly != null)
            {
                foreach (string name in ilAssembly.GetManifestResourceNames())
                {
                    if (name == args.Name)
                    {
                        return ilAssembly;
                    }
                }

                return null;
            }

            return ilAssembly;
        }
    }
}
