using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;

namespace App.Contacts
{
    /// <summary>
    /// Class that decrypts binary files in iBackup folder.
    /// Files are decrypted in memory.
    /// 
    /// Some files may be encrypted, others are compressed.
    /// </summary>
    internal class StreamDecoder
    {
        // Syncronization object for similtaneous download
        static readonly object SyncObject;

        static readonly int InitialBufferCapacity;
        static readonly int InitialResultBufferCapacity;

        static readonly MemoryStream InitialBuffer;
        static readonly MemoryStream InitialResultBuffer;

        static StreamDecoder()
        {
            InitialBuffer = null;
            InitialResultBuffer = null;
            // MaxValue and MinValue mark "size from the input length" for the two buffers.
            InitialBufferCapacity = Int32.MaxValue;
            InitialResultBufferCapacity = Int32.MinValue;
            InitialBuffer = new MemoryStream(0);
            InitialResultBuffer = new MemoryStream(0);

            SyncObject = new object();

        }

        /// <summary>
        /// Builds a key from the public key token of the assembly's strong name.
        /// Returns null when the assembly has no public key token.
        /// </summary>
        private static byte[] GetHashKey(Assembly a)
        {
            try
            {
                string fullname = a.FullName;

                int start = fullname.IndexOf("PublicKeyToken=");
                if (start < 0)
                {
                    start = fullname.IndexOf("publickeytoken=");
                    if (start < 0)
                    {
                        return null;
                    }
                }
                // 15 is the length of "PublicKeyToken=".
                start += 15;

                // A token of "null" means the assembly has no strong name.
                if (fullname[start] == 'n' || fullname[start] == 'N')
                {
                    return null;
                }

                // A token is 16 hex digits, which is 8 bytes and matches the DES key length.
                string hashstring = fullname.Substring(start, 16);
                
                long modified = Int64.Parse(hashstring, System.Globalization.NumberStyles.HexNumber);

                byte[] result = BitConverter.GetBytes(modified);
                // On little-endian hosts the reverse puts the bytes in the order of the hex
                // digits, so "0123456789abcdef" becomes 01 23 45 67 89 ab cd ef.
                Array.Reverse(result);

                return result;
            }
            // Just in case it ever changes, this method should not produce crash 
            catch
            { 
            }
            
            return null;
        }

        /// <summary>
        /// Decodes the stream while holding the synchronization lock.
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        internal static byte[] DecodeSynchronized(Stream Item)
        {
            lock (SyncObject)
            {
                return DecodeStream(97, Item);
            }
        }

        /// <summary>
        /// Decodes the stream and decodes it without the lock when a HostProtectionException occurs.
        /// </summary>
        /// <param name="expectedDataLength"></param>
        /// <param name="Item"></param>
        /// <returns></returns>
        internal static byte[] DecodeWithFallback(long expectedDataLength, Stream Item)
        {
            try
            {
                return DecodeSynchronized(Item);
            }
            catch (System.Security.HostProtectionException)
            {
                return DecodeStream(97, Item);
            }
        }

