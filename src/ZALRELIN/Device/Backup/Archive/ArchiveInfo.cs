/*
 * Opens a zip archive stored in one or more segment files and acts as the root directory of its
 * entry views. The ZipFile is opened lazily by EnsureOpenZip, and any write starts an update
 * session. Flush commits that session and closes the file, so the next access opens it again and
 * reads from disk. Directory and file views call GetEntries, FindEntry, Create and Delete here,
 * and so does the inherited listing code because the archive field points to this object.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using MobileSync;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveInfo : ArchiveDirectoryInfo, IDisposable
    {
        /// <summary>
        /// Defaults: compression level 5 means deflated entries, and a segment size of -1 is handed
        /// unchanged to SegmentedZipStream.
        /// </summary>
        const int defaultCompressLevel = 5;
        const long defaultSegmentSize = -1;
        FileAccess access;
        string password;
        int compressLevel;
        ZipFile zipFile;
        long segmentSize;

        public ArchiveInfo(string path, FileAccess access)
            : this(path, access, string.Empty, defaultCompressLevel, defaultSegmentSize)
        { }

        public ArchiveInfo(string path, FileAccess access, string password)
            : this(path, access, password, defaultCompressLevel, defaultSegmentSize)
        { }

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel)
            : this(path, access, password, compresslevel, defaultSegmentSize)
        { }

        /// <summary>
        /// Lock taken by Flush and exposed through SyncRoot; the other members here do not take it.
        /// </summary>
        object syncRoot = new object();

        public ArchiveInfo(string path, FileAccess access, string password, int compresslevel, long segmentSize)
            : base(path)
        {
            // Makes the inherited directory members query this archive, with the empty prefix and
            // depth 0 set by the base constructor.
            this.archive = this;
            this.access = access;
            this.password = password;
            this.compressLevel = compresslevel;
            this.segmentSize = segmentSize;
        }

        /// <summary>
        /// The finalizer passes false, so it does not flush; changes that were never flushed or
        /// disposed are not committed.
        /// </summary>
        ~ArchiveInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Flush();
            }
        }

        /// <summary>
        /// Opens the zip for writing and starts an update; with write access and OpenOrCreate this
        /// creates the archive on disk if it is missing.
        /// </summary>
        public override void Create()
        {
            EnsureOpenZip(true);
        }

        /// <summary>
        /// Flushes first so the open stream is released, then deletes every segment file that
        /// SegmentedZipStream finds for this path.
        /// </summary>
        public override void Delete()
        {
            Flush();
            var files = SegmentedZipStream.FindSegmentFiles(new FileInfo(this.FullName));
            foreach (FileInfo file in files)
            {
                file.Delete();
            }
        }

        public void Flush()
        {
            var cacheZip = zipFile;
            if (cacheZip != null)
            {
                // TryEnter does not wait: if another thread holds SyncRoot, Flush returns at once
                // and leaves the zip open with its update pending.
                if (System.Threading.Monitor.TryEnter(SyncRoot))
                {
                    try
                    {
                        // Cleared before committing, so even when commit or close throws, the next
                        // access reopens the archive instead of using this instance.
                        zipFile = null;
                        if (cacheZip.IsUpdating)
                        {
                            cacheZip.CommitUpdate();
                        }
                        cacheZip.Close();
                    }
                    catch (Exception ex)
                    {
                        // Commit and close errors are logged and rethrown, so a caller can tell
                        // from Flush whether data was written.
                        ZALRELIN.Common.Loger.Write("ArchiveDevice, ArchiveInfo.Flush", ex);
                        throw;
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(SyncRoot);
                    }
                }
            }
        }

        private void EnsureOpenZip(bool write)
        {
            if (zipFile == null)
            {
                FileShare share = FileShare.Read;
                FileMode openmode = FileMode.OpenOrCreate;
                // Without write access the archive must already exist, and other writers are
                // allowed to share it; with write access only readers may share it.
                if ((access & FileAccess.Write) != FileAccess.Write)
                {
                    share = FileShare.ReadWrite;
                    openmode = FileMode.Open;
                }
                Stream stream = new SegmentedZipStream(FullName, openmode, access, share, segmentSize);
                zipFile = new ZipFile(stream);
                zipFile.Password = password;
            }
            // BeginUpdate only runs when no update is active, so several writes before a Flush
            // form one session.
            if (write)
            {
                if (!zipFile.IsUpdating)
                {
                    zipFile.BeginUpdate();
                }
            }
        }

        /// <summary>
        /// Copies the entries into an array so callers can loop over them without holding the zip's
        /// enumerator.
        /// </summary>
        internal ZipEntry[] GetEntries()
        {
            EnsureOpenZip(false);
            var zipEntries = new List<ZipEntry>();
            foreach (ZipEntry entry in zipFile)
            {
                zipEntries.Add(entry);
            }
            return zipEntries.ToArray();
        }

        internal ZipEntry FindEntry(string path)
        {
            EnsureOpenZip(false);
            return zipFile.GetEntry(path);
        }

        public void Delete(string entryName)
        {
            EnsureOpenZip(true);
            zipFile.Delete(entryName);
        }

        /// <summary>
        /// First checks that the archive file exists on disk, then looks up the entry ignoring
        /// case; either failure throws MobileFileNotFoundException naming the archive path, not the
        /// entry.
        /// </summary>
        public Stream OpenRead(string entryName)
        {
            if (!this.Exists)
            {
                throw new MobileFileNotFoundException(this.FullName);
            }

            EnsureOpenZip(false);
            var index = zipFile.FindEntry(entryName, true);
            if (index >= 0)
            {
                // The stream is wrapped together with the entry's uncompressed size.
                return new ZipEntryStream(zipFile.GetInputStream(index), zipFile[index].Size);
            }
            throw new MobileFileNotFoundException(this.FullName);
        }

        public Stream Create(string entryName)
        {
            EnsureOpenZip(true);
            return zipFile.AddStream(entryName, EntryCompression);
        }

        public void Create(Stream sourceStream, string entryName)
        {
            EnsureOpenZip(true);
            zipFile.Add(sourceStream, entryName, EntryCompression);
        }

        internal void CreateDirectory(string entryName)
        {
            EnsureOpenZip(true);
            zipFile.AddDirectory(entryName);
        }

        /// <summary>
        /// The path is relative to the archive root and uses '/'. A folder that has no explicit
        /// directory entry fails Exists, so both lookups then return an empty array.
        /// </summary>
        public ArchiveDirectoryInfo[] GetDirectories(string path, SearchOption searchOption)
        {
            ArchiveDirectoryInfo dir = GetDirectoryInfo(path);
            if (dir.Exists)
            {
                return dir.GetDirectories(searchOption);
            }
            return new ArchiveDirectoryInfo[0];
        }

        public ArchiveFileInfo[] GetFiles(string path, SearchOption searchOption)
        {
            ArchiveDirectoryInfo dir = GetDirectoryInfo(path);
            if (dir.Exists)
            {
                return dir.GetFiles(searchOption);
            }
            return new ArchiveFileInfo[0];
        }

        /// <summary>
        /// SharpZipLib deflates what it adds at one fixed level, so the archive's level decides
        /// only between no compression (level 0: the entries are stored) and deflating.
        /// </summary>
        private CompressionMethod EntryCompression
        {
            get { return this.compressLevel == 0 ? CompressionMethod.Stored : CompressionMethod.Deflated; }
        }

        public string Password
        {
            get { return this.password; }
        }

        /// <summary>
        /// Checks the archive file on disk rather than an entry, and an empty path is false.
        /// </summary>
        public override bool Exists
        {
            get
            {
                return !string.IsNullOrEmpty(this.FullName) && File.Exists(this.FullName);
            }
        }

        /// <summary>
        /// True only after a write has opened an update session and before Flush clears it.
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return zipFile != null && zipFile.IsUpdating;
            }
        }

        public object SyncRoot
        {
            get
            {
                return syncRoot;
            }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return File.GetLastWriteTime(FullName);
            }
        }
    }
}
