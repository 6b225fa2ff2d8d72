/*
 * Turns a stream that starts with a 4-byte header into plain bytes, optionally DES-decrypting and
 * then Deflate-decompressing the data that follows. DecodeStream tries DecodeLocked, which runs
 * DecodeStreamCore while holding syncLock, and falls back to an unlocked call if that throws
 * HostProtectionException. DecodeStreamCore reuses two static MemoryStreams across calls and
 * clears each one before filling it, so the result is copied out with ToArray before a later
 * decode can overwrite it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;





namespace App.Embedded
{
internal class CompressedStreamReader
	{
	#region Fields

	/// <summary>
	/// DecodeLocked holds this for the whole DecodeStreamCore call because every decode reuses the
	/// two static buffers below.
	/// </summary>
	private static readonly object syncLock;
	private static readonly MemoryStream decryptedStream;
	private static readonly MemoryStream decompressedStream;
	#endregion

	#region Constructor

	static CompressedStreamReader()
		{
		decryptedStream = new MemoryStream(0);
		decompressedStream = new MemoryStream(0);
		
		syncLock = new Object();
		}

	public CompressedStreamReader()
		{
		}
	#endregion

	#region Methods

	/// <summary>
	/// Reads the 16 hex digits after "PublicKeyToken=" in the assembly's full name and returns them
	/// as 8 bytes in text order, e.g. "0123456789abcdef" gives 01 23 45 67 89 AB CD EF.
	/// BitConverter writes the low byte first on little-endian machines, which is why the array is
	/// reversed. Returns null for a "null" token, for a missing token, or on any parse failure.
	/// </summary>
	private static byte[] GetPublicKeyToken(Assembly assembly)
		{
		try
			{
			String fullName = assembly.FullName;
			int index = fullName.IndexOf("PublicKeyToken=");

			if (index < 0)
				{
				index = fullName.IndexOf("publickeytoken=");
				}

			if (index < 0)
				{
				return null;
				}

			// Skips the 15 characters of "PublicKeyToken=" to reach the value.
			index += 15;

			if (fullName[index] == 'n' ||
				fullName[index] == 'N')
				{
				return null;
				}

			String tokenText = fullName.Substring(index, 16);
			long token = long.Parse(tokenText,
				System.Globalization.NumberStyles.HexNumber);

			byte[] tokenBytes = BitConverter.GetBytes(token);

			Array.Reverse(tokenBytes);
			return tokenBytes;
			}
		catch
			{
			}

		return null;
		}

	/// <summary>
	/// Returns a byte array from an encrypted and compressed stream 
	/// </summary>
	internal static byte[] DecodeLocked(Stream stream)
		{
		lock (syncLock)
			{
			return DecodeStreamCore(97, stream);
			}
		}

	/// <summary>
	/// Returns a byte array from an encrypted and compressed stream 
	/// </summary>
	internal static byte[] DecodeStream(long marker, Stream stream)
		{
		try
			{
			return DecodeLocked(stream);
			}
		catch (System.Security.HostProtectionException)
			{
			return DecodeStreamCore(97, stream);
			}
		}

	/// <summary>
	/// Returns a byte array from an encrypted and compressed stream 
	/// </summary>
	internal static byte[] DecodeStreamCore(long marker, Stream stream)
		{
		Stream source = stream;
		MemoryStream result = null;

		ushort flags = (ushort)stream.ReadByte();
		// Only low bits of the inverted first byte are tested: 0x02 selects DES decryption and
		// 0x08 selects Deflate decompression. The next three header bytes are read and skipped.
		flags = (ushort)~flags;

		for (int i = 1; i < 4; i++)
			{
			stream.ReadByte();
			}

		if ((flags & 0x02) != 0)
			{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();

			byte[] iv = new byte[8];
			int ivLength = stream.Read(iv, 0, 8);
			des.IV = iv;

			byte[] key = new byte[8];
			int keyLength = stream.Read(key, 0, 8);

			bool keyIsEmpty = true;
			foreach (byte b in key)
				{
				if (b != 0)
					{
					keyIsEmpty = false;
					break;
					}
				}

			// When all eight key bytes read from the stream are zero, the key is taken from the
			// executing assembly's public key token instead.
			if (keyIsEmpty)
				{
				key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
				}

			des.Key = key;

			decryptedStream.SetLength(0);
			decryptedStream.Position = 0;

			ICryptoTransform decryptor = des.CreateDecryptor();
			int inputBlockSize = decryptor.InputBlockSize;
			int outputBlockSize = decryptor.OutputBlockSize;
			byte[] outputBuffer = new byte[decryptor.OutputBlockSize];
			byte[] inputBuffer = new byte[decryptor.InputBlockSize];
			int position = (int)stream.Position;
			
			// Full blocks are transformed only while more than one block of input remains, so the
			// last block, full or partial, goes to TransformFinalBlock, which strips the padding.
			while (position + inputBlockSize < stream.Length)
				{
				int bytesRead = stream.Read(inputBuffer, 0, inputBlockSize);
				int transformed = decryptor.TransformBlock(inputBuffer, 0,
					inputBlockSize, outputBuffer, 0);
				decryptedStream.Write(outputBuffer, 0, transformed);
				position += inputBlockSize;
				}

			int remaining = stream.Read(inputBuffer, 0,
				(int)(stream.Length - position));

			byte[] finalBlock = decryptor.TransformFinalBlock(inputBuffer, 0,
				(int)(stream.Length - position));

			decryptedStream.Write(finalBlock, 0, finalBlock.Length);
			source = decryptedStream;
			source.Position = 0;

			result = decryptedStream;
			}

		// Decompresses from the decrypted buffer when decryption ran, and otherwise from the input
		// stream just after the header. If decompression throws, result keeps what decryption set,
		// or stays null.
		if ((flags & 0x08) != 0)
			{
			try
				{
				decompressedStream.SetLength(0);
				decompressedStream.Position = 0;

				DeflateStream deflate =
					new DeflateStream(source, CompressionMode.Decompress);

				const int BufferSize = 1000;
				byte[] buffer = new byte[BufferSize];
				int bytesRead = 0;

				do
					{
					bytesRead = deflate.Read(buffer, 0, BufferSize);
					if (bytesRead > 0)
						{
						decompressedStream.Write(buffer, 0, bytesRead);
						}
					}
				while (bytesRead >= BufferSize);

				result = decompressedStream;
				}
			catch (System.Exception)
				{
				}
			}

		// With neither flag set, the rest of the input after the header is returned unchanged.
		if (result != null)
			{
			byte[] data = result.ToArray();
			return data;
			}
		else
			{
			byte[] raw = new byte[stream.Length - stream.Position];
			int rawLength = stream.Read(raw, 0, raw.Length);
			return raw;
			}
		}
	#endregion
	}
}
