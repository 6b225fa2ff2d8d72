/*
 * Exposes one file on a phone as a Stream over the native file API. The constructor claims a
 * device connection, reads the file's metadata into streamInfo, and releases the handle again when
 * the path names no file or when the stats query fails for any access other than OpenExisting.
 * Every Can* check rests on that handle. Reads map the file into memory once through PrepareRead
 * and copy bytes out of the view. Writes go into an in-memory buffer that Flush, and so Dispose,
 * sends back through CommitChanges. Read, Write and Seek share position and length, and Dispose is
 * what unmaps the view and releases the handle.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace Contacts
{
    partial class DeviceFileStream : Stream
    {
        private String deviceName;

        private String filePath;

        /// <summary>
        /// Decides what the Can* properties allow: Create and Open permit reading, and Open and
        /// OpenExisting permit writing.
        /// </summary>
        private FileStreamAccess access;

        // CFileStreamer
        private IntPtr fileHandle // m_ptrFile
            = IntPtr.Zero;

        private int connectParam // int m_dwParam
            = 0;

        /// <summary>
        /// Start of the mapped file content: Read copies from this address plus position, and
        /// Dispose unmaps it.
        /// </summary>
        private IntPtr viewPtr // m_ptrView
            = IntPtr.Zero;

        /// <summary>
        /// Created on the first Write and holds the bytes that CommitChanges sends to the phone.
        /// </summary>
        private MemoryStream writeBuffer
            = null;

        /// <summary>
        /// Caches a successful mapping, so PrepareRead maps the view once and later calls reuse it.
        /// </summary>
        private bool prepared;// m_bPrepared

        /// <summary>
        /// True from the first Write until a commit succeeds, and CommitChanges sends nothing while
        /// it is false.
        /// </summary>
        private bool savePrepared// m_bSavePrepared;
            = false;

        private bool modified;// m_bModified;

        /// <summary>
        /// Shared cursor for Read, Write and Seek, and Seek keeps it at 0 or above.
        /// </summary>
        private long position // m_dwPosition
            = 0;

        /// <summary>
        /// Logical size: it starts at the file's stored length, grows when Write passes it and can
        /// be set by SetLength. Read stops at the smaller of this value and streamInfo.Length.
        /// </summary>
        private long length // m_dwLength
            = 0;

        /// <summary>
        /// Metadata passed to the native calls: the constructor fills it from the file's stats, and
        /// CommitChanges overwrites its Length before writing.
        /// </summary>
        private ContentMetadata streamInfo;

        /// <summary>
        /// Split form of filePath whose Directory part goes to every native call after Claim.
        /// </summary>
        private DevicePath devicePath;

        public DeviceFileStream(String deviceName, String filePath, FileStreamAccess access)
        {
            this.deviceName = deviceName;
            this.filePath = filePath;
            this.access = access;
            int KFILE_CONNECT_AND_QUERYSTREAM = 16;

            this.streamInfo = new ContentMetadata();

            this.streamInfo.Name = (filePath);
            
            // A nonzero result skips all of the setup below, leaving devicePath unset and length
            // at 0.
            int result = NativeFileApi.Claim(deviceName, ref KFILE_CONNECT_AND_QUERYSTREAM, out fileHandle, ref connectParam);

            if (0 == result)
            {
                devicePath = new DevicePath(filePath);
                
                // A path that ends in the separator names no file, so the handle is released at
                // once and CanRead, CanWrite and CanSeek all report false.
                if (!devicePath.HasNoFileName)
                {
                    // The struct is copied into unmanaged memory so GetFileStats can fill it in
                    // place, and it is read back into streamInfo below.
                    IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ContentMetadata)));
                    Marshal.StructureToPtr(this.streamInfo, ptr, false);

                    result = NativeFileApi.GetFileStats(fileHandle, devicePath.FileName, (ptr), devicePath.Directory);

                    // For OpenExisting the handle is kept even when the query fails. For the other
                    // modes it is dropped, so the stream can neither read, write nor seek.
                    if (0 != result && FileStreamAccess.OpenExisting != access)
                    {
                        NativeFileApi.Release(fileHandle);
                        fileHandle = (IntPtr.Zero);
                    }

                    // Read back on both outcomes of the query; ptr then goes through the native
                    // FreePtr and FreeCoTaskMem.
                    this.streamInfo = ((ContentMetadata)Marshal.PtrToStructure(ptr, typeof(ContentMetadata)));
                    NativeFileApi.FreePtr(ptr);
                    Marshal.FreeCoTaskMem(ptr);
                    length = this.streamInfo.Length;

                    // Create maps the view right away and the other modes wait for the first Read.
                    // If the handle was released above, CanRead is false and nothing is mapped.
                    if (access == FileStreamAccess.Create)
                    {
                        PrepareRead();
                    }
                }
                else
                {
                    NativeFileApi.Release(fileHandle);
                    fileHandle = IntPtr.Zero;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Flush must run first, because CommitChanges needs both the buffer and the handle,
            // which are closed and released just after.
            Flush();

            if (!(writeBuffer == null))
            {
                writeBuffer.Close();
            }

            if (!(IntPtr.Zero == viewPtr))
            {
                NativeFileApi.UnmapView(viewPtr);
                viewPtr = IntPtr.Zero;
            }

            if (!(IntPtr.Zero == fileHandle))
            {
                NativeFileApi.Release(fileHandle);
                fileHandle = (IntPtr.Zero);
            }
            base.Dispose(disposing);
        }

        public override void Flush()
        {
            CommitChanges();
        }

        /// <summary>
        /// Maps the view only while CanRead holds. A failed map leaves prepared false so the next
        /// call tries again, and a success is answered from the cache.
        /// </summary>
        private bool PrepareRead()
        {
            bool result = false;

            if (!prepared)
            {
                if (CanRead)
                {
                    prepared = (true);
                    int hr = NativeFileApi.MapView(fileHandle, ref this.streamInfo, out viewPtr, 0, devicePath.Directory);
                    prepared = (0 == hr);
                    result = prepared;
                }
            }
            else
            {
                result = prepared;
            }

            return result;
        }

        /// <summary>
        /// Copies straight from the mapped view, capped at the smaller of length and the stored
        /// length. Example: with both lengths at 100, position 90 and count 20, 10 bytes are
        /// copied, position becomes 100 and a further call returns 0. It returns -1 when the view
        /// cannot be mapped.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (PrepareRead())
            {
                int bytesRead = count;
                long end = Math.Min(length, (long)this.streamInfo.Length);
                if (position + count > end)
                {
                    bytesRead = (int)Math.Max(0, end - position);
                }

                if (bytesRead > 0)
                {
                    Marshal.Copy(new IntPtr(viewPtr.ToInt64() + position), buffer, offset, bytesRead);
                    position += bytesRead;
                }

                return bytesRead;
            }
            return -1;
        }

        /// <summary>
        /// The buffer starts empty, with only its capacity sized from length, so a commit sends
        /// just the bytes written through Write, each at the position it was written to.
        /// </summary>
        private bool PrepareWrite()
        {
            if (CanWrite)
            {
                writeBuffer = (new MemoryStream((int)length));
                savePrepared = (true);
            }
            return false;
        }

        /// <summary>
        /// Writes into the buffer at position; a MemoryStream fills any gap before position with
        /// zeros. Example: length 100, position 100 and count 10 make position and length 110. When
        /// CanWrite is false the call does nothing.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {

            if (CanWrite)
            {
                if (writeBuffer == null)
                {
                    PrepareWrite();
                }
                writeBuffer.Position = position;
                writeBuffer.Write(buffer, offset, count);
                position += count;
                if (position > length)
                {
                    length = position;
                }
            }
        }

        /// <summary>
        /// Throws when there is no handle. Otherwise it computes the target from origin, raises
        /// negatives to 0 and caps a stream that cannot write at length. Example: with length 100,
        /// Seek(20, SeekOrigin.End) gives 120 when writable and 100 when not.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!CanSeek)
            {
                throw new InvalidOperationException("ReadOnlyStream");
            }

            long newPosition = position;

            switch (origin)
            {
                case SeekOrigin.Begin:
                    newPosition = offset;
                    break;
                case SeekOrigin.Current:
                    newPosition += offset;
                    break;
                case SeekOrigin.End:
                    newPosition = length + offset;
                    break;
            }

            if (newPosition < 0)
            {
                newPosition = 0;
            }
            else if (newPosition > length)
            {
                if (!CanWrite)
                {
                    newPosition = length;
                }
            }

            position = newPosition;
            return position;
        }

        /// <summary>
        /// Writes the buffered bytes to the phone as the file's new content, when the stream was
        /// prepared for writing and written to.
        /// </summary>
        private bool CommitChanges()
        {
            // Nothing is sent before the first Write, after a successful commit, or when there is
            // no handle.
            if (!savePrepared || writeBuffer == null || fileHandle == IntPtr.Zero)
            {
                return false;
            }
            byte[] data = writeBuffer.ToArray();
            // At least one byte is allocated so that an empty buffer still gets a pointer to pass.
            IntPtr ptr = Marshal.AllocCoTaskMem(Math.Max(data.Length, 1));
            try
            {
                Marshal.Copy(data, 0, ptr, data.Length);
                // The size sent is the buffer's length, not the length field, so SetLength alone
                // does not change what is committed.
                this.streamInfo.Length = (uint)data.Length;
                int hr = NativeFileApi.WriteView(fileHandle, ref this.streamInfo, ptr, 0, devicePath.Directory);
                // Clearing the flag on success keeps the Flush in Dispose from sending the same
                // data again; on failure the flag stays set so a later Flush tries again.
                savePrepared = hr != 0;
                return hr == 0;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Changes only the field, which bounds Read and Seek but leaves the buffer and the
        /// committed size as they are.
        /// </summary>
        public override void SetLength(long value)
        {
            length = value;
        }

        public override Boolean CanRead
        {
            get
            {
                return fileHandle != (IntPtr.Zero) && (access == FileStreamAccess.Create || access == FileStreamAccess.Open);
            }
        }

        public override Boolean CanWrite
        {
            get
            {
                return fileHandle != (IntPtr.Zero) && (access == FileStreamAccess.Open || access == FileStreamAccess.OpenExisting);
            }
        }

        public override Boolean CanSeek
        {
            get
            {
                return fileHandle != (IntPtr.Zero);
            }
        }

        public override long Position
        {
            get
            {
                return position;
            }
            set
            {
                // Goes through Seek, so the same clamping applies and a stream with no handle
                // throws.
                this.Seek(value, System.IO.SeekOrigin.Begin);
            }
        }

        public override long Length
        {
            get
            {
                return length;
            }
        }
    }
}
