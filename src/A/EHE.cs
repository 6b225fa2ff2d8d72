/*
 * Holds one shared MemoryStream in a static field. HGE.Z starts from it as its default result
 * before any decrypt or inflate step replaces it.
 */
using System.IO;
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
	internal sealed class EHE {
		internal static System.IO.MemoryStream I;
	}
}
