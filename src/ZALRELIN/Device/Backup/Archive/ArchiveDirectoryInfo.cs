/*
 * Models folders and files inside a zip archive as lightweight views that find their entries by
 * name. A view does not store its children; each query asks the owning archive for its full entry
 * list and filters it. A directory's entry prefix is the zip entry name with its trailing '/'
 * (empty for the archive root), and its depth is the number of '/' characters in that prefix.
 * Child listing, child lookup and parent lookup all combine these two values with the
 * '/'-separated entry names. Changes such as create or delete go through the archive object.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Backup.Archive
{
    public class ArchiveDirectoryInfo : IArchiveFileSystemInfo
    {
        /// <summary>
        /// The archive that owns the entries; every lookup, create and delete on this view goes
        /// through it.
        /// </summary>
        protected ArchiveInfo archive;
        /// <summary>
        /// Directory entry name including its trailing '/', for example "a/b/", or empty for the
        /// root; children are found by a case-insensitive StartsWith on it.
        /// </summary>
        protected string entryPrefix;
        /// <summary>
        /// Count of '/' in entryPrefix, so "a/b/" gives 2 and the root gives 0; a direct child file
        /// has the same count and a child folder has one more.
        /// </summary>
        private int depth;

        /// <summary>
        /// Root form used by the archive itself: the name and creation time come from the file on
        /// disk, and the empty prefix with depth 0 makes the whole archive the listing root.
        /// </summary>
        internal ArchiveDirectoryInfo(string path)
        {
            FullName = path;
            Name = Path.GetFileName(path);
            Extension = Path.GetExtension(path);
            CreationTime = File.GetCreationTime(path);
            depth = 0;
            this.entryPrefix = string.Empty;
        }

        /// <summary>
        /// A null entry leaves names, prefix and depth unset.
        /// </summary>
        internal ArchiveDirectoryInfo(ArchiveInfo archive, ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            this.archive = archive;
            if (entry != null)
            {
                // The trailing '/' of the directory entry is dropped so that Name and Extension
                // come from the last segment: "a/b/" gives FullName "a/b" and Name "b".
                this.FullName = entry.Name.TrimEnd('/');
                this.Name = Path.GetFileName(FullName);
                this.Extension = Path.GetExtension(FullName);
                this.CreationTime = entry.DateTime;
                this.entryPrefix = entry.Name;
                this.depth = GetDepth(entry.Name);
            }
        }

        /// <summary>
        /// Unlike the entry form, CreationTime is not set here, and fullName is expected to end in
        /// '/' so the prefix and depth match entry names.
        /// </summary>
        internal ArchiveDirectoryInfo(ArchiveInfo archive, string fullName)
        {
            this.archive = archive;
            if (fullName != null)
            {
                FullName = fullName.TrimEnd('/');
                this.Name = Path.GetFileName(FullName);
                this.Extension = Path.GetExtension(FullName);
                this.entryPrefix = fullName;
                this.depth = GetDepth(fullName);
            }
        }

        /// <summary>
        /// Counts '/' only, so backslashes or other separators in a name do not change the depth.
        /// </summary>
        private int GetDepth(string fullName)
        {
            int depth = 0;
            foreach (char ch in fullName)
            {
                if (ch == '/')
                {
                    depth++;
                }
            }
            return depth;
        }

        /// <summary>
        /// Directory entry names end in '/', so one is taken off the count before comparing. For
        /// this = "a/" (depth 1), "a/b/" gives 2 - 1 = 1 and is listed with TopDirectoryOnly, while
        /// "a/b/c/" gives 2 and is listed only when searching recursively. The folder itself, "a/",
        /// gives 0 and is never listed.
        /// </summary>
        public ArchiveDirectoryInfo[] GetDirectories(SearchOption searchOption)
        {
            var list = new System.Collections.Generic.List<ArchiveDirectoryInfo>();
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in archive.GetEntries())
            {
                if (!entry.IsFile)
                {
                    int depth = GetDepth(entry.Name) - 1;
                    if (searchOption == System.IO.SearchOption.TopDirectoryOnly)
                    {
                        if (depth == this.depth
                            && entry.Name.StartsWith(this.entryPrefix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveDirectoryInfo(archive, entry));
                        }
                    }
                    else
                    {
                        if (depth >= this.depth
                            && entry.Name.StartsWith(this.entryPrefix, StringComparison.CurrentCultureIgnoreCase))
                        {
                            list.Add(new ArchiveDirectoryInfo(archive, entry));
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public ArchiveFileInfo[] GetFiles(SearchOption searchOption)
        {
            var list = new System.Collections.Generic.List<ArchiveFileInfo>();
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in archive.GetEntries())
            {
                if (entry.IsFile)
                {
                    // File names have no trailing '/', so no adjustment is made: for this = "a/"
                    // (depth 1), "a/x.txt" has depth 1 and is a direct child, and "a/b/x.txt" has
                    // depth 2.
                    int depth = GetDepth(entry.Name);
                    if (searchOption == System.IO.SearchOption.TopDirectoryOnly)
                    {
                        if (depth == this.depth)
                        {
                            if (entry.Name.StartsWith(this.entryPrefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                list.Add(new ArchiveFileInfo(archive, entry));
                            }
                        }
                    }
                    else
                    {
                        if (depth >= this.depth)
                        {
                            if (entry.Name.StartsWith(this.entryPrefix, StringComparison.CurrentCultureIgnoreCase))
                            {
                                list.Add(new ArchiveFileInfo(archive, entry));
                            }
                        }
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// No check is made that the entry exists; the name is only the prefix joined to fileName,
        /// so fileName must be relative and use '/'.
        /// </summary>
        public ArchiveFileInfo GetFileInfo(string fileName)
        {
            return new ArchiveFileInfo(archive, this.entryPrefix + fileName);
        }

        public ArchiveDirectoryInfo GetDirectoryInfo(string directoryName)
        {
            // The trailing '/' gives the new view the prefix and depth of a real directory entry.
            return new ArchiveDirectoryInfo(archive, this.entryPrefix + directoryName + "/");
        }

        /// <summary>
        /// Passes the prefix with its trailing '/', so this deletes the directory entry by name;
        /// file entries beneath it are not removed here.
        /// </summary>
        public virtual void Delete()
        {
            archive.Delete(this.entryPrefix);
        }

        public virtual void Create()
        {
            // Exists only finds an explicit directory entry, so a folder implied by file names
            // alone can still be created.
            if (Exists)
            {
                throw new MobileIOException(string.Format("Directory({0}) already exists", FullName));
            }
            archive.CreateDirectory(FullName);
        }

        public ArchiveDirectoryInfo Parent
        {
            get
            {
                var path = FullName;
                // The length check keeps a short path such as a drive root with its trailing
                // separator.
                if (path.Length > 3)
                {
                    if (path.EndsWith("/"))
                    {
                        path = path.Substring(0, path.Length - 1);
                    }
                }
                // A null result means there is no parent, for example on a root path. A
                // single-segment name gives an empty string, which stands for the archive root.
                var parentPath = Path.GetDirectoryName(path);
                if (parentPath == null)
                    return null;
                parentPath = parentPath.Replace(Path.DirectorySeparatorChar, '/');
                return new ArchiveDirectoryInfo(archive, parentPath.Length == 0 ? parentPath : parentPath + "/");
            }
        }

        /// <summary>
        /// Matches only explicit directory entries, which end in '/', compared case-insensitively
        /// with FullName plus '/'.
        /// </summary>
        public virtual bool Exists
        {
            get
            {
                string path = FullName + "/";
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in archive.GetEntries())
                {
                    if (!entry.IsFile)
                    {
                        if (string.Equals(entry.Name, path, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public string Extension { get; private set; }

        public DateTime CreationTime { get; set; }

        public int Depth
        {
            get { return this.depth; }
        }

        internal string EntryName
        {
            get { return this.entryPrefix; }
        }
    }

    /// <summary>
    /// Read-only view of one file entry, with depth equal to the '/' count of its full entry name.
    /// </summary>
    public class ArchiveFileInfo : IArchiveFileSystemInfo
    {
        private ArchiveInfo archive;
        private int depth;

        internal ArchiveFileInfo(ArchiveInfo archive, ICSharpCode.SharpZipLib.Zip.ZipEntry entry)
        {
            this.archive = archive;
            FullName = entry.Name;
            Name = Path.GetFileName(entry.Name);
            Extension = Path.GetExtension(entry.Name);
            CreationTime = entry.DateTime;
            Length = entry.Size;
            depth = GetDepth(FullName);
        }

        /// <summary>
        /// Used for names that may not exist yet: CreationTime comes from the archive, and a
        /// missing entry gives Length -1 so callers can tell it apart from an empty file.
        /// </summary>
        internal ArchiveFileInfo(ArchiveInfo archive, string fullName)
        {
            this.archive = archive;
            FullName = fullName;
            Name = Path.GetFileName(fullName);
            Extension = Path.GetExtension(fullName);
            CreationTime = archive.CreationTime;
            depth = GetDepth(FullName);
            var entry = archive.FindEntry(fullName);
            if (entry != null)
            {
                Length = entry.Size;
            }
            else
            {
                Length = -1;
            }
        }

        private int GetDepth(string fullName)
        {
            int depth = 0;
            foreach (char ch in fullName)
            {
                if (ch == '/')
                {
                    depth++;
                }
            }
            return depth;
        }

        public void Delete()
        {
            archive.Delete(FullName);
        }

        public System.IO.Stream OpenRead()
        {
            return this.archive.OpenRead(FullName);
        }

        /// <summary>
        /// Both Create overloads refuse an existing entry name; new data only enters the archive
        /// when the archive is flushed.
        /// </summary>
        public Stream Create()
        {
            if (Exists)
            {
                throw new MobileIOException(string.Format("File({0}) already exists", FullName));
            }
            return archive.Create(FullName);
        }

        public void Create(Stream stream)
        {
            if (Exists)
            {
                throw new MobileIOException(string.Format("File({0}) already exists", FullName));
            }
            archive.Create(stream, FullName);
        }

        /// <summary>
        /// Path.GetDirectoryName may return a name that uses the platform separator; the Directory
        /// property converts it back to '/'.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                return Path.GetDirectoryName(FullName);
            }
        }

        public ArchiveDirectoryInfo Directory
        {
            get
            {
                var path = this.DirectoryName;
                if (path == null)
                    return null;
                // The separator is turned into '/' and a trailing '/' is added, so this
                // directory's depth and prefix match the zip entry names.
                path = path.Replace(Path.DirectorySeparatorChar, '/');
                return new ArchiveDirectoryInfo(archive, path.Length == 0 ? path : path + "/");
            }
        }

        /// <summary>
        /// Searches only file entries, compares the exact FullName case-insensitively and returns
        /// on the first match.
        /// </summary>
        public virtual bool Exists
        {
            get
            {
                string path = FullName;
                foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in archive.GetEntries())
                {
                    if (entry.IsFile)
                    {
                        if (string.Equals(entry.Name, path, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public string Name { get; private set; }

        public string FullName { get; private set; }

        public string Extension { get; private set; }

        public DateTime CreationTime { get; set; }

        public long Length { get; private set; }

        public int Depth
        {
            get { return this.depth; }
        }
    }
}
