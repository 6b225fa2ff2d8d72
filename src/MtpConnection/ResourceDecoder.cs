/*
 * Turns a resource stream into bytes, DES-decrypting and then Deflate-decompressing it as the
 * flags in its first byte require. ReadResource locks around ReadResourceData and falls back to an
 * unlocked read when a HostProtectionException is thrown. The two static MemoryStreams are scratch
 * buffers reused by every call, so the lock keeps concurrent readers from overwriting each other's
 * data.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.IO.Compression;

namespace MtpConnection
{
  internal class ResourceDecoder
  {
    static private readonly object _lockObj;
    static private readonly MemoryStream _bufMs;
    static private readonly MemoryStream _decBufMs;

    static ResourceDecoder()
    {
      _bufMs = new MemoryStream(0);
      _decBufMs = new MemoryStream(0);
      _lockObj = new object();
    }

    /// <summary>
    /// Returns the 8 bytes of the assembly's public key token, or null when the name has none, the
    /// token is null, or parsing fails.
    /// </summary>
    private static byte[] GetPublicKeyToken(Assembly asm)
    {
      try
      {
        string fn = asm.FullName;
        int index = fn.IndexOf("PublicKeyToken=");
        if (index < 0)
          index = fn.IndexOf("publickeytoken=");
        if (index < 0)
          return null;
        
        // 15 is the length of "PublicKeyToken=", so index now points at the first hex digit.
        index += 15;
        
        if (fn[index] == 'n' || fn[index] == 'N')
          return null;

        string str = fn.Substring(index, 16);
        long v = long.Parse(str, System.Globalization.NumberStyles.HexNumber);
        byte[] bytes = BitConverter.GetBytes(v);
        // BitConverter puts the low byte first on little-endian machines, and reversing restores
        // the written order, so "0011223344556677" becomes 00 11 22 33 44 55 66 77.
        Array.Reverse(bytes);
        return bytes;
      }
      catch
      {
      }
      return null;
    }

    static internal byte[] ReadResourceLocked(Stream stream)
    {
      byte[] result;
      lock (_lockObj)
      {
        result = ReadResourceData(97L, stream);
      }
      return result;
    }

    static internal byte[] ReadResource(long l, Stream stream)
    {
      try
      {
        return ReadResourceLocked(stream);
      }
      catch (System.Security.HostProtectionException)
      {
        return ReadResourceData(97L, stream);
      }
    }

    static internal byte[] ReadResourceData(long l, Stream b)
    {
      Stream s = b;
      MemoryStream ms = null;

      // The first byte, bitwise inverted, carries the flags 0x02 (encrypted) and 0x08
      // (compressed), and the next three header bytes are skipped.
      ushort I = (ushort)b.ReadByte();
      I = (ushort)~I;
      for (int i = 1; i < 4; i++)
        b.ReadByte();

      if ((I & 0x02) != 0)
      {	// encrypted
        DESCryptoServiceProvider des = new DESCryptoServiceProvider();
        byte[] iv = new byte[8];
        int ivLen = b.Read(iv, 0, 8);
        des.IV = iv;
        byte[] key = new byte[8];
        int keyLen = b.Read(key, 0, 8);
        bool valid = true;

        foreach (byte bb in key)
        {
          if (bb != 0)
          {
            valid = false;
            break;
          }
        }

        if (valid)
          key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
        
        des.Key = key;

        _bufMs.Position = 0;
        _bufMs.SetLength(0);

        ICryptoTransform xform = des.CreateDecryptor();
        int inputBlockSize = xform.InputBlockSize;
        int outputBlockSize = xform.OutputBlockSize;
        byte[] outData = new byte[outputBlockSize];
        byte[] inData = new byte[inputBlockSize];
        int remain = (int)b.Position;
        // Whole blocks are decrypted only while more than one block remains, which leaves the last
        // block for TransformFinalBlock to strip the padding. For example, with 8-byte blocks,
        // position 20 and length 44, remain goes 20, 28, 36, and the final 8 bytes finish the
        // output.
        while ((remain + inputBlockSize) < b.Length)
        {
          b.Read(inData, 0, inputBlockSize);
          int n = xform.TransformBlock(inData, 0, inputBlockSize, outData, 0);
          _bufMs.Write(outData, 0, n);
          remain += inputBlockSize;
        }
        int inLen = b.Read(inData, 0, (int)(b.Length - remain));
        byte[] lastBlock = xform.TransformFinalBlock(inData, 0, (int)(b.Length - remain));
        _bufMs.Write(lastBlock, 0, lastBlock.Length);

        s = _bufMs;
        s.Position = 0;
        ms = _bufMs;
      }

      if ((I & 0x08) != 0)
      {	// compressed
        // A failure here is swallowed: ms keeps the decrypted buffer, or stays null so that the
        // raw remainder is returned.
        try
        {
          _decBufMs.Position = 0;
          _decBufMs.SetLength(0);

          DeflateStream ds = new DeflateStream(s, CompressionMode.Decompress);
          int blockSize = 1000;
          byte[] temp = new byte[blockSize];
          int n;
          // The loop ends after the first read that returns fewer than 1000 bytes.
          do
          {
            n = ds.Read(temp, 0, blockSize);
            if (n > 0)
              _decBufMs.Write(temp, 0, n);
          } while (n >= blockSize);
          
          ms = _decBufMs;
        }
        catch (System.Exception)
        {
        }
      }

      // ToArray copies the data, so the result survives the next call that reuses the shared
      // buffer.
      if (ms != null)
        return ms.ToArray();

      // When no flag was handled, everything after the four header bytes is returned unchanged.
      byte[] buf = new byte[b.Length - b.Position];
      int cnt = b.Read(buf, 0, buf.Length);
      return buf;
    }
  }
}