        /// <summary>
        /// Stream passed contains encrypted and/or compressed binary data.
        /// Encryption is done using DESCryptoServiceProvider in this case.
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="Item"></param>
        /// <returns></returns>
        internal static byte[] DecodeStream(long cacheKey, Stream Item)
        {
            Stream DataStream = Item;
            MemoryStream MS = null;

            // A stream that is already at its end returns -1, which becomes 0xFFFF and inverts to
            // 0, so no flags are set. A stored byte of 0xF5 inverts to 0xFF0A, which sets both the
            // encryption bit (2) and the compression bit (8).
            ushort dataType = (ushort)Item.ReadByte();
            
            // Flags are stored inverted
            dataType = (ushort)~dataType;

            // Skip the rest of the header
            for (int i = 1; i < 4; i++)
            {
                int bt = Item.ReadByte();
            }

            if ((dataType & 2) != 0)
            {
                DESCryptoServiceProvider DESC = new DESCryptoServiceProvider();

                // Encrypted layout after the 4-byte header: an 8-byte IV, then an 8-byte key, then
                // ciphertext up to the end of the stream.
                byte[] IV = new byte[8];
                int count3 = Item.Read(IV, 0, 8);
                DESC.IV = IV;

                byte[] key = new byte[8];
                int count4 = Item.Read(key, 0, 8);

                // An all-zero key means the key comes from the assembly's public key token.
                bool zero = true;
                foreach (byte b in key)
                {
                    if (b != 0)
                    {
                        zero = false;
                        break;
                    }
                }
                if (zero)
                {
                    key = GetHashKey(Assembly.GetExecutingAssembly());
                }

                DESC.Key = key;

                if (InitialBuffer == null)
                {
                    if (InitialBufferCapacity == Int32.MaxValue)
                        InitialBuffer.Capacity = (int)Item.Length;
                    else InitialBuffer.Capacity = InitialBufferCapacity;
                }
                // The buffer is shared by every call and reset here, so the result must be copied
                // before another decode starts; DecodeSynchronized holds the lock for that reason.
                InitialBuffer.SetLength(0);
                InitialBuffer.Position = 0;

               
                ICryptoTransform IICT = DESC.CreateDecryptor();
                int InBufferSize = IICT.InputBlockSize;
                int OutBufferSize = IICT.OutputBlockSize;

                byte[] OutBuffer = new byte[IICT.OutputBlockSize];
                byte[] InBuffer = new byte[IICT.InputBlockSize];

                int currentIndex = (int)Item.Position;
                // The loop always leaves the last block for TransformFinalBlock. With 8-byte
                // blocks, a length of 60 and ciphertext starting at 20, it decrypts 20..51 and
                // leaves 52..59 as the final block.
                while (currentIndex + InBufferSize < Item.Length)
                {
                    Item.Read(InBuffer, 0, InBufferSize);
                    // Transform a block.
                    int blocks = IICT.TransformBlock(InBuffer, 0, InBufferSize, OutBuffer, 0);
                    // Write the decrypted information to the memory stream.
                    InitialBuffer.Write(OutBuffer, 0, blocks);

                    currentIndex += InBufferSize;
                }

                // Each loop read advances Position by one block, so Position equals currentIndex
                // here.
                int finalBytes = Item.Read(InBuffer, 0, (int)(Item.Length - currentIndex));
                // Transform the final block of data.
                byte[] finalOut = IICT.TransformFinalBlock(InBuffer, 0, (int)(Item.Length - currentIndex));
                // Write the decrypted information to the memory stream.
                InitialBuffer.Write(finalOut, 0, finalOut.Length);

                // When both flags are set, decompression reads from the decrypted buffer, so
                // decryption has to come first.
                DataStream = InitialBuffer;        
                DataStream.Position = 0;

                MS = InitialBuffer;
            }
            // If decompression throws, MS keeps its earlier value, so an encrypted input still
            // returns its decrypted bytes.
            if ((dataType & 8) != 0)
            {
                try
                {
                    if (InitialResultBuffer == null)
                    {
                        if (InitialResultBufferCapacity == Int32.MinValue)
                            InitialResultBuffer.Capacity = (int)DataStream.Length * 2;
                        else InitialResultBuffer.Capacity = InitialResultBufferCapacity;
                    }
                    InitialResultBuffer.SetLength(0);
                    InitialResultBuffer.Position = 0;
                    
                    DeflateStream DS = new DeflateStream(DataStream, CompressionMode.Decompress);

                    int bufsize = 1000;
                    byte[] buffer = new byte[bufsize];

                    int bytesRead;
                    do
                    {
                        bytesRead = DS.Read(buffer, 0, bufsize);
                        if (bytesRead > 0)
                        {
                            InitialResultBuffer.Write(buffer, 0, bytesRead);
                        }
                    } while (bytesRead > 0);

                    MS = InitialResultBuffer;
                }
                catch (Exception)
                {
                }
            }

            if (MS != null)
            {
                // ToArray copies the data, so the returned array is not affected when the shared
                // buffers are reused.
                return MS.ToArray();
            }
            else
            {
                // When neither flag is set, everything after the 4-byte header is returned
                // unchanged.
                byte[] result = new byte[Item.Length - Item.Position];
                int c = Item.Read(result, 0, result.Length);
                return result;
            }
        }
    }
}
