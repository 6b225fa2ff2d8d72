/*
 * Presents a run of files as one seekable stream, such as a split archive whose first part is the
 * base path (a.zip) and whose later parts take numbered extensions built from the first extension
 * letter (a.z001, a.z002). The constructor settles the part size, either from the caller or from
 * the drive's file system, and then registers the parts already on disk. In the open modes, when
 * numbered parts exist, the first part's length replaces that size. Read and Write map the shared
 * logical position onto a part index and an offset inside that part, moving to the next part when
 * one fills. Each part opens lazily, using the mode, access and share kept on the outer stream.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace MobileSync
{
    /// <summary>
    /// 分卷文件流
    /// </summary>
    class SegmentedZipStream : Stream, IZipSegmentStream
    {
        //分卷流中每个单独的流文件
        class SegmentFile
        {
            /// <summary>
            /// Only stores the owner and path; no file is touched until BaseStream is first read.
            /// </summary>
            public SegmentFile(SegmentedZipStream owner, string filePath)
            {
                this.owner = owner;
                this.filePath = filePath;
            }
            private SegmentedZipStream owner;
            private string filePath;
            private Stream stream;

            /// <summary>
            /// Clears the field before disposing, so a second Close, or a Flush after Close, finds
            /// null and does nothing.
            /// </summary>
            public void Close()
            {
                Stream currentStream = this.stream;
                if (currentStream == null)
                    return;

                this.stream = null;
                currentStream.Dispose();
            }

            /// <summary>
            /// Unopened parts are skipped, and streams that cannot write are not flushed.
            /// </summary>
            public void Flush()
            {
                if (this.stream == null)
                    return;

                if (this.stream.CanWrite)
                {
                    this.stream.Flush();
                }
            }

            public Stream BaseStream
            {//分卷文件流对象
                get
                {
                    // Opens with the owner's current fileMode, so the Truncate-to-Create switch
                    // made in InitSegments applies to every part opened later; under Create, each
                    // newly reached part file is created or emptied.
                    if (this.stream == null)
                    {
                        this.stream = new FileStream(
                            this.filePath,
                            this.owner.fileMode,
                            this.owner.fileAccess,
                            this.owner.fileShare);
                    }
                    return this.stream;
                }
            }
            public string FilePath {//流文件路径
                get { return this.filePath; }
            }
        }

        private string filePath;//分卷文件路径
        /// <summary>
        /// Zero or less means unsegmented, since every split computation checks segmentSize &gt; 0;
        /// a negative constructor value asks InitSegmentSize to choose one.
        /// </summary>
        private long segmentSize;//每个分卷文件最大尺寸
        /// <summary>
        /// Index 0 is the base-path file; later entries are parts found on disk in ascending number
        /// order, or parts named after their index by GetSegment.
        /// </summary>
        private List<SegmentFile> segments;//分卷文件流列表
        /// <summary>
        /// InitSegments can change this from Truncate to Create before any part is opened.
        /// </summary>
        private FileMode fileMode;//文件打开模式
        private FileAccess fileAccess;//文件访问模式
        private FileShare fileShare;//文件共享模式
        private string extension;//分卷文件后缀
        /// <summary>
        /// First letter of the extension, or 'z' when there is none; part extensions are this
        /// letter followed by a number.
        /// </summary>
        private char segmentPrefix;//分卷文件后缀起始字符
        /// <summary>
        /// Logical position across all parts; each part's own Position is brought in line with it
        /// before every Read or Write.
        /// </summary>
        private long position;//当前读取流位置
        /// <summary>
        /// Summed from the files found on open, raised by Write past the end, or set directly by
        /// SetLength.
        /// </summary>
        private long length;//分卷流总大小

        public SegmentedZipStream(string filePath,
            FileMode mode,
            FileAccess access,
            FileShare share,
            long segmentSize)
        {
            this.filePath = filePath;
            this.fileMode = mode;
            this.fileAccess = access;
            this.fileShare = share;
            this.segmentSize = segmentSize;
            this.segments = new List<SegmentFile>();

            // InitSegmentSize must run first, so that InitSegments can overwrite segmentSize with
            // the first part's length when it opens an existing split set.
            this.InitSegmentSize();
            this.InitSegments();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (SegmentFile segment in this.segments)
                {
                    segment.Close();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Flushes every opened, writable part, not only the one at the current position.
        /// </summary>
        public override void Flush()
        {
            foreach (SegmentFile segment in this.segments)
            {
                segment.Flush();
            }
        }

        /// <summary>
        /// Derives the prefix the same way InitSegments does. The pattern also matches the base
        /// file itself (a.zip fits a.z??), and InitSegments relies on that to find part 0.
        /// </summary>
        public static FileInfo[] FindSegmentFiles(FileInfo file)
        {
            DirectoryInfo directory = file.Directory;
            string fileExtension =
                file.Extension.TrimStart(new char[] { '.' });

            char prefix = 'z';
            if (fileExtension.Length > 0)
                prefix = fileExtension[0];

            // Builds a pattern from the base name, the first extension letter and one '?' per
            // remaining letter, so "a.zip" searches "a.z??" and finds a.z001 but not a.z1000. With
            // an empty extension, no '?' is added.
            string searchPattern =
                 Path.ChangeExtension(file.Name, null) + "." + prefix + new string('?', Math.Max(0, fileExtension.Length - 1));
            return directory.GetFiles(searchPattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Deletes the path of each registered part, including the base file at index 0;
        /// File.Delete does not throw for a path that does not exist, so parts registered but never
        /// written raise no error.
        /// </summary>
        public void DeleteSegments()
        {
            foreach (SegmentFile segment in this.segments)
            {
                File.Delete(segment.FilePath);
            }
        }

        /// <summary>
        /// 分卷文件尺寸初始化（single volume files是否有尺寸限制）
        /// </summary>
        private void InitSegmentSize()
        {
            // A caller-given size of zero or more is kept; only a negative value triggers
            // detection.
            if (this.segmentSize >= 0)
                return;

            // Used when the drive lookup throws, so a failed lookup selects the NTFS case below.
            string driveFormat = "NTFS";
            try
            {
                FileInfo fileInfo = new FileInfo(this.filePath);
                DirectoryInfo root = fileInfo.Directory.Root;
                DriveInfo drive = new DriveInfo(root.Name);
                driveFormat = drive.DriveFormat;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Get Disk format failed\r\n" + ex.Message);
            }

            switch (driveFormat.ToUpper())
            {
                case "FAT":
                    {
                        this.segmentSize = int.MaxValue;
                    }
                    break;
                case "FAT16":
                    {
                        // The cast to long keeps the product in 64 bits: 4 * 1024 * 1024 * 1024 -
                        // 1 = 4294967295, which does not fit in an int.
                        this.segmentSize = (long)4 * 1024 * 1024 * 1024 - 1;
                    }
                    break;
                case "FAT12":
                    {
                        // long.MaxValue - int.MaxValue = 9223372034707292160, so position /
                        // segmentSize stays 0 for any position below that.
                        this.segmentSize = long.MaxValue - int.MaxValue;
                    }
                    break;
                case "NTFS":
                    {
                        this.segmentSize = int.MaxValue;
                    }
                    break;
                case "EXFAT":
                    {
                        this.segmentSize = long.MaxValue - int.MaxValue;
                    }
                    break;
                case "HPFS"://高性能文件系统
                default:
                    {
                        // Only a value equal to FileAccess.Read gets the unlimited size; ReadWrite
                        // is not equal to Read and gets int.MaxValue.
                        if (this.fileAccess == FileAccess.Read)
                        {
                            this.segmentSize = long.MaxValue;
                        }
                        else
                        {
                            this.segmentSize = int.MaxValue;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 初始化分卷流
        /// </summary>
        private void InitSegments()
        {
            FileInfo fileInfo = new FileInfo(this.filePath);
            DirectoryInfo directory = fileInfo.Directory;
            FileInfo[] segmentFiles = null;
            // When the directory is missing, Open still searches it, while every other mode
            // creates the directory and starts with no existing parts.
            if (!fileInfo.Directory.Exists)
            {
                if (this.fileMode == FileMode.Open)
                {
                    segmentFiles = FindSegmentFiles(fileInfo);
                }
                else
                {
                    directory.Create();
                    segmentFiles = new FileInfo[] { };
                }
            }
            else
            {
                segmentFiles = FindSegmentFiles(fileInfo);
            }

            this.extension =
                fileInfo.Extension.TrimStart(new char[] { '.' });

            this.segmentPrefix = 'z';
            if (this.extension.Length > 0)
                this.segmentPrefix = this.extension[0];

            FileMode mode = this.fileMode;
            switch (mode)
            {
                // Deletes the base file and every matched part, so the new set starts empty.
                case FileMode.Create:
                case FileMode.Truncate:
                    {//单卷文件存储
                        foreach (FileInfo segmentFile in segmentFiles)
                            segmentFile.Delete();
                        // FileMode.Truncate fails on a file that does not exist, and the files
                        // were just deleted; Create lets the lazy opens make them again.
                        if (mode == FileMode.Truncate)
                            this.fileMode = FileMode.Create;
                    }
                    break;
                case FileMode.CreateNew:
                    {
                        // Any match, including the base file itself, counts as an existing set.
                        if (segmentFiles.Length > 0)
                            throw new ZALRELIN.Device.MobileIOException(string.Format("已存在分卷文件{0}", segmentFiles[0]));
                    }
                    break;
                case FileMode.Append:
                    {
                        throw new ArgumentException(null, "分卷文件不支持Append模式(极不安全的实现方式)");
                    }
                case FileMode.Open:
                case FileMode.OpenOrCreate:
                    {
                        // Keyed by part number, so parts are added in numeric order whatever order
                        // GetFiles returns; SortedList.Add throws if two extensions parse to the
                        // same number.
                        SortedList<int, FileInfo> sortedFiles = new SortedList<int, FileInfo>();

                        foreach (FileInfo segmentFile in segmentFiles)
                        {
                            string fileExtension = segmentFile.Extension.TrimStart(new char[] { '.' });

                            // The file whose extension equals the base extension, ignoring case,
                            // becomes part 0, and its size starts the total length.
                            if (string.Equals(fileExtension, this.extension, StringComparison.InvariantCultureIgnoreCase))
                            {//原始未拆分前的文件
                                this.GetFirstSegment();
                                this.length += segmentFile.Length;
                            }

                            // Strips leading prefix letters in either case and parses the rest:
                            // z001 gives 1, while zip gives "ip" and is skipped.
                            string numberText = fileExtension.TrimStart(new char[] { Char.ToUpper(this.segmentPrefix), Char.ToLower(this.segmentPrefix) });
                            int number;
                            if (int.TryParse(numberText, out number))
                            {
                                sortedFiles.Add(number, segmentFile);
                            }
                        }

                        if (sortedFiles.Count > 0)
                        {
                            // Numbered parts are kept only when the base file was found; without
                            // it they are ignored, and segmentSize stays as InitSegmentSize set
                            // it.
                            if (this.segments.Count > 0)
                            {
                                // Opens part 0 to read its length. Example: a.zip of 100 bytes
                                // with a.z001 of 100 and a.z002 of 40 gives segmentSize 100,
                                // length 240 and three segments. An empty first part gives
                                // segmentSize 0, and the stream then acts unsegmented.
                                this.segmentSize = this.segments[0].BaseStream.Length;
                                foreach (KeyValuePair<int, FileInfo> pair in sortedFiles)
                                {
                                    // List order, not the parsed number, sets a part's index, so
                                    // z001 and z003 with no z002 become indexes 1 and 2.
                                    SegmentFile segment = new SegmentFile(this, pair.Value.FullName);
                                    this.segments.Add(segment);
                                    this.length += pair.Value.Length;
                                }
                            }
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Registers the base path as part 0 on first need; later calls return that same entry.
        /// </summary>
        private SegmentFile GetFirstSegment()
        {
            if (this.segments.Count <= 0)
            {
                SegmentFile segment =
                    new SegmentFile(this, this.filePath);
                this.segments.Add(segment);
                return segment;
            }
            else
                return this.segments[0];
        }

        /// <summary>
        /// Grows the list up to index, naming each new part from the base path: with a.zip, index 1
        /// gives a.z001 and index 1000 gives a.z1000, since 000 is only a minimum width. For any
        /// index above 0, an entry must already exist, because the last entry is read before
        /// growing.
        /// </summary>
        private SegmentFile GetSegment(int index)
        {
            if (index == 0)
                return this.GetFirstSegment();

            int count = this.segments.Count;
            if (index >= count)
            {
                SegmentFile lastSegment = this.segments[count - 1];
                // The part being left is flushed before new entries are added, pushing its
                // buffered data to its file.
                lastSegment.Flush();

                // Every index between the last entry and the target is registered, but no file
                // opens until BaseStream is used.
                for (int c = count; c <= index; c++)
                {
                    string segmentPath = Path.ChangeExtension(this.filePath, string.Format(this.segmentPrefix + "{0:000}", c));
                    SegmentFile segment = new SegmentFile(this, segmentPath);
                    this.segments.Add(segment);
                }
            }

            return this.segments[index];
        }

        /// <summary>
        /// 根据当前读取流位置找到当前所在那个分卷文件流，并将segmentPosition返回当前文件流的实际文件位置
        /// </summary>
        /// <param name="segmentPosition"></param>
        /// <returns></returns>
        private SegmentFile GetCurrentSegment(out long segmentPosition)
        {
            // Example: with segmentSize 100 and position 250, this gives index 2 and offset 50.
            // With a size of zero or less, everything maps to part 0 at the logical position.
            int segmentIndex = 0;
            if (this.segmentSize > 0)
            {
                //第几个分卷
                segmentIndex = (int)(this.position / this.segmentSize);
                //分卷流的实际位置
                segmentPosition = this.position % this.segmentSize;
            }
            else
                segmentPosition = this.position;

            return this.GetSegment(segmentIndex);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Crosses part boundaries within one call and may return less than count. Example:
            // segmentSize 100, position 90, count 30 reads 10 bytes from part 0, then 20 from part
            // 1 at offset 0.
            int totalRead = 0;
            int remaining = count;
            do
            {
                long segmentPosition;
                Stream stream = this.GetCurrentSegment(out segmentPosition).BaseStream;
                // Realigned because Seek moves only the logical position.
                if (segmentPosition != stream.Position)
                    stream.Position = segmentPosition;

                // When writable, the limit is the split size; when read-only, it is what remains
                // in the part file, so a short last part gives a zero-byte read at its end.
                long available = this.segmentSize - segmentPosition;
                if (!this.CanWrite)
                    available = stream.Length - segmentPosition;

                if (this.segmentSize <= 0)
                    available = long.MaxValue;

                int read;
                // Never reads past the current part's limit; the next pass moves on. In the else
                // branch available is below remaining, an int, so the cast cannot overflow.
                if (remaining <= available)
                {
                    read = stream.Read(buffer, offset, remaining);
                }
                else
                {
                    read = stream.Read(buffer, offset, (int)available);
                }

                if (read > 0)
                {
                    totalRead += read;
                    remaining -= read;
                    offset += read;

                    this.position += read;
                }
                else
                {//没有数据可读
                    // A zero-byte read stops the loop, and the bytes read so far are returned.
                    break;
                }

            } while (remaining > 0);

            return totalRead;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Only the logical position changes. End is measured from the recorded length, and
            // positions beyond it are accepted.
            long newPosition = this.position;
            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPosition = offset;
                    break;
                case SeekOrigin.Current:
                    newPosition += offset;
                    break;
                case SeekOrigin.End:
                    newPosition = this.length + offset;
                    break;
            }
            if (newPosition < 0)
                throw new ZALRELIN.Device.MobileIOException("分卷流无法Seek至文件头之前");

            this.position = newPosition;
            return newPosition;
        }

        public override void SetLength(long value)
        {
            // Only the recorded length changes; no part file is resized, and a later Write past it
            // raises the length again.
            this.length = value;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Example: segmentSize 100, position 95, count 20 writes 5 bytes to part 0 at offset
            // 95; GetSegment(1) then flushes part 0 and registers a.z001, which gets 15 bytes at
            // offset 0. A count of zero still makes one pass and opens the current part's file.
            int remaining = count;
            do
            {
                long segmentPosition;
                Stream stream = this.GetCurrentSegment(out segmentPosition).BaseStream;
                // Set on every pass because Seek and Read may have moved the logical position.
                stream.Position = segmentPosition;

                long available = this.segmentSize - segmentPosition;
                if (this.segmentSize <= 0)
                    available = long.MaxValue;

                int written = 0;
                if (remaining <= available)
                {
                    written = remaining;
                    stream.Write(buffer, offset, remaining);
                }
                else
                {//当前写操作越界
                    // Here available is below remaining, an int, so the cast cannot overflow.
                    written = (int)available;
                    stream.Write(buffer, offset, written);
                }

                remaining -= written;
                offset += written;

                this.position += written;

                // Length only grows; writing inside existing data leaves it unchanged.
                if (this.position > this.length)
                    this.length = this.position;

            } while (remaining > 0);
        }

        #region IZipSegmentStream 成员
        public bool IsSegmented
        {
            // True for any positive split size, even while only one part exists.
            get { return this.segmentSize > 0; }
        }
        public int SegmentIndex
        {
            get
            {
                // Uses the same formula as GetCurrentSegment, but registers no parts.
                int segmentIndex = 0;
                if (this.segmentSize > 0)
                {
                    segmentIndex = (int)(this.position / this.segmentSize);
                }

                return segmentIndex;
            }
        }
        #endregion

        #region Stream 成员
        public override bool CanRead
        {
            // A flag test, so ReadWrite counts as both readable and writable.
            get { return (this.fileAccess & FileAccess.Read) == FileAccess.Read; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return (this.fileAccess & FileAccess.Write) == FileAccess.Write; }
        }

        public override long Length
        {
            get { return this.length; }
        }

        public override long Position
        {
            get
            {
                return this.position;
            }
            set
            {
                // Goes through Seek, so a negative value throws the same exception.
                this.Seek(value, SeekOrigin.Begin);
            }
        }
        #endregion
    }
}
