/*
 * Child-node collection. It can be searched by string, by three integer codes, by Guid, or by Guid
 * plus codes, each search with a trailing Boolean that EGE always passes as true.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Collections;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace A {
	public interface XFE : ICollection, IEnumerable {
		WFE I(String I, Boolean Z);

		WFE I(Int32 I, Int32 Z, Int32 AB, Boolean BB);

		WFE I(Guid I, Boolean Z);

		WFE I(Guid I, Int32 Z, Int32 AB, Int32 BB, Boolean CB);

		/// <summary>
		/// IndexerName makes the indexer compile to a property named Z rather than Item.
		/// </summary>
		[IndexerName("Z")]
		WFE this[Int32 I] {
			get;
		}
	}
}
