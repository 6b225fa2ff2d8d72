/*
 * Turns a stream into a byte array based on a four-byte header. The first header byte, bitwise
 * inverted, gives flags. Flag 2 means DES decryption with an IV and key read from the stream. Flag
 * 8 means inflating with DeflateStream, applied to the decrypted bytes when both flags are set.
 * Both steps reuse two static MemoryStream buffers, so I(Stream) serializes calls under syncRoot.
 * I(Int64, Stream) retries without the lock when taking it raises HostProtectionException.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Globalization;
using System.Threading;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;

namespace A {
	internal class HGE {
		/// <summary>
		/// Lock shared by all callers of I(Stream), guarding the two reusable buffers below.
		/// </summary>
		private static readonly Object syncRoot;
    	/// <summary>
    	/// Reused across calls rather than reallocated; each use rewinds Position to 0 before
    	/// writing.
    	/// </summary>
    	private static readonly System.IO.MemoryStream decryptBuffer;
    	private static readonly System.IO.MemoryStream inflateBuffer;

		static HGE() {
			decryptBuffer = new MemoryStream(0);
			inflateBuffer = new MemoryStream(0);
			syncRoot = new Object();
		}

		public HGE() {
		}

		/// <summary>
		/// Reads the PublicKeyToken value from the assembly's full name as eight bytes. It returns
		/// HHE.I when the name has no token or the token is "null", and returns null when parsing
		/// fails.
		/// </summary>
		private static Byte[] GetPublicKeyToken(System.Reflection.Assembly assembly) {
    		try {
        		String fullName = assembly.FullName;
        		Int32 index = fullName.IndexOf("PublicKeyToken=");
        		if (index < 0) {
					index = fullName.IndexOf("publickeytoken=");
				}
				if (index < 0) {
            		return HHE.I;
        		}
        		// Fifteen is the length of "PublicKeyToken=", so the index now points at the first
        		// hex digit.
        		index += 15;
        		if (fullName[index] == 'n' || fullName[index] == 'N') {
					return HHE.I;
        		}
        		String tokenText = fullName.Substring(index, 16);
        		Int64 token = Int64.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
        		Byte[] tokenBytes = System.BitConverter.GetBytes(token);
        		// On a little-endian machine, BitConverter gives the bytes lowest first. Reversing
        		// them restores the order of the hex text, so "b77a5c561934e089" yields b7 first.
        		Array.Reverse(tokenBytes);
        		return tokenBytes;
    		} catch {
			}
			return null;
		}

		internal static Byte[] I(System.IO.Stream input) {
			Byte[] result;
			Object lockTaken;
    		System.Threading.Monitor.Enter(lockTaken = syncRoot);
    		try {
        		result = Z(97L, input);
    		} finally {
        		System.Threading.Monitor.Exit(lockTaken);
    		}
    		return result;
		}

		/// <summary>
		/// Tries the locked path first. On HostProtectionException it decodes directly without
		/// taking the lock.
		/// </summary>
		internal static Byte[] I(Int64 seed, System.IO.Stream input) {
    		try {
        		return HGE.I(input);
    		} catch (HostProtectionException) {
        		return HGE.Z(seed, input);
    		}
		}

		internal static Byte[] Z(Int64 seed, System.IO.Stream input) {
			System.IO.Stream source = input;
			System.IO.MemoryStream result = EHE.I;
			// The flags are the inverse of the first byte. For example, 0xF5 inverts to 0x0A in
			// the low byte, which sets both flag 2 and flag 8.
			UInt16 flags = ((UInt16)input.ReadByte());
			flags = (UInt16)~flags;
			Int32 index;
			// Bytes 1 to 3 of the header are read and discarded.
			for (index = 1; index < 4; index++) {
				input.ReadByte();
			}
			if ((flags & 2) != 0) {
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				Byte[] iv = FHE.I(8);
				input.Read(iv, 0, 8);
				des.IV = iv;
				Byte[] key = FHE.I(8);
				input.Read(key, 0, 8);
				// The eight key bytes are checked for any non-zero byte. When all are zero, the
				// key comes from the executing assembly's public key token instead.
				Boolean keyIsEmpty = true;
				Byte[] keyBytes = key;
				Int32 keyIndex = 0;
				while (keyIndex < GHE.I(keyBytes)) {
					Byte keyByte = keyBytes[keyIndex];
					if (keyByte != 0) {
						keyIsEmpty = false;
						break;
					}
					keyIndex++;
				}
				if (keyIsEmpty) {
					key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}
				des.Key = key;
				decryptBuffer.Position = 0L;
				ICryptoTransform decryptor = des.CreateDecryptor();
				Int32 blockSize = decryptor.InputBlockSize;
				Byte[] outputBlock = FHE.I(decryptor.OutputBlockSize);
				Byte[] inputBlock = FHE.I(decryptor.InputBlockSize);
				Int32 position = ((Int32)input.Position);
				// Whole blocks are decrypted while at least one more block remains after them. The
				// last 1 to 8 bytes go through TransformFinalBlock. Example: with the stream at
				// position 20 and length 44, two blocks go through the loop and the final 8 bytes
				// go to the final block.
				while (((position + blockSize) < input.Length)) {
					input.Read(inputBlock, 0, blockSize);
					Int32 written = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
					decryptBuffer.Write(outputBlock, 0, written);
					position += blockSize;
				}
				input.Read(inputBlock, 0, ((Int32)(input.Length - position)));
				Byte[] finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, ((Int32)(input.Length - position)));
				decryptBuffer.Write(finalBlock, 0, GHE.I(finalBlock));
				source = decryptBuffer;
				source.Position = 0L;
				result = decryptBuffer;
			}
			// When both flags are set, source has already been switched to the rewound decrypt
			// buffer, so inflating reads the decrypted bytes.
			if ((flags & 8) != 0) {
				try {
					inflateBuffer.Position = 0L;
					DeflateStream inflater = new DeflateStream(source, CompressionMode.Decompress);
					// Reads in 1000-byte chunks and stops after the first read that returns fewer
					// bytes.
					Int32 chunkSize = 1000;
					Byte[] chunk = FHE.I(chunkSize);
					Int32 read;
					do {
						read = inflater.Read(chunk, 0, chunkSize);
						if (read  >  0) {
							inflateBuffer.Write(chunk, 0, read);
						}
					} while (read  >=  chunkSize);
					result = inflateBuffer;
				} catch (Exception) {
				}
			}
			// When neither step produced a result and EHE.I is null, the remaining input bytes are
			// returned as read.
			if (result != null) {
    			return result.ToArray();
			}
			Byte[] remaining = FHE.I(((Int32)((input.Length - input.Position))));
			input.Read(remaining, 0, GHE.I(remaining));
			return remaining;
		}
	}
}
