/*
 * Finds named entries in an archive held in a seekable stream, either to test for one or to copy
 * one into memory. Each call sets Position to 0 and scans from the first entry, so calls on one
 * stream must not overlap.
 */
using DORLAVIO.Zip;
using System;
using System.IO;
namespace ApkDecoder
{
    public class EW
    {
        private Stream stream;
        public EW(string I)
        {
            stream = new FileStream(I, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        public EW(Stream I)
        {
            stream = I;
        }
        /// <summary>
        /// Compares names ignoring case under the current culture. Any exception during the scan
        /// yields false.
        /// </summary>
        public bool I(string I)
        {
            bool found = false;
            try
            {
                stream.Position = 0L;
                XAN zip = new XAN(stream);
                ((WYM)zip).Z = false;
                IZM entry;
                while ((entry = zip.Z()) != null)
                {
                    if (I.Equals(entry.I, StringComparison.CurrentCultureIgnoreCase))
                    {
                        found = true;
                        zip.AB();
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }
            return found;
        }
        /// <summary>
        /// Returns null when no entry matches. Otherwise it returns a MemoryStream at position 0,
        /// filled in 2048-byte chunks until a read gives 0 or less. An exception during the copy
        /// keeps the bytes already written.
        /// </summary>
        public MemoryStream dk(string I)
        {
            MemoryStream result = null;
            stream.Position = 0L;
            XAN zip = new XAN(stream);
            ((WYM)zip).Z = false;
            IZM entry;
            while ((entry = zip.Z()) != null)
            {
                if (I.Equals(entry.I, StringComparison.CurrentCultureIgnoreCase))
                {
                    result = new MemoryStream();
                    try
                    {
                        byte[] buffer = new byte[2048];
                        long total = 0L;
                        while (true)
                        {
                            int read = ((Stream)zip).Read(buffer, 0, 2048);
                            if (read <= 0)
                            {
                                break;
                            }
                            total += read;
                            result.Write(buffer, 0, read);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        result.Position = 0L;
                        zip.AB();
                    }
                    break;
                }
            }
            stream.Position = 0L;
            return result;
        }
    }
}
