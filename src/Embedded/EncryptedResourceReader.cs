/*
 * Decodes an embedded resource stream that begins with a 4-byte header. The inverted first byte
 * carries flags: bit 2 means the rest is DES-encrypted with an 8-byte IV and 8-byte key stored
 * inline, and bit 8 means the data is deflate-compressed. DecodeStream does the work in two shared
 * static MemoryStream buffers. For that reason DecodeSynchronized runs it under a lock, and
 * DecodeWithFallback calls DecodeStream without the lock only when the locked call throws
 * HostProtectionException. The result always comes back as a new byte array.
 */
namespace Embedded
{
    using System;
    using System.IO;
    using System.Security;
    using System.Security.Cryptography;
    using System.Reflection;
    using System.Globalization;
    using System.IO.Compression;


    internal class EncryptedResourceReader
    {
        static object m_sync_obj = new object();
        static int m_buffer_size = int.MaxValue;
        static int m_buffer_compressed_size = int.MinValue;
        /// <summary>
        /// Scratch buffers shared by every DecodeStream call. Each call rewinds them to position 0
        /// before writing, so concurrent calls must go through the lock.
        /// </summary>
        static MemoryStream m_buffer_decrypt = null;
        static MemoryStream m_buffer_decompress = null;

        static EncryptedResourceReader()
        {
            m_buffer_decrypt = new MemoryStream(0);
            m_buffer_decompress = new MemoryStream(0);
            m_sync_obj = new object();
        }

        // get public key token of this assembly (for decrypt resource)
        static byte[] GetPublicKeyToken(Assembly a)
        {
            // Any failure while reading or parsing the assembly name yields null rather than an
            // exception.
            try
            {
                string strName = a.FullName;
                int iStart = strName.IndexOf("PublicKeyToken=");
                if (iStart < 0)
                    iStart = strName.IndexOf("publickeytoken=");

                if (iStart < 0)
                {
                    return null;
                }

                // Skips the 15 characters of the "PublicKeyToken=" marker so iStart points at the
                // token text.
                iStart += 15;
                if (strName[iStart] == 'n' || strName[iStart] == 'N')
                    return null; // there is no public key

                // Parses the 16 hex digits into a long and reverses the machine-order bytes. On a
                // little-endian machine, the text 0123456789abcdef becomes the bytes 01 23 45 67
                // 89 ab cd ef.
                string hexToken = strName.Substring(iStart, 16);
                long keyToken = long.Parse(hexToken, NumberStyles.HexNumber);
                byte[] tokenBytes = BitConverter.GetBytes(keyToken);
                Array.Reverse(tokenBytes);

                return tokenBytes;
            }
            catch { }
            return null;
        }

        internal static byte[] DecodeSynchronized(Stream stream)
        {
            byte[] bytes;
            lock (m_sync_obj)
            {
                // This call always passes 97L as the context.
                bytes = DecodeStream(97L, stream);
            }
            return bytes;
        }

        internal static byte[] DecodeWithFallback(long context, Stream stream)
        {
            try
            {
                return DecodeSynchronized(stream);
            }
            catch (HostProtectionException)
            {
                // Runs the same decode without taking m_sync_obj.
                return DecodeStream(97L, stream);
            }
        }

