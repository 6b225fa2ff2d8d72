/*
 * Attribute that accepts a string argument but discards it, storing nothing.
 */
using System;

namespace Embedded
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
