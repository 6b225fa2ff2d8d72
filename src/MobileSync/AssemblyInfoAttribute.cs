using System;
using System.Reflection;

[
assembly : AssemblyVersion("3.0.0.0")
]

namespace MobileSync
{
    /// <summary>
    /// Defines a meta data attribute that describes an assembly.
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the AssemblyInfoAttribute class. 
        /// </summary>
        /// <param name="str">the assembly description for meta data</param>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