        internal static byte[] DecodeStream(long context, Stream stream)
        {
            Stream inStream = stream;
            MemoryStream destStream = null;

            // An empty stream returns -1 here, and inverting -1 gives 0, so no flag is set.
            int resHeaderInfo = stream.ReadByte();

            // get header
            resHeaderInfo = (ushort)~resHeaderInfo;

            // ignor bit 8-32
            for (int i = 1; i < 4; i++)
                stream.ReadByte();

            // decrypt
            if ((resHeaderInfo & 2) != 0)
            {
                DESCryptoServiceProvider provider2 = new DESCryptoServiceProvider();

                // get IV
                byte[] bIV = new byte[8];
                stream.Read(bIV, 0, 8);
                provider2.IV = bIV;

                // get key
                byte[] bKey = new byte[8];
                stream.Read(bKey, 0, 8);

                bool isValidKey = false;
                foreach (byte b in bKey)
                {
                    if (b != 0)
                    {
                        isValidKey = true;
                        break;
                    }
                }
                // If none of the eight inline key bytes is non-zero, the executing assembly's
                // public key token is used as the DES key instead.
                if (!isValidKey)
                    bKey = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());

                provider2.Key = bKey;

                if (m_buffer_decrypt == null)
                {
                    if (m_buffer_size == int.MaxValue)
                        m_buffer_decrypt.Capacity = (int)stream.Length;
                    else
                        m_buffer_decrypt.Capacity = m_buffer_size;
                }

                // Rewinds the shared buffer before this call's output is written.
                m_buffer_decrypt.Position = 0;
                ICryptoTransform dec = provider2.CreateDecryptor();
                int inBlockSize = dec.InputBlockSize;
                int iDecBlockSize = dec.OutputBlockSize;
                byte[] outBlock = new byte[dec.OutputBlockSize];
                byte[] inBlock = new byte[dec.InputBlockSize];
                int remain;
                int outlen;
                // Transforms whole blocks while more than one block is left, so the last block
                // goes to TransformFinalBlock, which strips the padding. With the data starting at
                // offset 20 and a length of 44, blocks at 20 and 28 go through the loop, and bytes
                // 36 to 44 are finalised.
                for (remain = (int)stream.Position; remain + inBlockSize < stream.Length; remain += inBlockSize)
                {
                    int inlen = stream.Read(inBlock, 0, inBlockSize);
                    outlen = dec.TransformBlock(inBlock, 0, inBlockSize, outBlock, 0);
                    m_buffer_decrypt.Write(outBlock, 0, outlen);
                }
                int iLast = stream.Read(inBlock, 0, (int)(stream.Length - remain));
                byte[] final = dec.TransformFinalBlock(inBlock, 0, (int)(stream.Length - remain));
                m_buffer_decrypt.Write(final, 0, final.Length);
                // The decrypted bytes become the input for decompression and also the result if no
                // compression flag is set.
                inStream = m_buffer_decrypt;
                inStream.Position = 0;
                destStream = m_buffer_decrypt;
            }

            int decompressedSize = 0;
            // decompress

            if ((resHeaderInfo & 8) != 0)
            {
                try
                {
                    if (m_buffer_decompress == null)
                    {
                        if (m_buffer_compressed_size == int.MinValue)
                            m_buffer_decompress.Capacity = (int)inStream.Length * 2;
                        else
                            m_buffer_decompress.Capacity = m_buffer_compressed_size;
                    }

                    m_buffer_decompress.Position = 0;

                    // uncompress
                    DeflateStream stream2 = new DeflateStream(inStream, CompressionMode.Decompress);
                    // Reads in 1000-byte chunks and stops at the first read that returns fewer
                    // than 1000 bytes.
                    int cb = 0x3e8;
                    byte[] buffer = new byte[cb];
                    int read;
                    do
                    {
                        read = stream2.Read(buffer, 0, cb);
                        if (read > 0)
                        {
                            m_buffer_decompress.Write(buffer, 0, read);
                            decompressedSize += read;
                        }
                    }
                    while (read >= cb);

                    destStream = m_buffer_decompress;
                }
                catch (Exception)
                {
                    // uncompress error use decrypt
                }
            }

            // If no stage produced output, the bytes left in the original stream after the header
            // are returned as they are.
            if (destStream == null)
            {
                byte[] tmpRet = new byte[stream.Length - stream.Position];
                decompressedSize = stream.Read(tmpRet, 0, tmpRet.Length);
                return tmpRet;
            }

            // ToArray copies the buffer, so the caller never holds the shared scratch stream.
            return destStream.ToArray();
        }
    }
}
