/*
 * An attribute that takes one string argument and discards it.
 */
using System;
namespace ApkDecoder
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
