/*
 * Attribute that accepts one string argument and keeps nothing from it.
 */
using System;

namespace ShellExtLib
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
