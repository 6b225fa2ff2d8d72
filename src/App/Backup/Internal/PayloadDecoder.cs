using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;
using System.IO.Compression;

namespace App.Backup.Internal
{
	#region PayloadDecoder
	internal class PayloadDecoder
	{
        private static readonly object m_syncHelper = new object();

        static readonly MemoryStream ms_msDecrypt = new MemoryStream(0);
        static readonly MemoryStream ms_msDecompress = new MemoryStream(0);

        #region Key Process
        private static byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string szFullName = assembly.FullName;
                int iIndex = szFullName.IndexOf("PublicKeyToken=");
                if (iIndex < 0)
                    iIndex = szFullName.IndexOf("publickeytoken=");
                if (iIndex < 0)
                    return null;
                iIndex += 15;
                if (szFullName[iIndex] == 'n' || szFullName[iIndex] == 'N')
                    return null;
                string szToken = szFullName.Substring(iIndex, 16);
                long lToken = long.Parse(szToken, System.Globalization.NumberStyles.HexNumber);
                byte[] key = BitConverter.GetBytes(lToken);
                Array.Reverse(key);
                return key;
            }
            catch
            {
            }
            return null;
        }
        #endregion

        #region Decrypt Process
        internal static byte[] DecodeSynchronized(Stream inputStream)
        {
            lock (m_syncHelper)
            {
                return DecodeStream(97L, inputStream);
            }
        }

        internal static byte[] DecodeWithFallback(long lItemId, Stream inputStream)
        {
            try
            {
                return DecodeSynchronized(inputStream);
            }
            catch (System.Security.HostProtectionException)
            {
                return DecodeStream(97L, inputStream);
            }
        }

		internal static byte[] DecodeStream(long lItemId, Stream inputStream)
		{
            Stream msIn = inputStream;
            MemoryStream msResult = null;

            // The first byte holds the inverted option flags, three reserved bytes follow
            ushort flags = (ushort)inputStream.ReadByte();
            flags = (ushort)~flags;
            for (int i = 1; i < 4; i++)
                inputStream.ReadByte();

			if ((flags & 2) != 0)
			{
				DESCryptoServiceProvider DES = new DESCryptoServiceProvider();

                // read iv value
				byte[] input = new byte[8];
				inputStream.Read(input, 0, 8);
				DES.IV = input;

                // read key value
				input = new byte[8];
				inputStream.Read(input, 0, 8);
                bool bEmptyKey = true;
                foreach (byte bt in input)
                {
                    if (bt != 0)
                    {
                        bEmptyKey = false;
                        break;
                    }
                }
                if (bEmptyKey)
                    input = GetPublicKeyToken(Assembly.GetExecutingAssembly());

				DES.Key = input;
                ms_msDecrypt.SetLength(0);

				ICryptoTransform desdecrypt = DES.CreateDecryptor();
				// read data for each size(block size)
				int newsize = 0;
				int iBlockSize = desdecrypt.InputBlockSize;
				byte[] buffer = new byte[desdecrypt.OutputBlockSize];
				byte[] start = new byte[desdecrypt.InputBlockSize];
				int currentposition = (int)inputStream.Position;
				while (currentposition + iBlockSize < inputStream.Length)
				{
					inputStream.Read(start, 0, iBlockSize);
					newsize = desdecrypt.TransformBlock(start, 0, iBlockSize, buffer, 0);
                    ms_msDecrypt.Write(buffer, 0, newsize);
					currentposition += iBlockSize;
				}
				inputStream.Read(start, 0, (int)(inputStream.Length - currentposition));
				byte[] epart = desdecrypt.TransformFinalBlock(start, 0, (int)(inputStream.Length - currentposition));
                ms_msDecrypt.Write(epart, 0, epart.Length);
                msIn = ms_msDecrypt;
                msIn.Position = 0;
                msResult = ms_msDecrypt;
			}

            // Decompress Section
			if ((flags & 8) != 0)
			{
                try
                {
                    ms_msDecompress.SetLength(0);
                    DeflateStream ds = new DeflateStream(msIn, CompressionMode.Decompress);
                    int iSize = 1000;
                    byte[] outputSecondBuf = new byte[iSize];
                    int iReadSize = 0;
                    do
                    {
                        iReadSize = ds.Read(outputSecondBuf, 0, iSize);
                        if (iReadSize > 0)
                            ms_msDecompress.Write(outputSecondBuf, 0, iReadSize);
                    } while (iReadSize >= iSize);
                    msResult = ms_msDecompress;
                }
                catch (Exception)
                {
                }
			}
            if (msResult != null)
                return msResult.ToArray();

            byte[] rest = new byte[inputStream.Length - inputStream.Position];
            inputStream.Read(rest, 0, rest.Length);
			return rest;
		}
		#endregion
    }
    #endregion
}
