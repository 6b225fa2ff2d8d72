/*
 * Reads and writes Windows Media header attributes. A file path opens a metadata editor and an
 * IStream opens a sync reader; on success the opened object is cast to IWMHeaderInfo3, and every
 * get and set goes through that header. Binary reads use a size-then-fill pair of calls, and the
 * string, picture and MIME helpers parse the returned bytes. Flush works only on the editor path,
 * and Dispose closes and releases whichever object was opened.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace Syromex.Multimedia
{
    public class WMMetaDataReader: IDisposable
    {
        #region 变量

        private IWMMetadataEditor m_pEditor = null;
        private IWMSyncReader m_pReader = null;
        /// <summary>
        /// Refers to the same COM object as the editor or reader, is set only after a successful
        /// open, and is never released separately.
        /// </summary>
        private IWMHeaderInfo3 m_pHeader = null;
        /// <summary>
        /// True only after Open or OpenStream returned S_OK; Dispose uses it to decide whether to
        /// call Close.
        /// </summary>
        private bool m_bOpen = false;
        #endregion

        #region 属性名
        public const string propTitle = "title";
        public const string propAuthor = "author";
        public const string propCopyright = "copyright";
        #region asf property
        public const string propAlbum = "WM/AlbumTitle";
        public const string propAlbumTrack = "WM/Track";
        public const string propGenre = "WM/Genre";
        public const string propYear = "WM/Year";
        public const string propDuration = "Duration";
        public const string propPicture = "WM/Picture";
        public const string propComposer = "WM/Composer";
        public const string propPublisher = "WM/Publisher";
        #endregion
        #endregion



        /// <summary>
        /// Success is judged by a non-null editor, not by the creation HRESULT. When Open fails,
        /// Dispose runs at once, so the instance stays usable but reads return null or empty and
        /// writes return false.
        /// </summary>
        public WMMetaDataReader(string fileName)
        {
            int hr = NativeMethods.WMCreateEditor(out m_pEditor);
            if (m_pEditor != null)
            {
                hr = m_pEditor.Open(fileName);
                m_bOpen = (hr == (int)HResult.S_OK);
                if (m_bOpen)
                {
                    m_pHeader = (IWMHeaderInfo3)m_pEditor;
                }
                else
                    this.Dispose();
            }
        }

        /// <summary>
        /// Follows the same flow as the file constructor, but opens a sync reader on the stream.
        /// </summary>
        public WMMetaDataReader(IStream stream)
        {
            int hr = NativeMethods.WMCreateSyncReader(IntPtr.Zero, Rights.None, out m_pReader);
            if (m_pReader != null)
            {
                hr = m_pReader.OpenStream(stream);
                m_bOpen = (hr == (int)HResult.S_OK);
                if (m_bOpen)
                {
                    m_pHeader = (IWMHeaderInfo3)m_pReader;
                }
                else
                    this.Dispose();
            }

        }

        /// <summary>
        /// Passes false, so Close is skipped while the COM references are still released.
        /// </summary>
        ~WMMetaDataReader()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calling this twice is harmless because each branch nulls its field. Close runs only when
        /// the object was opened and disposing is true. A Close failure on the reader is swallowed
        /// so the release still happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_pEditor != null)
            {
                if (m_bOpen)
                {
                    if(disposing)
                        m_pEditor.Close();
                }
                m_bOpen = false;
                Marshal.FinalReleaseComObject(m_pEditor);
                m_pEditor = null;
            }

            if (m_pReader != null)
            {
                if (m_bOpen)
                {
                    if(disposing)
                    {
                        try{
                            m_pReader.Close();
                        }
                        catch{}
                    }
                }
                m_bOpen = false;
                Marshal.FinalReleaseComObject(m_pReader);
                m_pReader = null;                
            }
        }

        /// <summary>
        /// Returns false for stream-opened instances, which hold no editor; otherwise it returns
        /// true only on S_OK.
        /// </summary>
        public bool Flush()
        {
            if (m_pEditor != null)
                return (m_pEditor.Flush() == (int)HResult.S_OK);
            return false;
        }

        /// <summary>
        /// Reads at stream number 0, which addresses file-level attributes. The first call passes a
        /// null buffer so that len receives the size, then a buffer of that size is filled. Returns
        /// null if the first call fails or any exception is thrown. The length is a UInt16, so the
        /// size is capped at 65535 bytes.
        /// </summary>
        public byte[] GetBinaryFieldByName(string attrName)
        {
            if (m_pHeader == null)
                return null;

            try
            {
                UInt16 stream = 0;
                WMT_ATTR_DATATYPE type;
                byte[] data = null;
                UInt16 len = 0;
                int hr = m_pHeader.GetAttributeByName(ref stream, attrName, out type, data, ref len);
                if (hr == (int)HResult.S_OK)
                {

                    data = new byte[len];
                    m_pHeader.GetAttributeByName(ref stream, attrName, out type, data, ref len);
                }
                else
                {
                    Marshal.GetExceptionForHR(hr);
                }
                return data;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Skips a fixed 17-byte prefix and two UTF-16 strings, each ended by two zero bytes, then
        /// decodes the rest as an image. Example: 100 bytes with a 10-character first string and an
        /// empty second one put the image at 17 + 22 + 2 = 41, leaving 59 bytes.
        /// </summary>
        public Image GetImageBinaryFieldName(string attrName)
        {
            byte[] data = GetBinaryFieldByName(attrName);
            if (data != null) 
            {
                if (data.Length > 17)
                {
                    int startIndex = 17;

                    GetDescription(data, ref startIndex);
                    GetDescription(data, ref startIndex);

                    // Requires at least two bytes to remain. A missing terminator sets startIndex
                    // to Length − 1, which fails this test.
                    if (startIndex < (data.Length - 1))
                    {
                        // The stream is left open because Image.FromStream needs it for the
                        // image's lifetime.
                        Stream st = new MemoryStream(data, startIndex, data.Length - startIndex);
                        try
                        {
                            return Image.FromStream(st);
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same layout, but keeps the first string as mimeType and returns the trailing
        /// bytes undecoded. mimeType is empty whenever null is returned.
        /// </summary>
        public byte[] GetBinaryFieldName(string attrName, out string mimeType)
        {
            byte[] data = GetBinaryFieldByName(attrName);
            if (data != null)
            {
                if (data.Length > 17)
                {
                    int startIndex = 17;

                    mimeType = GetMimeType(data, ref startIndex);

                    GetDescription(data, ref startIndex);

                    if (startIndex < (data.Length - 1)) 
                    {
                        byte[] buf = new byte[data.Length - startIndex];
                        Array.Copy(data, startIndex, buf, 0, buf.Length);
                        return buf;
                    }

                }
            }
            mimeType = string.Empty;
            return null;
        }

        /// <summary>
        /// Steps two bytes at a time looking for a zero UTF-16 unit, returns the text before it and
        /// moves startIndex past it. Example: from 17, "image/png" takes 18 bytes, so the zero is
        /// found at 35 and startIndex becomes 37.
        /// </summary>
        private string GetMimeType(byte[] data, ref int startIndex)
        {
            int begin = startIndex;
            for (int i = startIndex; i < data.Length; i += 2)
            {
                if (BitConverter.ToInt16(data, i) == 0)
                {
                    startIndex = i + 2;
                    return System.Text.Encoding.Unicode.GetString(data, begin, i - begin);
                }
            }

            startIndex = (data.Length - 1);

            return string.Empty;
        }

        /// <summary>
        /// Uses the same scan as GetMimeType to step over a string without keeping it.
        /// </summary>
        private void GetDescription(byte[] data, ref  int startIndex)
        {
            for (int i = startIndex; i < data.Length; i += 2)
            {
                if (BitConverter.ToInt16(data, i) == 0)
                {
                    startIndex = i + 2;
                    return;
                }
            }

            startIndex = (data.Length - 1);
        }

        public string GetFieldByName(string attrName)
        {
            byte[] data = GetBinaryFieldByName(attrName);
            if (data == null)
                return string.Empty;

            return GetStrWMPropert(data, data.Length);
        }

        /// <summary>
        /// Stores the value as UTF-16LE with a two-byte zero terminator and no byte-order mark, and
        /// a null or empty value stores zero bytes. The length is a UInt16, so the stored bytes,
        /// terminator included, must stay at or below 65535 (32766 characters).
        /// </summary>
        public bool SetFieldByName(string attrName, string value)
        {
            if (m_pHeader == null)
                return false;

            try
            {
                UInt16 stream = 0;
                byte[] data = null;
                UInt16 len = 0;
                data = GetWMPropertValue(value);
                // The cast to ushort wraps instead of failing: 40000 characters encode to 80002
                // bytes, which is passed as 14466.
                len = (ushort)data.Length;

                int hr = m_pHeader.SetAttribute(stream, attrName, WMT_ATTR_DATATYPE.WMT_TYPE_STRING, data, len);
                return (hr == (int)HResult.S_OK);

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Stores an 8-byte QWORD in host byte order. With no header check, an instance whose open
        /// failed throws inside the try, so the method returns false.
        /// </summary>
        public bool SetFieldByName(string attrName, Int64 value)
        {
            try
            {
                UInt16 stream = 0;
                byte[] data = null;
                UInt16 len = 0;
                data = BitConverter.GetBytes(value);
                len = (ushort)data.Length;

                int hr = m_pHeader.SetAttribute(stream, attrName, WMT_ATTR_DATATYPE.WMT_TYPE_QWORD, data,len);
                return (hr == (int)HResult.S_OK);

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the terminator before encoding, so "abc" becomes 8 bytes.
        /// </summary>
        private byte[] GetWMPropertValue(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return System.Text.Encoding.Unicode.GetBytes(str + "\0");
            }
            else
            {
                return new byte[0];
            }
        }
        /// <summary>
        /// Decodes two-byte units starting at index 0 and stops before the last pair. The only
        /// difference between the branches is the minimum length: 4 bytes after FE FF or FF FE, and
        /// 2 otherwise. Example: 61 00 62 00 63 00 00 00 reads offsets 0, 2 and 4 and gives "abc".
        /// </summary>
        private string GetStrWMPropert(byte[] pData, int len)
        {
            string Value = string.Empty;
            if (0 == len)
            {
                Value = string.Empty;
            }
            else
            {
                if (System.Convert.ToInt16(pData[0]) == 0xfe)
                {
                    if (System.Convert.ToInt16(pData[1]) == 0xff)
                    {
                        Value = string.Empty;
                        if (4 <= len)
                        {
                            int i = 0;
                            for (; i < pData.Length - 2; i += 2)
                            {
                                Value += System.Convert.ToString(BitConverter.ToChar(pData, i));
                            }
                        }
                        return Value;
                    }
                }
                if ((System.Convert.ToInt16(pData[0]) == 0xff) && (System.Convert.ToInt16(pData[1]) == 0xfe))
                {
                    Value = string.Empty;
                    if (4 <= len)
                    {
                        int i = 0;
                        for (; i < pData.Length - 2; i += 2)
                        {
                            Value += System.Convert.ToString(BitConverter.ToChar(pData, i));
                        }
                    }
                }
                else
                {
                    Value = string.Empty;
                    if (len >= 0x2)
                    {
                        int i = 0;
                        for (; i < pData.Length - 2; i += 2)
                        {
                            Value += System.Convert.ToString(BitConverter.ToChar(pData, i));
                        }
                    }
                }
            }
            return Value;
        }
    }
}
