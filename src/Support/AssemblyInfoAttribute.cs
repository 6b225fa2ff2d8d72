/*
 * Marks code with a string argument that the constructor discards.
 */
using System;

namespace Support
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        { }
    }
}
