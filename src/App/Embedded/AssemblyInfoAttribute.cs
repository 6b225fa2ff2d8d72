/*
 * Attribute taking one string argument, which its constructor ignores and stores nowhere.
 */
using System;

namespace App.Embedded
{
    /// <summary>
    /// 程序集附加信息
    /// </summary>
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
