/*
 * Loads an embedded resource when the string table is first used, runs it through optional DES
 * decryption and optional Deflate inflation, and serves length-prefixed UTF-16 strings from the
 * result; NativeConstants draws four strings from that table. The remaining types wrap macOS IOKit
 * objects in SafeHandle subclasses and walk IOKit iterators. One enumerable yields raw object
 * handles. The other builds DeviceInfo records and, when given a class GUID, skips entries whose
 * USB property values don't fit that class. Both enumerators pass the previous current handle to
 * SafeHandleHelper.SafeClose before fetching the next one.
 */
using DeviceSupport;
using System.Reflection;
using System.ServiceProcess;
using System.Runtime.InteropServices;
using ZALRELIN.Device.Interop.Mac;
using ZALRELIN.Device.Interop;
using System;

namespace DeviceSupport
{
	class EncodedStrings
	{
		/// <summary>
		/// Runs once, on the first access to the type: the Base64 text is decoded to a UTF-8
		/// resource name, and the matching manifest stream in the executing assembly is decoded
		/// into encodedData, which ReadPackedString depends on.
		/// </summary>
		static EncodedStrings()
		{
		if (DeviceSupport.EncodedStrings.encodedData == null)
			{
				{
				string resourceName = "RGV2aWNlSGVscGVyJA==";
				byte[] nameBytes = System.Convert.FromBase64String(resourceName);
				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				DeviceSupport.EncodedStrings.encodedData = DeviceSupport.PayloadDecoder.DecodeWithFallback(97, stream);
				}
			}
		}
		/// <summary>
		/// Reads a big-endian, variable-width length prefix at offset, then that many bytes as
		/// UTF-16LE. A first byte with the high bit clear is a one-byte length (0–127); bits 10
		/// give a two-byte, 14-bit length; bits 11 give a four-byte, 30-bit length. The length
		/// counts bytes, not characters. For example, 0x81 0x02 gives (0x01 &lt;&lt; 8) | 0x02 =
		/// 258 bytes, which is 129 chars, starting at offset + 2.
		/// </summary>
		internal static string ReadPackedString(int offset)
		{
			int length;
			if((DeviceSupport.EncodedStrings.encodedData[offset] & 128) == 0)
			{
				length = DeviceSupport.EncodedStrings.encodedData[offset];
				offset++;
			}
			else if((DeviceSupport.EncodedStrings.encodedData[offset] & 64) == 0)
			{
				length = ((DeviceSupport.EncodedStrings.encodedData[offset] & ~128) << 8);
				length |= DeviceSupport.EncodedStrings.encodedData[offset + 1];
				offset += 2;
			}
			else
			{
			length = ((DeviceSupport.EncodedStrings.encodedData[offset] & ~192) << 24);
				length |= DeviceSupport.EncodedStrings.encodedData[offset + 1] << 16;
				length |= DeviceSupport.EncodedStrings.encodedData[offset + 2] << 8;
				length |= DeviceSupport.EncodedStrings.encodedData[offset + 3];
				offset += 4;
			}
			// A zero length returns early, so no string bytes after the prefix are read.
			if(length < 1)
				return string.Empty;
			string value = System.Text.Encoding.Unicode.GetString(DeviceSupport.EncodedStrings.encodedData, offset, length);
			// Interning makes repeated reads of the same offset return one shared instance.
			return string.Intern(value);
		}
		/// <summary>
		/// Assigned only in the static constructor, so it is fully decoded before any read.
		/// </summary>
		internal static readonly byte[] encodedData;
	}
}
namespace ZALRELIN.Device.Interop.Mac
{
	public sealed partial class IONameTMarshaler : System.Runtime.InteropServices.ICustomMarshaler
	{
		/// <summary>
		/// The cookie is ignored; the marshaler has no per-instance state.
		/// </summary>
		public IONameTMarshaler(string cookie)
		{
		}
		private const int NativeDataSize = 256;
		/// <summary>
		/// Copies a null-terminated ANSI string from native memory; a zero pointer maps to null
		/// rather than an empty string.
		/// </summary>
		public object MarshalNativeToManaged(nint pNativeData)
		{
		if(pNativeData != System.IntPtr.Zero)
			{
				return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(pNativeData);
			}
			return null;
		}
		/// <summary>
		/// The native buffer is freed with FreeCoTaskMem, so it must have been allocated through
		/// the COM task allocator.
		/// </summary>
		public void CleanUpNativeData(nint pNativeData)
		{
		if(pNativeData != System.IntPtr.Zero)
				System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pNativeData);
		}
		public void CleanUpManagedData(object managedObj)
		{
		}
		/// <summary>
		/// Reports a fixed 256-byte native size regardless of the string.
		/// </summary>
		public int GetNativeDataSize()
		{
			return NativeDataSize;
		}
		private static System.Runtime.InteropServices.ICustomMarshaler instance;
		/// <summary>
		/// Lazily creates one shared instance; only the cookie from the first call reaches the
		/// constructor.
		/// </summary>
		public static System.Runtime.InteropServices.ICustomMarshaler GetInstance(string cookie)
		{
		if (ZALRELIN.Device.Interop.Mac.IONameTMarshaler.instance == null)
				ZALRELIN.Device.Interop.Mac.IONameTMarshaler.instance = new ZALRELIN.Device.Interop.Mac.IONameTMarshaler(cookie);
			return ZALRELIN.Device.Interop.Mac.IONameTMarshaler.instance;
		}
	}
}
namespace DeviceSupport
{
	class PayloadDecoder
	{
		/// <summary>
		/// Starts both shared buffers as empty streams and sets the capacities to int.MaxValue and
		/// int.MinValue, which DecodePayload treats as "no preset size".
		/// </summary>
		static PayloadDecoder()
		{
			DeviceSupport.PayloadDecoder.decryptBuffer = null;
			DeviceSupport.PayloadDecoder.inflateBuffer = null;
			DeviceSupport.PayloadDecoder.decryptCapacity = int.MaxValue;
			DeviceSupport.PayloadDecoder.inflateCapacity = int.MinValue;
			DeviceSupport.PayloadDecoder.decryptBuffer = new System.IO.MemoryStream(0);
			DeviceSupport.PayloadDecoder.inflateBuffer = new System.IO.MemoryStream(0);
			DeviceSupport.PayloadDecoder.syncRoot = new object();
		}
		/// <summary>
		/// Guards the two shared buffers, which every decode writes into.
		/// </summary>
		static readonly object syncRoot = null;
		static readonly int decryptCapacity;
		static readonly int inflateCapacity;
		static readonly System.IO.MemoryStream decryptBuffer = null;
		static readonly System.IO.MemoryStream inflateBuffer = null;
		/// <summary>
		/// Pulls the 16 hex digits after "PublicKeyToken=" from the assembly's full name. For
		/// example, "PublicKeyToken=0123456789abcdef" parses to a long; on a little-endian machine
		/// the Reverse puts the bytes back in text order, 01 23 … EF. A token beginning with
		/// 'n'/'N' (the "null" spelling), a missing key or any parse exception returns null.
		/// </summary>
		private static byte[] GetPublicKeyToken(System.Reflection.Assembly assembly)
		{
			try
			{
			string fullName = assembly.FullName;
				int index = fullName.IndexOf("PublicKeyToken=");
				if(index < 0)
					index = fullName.IndexOf("publickeytoken=");
				if(index < 0)
					return null;
				index += 15;
				if(fullName[index] == 'n' || fullName[index] == 'N')
					return null;
			string tokenText = fullName.Substring(index, 16);
				long tokenValue = long.Parse(tokenText, System.Globalization.NumberStyles.HexNumber);
				byte[] token = System.BitConverter.GetBytes(tokenValue);
				System.Array.Reverse(token);
				return token;
			}
			catch { }
			return null;
		}
		/// <summary>
		/// Holds the lock for the whole decode, because both passes reuse the static buffers.
		/// </summary>
		internal static byte[] DecodeSynchronized(System.IO.Stream input)
		{
			lock (DeviceSupport.PayloadDecoder.syncRoot)
			{
				return DeviceSupport.PayloadDecoder.DecodePayload(97, input);
			}
		}
		/// <summary>
		/// If taking the lock raises HostProtectionException, the same decode runs without the
		/// lock.
		/// </summary>
		internal static byte[] DecodeWithFallback(long reserved, System.IO.Stream input)
		{
			try
			{
				return DeviceSupport.PayloadDecoder.DecodeSynchronized(input);
			}
			catch(System.Security.HostProtectionException)
			{
				return DeviceSupport.PayloadDecoder.DecodePayload(97, input);
			}
		}
		/// <summary>
		/// The first of four header bytes is bit-inverted into flags, and the other three are
		/// skipped. Bit 2 selects DES decryption and bit 8 selects Deflate. For example, a first
		/// byte of 0xF5 inverts to 0xFF0A, which has both bits 2 and 8 set, so both passes run.
		/// </summary>
		internal static byte[] DecodePayload(long reserved, System.IO.Stream input)
		{
		System.IO.Stream source = input;
			System.IO.MemoryStream result = null;
			ushort flags = (ushort)input.ReadByte();
			flags = (ushort)~flags;
			for(int i = 1; i < 4; i++)
			{
			input.ReadByte();
			}
			if ((flags & 2) != 0)
			{
				// After the header come an 8-byte IV and an 8-byte key; a key of all zero bytes is
				// replaced by the assembly's public key token.
				System.Security.Cryptography.DESCryptoServiceProvider des = new System.Security.Cryptography.DESCryptoServiceProvider();
				byte[] iv = new byte[8];
			int ivRead = input.Read(iv, 0, 8);
				des.IV = iv;
				byte[] key = new byte[8];
				int keyRead = input.Read(key, 0, 8);
				bool keyIsEmpty = true;
			foreach(byte b in key)
				{
					if(b != 0)
					{
						keyIsEmpty = false;
						break;
					}
				}
				if(keyIsEmpty)
				{
				key = DeviceSupport.PayloadDecoder.GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
				}
				des.Key = key;
				if (DeviceSupport.PayloadDecoder.decryptBuffer == null)
				{
				if (DeviceSupport.PayloadDecoder.decryptCapacity == int.MaxValue)
					{
					DeviceSupport.PayloadDecoder.decryptBuffer.Capacity = (int)input.Length;
					}
					else
					{
					DeviceSupport.PayloadDecoder.decryptBuffer.Capacity = DeviceSupport.PayloadDecoder.decryptCapacity;
					}
				}
				// Writing resumes at the start of the shared buffer on every call.
				DeviceSupport.PayloadDecoder.decryptBuffer.Position = 0;
				{
					System.Security.Cryptography.ICryptoTransform transform = des.CreateDecryptor();
				int inputBlockSize = transform.InputBlockSize;
					int outputBlockSize = transform.OutputBlockSize;
					{
						byte[] outputBlock = new byte[transform.OutputBlockSize];
						byte[] inputBlock = new byte[transform.InputBlockSize];
						int position = (int)input.Position;
						// Only blocks that are followed by more data go through TransformBlock, so
						// the last block always reaches TransformFinalBlock, which removes the
						// padding. With input.Length 44 and the position at 20, blocks at 20 and
						// 28 loop (28 + 8 < 44), and the block at 36 is final.
						while (position + inputBlockSize < input.Length)
						{
						input.Read(inputBlock, 0, inputBlockSize);
						int transformed = transform.TransformBlock(inputBlock, 0, inputBlockSize, outputBlock, 0);
							DeviceSupport.PayloadDecoder.decryptBuffer.Write(outputBlock, 0, transformed);
							position += inputBlockSize;
						}
					input.Read(inputBlock, 0, (int)(input.Length - position));
					byte[] finalBlock = transform.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
						DeviceSupport.PayloadDecoder.decryptBuffer.Write(finalBlock, 0, finalBlock.Length);
						// The decrypted buffer, rewound, becomes the input for inflation and is
						// the result if inflation is skipped or fails.
						source = DeviceSupport.PayloadDecoder.decryptBuffer;
						source.Position = 0;
						result = DeviceSupport.PayloadDecoder.decryptBuffer;
					}
				}
			}
			// Inflates from source, which is either the decrypted buffer or the raw input after
			// the header. It reads 1000-byte chunks and stops at the first read shorter than a
			// full chunk. Any exception is swallowed, leaving result as the decryption output or
			// null.
			if ((flags & 8) != 0)
			{
				try
				{
					if (DeviceSupport.PayloadDecoder.inflateBuffer == null)
					{
					if (DeviceSupport.PayloadDecoder.inflateCapacity == int.MinValue)
						{
						DeviceSupport.PayloadDecoder.inflateBuffer.Capacity = (int)source.Length * 2;
						}
						else
						{
						DeviceSupport.PayloadDecoder.inflateBuffer.Capacity = DeviceSupport.PayloadDecoder.inflateCapacity;
						}
					}
					DeviceSupport.PayloadDecoder.inflateBuffer.Position = 0;
					System.IO.Compression.DeflateStream deflate = new System.IO.Compression.DeflateStream(source, System.IO.Compression.CompressionMode.Decompress);
					int chunkSize = 1000;
					byte[] chunk = new byte[chunkSize];
					int read;
					do
					{
					read = deflate.Read(chunk, 0, chunkSize);
						if(read > 0)
						{
						DeviceSupport.PayloadDecoder.inflateBuffer.Write(chunk, 0, read);
						}
					} while (read >= chunkSize);
					result = DeviceSupport.PayloadDecoder.inflateBuffer;
				}
				catch (System.Exception) { }
			}
			// With no result, for example when neither flag is set, the remaining input bytes are
			// returned unchanged.
			if(result != null)
				return result.ToArray();
		{
				byte[] raw = new byte[input.Length - input.Position];
			int rawRead = input.Read(raw, 0, raw.Length);
				return raw;
			}
		}
	}
	/// <summary>
	/// Holds the native library paths for interop, plus four strings read from the decoded table at
	/// fixed offsets the first time this type is used.
	/// </summary>
	internal static class NativeConstants
	{
		public const string SystemLibraryPath = "/usr/lib/libSystem.dylib";
		public const string IoKitLibraryPath = "/System/Library/Frameworks/IOKit.framework/IOKit";
		public static string ResolvedStringOne = DeviceSupport.EncodedStrings.ReadPackedString(2141);
		public static string ResolvedStringTwo = DeviceSupport.EncodedStrings.ReadPackedString(2164);
		public static string ResolvedStringThree = DeviceSupport.EncodedStrings.ReadPackedString(2193);
		public static string ResolvedStringFour = DeviceSupport.EncodedStrings.ReadPackedString(2212);
		public static readonly nint NullHandle = System.IntPtr.Zero;
	}
}
namespace DeviceSupport
{
	/// <summary>
	/// A separate type for iterator handles. The private parameterless constructor lets interop
	/// marshaling create instances for returned handles.
	/// </summary>
	class SafeIoIteratorHandle : DeviceSupport.SafeIoObjectHandle
	{
		public SafeIoIteratorHandle(nint handle, bool ownsHandle) : base(handle, ownsHandle)
		{
		}
		private SafeIoIteratorHandle() : base(System.IntPtr.Zero, false)
		{
		}
	}
	/// <summary>
	/// Handles of 0 or -1 are invalid. Release is IOObjectRelease and counts as successful only on
	/// kern_return_t.SUCCESS.
	/// </summary>
	class SafeIoObjectHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
	{
		private SafeIoObjectHandle() : base(false)
		{
		}
		/// <summary>
		/// With ownsHandle false, disposing the wrapper never calls ReleaseHandle.
		/// </summary>
		public SafeIoObjectHandle(nint preexistingHandle, bool ownsHandle) : base(ownsHandle)
		{
			base.SetHandle(preexistingHandle);
		}
		/// <summary>
		/// Adds an IOKit reference; the handle's own release drops only one reference.
		/// </summary>
		public void Retain()
		{
		DeviceSupport.IoKitNative.IOObjectRetain(handle);
		}
		protected override bool ReleaseHandle()
		{
			return DeviceSupport.IoKitNative.IOObjectRelease(handle) == ZALRELIN.Device.Interop.Mac.kern_return_t.SUCCESS;
		}
	}
	/// <summary>
	/// Every GetEnumerator wraps the same native iterator, so enumerators share its position. When
	/// ownsIterator is set, disposing an enumerator also closes the iterator.
	/// </summary>
	class IoObjectEnumerable : System.Collections.Generic.IEnumerable<DeviceSupport.SafeIoObjectHandle>, System.Collections.Generic.IEnumerable<System.Runtime.InteropServices.SafeHandle>, System.Collections.IEnumerable
	{
		private DeviceSupport.SafeIoIteratorHandle iterator;
		private bool ownsIterator;
		/// <summary>
		/// This overload takes ownership of the iterator.
		/// </summary>
		public IoObjectEnumerable(DeviceSupport.SafeIoIteratorHandle iterator) : this(iterator, true)
		{
		}
		/// <summary>
		/// The ownsIterator flag controls both native release by the wrapper and closing on
		/// Dispose.
		/// </summary>
		public IoObjectEnumerable(nint iterator, bool ownsIterator) : this(new DeviceSupport.SafeIoIteratorHandle(iterator, ownsIterator), ownsIterator)
		{
		}
		public IoObjectEnumerable(DeviceSupport.SafeIoIteratorHandle iterator, bool ownsIterator)
		{
			this.iterator = iterator;
			this.ownsIterator = ownsIterator;
		}
		public System.Collections.Generic.IEnumerator<DeviceSupport.SafeIoObjectHandle> GetEnumerator()
		{
			return new DeviceSupport.IoObjectEnumerable.HandleEnumerator(iterator, ownsIterator);
		}
		System.Collections.Generic.IEnumerator<System.Runtime.InteropServices.SafeHandle> System.Collections.Generic.IEnumerable<System.Runtime.InteropServices.SafeHandle>.GetEnumerator()
		{
			return new DeviceSupport.IoObjectEnumerable.HandleEnumerator(iterator, ownsIterator);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new DeviceSupport.IoObjectEnumerable.HandleEnumerator(iterator, ownsIterator);
		}
	private class HandleEnumerator : System.Collections.Generic.IEnumerator<DeviceSupport.SafeIoObjectHandle>, System.Collections.Generic.IEnumerator<System.Runtime.InteropServices.SafeHandle>, System.IDisposable, System.Collections.IEnumerator
	{
		private DeviceSupport.SafeIoIteratorHandle iterator;
		private DeviceSupport.SafeIoObjectHandle current;
		private bool ownsIterator;
		public HandleEnumerator(DeviceSupport.SafeIoIteratorHandle iterator, bool ownsIterator)
		{
			this.iterator = iterator;
			this.ownsIterator = ownsIterator;
		}
		/// <summary>
		/// Closes the current handle and, only if it is owned, the iterator.
		/// </summary>
		public void Dispose()
		{
		System.Runtime.InteropServices.SafeHandleHelper.SafeClose(current);
			if (ownsIterator)
				System.Runtime.InteropServices.SafeHandleHelper.SafeClose(iterator);
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return CurrentHandle;
			}
		}
		DeviceSupport.SafeIoObjectHandle System.Collections.Generic.IEnumerator<DeviceSupport.SafeIoObjectHandle>.Current
		{
			get
			{
				return current;
			}
		}
		System.Runtime.InteropServices.SafeHandle System.Collections.Generic.IEnumerator<System.Runtime.InteropServices.SafeHandle>.Current
		{
			get
			{
				return current;
			}
		}
		public System.Runtime.InteropServices.SafeHandle CurrentHandle
		{
			get
			{
				return current;
			}
		}
		/// <summary>
		/// Closes the previous handle before advancing. IOKit returns a zero object at the end,
		/// which fails IsValid and ends enumeration.
		/// </summary>
		public bool MoveNext()
		{
		System.Runtime.InteropServices.SafeHandleHelper.SafeClose(current);
			if(System.Runtime.InteropServices.SafeHandleHelper.IsValid(iterator))
			{
				current = DeviceSupport.IoKitNative.IOIteratorNext(iterator);
			}
		return System.Runtime.InteropServices.SafeHandleHelper.IsValid(current);
		}
		/// <summary>
		/// Rewinds the native iterator; current is left untouched until the next MoveNext.
		/// </summary>
		public void Reset()
		{
		DeviceSupport.IoKitNative.IOIteratorReset(iterator);
		}
	}
	}
	/// <summary>
	/// Guid.Empty means no filtering. Unlike IoObjectEnumerable, this enumerator's Dispose closes
	/// the iterator unconditionally.
	/// </summary>
	class DeviceInfoEnumerable : System.Collections.Generic.IEnumerable<DeviceSupport.DeviceRegistry.DeviceInfo>, System.Collections.IEnumerable
	{
		private DeviceSupport.SafeIoIteratorHandle iterator;
		private System.Guid classGuid;
		public DeviceInfoEnumerable(DeviceSupport.SafeIoIteratorHandle iterator) : this(iterator, System.Guid.Empty)
		{
		}
		public DeviceInfoEnumerable(DeviceSupport.SafeIoIteratorHandle iterator, System.Guid classGuid)
		{
			this.iterator = iterator;
			this.classGuid = classGuid;
		}
		public System.Collections.Generic.IEnumerator<DeviceSupport.DeviceRegistry.DeviceInfo> GetEnumerator()
		{
			return new DeviceSupport.DeviceInfoEnumerable.DeviceInfoEnumerator(iterator, classGuid);
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new DeviceSupport.DeviceInfoEnumerable.DeviceInfoEnumerator(iterator, classGuid);
		}
	private class DeviceInfoEnumerator : System.Collections.Generic.IEnumerator<DeviceSupport.DeviceRegistry.DeviceInfo>, System.IDisposable, System.Collections.IEnumerator
	{
		private DeviceSupport.SafeIoIteratorHandle iterator;
		private DeviceSupport.SafeIoObjectHandle current;
		private System.Guid classGuid;
		public DeviceInfoEnumerator(DeviceSupport.SafeIoIteratorHandle iterator, System.Guid classGuid)
		{
			this.iterator = iterator;
			this.classGuid = classGuid;
		}
		public void Dispose()
		{
		System.Runtime.InteropServices.SafeHandleHelper.SafeClose(current);
		System.Runtime.InteropServices.SafeHandleHelper.SafeClose(iterator);
		}
		object System.Collections.IEnumerator.Current
		{
			get
			{
				return Current;
			}
		}
		/// <summary>
		/// Each get looks up the registry path again and builds a new DeviceInfo with status
		/// Success.
		/// </summary>
		public DeviceSupport.DeviceRegistry.DeviceInfo Current
		{
			get
			{
				string registryPath = DeviceSupport.DeviceRegistry.GetRegistryPath(current);
				return new DeviceSupport.DeviceRegistry.DeviceInfo(current, registryPath, classGuid, DeviceSupport.DeviceRegistry.DeviceStatusCode.Success);
			}
		}
		/// <summary>
		/// With a class GUID, this keeps advancing until an entry's USB properties match that
		/// GUID's rule or the iterator runs out. Entries with null properties never match, and
		/// neither does a GUID absent from the list, so it exhausts the iterator and returns false.
		/// For example, IOSUSBClassId accepts only Speed 2, DeviceClass 8, DeviceSubClass 6 and
		/// InterfaceClass 80.
		/// </summary>
		public bool MoveNext()
		{
		System.Runtime.InteropServices.SafeHandleHelper.SafeClose(current);
			if(System.Runtime.InteropServices.SafeHandleHelper.IsValid(iterator))
			{
				if(classGuid == System.Guid.Empty)
				{
					current = DeviceSupport.IoKitNative.IOIteratorNext(iterator);
				}
				else
				{
					do
					{
						current = DeviceSupport.IoKitNative.IOIteratorNext(iterator);
					DeviceSupport.DeviceRegistry.UsbDeviceProperties properties = DeviceSupport.DeviceRegistry.LoadUsbProperties(current);
					if (properties != null)
					{
						if(classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.GUID_DEVINTERCLASS_WPD)
						{
							// The WPD class accepts either of two property combinations.
							if (properties.DeviceClass == 6 && properties.DeviceSubClass == 1 && properties.InterfaceClass == 1)
							{
								break;
							}
							if (properties.DeviceClass == 255 && properties.DeviceSubClass == 255 && properties.InterfaceClass == 0)
							{
								break;
							}
						}
						else if(classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.AndroidUSBClassId || classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.AndroidWinUSBClassId)
						{
							if (properties.Speed == 2 && properties.DeviceClass == 255 && properties.DeviceSubClass == 66 && properties.InterfaceClass == 1)
							{
								break;
							}
						}
						else if(classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.IOSUSBInterfaceId)
						{
							if (properties.Speed == 2 && properties.DeviceClass == 255 && properties.DeviceSubClass == 254 && properties.InterfaceClass == 2)
							{
								break;
							}
						}
						else if(classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.IOSUSBClassId)
						{
							if (properties.Speed == 2 && properties.DeviceClass == 8 && properties.DeviceSubClass == 6 && properties.InterfaceClass == 80)
							{
								break;
							}
						}
						else if(classGuid == ZALRELIN.Device.Interop.DeviceClassGuids.UsbHubClassId)
						{
							// The hub class checks DeviceClass alone, ignoring speed and the other
							// fields.
							if (properties.DeviceClass == 9)
							{
								break;
							}
						}
					}
					} while (System.Runtime.InteropServices.SafeHandleHelper.IsValid(current));
				}
			}
			return System.Runtime.InteropServices.SafeHandleHelper.IsValid(current);
		}
		public void Reset()
		{
		DeviceSupport.IoKitNative.IOIteratorReset(iterator);
		}
	}
	}
}
