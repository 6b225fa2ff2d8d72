/*
 * Loads a byte table once from an embedded manifest resource, decoded through HGE. It serves
 * strings from that table by byte offset. Each entry is a length prefix followed by that many
 * bytes of UTF-16LE text.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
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
	internal class IGE {
		internal static readonly byte[] stringData;
		static IGE() {
			if (stringData == null) {
				// Base64 text is decoded to UTF-8 to get the resource name. The resource stream
				// then goes through HGE.I with seed 97.
				String resourceName = "RGV2aWNlSW5mbyQ=";
				Byte[] nameBytes = System.Convert.FromBase64String(resourceName);
				resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				System.IO.Stream resource = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
    			stringData = HGE.I(97L, resource);
			}
		}

		public IGE() {
		}

		/// <summary>
		/// The offset must point at a length prefix, and the returned string is interned.
		/// </summary>
		internal static String I(int offset) {
			int length = 0;
			// High bit clear means a one-byte length from 0 to 127.
			if ((stringData[offset] & 128) == 0) {
				length = stringData[offset];
				offset++;
			} else if ((stringData[offset] & 64) == 0) {
				length = (stringData[offset] & -129) << 8;
				length |= stringData[offset + 1];
				offset += 2;
			} else {
				length = (stringData[offset] & -193) << 24;
				length |= stringData[offset + 1] << 16;
				length |= stringData[offset + 2] << 8;
				length |= stringData[offset + 3];
				offset += 4;
			}
			if (length < 1) {
				return String.Empty;
			}
			// The length counts bytes, not characters, because Encoding.Unicode uses two bytes per
			// character.
			String text = Encoding.Unicode.GetString(stringData, offset, length);
			return String.Intern(text);
		}
	}
}
