/*
 * Attribute whose constructor takes one string and does not keep it.
 */
using System;

namespace A
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
