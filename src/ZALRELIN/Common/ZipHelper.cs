/*
 * Wraps SharpZipLib to build zip archives from one file, a list of files, a stream or a directory
 * tree, and to extract all entries, selected entries or one named entry to disk or to memory.
 * Compression opens a ZipOutputStream and adds entries either by streaming through a 1 KB buffer
 * or by reading each file whole so its size and CRC32 can be set before it is written, then calls
 * Finish and Close. Whole-archive extraction checks entry names with GetEntryPath or
 * IsRelativeEntryName and skips names that would land outside the target. Progress goes to an
 * optional ProgressChangedEventHandler, called with a null sender. An asynchronous extraction runs
 * as an AsyncTask over storage abstractions and weights each file copy by its share of the total
 * uncompressed size.
 */
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Checksum;

namespace ZALRELIN.Common
{
    public static class ZipHelper
    {
        /// <summary>
        /// Uses compression level 6 and no progress callback; the archive holds one entry named
        /// after the source file without its folders.
        /// </summary>
        public static void ZipFile(string FileToZip, string ZipedFile)
        {
            ZipFile(FileToZip, ZipedFile, 6, null);
        }

        /// <summary>
        /// Writes each listed file that exists as a flat entry named by its file name alone;
        /// missing paths are skipped without error. One Crc32 instance is shared by all files, and
        /// ZipFileInDir resets it per file.
        /// </summary>
        public static void ZipFileList(string[] fileList, string zipedFile) 
        {
            string destDir = Path.GetDirectoryName(zipedFile);
            // An empty directory name means a bare file name relative to the working directory, so
            // nothing needs creating.
            if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }
            Crc32 crc = new Crc32();
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipedFile));
            zipStream.SetLevel(6);
            foreach (string fil in fileList)
            {
                if (!File.Exists(fil))
                {
                    continue;
                }
                ZipFileInDir(fil, crc, zipStream);
            }
            // Finish writes the central directory; Close also closes the FileStream from
            // File.Create, because ZipOutputStream owns its base stream by default.
            zipStream.Finish();
            zipStream.Close();
        }

        /// <summary>
        /// Throws FileNotFoundException when the source is missing; an existing target file is
        /// overwritten by File.Create.
        /// </summary>
        public static void ZipFile(string FileToZip, string ZipedFile, int compressionLevel, System.ComponentModel.ProgressChangedEventHandler progressEvent)
        {
            if (!File.Exists(FileToZip))
            {
                throw new FileNotFoundException("The specified file " + FileToZip + " could not be found. Zipping aborderd");
            }

 
            FileStream StreamToZip = new FileStream(FileToZip, FileMode.Open, FileAccess.Read);
            FileStream ZipFile = File.Create(ZipedFile);

            ZipStream(StreamToZip, ZipFile, Path.GetFileName(FileToZip), compressionLevel, progressEvent);

            StreamToZip.Close();
            ZipFile.Close();
        }
        /// <summary>
        /// Compresses all of inStream as one entry named fileName into outStream, and closes
        /// outStream at the end through the zip stream.
        /// </summary>
        public static void ZipStream(Stream inStream, Stream outStream, string fileName, int compressionLevel, System.ComponentModel.ProgressChangedEventHandler progressEvent)
        {
            long maxValue = 0;
            // Length throws on non-seekable streams; maxValue then stays 0, and progress reports
            // raw byte counts instead of a percentage.
            try { maxValue = inStream.Length; } catch{}

            ZipOutputStream ZipStream = new ZipOutputStream(outStream);
            ZipEntry ZipEntry = new ZipEntry(fileName);
            ZipStream.PutNextEntry(ZipEntry);
            ZipStream.SetLevel(compressionLevel);

            byte[] Buffer = new byte[1024];
            long copiedbytes = 0;
            while (true)
            {
                int readCount = inStream.Read(Buffer, 0, Buffer.Length);
                if (readCount <= 0)
                {
                    break;
                }
                ZipStream.Write(Buffer, 0, readCount);
                copiedbytes += readCount;

                if (progressEvent != null)
                {
                    // Example: for a 4096-byte input, after the second 1024-byte block this gives
                    // 2048 / 4096 * 100 = 50; with an unknown length it reports 2048. An event
                    // fires after every block, so values can repeat.
                    int value = maxValue <= 0 ? (int)copiedbytes : (int)((double)copiedbytes / maxValue * 100.0);
                    System.ComponentModel.ProgressChangedEventArgs args = new System.ComponentModel.ProgressChangedEventArgs(value, null);
                    progressEvent(null, args);
                }
            }
            ZipStream.Finish();
            ZipStream.Close();
        }

        /// <summary>
        /// Entry paths are made relative to the parent of SourceDirectory, so the top folder's own
        /// name becomes the first path segment inside the archive.
        /// </summary>
        public static void ZipDirectory(string SourceDirectory, string ZipedFileName)
        {
            if (!Directory.Exists(SourceDirectory))
            {
                throw new DirectoryNotFoundException("The specified directory " + SourceDirectory + " could not be found. Zipping aborderd");
            }

            string destDir = Path.GetDirectoryName(ZipedFileName);
            if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            Crc32 crc = new Crc32();
            ZipOutputStream ZipStream = new ZipOutputStream(File.Create(ZipedFileName));
            ZipStream.SetLevel(6);

            char separator = Path.DirectorySeparatorChar;
            // Example on Windows: "C:/data/logs/" becomes "C:\data\logs", p finds the last
            // backslash, and parentPath is "C:\data\", so C:\data\logs\a.txt is stored as
            // "logs\a.txt". With no separator at all, p is -1 and parentPath is empty.
            SourceDirectory = SourceDirectory.Replace('/', separator).TrimEnd(separator);
            int p = SourceDirectory.LastIndexOf(separator);
            string parentPath = SourceDirectory.Substring(0, p + 1);

            ZipDirectoryInner(parentPath, SourceDirectory, crc, ZipStream);

            ZipStream.Finish();
            ZipStream.Close();
        }

        /// <summary>
        /// Walks the tree depth-first, adding files only, so an empty subfolder produces no entry.
        /// </summary>
        private static void ZipDirectoryInner(string parentPath, string sourceDirectory, Crc32 crc, ZipOutputStream zipStream)
        {
            DirectoryInfo dInfo = new DirectoryInfo(sourceDirectory);
            FileSystemInfo[] files = dInfo.GetFileSystemInfos();

            foreach (FileSystemInfo file in files)
            {
                string filePath = Path.Combine(sourceDirectory, file.Name);
                // Folders and files are told apart by probing the path on disk, not by the
                // FileSystemInfo type.
                if (Directory.Exists(filePath))
                {
                    ZipDirectoryInner(parentPath, filePath, crc, zipStream);
                }
                else
                {
                    ZipFileInDirInner(parentPath, filePath, crc, zipStream);
                }
            }
        }

        /// <summary>
        /// Reads the whole file into memory so its size and CRC32 are known before PutNextEntry.
        /// FileShare.ReadWrite lets it open files that other processes hold open for writing. Any
        /// exception is swallowed, so a file that cannot be read is left out and the caller's loop
        /// goes on.
        /// </summary>
        private static void ZipFileInDir(string fileName, Crc32 crc, ZipOutputStream ZipStream)
        {
            try
            {
                FileStream fStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                byte[] buffer = new byte[fStream.Length];
                fStream.Read(buffer, 0, buffer.Length);

                // The timestamp is the moment of zipping, not the file's modification time.
                ZipEntry entry = new ZipEntry(Path.GetFileName(fileName))
                {
                    DateTime = DateTime.Now,
                    Size = fStream.Length
                };

                fStream.Close();

                // Reset is needed because one Crc32 serves every file of the archive; without it
                // the checksum would run on across files.
                crc.Reset();
                crc.Update(buffer);
                entry.Crc = crc.Value;

                ZipStream.PutNextEntry(entry);
                ZipStream.Write(buffer, 0, buffer.Length);
            }
            catch { }
        }

        /// <summary>
        /// Works like ZipFileInDir, but opens the file without FileShare.ReadWrite, lets exceptions
        /// propagate, and names the entry by removing parentPath.
        /// </summary>
        private static void ZipFileInDirInner(string parentPath, string fileName, Crc32 crc, ZipOutputStream ZipStream)
        {
            FileStream fStream = File.OpenRead(fileName);
            byte[] buffer = new byte[fStream.Length];
            fStream.Read(buffer, 0, buffer.Length);

            // string.Replace removes each occurrence of parentPath, and with an empty parentPath
            // the full path becomes the entry name.
            ZipEntry entry = new ZipEntry(string.IsNullOrEmpty(parentPath) ? fileName : fileName.Replace(parentPath, string.Empty))
            {
                DateTime = DateTime.Now,
                Size = fStream.Length
            };

            fStream.Close();

            crc.Reset();
            crc.Update(buffer);
            entry.Crc = crc.Value;

            ZipStream.PutNextEntry(entry);
            ZipStream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Extracts into the folder holding the archive, taken from its full path, with no
        /// password.
        /// </summary>
        public static void UnZipFile(string SourceZipFile)
        {
            UnZipFile(SourceZipFile, Path.GetDirectoryName(Path.GetFullPath(SourceZipFile)), null, null);
        }

        public static void UnZipFile(string SourceZipFile, System.ComponentModel.ProgressChangedEventHandler progressEvent)
        {
            UnZipFile(SourceZipFile, Path.GetDirectoryName(Path.GetFullPath(SourceZipFile)), null, progressEvent);
        }

        /// <summary>
        /// Extracts only the entry whose full name matches innerFileName ignoring case, for example
        /// "docs/readme.txt", into UnZipPath and keeps its relative folders. Returns without action
        /// when any argument is null or empty, and stops at the first matching name.
        /// </summary>
        public static void UnZipInnerFile(string SourceZipFile, string innerFileName, string UnZipPath)
        {
            if (string.IsNullOrEmpty(SourceZipFile)
                || string.IsNullOrEmpty(innerFileName)
                || string.IsNullOrEmpty(UnZipPath))
            {
                return;
            }

            using (Stream StreamToUnzip = File.OpenRead(SourceZipFile))
            {
                ZipInputStream zipInputStream = new ZipInputStream(StreamToUnzip);
                ZipEntry theEntry;
                byte[] buffer = new byte[2048];
                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    // Compares the full entry name, folders included, unlike the byte-array
                    // overload, which compares only the file name.
                    if (!innerFileName.Equals(theEntry.Name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }
                    if (theEntry.IsFile)
                    {
                        string targetPath = GetEntryPath(UnZipPath, theEntry.Name);
                        if (targetPath == null)
                        {
                            // A matching name that resolves outside UnZipPath ends the search and
                            // nothing is written.
                            break;
                        }
                        string parentPath = Path.GetDirectoryName(targetPath);
                        string fileName = Path.GetFileName(theEntry.Name);
                        if (!Directory.Exists(parentPath))
                        {
                            Directory.CreateDirectory(parentPath);
                        }

                        if (!string.IsNullOrEmpty(fileName))
                        {
                            FileStream streamWriter = File.Create(targetPath);
                            while (true)
                            {
                                int count = zipInputStream.Read(buffer, 0, buffer.Length);
                                if (count <= 0)
                                {
                                    break;
                                }
                                streamWriter.Write(buffer, 0, count);
                            }
                            streamWriter.Close();
                        }
                        break;
                    }
                }
                zipInputStream.Close();
            }
        }

        /// <summary>
        /// Returns the decompressed bytes of the first file entry whose name without folders
        /// matches innerFileName ignoring case. Returns null for empty arguments or when no entry
        /// matches. A search for "readme.txt" therefore takes the first such file in any folder.
        /// </summary>
        public static byte[] UnZipInnerFile(string SourceZipFile, string innerFileName)
        {
            if (string.IsNullOrEmpty(SourceZipFile) || string.IsNullOrEmpty(innerFileName))
            {
                return null;
            }

            byte[] filedata = null;

            using (Stream StreamToUnzip = File.OpenRead(SourceZipFile))
            {
                ZipInputStream zipInputStream = new ZipInputStream(StreamToUnzip);
                ZipEntry theEntry;
                byte[] buffer = new byte[2048];
                while ((theEntry = zipInputStream.GetNextEntry()) != null)
                {
                    if (!innerFileName.Equals(Path.GetFileName(theEntry.Name), StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    if (theEntry.IsFile)
                    {
                        // 10000 is only the starting capacity; the MemoryStream grows as data is
                        // written.
                        using (MemoryStream mStream = new MemoryStream(10000))
                        {
                            while (true)
                            {
                                int count = zipInputStream.Read(buffer, 0, buffer.Length);
                                if (count <= 0)
                                {
                                    break;
                                }
                                mStream.Write(buffer, 0, count);
                            }
                            filedata = mStream.ToArray();
                            break;
                        }
                    }
                }
                zipInputStream.Close();
            }

            return filedata;
        }

        /// <summary>
        /// Returns UnZipStream's result; the using block disposes the archive stream even when
        /// extraction throws.
        /// </summary>
        public static bool UnZipFile(string SourceZipFile, string UnZipPath, string password, System.ComponentModel.ProgressChangedEventHandler progressEvent)
        {
            using (var inStream = File.OpenRead(SourceZipFile))
            {
                return UnZipStream(inStream, UnZipPath, password, progressEvent);
            }
        }

        /// <summary>
        /// Extracts every entry under UnZipPath and recreates its folders; returns false for a null
        /// stream or an empty path. The result reflects only the last file entry written: true when
        /// its byte count equals its stream length or, when that length is unknown, when any bytes
        /// were written. An archive with only folders or only rejected names yields false.
        /// </summary>
        public static bool UnZipStream(Stream inStream, string UnZipPath, string password, System.ComponentModel.ProgressChangedEventHandler progressEvent) 
        {
            if (inStream == null || string.IsNullOrEmpty(UnZipPath))
            {
                return false;
            }

            bool result = false;

            using (ZipFile zipFileStreamReader = new ZipFile(inStream))
            {
                // A null password reads unencrypted archives; ZipFile enumerates entries from the
                // central directory.
                zipFileStreamReader.Password = password;
         
                foreach (ZipEntry entry in zipFileStreamReader)
                {
                    // Names such as "../x" that resolve outside UnZipPath come back null and are
                    // skipped.
                    string entryPath = GetEntryPath(UnZipPath, entry.Name);
                    if (entryPath == null)
                    {
                        continue;
                    }

                    if (entry.IsDirectory)
                    {
                        DirectoryInfo di = new DirectoryInfo(entryPath);
                        if (!di.Exists)
                        {
                            di.Create();
                        }
                    }
                    else
                    {
                        FileInfo finfo = new FileInfo(entryPath);
                        // Parent folders are created here because an archive need not contain
                        // entries for its directories.
                        if (!finfo.Directory.Exists)
                        {
                            finfo.Directory.Create();
                        }

                        using (var zipStream = zipFileStreamReader.GetInputStream(entry)) 
                        using (var fileStream = finfo.Create())
                        {
                            long maxValue = 0;
                            // The entry stream may not support Length; maxValue 0 then turns off
                            // progress and changes the success test below.
                            try { maxValue = zipStream.Length; } catch (Exception) { }

                            byte[] buffer = new byte[8196];
                            int sourceBytes;
                            int lastpro = 0;
                            long value = 0;

                            while ((sourceBytes = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                value += sourceBytes;
                                fileStream.Write(buffer, 0, sourceBytes);

                                if (progressEvent == null || maxValue <= 0)
                                {
                                    continue;
                                }
                                // Example: with maxValue 100000, the first 8196-byte read gives 8.
                                // Events fire only when the whole percentage rises, so there are
                                // at most 100 per file, and lastpro starts again at 0 for each
                                // entry.
                                int pro = (int)((double)value / maxValue * 100.0);
                                if (pro <= lastpro)
                                {
                                    continue;
                                }
                                lastpro = pro;
                                System.ComponentModel.ProgressChangedEventArgs args = new System.ComponentModel.ProgressChangedEventArgs(lastpro, null);
                                progressEvent(null, args);
                            }

                            if (maxValue > 0)
                            {
                                result = value == maxValue;
                            }
                            else
                            {
                                result = value > 0;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Extracts file entries whose full names appear in files, compared ignoring case under the
        /// current culture. Each goes straight into unZipPath under its file name alone, without
        /// its folder part.
        /// </summary>
        public static void UnZipFiles(string sourceZipFile, string[] files, string unZipPath, string password, System.ComponentModel.ProgressChangedEventHandler progressEvent)
        {
            using (ZipFile zipFileStreamReader = new ZipFile(sourceZipFile))
            {
                zipFileStreamReader.Password = password;

                foreach (ZipEntry entry in zipFileStreamReader){
                    if (!entry.IsFile)
                    {
                        continue;
                    }

                    if (ContainsFileName(entry.Name, files))
                    {
                        using (Stream zipStream = zipFileStreamReader.GetInputStream(entry))
                        {
                            string fileName = Path.GetFileName(entry.Name);
                            StreamHelper.CopyTo(zipStream, Path.Combine(unZipPath, fileName), 81920);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves entryName against baseDir and returns the full path only if it lies inside
        /// baseDir or equals it; otherwise it returns null. Example: base "C:\out" with "a/b.txt"
        /// gives "C:\out\a\b.txt", while "../x.txt" resolves to "C:\x.txt" and gives null. The
        /// trailing separator in the StartsWith test keeps a sibling such as "C:\output" from
        /// counting as inside "C:\out". A rooted entry name replaces the base in Path.Combine and
        /// still has to pass the same test.
        /// </summary>
        private static string GetEntryPath(string baseDir, string entryName)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(baseDir).TrimEnd(separators);
            string fullPath = Path.GetFullPath(Path.Combine(basePath + Path.DirectorySeparatorChar, entryName));
            if (fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
                || string.Equals(fullPath.TrimEnd(separators), basePath, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath;
            }
            return null;
        }

        /// <summary>
        /// Accepts a non-empty, non-rooted name whose ".." segments never climb above its start.
        /// Example: "a/../b" gives depth 1, 0, 1 and passes; "../a" drops to -1 and fails. Empty
        /// segments and "." leave depth unchanged, and both slash kinds count as separators.
        /// </summary>
        private static bool IsRelativeEntryName(string name)
        {
            if (string.IsNullOrEmpty(name) || Path.IsPathRooted(name))
            {
                return false;
            }
            int depth = 0;
            foreach (string part in name.Split('/', '\\'))
            {
                if (part == "..")
                {
                    if (--depth < 0)
                    {
                        return false;
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    depth++;
                }
            }
            return true;
        }

        private static bool ContainsFileName(string fileName, string[] files)
        {
            return Array.Exists(files, name => string.Equals(name, fileName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Wraps the paths in FileSource and DirectoryStorage and returns the extraction task; its
        /// work happens in OnWork.
        /// </summary>
        public static ZALRELIN.Device.AsyncTask UnZipFileTask(string sourcePath, string destPath, string password)
        {
            return UnZipFileTask(new ZALRELIN.Device.FileSource(sourcePath), new ZALRELIN.Device.DirectoryStorage(destPath), password);
        }

        public static ZALRELIN.Device.AsyncTask UnZipFileTask(ZALRELIN.Device.IFileStreamSource source, ZALRELIN.Device.IDirectoryStorage storage, string password)
        {
            return new UnZipFileWorker(source, storage, password, null, null);
        }

        /// <summary>
        /// Holds the source, the destination storage and the password that OnWork uses.
        /// </summary>
        private class UnZipFileWorker : ZALRELIN.Device.AsyncTask
        {
            private ZALRELIN.Device.IFileStreamSource m_Source;
            private ZALRELIN.Device.IDirectoryStorage m_DestPath;
            private string m_Password;

            public UnZipFileWorker(ZALRELIN.Device.IFileStreamSource source, ZALRELIN.Device.IDirectoryStorage destPath, string password, 
                ZALRELIN.Device.SyncCompletedHandler completedHandle, object state)
            {
                m_Source = source;
                m_DestPath = destPath;
                m_Password = password;
            }

            /// <summary>
            /// Sums the entry sizes first, then extracts each entry with a relative name: folders
            /// through GetDirStorage, files through StreamHelper.CopyToAsync run by ExecuteTask.
            /// Each file's weight is its share of the total, for example 0.25 for a 30 KB entry in
            /// a 120 KB archive. Stops and returns false at the first copy that ExecuteTask reports
            /// as failed; otherwise returns true.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                bool result = true;
            
                // RandomAccess suits ZipFile, which seeks to the central directory and then to
                // each entry.
                using (Stream instream = m_Source.OpenRead(FileOptions.RandomAccess))
                using (ZipFile zipFileStreamReader = new ZipFile(instream))
                {
                    zipFileStreamReader.Password = m_Password;

                    double totalSize = 0;
                    foreach (ZipEntry entry in zipFileStreamReader)
                    {
                        // A positive entry size implies a positive total, so the weight division
                        // below only ever runs with a non-zero divisor.
                        totalSize += entry.Size;
                    }

                    foreach (ZipEntry entry in zipFileStreamReader)
                    {
                        if (!IsRelativeEntryName(entry.Name))
                        {
                            continue;
                        }

                        using (Stream entryInStream = zipFileStreamReader.GetInputStream(entry))
                        {
                            // The raw entry name serves as the relative path in storage;
                            // IsRelativeEntryName has already rejected rooted names and names that
                            // climb above the root.
                            string filePath = entry.Name;

                            if (entry.IsDirectory)
                            {
                                m_DestPath.GetDirStorage(filePath).Create();

                            }
                            else
                            {
                                using (Stream outstream = m_DestPath.GetFileStorage(filePath).Create(FileOptions.SequentialScan))
                                {
                                    // A zero-size file is created empty, and no copy task runs for
                                    // it.
                                    if (entry.Size > 0)
                                    {
                                        result = ExecuteTask(StreamHelper.CopyToAsync(entryInStream, outstream, 81920), string.Empty, 0, entry.Size / totalSize);
                                        if (!result)
                                        {
                                            // break leaves only the entry loop; the using blocks
                                            // still close the entry, output and archive streams.
                                            break;
                                        }
                                    }
                                }
                            }

                        }
                  
                    }
        
                }

                return result;
            }
        }
    }


}
