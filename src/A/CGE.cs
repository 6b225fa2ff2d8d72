/*
 * Two-member enum with values 0 and 1. WFE.AB takes a value of it as its only argument.
 */
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;

namespace A {
	public enum CGE {
		I = 0,
		Z = 1
	}
}
