/*
 * Attribute whose constructor accepts one string and discards it.
 */
using System;

namespace App.Media
{
  internal class AssemblyInfoAttribute : System.Attribute
  {
    public AssemblyInfoAttribute(String str)
    {
    }
  }
}
