/*
 * The static constructor hooks resource and assembly resolution for the current AppDomain, then
 * loads an assembly named after the executing assembly's simple name with '&' appended.
 * HelperAssembly_Loading supplies that assembly from a manifest resource of the same name, passed
 * through ResourceLoader.LoadBytes. Resource lookups are then answered by the loaded assembly when
 * it holds a resource of the requested name. Calling the empty LoadHelper is enough to run the
 * static constructor once.
 */
using System;
using System.Reflection;
using System.IO;

namespace A
{
    class DLLAsStreamHelper
    {
        static readonly Assembly RefAssembly;

        static DLLAsStreamHelper()
        {
            AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;

            AppDomain.CurrentDomain.AssemblyResolve += HelperAssembly_Loading;

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string dll_resname = EntryAssemblyName(executingAssembly);

            // This load relies on the AssemblyResolve handler registered above, so the
            // registration must come first.
            RefAssembly = Assembly.Load(dll_resname);
        }
        /// <summary>
        /// 空函数,触发类型加载
        /// </summary>
        internal static void LoadHelper()
        {

        }

        static Assembly HelperAssembly_Loading(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string dll_resname = EntryAssemblyName(executingAssembly);
            if (args.Name.StartsWith(dll_resname))
            {
                Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(dll_resname);
                byte[] bts = ResourceLoader.LoadBytes(97L, manifestResourceStream);
                return Assembly.Load(bts);
            }
            return null;
        }

        static string EntryAssemblyName(Assembly executingAssembly)
        {
            string str = executingAssembly.FullName;
            int num = str.IndexOf(',');
            if (num >= 0)
            {
                str = str.Substring(0, num);
            }
            return str + '&';
        }

        static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {

            // While RefAssembly is still null, for example during the static constructor's own
            // load, every resource request gets null.
            if (RefAssembly != null)
            {
                foreach (string resName in RefAssembly.GetManifestResourceNames())
                {
                    if (resName == args.Name)
                    {
                        return RefAssembly;
                    }
                }

                return null;
            }
            return RefAssembly;
        }
    }
}
