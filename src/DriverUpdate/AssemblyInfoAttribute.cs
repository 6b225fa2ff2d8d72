/*
 * Defines an internal attribute whose constructor accepts one string and discards it.
 */
using System;

namespace DriverUpdate{
internal class AssemblyInfoAttribute : Attribute
{
	public AssemblyInfoAttribute (string str){

    }
}

}
