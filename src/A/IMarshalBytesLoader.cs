/*
 * Turns a resource stream with a four-byte header into a byte array, optionally DES-decrypting and
 * then Deflate-decompressing the payload. DivConstLoadStatic is the entry point: it runs
 * DivConstLoad under a lock so the two static MemoryStreams, which every call reuses as scratch
 * buffers, are not written by two loads at once, and falls back to an unlocked call when taking
 * the lock raises HostProtectionException. The DES key comes from the stream or else from the
 * executing assembly's public key token.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace A
{
    internal class IMarshalBytesLoader
    {
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Shared output of the decrypt step; a load that only decrypts returns a copy of its
        /// contents.
        /// </summary>
        private static readonly MemoryStream TotalBytes = null;
        /// <summary>
        /// Shared output of the decompress step.
        /// </summary>
        private static readonly MemoryStream TotalBuffer = null;

        private static readonly int TotalBytesSize;
        private static readonly int TotalBufferSize;

        private static readonly byte KeyBase;

        static IMarshalBytesLoader()
        {
            TotalBytes = null;
            TotalBuffer = null;
            TotalBytesSize = 0x7FFFFFFF;
            TotalBufferSize = -2147483648;
            TotalBytes = new MemoryStream(0);
            TotalBuffer = new MemoryStream(0);
            _syncRoot = new object();
        }

        /// <summary>
        /// Returns the simple name, the part of FullName before the first comma, or the whole name
        /// when it has no comma.
        /// </summary>
        private static string GetFullName(Assembly assembly)
        {
            string name = assembly.FullName;
            int comma = name.IndexOf(',');
            if (comma >= 0)
                name = name.Substring(0, comma);
            return name;
        }

        /// <summary>
        /// Reads the 16 hex digits after PublicKeyToken= in FullName, trying the two casings shown;
        /// returns null when no token is present, when the value starts with n, as in null, or when
        /// parsing throws. BitConverter yields the Int64 in machine byte order, so on a
        /// little-endian machine the reverse puts the bytes in the order the hex digits are
        /// written.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                var fullName = assembly.FullName;
                int index = fullName.IndexOf("PublicKeyToken=");
                if (index < 0)
                    index = fullName.IndexOf("publickeytoken=");
                if (index < 0)
                    return null;
                index += 0x0F; // length of "PublicKeyToken="
                if (fullName[index] == 'n' || fullName[index] == 'N')
                    return null; //all zero token
                var default16 = fullName.Substring(index, 16);
                var keyToken = Int64.Parse(default16, NumberStyles.HexNumber);
                var tokenBytes = BitConverter.GetBytes(keyToken);
                Array.Reverse(tokenBytes);
                return tokenBytes;
            }
            catch
            {
            }
            return null;
        }

        internal static byte[] LoadSynchronized(Stream source)
        {
            byte[] result;
            // Enter and Exit sit in try/finally so the lock is released even when loading throws.
            Monitor.Enter(_syncRoot);
            try
            {
                result = DivConstLoad(0x61L, source);
            }
            finally
            {
                Monitor.Exit(_syncRoot);
            }
            return result;
        }

        internal static byte[] DivConstLoadStatic(long keyBase, Stream source)
        {
            try
            {
                return LoadSynchronized(source);
            }
            catch (HostProtectionException)
            {
                return DivConstLoad(0x61L, source);
            }
        }

        internal static byte[] DivConstLoad(long keyBase, Stream source)
        {
            Stream stream = source;
            MemoryStream buffer = null;

            // The first header byte is stored inverted; after the complement, bit 0x2 asks for
            // decryption and bit 0x8 for decompression. The three bytes that follow are read and
            // discarded, so the payload begins at offset 4.
            var flags = (ushort)source.ReadByte();
            flags = (ushort)~flags;

            for (int i = 1; i < 4; i++)
            {
                //Unknown data
                int unkdata = source.ReadByte();
            }

            if ((flags & 0x2) != 0)
            {
                // When decrypting, the next 16 bytes are the 8-byte DES IV followed by the 8-byte
                // key.
                var algorithm = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                source.Read(iv, 0, 8);
                algorithm.IV = iv;

                //Whether de(en)crypt key exist.
                byte[] key = new byte[8];
                source.Read(key, 0, key.Length);
                bool allzero = true;
                foreach (byte value in key)
                {
                    if (value != 0)
                    {
                        allzero = false;
                        break;
                    }
                }
                // A key whose bytes are all zero counts as absent, and the assembly's public key
                // token is taken instead.
                if (allzero)
                {
                    //Use the public key token as default key.
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                }

                algorithm.Key = key;

                if (TotalBytes == null)
                {
                    if (TotalBytesSize == 0x7FFFFFFF)
                        TotalBytes.Capacity = (int)source.Length;
                    else
                        TotalBytes.Capacity = TotalBytesSize;
                }
                // Only the position is reset, so each load writes over the shared stream from its
                // start.
                TotalBytes.Position = 0;
                {
                    var decryptor = algorithm.CreateDecryptor();
                    int inputBlockSize = decryptor.InputBlockSize;

                    int outputBlockSize = decryptor.OutputBlockSize;
                    byte[] outputBuffer = new byte[decryptor.OutputBlockSize];
                    byte[] inputBuffer = new byte[decryptor.InputBlockSize];

                    int offset = (int)source.Position;
                    // Whole blocks are transformed while more than one block of input remains; the
                    // rest, which can be a full block, goes to TransformFinalBlock, which handles
                    // the padding. With 40 payload bytes and 8-byte blocks, four blocks pass
                    // through the loop and the last 8 go to the final call.
                    while (offset + inputBlockSize < source.Length)
                    {
                        source.Read(inputBuffer, 0, inputBlockSize);
                        int size = decryptor.TransformBlock(inputBuffer, 0, inputBlockSize, outputBuffer, 0);
                        TotalBytes.Write(outputBuffer, 0, size);
                        offset += inputBlockSize;
                    }
                    int n = source.Read(inputBuffer, 0, (int)(source.Length - offset));
                    byte[] f = decryptor.TransformFinalBlock(inputBuffer, 0, (int)(source.Length - offset));
                    TotalBytes.Write(f, 0, f.Length);
                    // From here on, later steps read the decrypted bytes rather than the source.
                    stream = TotalBytes;
                    stream.Position = 0;
                    buffer = TotalBytes;
                }
            }

            // Any exception while decompressing is swallowed, and the result falls back to
            // whatever buffer held before this step.
            if ((flags & 0x8) != 0)
            {
                try
                {
                    if (TotalBuffer == null)
                    {
                        if (TotalBufferSize == -2147483648)
                            TotalBuffer.Capacity = (int)stream.Length * 2;
                        else
                            TotalBuffer.Capacity = TotalBufferSize;
                    }
                    TotalBuffer.Position = 0;
                    {
                        // Reads from the decrypted stream when decryption ran, otherwise from the
                        // source just past the header, in 1000-byte chunks; the loop ends at the
                        // first read that returns fewer bytes than the chunk size.
                        var deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
                        int bufferSize = 1000;
                        byte[] destBuffer = new byte[bufferSize];
                        int readSize;
                        do
                        {
                            readSize = deflateStream.Read(destBuffer, 0, bufferSize);
                            if (readSize > 0)
                                TotalBuffer.Write(destBuffer, 0, readSize);
                        }
                        while (readSize >= bufferSize);

                        buffer = TotalBuffer;
                    }
                }
                catch (Exception)
                {
                }
            }
            // When neither flag was set, the bytes left in the source after the header are
            // returned as read.
            if (buffer != null)
                return buffer.ToArray();
            byte[] destBuffer2 = new byte[source.Length - source.Position];
            int readSize2 = source.Read(destBuffer2, 0, destBuffer2.Length);
            return destBuffer2;
        }
    }
}
