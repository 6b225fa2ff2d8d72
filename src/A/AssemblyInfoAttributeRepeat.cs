/*
 * Declares an attribute whose single-string constructor stores nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str) { }
    }
}
