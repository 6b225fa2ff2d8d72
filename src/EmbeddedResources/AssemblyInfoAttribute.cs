/*
 * Declares an attribute whose single string argument is accepted but never stored.
 */
using System;

using System.Runtime.CompilerServices;

namespace EmbeddedResources
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
