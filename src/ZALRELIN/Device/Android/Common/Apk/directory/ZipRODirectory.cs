/*
 * Gives read-only access to the entries of a zip archive held in a stream. Each lookup rewinds the
 * shared stream and walks the entries in order with a ZipInputStream that does not own the stream.
 * Names are compared case-insensitively. Every lookup is therefore a sequential scan, and no entry
 * index is kept between calls.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace ZALRELIN.Device.Android.Common.Apk.directory
{
    public class ZipRODirectory
    {
        private Stream baseStream;

        public ZipRODirectory(String zipFile)
        {
            // The whole archive is loaded into memory, giving a seekable stream.
            baseStream = new MemoryStream(File.ReadAllBytes(zipFile));
        }

        public ZipRODirectory(Stream zipStream)
        {
            // The stream must be seekable, since every lookup sets Position.
            baseStream = zipStream;
        }

        public Boolean ContainsFile(String path)
        {
            Boolean result = false;
            try
            {
                baseStream.Position = 0;
                ZipInputStream zipStream = new ZipInputStream(baseStream);
                zipStream.IsStreamOwner = false;
                ZipEntry entry;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    if (path.Equals(entry.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = true;
                        zipStream.CloseEntry();
                        break;
                    }
                }
            }
            catch
            {
                // Any read error reports the entry as absent.
                return false;
            }
            return result;
        }
        public MemoryStream GetFileInput(String path)
        {
            MemoryStream result = null;
            baseStream.Position = 0;
            ZipInputStream zipStream = new ZipInputStream(baseStream);
            zipStream.IsStreamOwner = false;
            ZipEntry entry;
            while ((entry = zipStream.GetNextEntry()) != null)
            {
                if (path.Equals(entry.Name, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Returns null when no entry matches. Otherwise it returns a MemoryStream,
                    // rewound to 0, holding the entry's bytes copied in 2048-byte chunks.
                    result = new MemoryStream();
                    try
                    {
                        Byte[] buffer = new Byte[2048];
                        Int64 count = 0;
                        while (true)
                        {
                            Int32 readCount = zipStream.Read(buffer, 0, 2048);
                            if (readCount <= 0)
                                break;
                            count += readCount;
                            result.Write(buffer, 0, readCount);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        result.Position = 0;
                        zipStream.CloseEntry();
                    }
                    break;
                }
            }
            // Rewinding leaves the shared stream ready for the next scan.
            baseStream.Position = 0;
            return result;
        }
    }
}
