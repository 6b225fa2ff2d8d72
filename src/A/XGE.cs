/*
 * Holds a shared WFE in a static field. EGE.ZU and GZ start each search from it.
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
	internal sealed class XGE {
		internal static WFE I;
	}
}
