/*
 * Declares assembly metadata through a marker attribute whose constructor discards the string it
 * is given.
 */
using System;
using System.Reflection;
using System.Security.Permissions;

using AdbConnections;

[assembly:AssemblyInfo("AndroidConnection.dll")]
[assembly:AssemblyVersion("3.0.0.0")]

namespace AdbConnections
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
