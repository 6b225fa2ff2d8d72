/*
 * Turns a packed stream into bytes: the first of four header bytes is complemented into flags that
 * select DES decryption into one static buffer and then deflate inflation into a second one.
 * Unpack tries UnpackLocked, which runs UnpackCore under SyncLock because both buffers are static
 * and reused, and on HostProtectionException calls UnpackCore directly. The result comes from the
 * last stage that completed, or from what remains of the input when no stage produced a buffer.
 * GetPublicKeyToken supplies a fallback DES key taken from the executing assembly's name.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace SetupInitLibrary
{
    class StreamUnpacker
    {
        static readonly object SyncLock = new object();

        static readonly int CacheCapacity = int.MaxValue;
        static readonly int DeflateCacheCapacity = int.MinValue;
        /// <summary>
        /// Receives decrypted output; it is shared by all calls, so each use first rewinds it to
        /// position 0.
        /// </summary>
        static readonly System.IO.MemoryStream csmsCache = null; //缓存
        static readonly System.IO.MemoryStream csmsCacheDef = null;

        static StreamUnpacker()
        {
            //初始化两个静态变量
            csmsCache = null;
            csmsCacheDef = null;
            CacheCapacity = int.MaxValue;
            DeflateCacheCapacity = int.MinValue;
            csmsCache = new MemoryStream(0);
            csmsCacheDef = new MemoryStream(0);
            SyncLock = new object();
        }
        #region key-related methods
        /// <summary>
        /// Returns the text before the first comma of the full name, e.g. "Foo, Culture=neutral"
        /// gives "Foo"; a name with no comma is returned whole.
        /// </summary>
        static string GetAssemblyShortName(Assembly assembly)
        {
            string ason = assembly.FullName;
            int idx = ason.IndexOf(',');
            if (idx >= 0)
            {
                ason = ason.Substring(0, idx);
            }
            return ason;
        }
        /// <summary>
        /// Parses the 16 hex digits after "PublicKeyToken=" into 8 bytes; returns null when the
        /// field is absent, reads "null", or any exception occurs, such as too few digits.
        /// </summary>
        static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string ason = assembly.FullName;
                int idx = ason.IndexOf("PublicKeyToken=");
                if (idx < 0)
                {
                    idx = ason.IndexOf("publickeytoken=");
                }
                if (idx < 0)
                {
                    return null;
                }
                idx += 15;
                if (ason[idx] == 'n' || ason[idx] == 'N')
                {
                    return null;
                }
                string szPKT = ason.Substring(idx, 16);
                long llPKT = long.Parse(szPKT, System.Globalization.NumberStyles.HexNumber);
                byte[] pkt = BitConverter.GetBytes(llPKT);
                // Example: "0123456789abcdef" parses to 0x0123456789ABCDEF, GetBytes on a
                // little-endian machine yields EF CD AB 89 67 45 23 01, and reversing restores the
                // written order 01 23 ... EF.
                Array.Reverse(pkt);
                return pkt;
            }
            catch
            {
            }
            return null;
        }
        #endregion
        #region methods to decompress get method
        internal static byte[] UnpackLocked(Stream stream)
        {
            byte[] ret;

            lock (SyncLock)
            {
                ret = UnpackCore(97, stream);
            }

            return ret;
        }
        /// <summary>
        /// If the locked path throws HostProtectionException, the same stream is unpacked again
        /// without the lock.
        /// </summary>
        internal static byte[] Unpack(long tag, Stream stream)
        {
            try
            {
                return UnpackLocked(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                return UnpackCore(97, stream);
            }
        }
        internal static byte[] UnpackCore(long tag, Stream stream)
        {
            Stream csRetStream = stream;

            #region decompress
            MemoryStream bufferStream = null;

            #region parse Compress Flag
            // Example: stored byte 0xF5 complements to 0xFF0A, which sets bits 0x0002 (decrypt)
            // and 0x0008 (inflate). At end of stream ReadByte returns -1, which becomes 0xFFFF and
            // then 0, so no stage runs.
            ushort uiCompressFlag = (ushort)stream.ReadByte();
            uiCompressFlag = (ushort)(~uiCompressFlag);
            for (int i = 1; i < 4; i++) { int iItemFlag = stream.ReadByte(); }
            #endregion //parse Compress Flag End
            #region material key
            #region with second encrypt
            // Decrypt stage: 8 bytes of IV and then 8 bytes of key follow the header, so
            // ciphertext starts 20 bytes into the packed data.
            if ((uiCompressFlag & 0x0002) != 0)
            {
                System.Security.Cryptography.DESCryptoServiceProvider aesDes = new System.Security.Cryptography.DESCryptoServiceProvider();
                byte[] bIv = new byte[8];
                int iOffsetIv = stream.Read(bIv, 0, 8);
                aesDes.IV = bIv;

                byte[] bKey1 = new byte[8];
                int iOffsetkey1 = stream.Read(bKey1, 0, 8);
                bool bIsZero = true;
                foreach (byte bV in bKey1)
                {
                    if (bV != 0)
                    {
                        bIsZero = false;
                        break;
                    }
                }
                // A key of eight zero bytes is replaced by the assembly's public key token.
                if (bIsZero)
                {
                    bKey1 = GetPublicKeyToken(System.Reflection.Assembly.GetExecutingAssembly());
                }
                aesDes.Key = bKey1;

                if (csmsCache == null)
                {
                    if (CacheCapacity == int.MaxValue)
                    {
                        csmsCache.Capacity = (int)stream.Length;
                    }
                    else
                    {
                        csmsCache.Capacity = CacheCapacity;
                    }
                }
                csmsCache.Position = 0;

                int iReadLength = 0;
                {
                    System.Security.Cryptography.ICryptoTransform trans = aesDes.CreateDecryptor();
                    int iInputBlock = trans.InputBlockSize;
                    int iOutputBlock = trans.OutputBlockSize;

                    byte[] bOutput = new byte[trans.OutputBlockSize];
                    byte[] bInput = new byte[trans.InputBlockSize];

                    int iOffset = (int)stream.Position;
                    {
                        int iTransLength;

                        // The strict < keeps the last block out of the loop, so
                        // TransformFinalBlock always receives it and can strip padding. Example:
                        // ciphertext at offsets 20 to 51 with 8-byte blocks: the loop handles 20,
                        // 28 and 36, stops at 44 because 52 is not below 52, and the final call
                        // takes the last 8 bytes.
                        while ((iOffset + iInputBlock) < stream.Length)
                        {
                            stream.Read(bInput, 0, iInputBlock);
                            iTransLength = trans.TransformBlock(bInput, 0, iInputBlock, bOutput, 0);
                            // Writes iTransLength rather than the block size, since the decryptor
                            // may return fewer bytes than a block for a call.
                            csmsCache.Write(bOutput, 0, iTransLength); //内存中的IO应该没有什么性能问题
                            iOffset += iInputBlock;
                        }
                        iReadLength = stream.Read(bInput, 0, (int)(stream.Length - iOffset));
                        {
                            byte[] bFinalBlock = trans.TransformFinalBlock(bInput, 0, (int)(stream.Length - iOffset));
                            csmsCache.Write(bFinalBlock, 0, bFinalBlock.Length); //内存中的IO应该没有什么性能问题
                            #region memory stream seek
                            csRetStream = csmsCache;
                            csRetStream.Position = 0;
                            bufferStream = csmsCache;
                            #endregion
                        }
                    }
                }
            }
            #endregion
            #region compress
            // Inflate stage: reads deflate data from the decrypted buffer, or from the input just
            // past the header if decryption did not run.
            if ((uiCompressFlag & 0x0008) != 0)
            {
                try
                {

                    #region memory stream seek
                    if (csmsCacheDef == null)
                    {
                        if (DeflateCacheCapacity == int.MinValue)
                        {
                            csmsCacheDef.Capacity = (int)csRetStream.Length * 2;
                        }
                        else
                        {
                            csmsCacheDef.Capacity = DeflateCacheCapacity;
                        }
                    }
                    csmsCacheDef.Position = 0;
                    #endregion

                    System.IO.Compression.DeflateStream infStream = new System.IO.Compression.DeflateStream(csRetStream, System.IO.Compression.CompressionMode.Decompress);
                    int iLength = 1000;
                    byte[] buffer = new byte[iLength];
                    int iReadLen;
                    // Stops after the first read shorter than 1000 bytes, including a zero-byte
                    // read at the end of the data.
                    do
                    {
                        iReadLen = infStream.Read(buffer, 0, iLength);
                        if (iReadLen > 0)
                        {
                            csmsCacheDef.Write(buffer, 0, iReadLen);
                        }
                    } while (iReadLen >= iLength);
                    #region memory stream seek
                    // Only a completed inflate makes the inflated buffer the result; an exception
                    // is swallowed below, which keeps the decrypted buffer or no buffer.
                    bufferStream = csmsCacheDef;
                    #endregion
                }
                catch (Exception)
                {
                }
            }
            #endregion
            #endregion //material key end

            if (bufferStream != null)
            {
                return bufferStream.ToArray();
            }
            else
            {
                // No stage produced a buffer, so whatever remains of the input from its current
                // position is returned unchanged.
                byte[] bRetItem = new byte[stream.Length - stream.Position];
                stream.Read(bRetItem, 0, bRetItem.Length);
                return bRetItem;
            }
            #endregion //decompress stream end
        }
        #endregion
    }

}
