/*
 * Performs file operations on a connected mobile device through the native functions in
 * NativeFileApi. The constructor initializes the native library, and Dispose or the finalizer
 * uninitializes it. Most operations claim a connection with OpenHandle and split the string path
 * with DevicePath into a file name and a directory. They then make native calls, count a
 * non-negative status as success, and release the connection in a finally block. Listing walks a
 * native find handle one entry at a time, and GetFile streams a device file into local storage
 * through a native callback on a task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using ZALRELIN.Common;
using ZALRELIN.Device;
using System.Diagnostics;

namespace Contacts
{
    /// <summary>
    /// Members share m_Device, which identifies the device to claim, and the static m_Path, which
    /// joins paths for callers.
    /// </summary>
    internal class DeviceFileManager : IFileManager, IDisposable
    {
        /// <summary>
        /// Supplies the identifier passed to Claim: OpenHandle reads Connection.DeviceInfo.PSN,
        /// while HasEntries, CopyFile, GetFile and Open read DeviceProfile.SerialNumber.
        /// </summary>
        private MobileDevice m_Device;
        /// <summary>
        /// Set to true in the constructor and assigned nowhere else in this class, so every
        /// OpenFind call here passes flag 128.
        /// </summary>
        private bool m_IsMATLab;

        public DeviceFileManager(MobileDevice device)
        {
            // A failure in Load or Initialize is written to the trace and swallowed, so the
            // constructor does not throw for it.
            try
            {
                // The fields are assigned before the native call, so they hold their values even
                // when initialization throws.
                m_IsMATLab = true;
                m_Device = device;
                NativeFileApi.Initialize(NativeFileApi.Load(), IntPtr.Zero);
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.StackTrace);
            }
        }
        /// <summary>
        /// Static, so all instances share this one object; the Path property exposes it.
        /// </summary>
        private static PathCombiner m_Path = new PathCombiner();

        /// <summary>
        /// Exceptions from Uninitialize are traced and not rethrown, which matters because the
        /// finalizer also runs this method.
        /// </summary>
        public void Dispose()
        {
            try
            {
                NativeFileApi.Uninitialize(IntPtr.Zero);
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.StackTrace);
            }
        }

        /// <summary>
        /// Uninitializes the native library at finalization when a caller never calls Dispose.
        /// </summary>
        ~DeviceFileManager()
        {
            this.Dispose();
        }

        #region Internal Property

        /// <summary>
        /// The status returned by Claim is not inspected here. The caller gets whatever connection
        /// Claim wrote out, and CloseHandle treats IntPtr.Zero as nothing to release.
        /// </summary>
        internal IntPtr OpenHandle()
        {
            int eid = 16;
            int handle = 0;
            IntPtr connection = IntPtr.Zero;
            int status = NativeFileApi.Claim(
                m_Device.Connection.DeviceInfo.PSN,
                ref eid,
                out connection,
                ref handle);
            return connection;
        }

        /// <summary>
        /// Returns true when there is nothing to release or when Release returns 0. Callers in this
        /// class ignore the result.
        /// </summary>
        internal bool CloseHandle(IntPtr connection)
        {
            if (connection != IntPtr.Zero)
            {
                int res = NativeFileApi.Release(connection);
                return res == 0;
            }
            else
            {
                return true;
            }
        }

        #endregion Internal Property

        #region Public Methods

        /// <summary>
        /// Returns false without reading from source or reporting progress.
        /// </summary>
        public bool Upload(string path, Stream source, System.ComponentModel.ProgressChangedEventHandler progress)
        {
            return false;
        }

        /// <summary>
        /// Returns false without writing to destination.
        /// </summary>
        public bool Download(Stream destination, string path, System.ComponentModel.ProgressChangedEventHandler progress)
        {
            return false;
        }

        /// <summary>
        /// Passes the file name and directory from DevicePath to DeleteFile. Any exception becomes
        /// false, and the connection is released in finally on every path.
        /// </summary>
        public bool Delete(string path)
        {
            IntPtr connection = OpenHandle();
            try
            {
                DevicePath mmspath = new DevicePath(path);
                int res = NativeFileApi.DeleteFile(
                    connection,
                    mmspath.FileName,
                    mmspath.Directory);

                // A negative native status means failure, so 0 and any positive value count as
                // success.
                return res >= 0;
            }
            catch
            {
                // ignored
                return false;
            }
            finally
            {
                CloseHandle(connection);
            }
        }

        /// <summary>
        /// Passes the source's file name and destFileName unchanged, with null as the last
        /// argument. Exceptions become false, and the connection is closed in finally.
        /// </summary>
        public bool Rename(string sourceFileName, string destFileName)
        {
            IntPtr connection = OpenHandle();
            try
            {
                DevicePath srcPath = new DevicePath(sourceFileName);
                DevicePath dstPath = new DevicePath(destFileName);
                int res = NativeFileApi.RenameFile(
                    connection,
                    srcPath.FileName,
                    destFileName,
                    null);

                return res >= 0;
            }
            catch
            {
                // ignored
                return false;
            }
            finally
            {
                this.CloseHandle(connection);
            }
        }

        /// <summary>
        /// Copies or moves a single file, depending on copy. It passes type 24, the source split
        /// into name and directory, and the destination's full path. Exceptions become false.
        /// </summary>
        public bool TransferFile(string srcFileName, string destFileName, bool copy)
        {
            IntPtr connection = OpenHandle();
            try
            {
                int type = 24;
                DevicePath srcFull = new DevicePath(srcFileName);
                DevicePath dstFull = new DevicePath(destFileName);
                int res;
                if (copy)
                    res = NativeFileApi.CopyEx(connection,
                        type,
                        srcFull.FileName,
                        srcFull.Directory,
                        dstFull.FullPath);
                else
                    res = NativeFileApi.MoveEx(connection,
                        type,
                        srcFull.FileName,
                        srcFull.Directory,
                        dstFull.FullPath);

                return res >= 0;
            }
            catch
            {
                return false;
            }
            finally
            {
                CloseHandle(connection);
            }
        }

        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            // TransferFile runs synchronously on the calling thread, so the work is finished
            // before the DummyAsyncTask carrying its result is returned.
            var bResult = this.TransferFile(srcFileName, destFileName, copy);
            return new DummyAsyncTask(bResult, completed, userState);
        }

        /// <summary>
        /// Returns 0 when ReadFileInfo returns null, which happens for a directory path or a failed
        /// lookup. So an empty file and a missing file both give 0. Exceptions from ReadFileInfo
        /// pass through.
        /// </summary>
        public long FileSize(string path)
        {
            DeviceFileInfo info = this.ReadFileInfo(path);

            if (info != null)
                return info.Length;

            return 0;
        }

        /// <summary>
        /// Acts only on a path with no file name part. It passes devicePath.ParentName and
        /// devicePath.GrandParentPath to MakeDir. A path that names a file returns false without a
        /// native call.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            IntPtr connection = OpenHandle();
            int result = 0;
            try
            {
                DevicePath devicePath = new DevicePath(path);
                if (devicePath.HasNoFileName)
                {
                    result = NativeFileApi.MakeDir(connection, devicePath.ParentName, devicePath.GrandParentPath);
                    return result >= 0;
                }

                return false;
            }
            catch
            {
                // Any exception is rethrown as MobileDeviceException carrying result, which is
                // still 0 if the failure came before MakeDir returned.
                throw new MobileDeviceException(result);
            }
            finally
            {
                this.CloseHandle(connection);

            }

        }

        /// <summary>
        /// Follows the same rules as CreateDirectory, but calls DeleteDir with flag 0. Exceptions
        /// are rethrown as MobileDeviceException with the last result.
        /// </summary>
        public bool DeleteEmptyDirectory(string path)
        {
            IntPtr connection = OpenHandle();
            int result = 0;
            try
            {
                DevicePath devicePath = new DevicePath(path);
                if (devicePath.HasNoFileName)
                {
                    result = NativeFileApi.DeleteDir(connection, devicePath.ParentName, 0, devicePath.GrandParentPath);
                    return result >= 0;
                }

                return false;
            }
            catch
            {
                throw new MobileDeviceException(result);
            }
            finally
            {
                this.CloseHandle(connection);

            }
        }

        /// <summary>
        /// Deletes depth first. Each subdirectory from EnumerateDirectories is deleted by its own
        /// recursive call, which opens its own connection, before DeleteDir removes this directory.
        /// DeleteDir gets flag 1 when recursive is true. The first child that fails stops the walk
        /// and returns false.
        /// </summary>
        public bool DeleteDirectory(string path, bool recursive)
        {
            IntPtr connection = OpenHandle();
            int result = 0;
            try
            {
                DevicePath devicePath = new DevicePath(path);
                if (devicePath.HasNoFileName)
                {
                    int flags = 0;
                    if (recursive) flags = 1;
                    IDeviceFileInfo[] files = EnumerateDirectories(path, connection);
                    for (int i = 0; i < files.Length; i++)
                    {
                        // The child path is built by plain concatenation, so path should end with
                        // a separator: "a/" with child "b" gives "a/b/".
                        bool deleted = DeleteDirectory(path + files[i].Name + "/", recursive);
                        if (!deleted)
                            return deleted;
                    }

                    result = NativeFileApi.DeleteDir(
                        connection,
                        devicePath.ParentName,
                        flags,
                        devicePath.GrandParentPath);
                    return result >= 0;
                }
                return false;
            }
            catch
            {
                throw new MobileDeviceException(result);
            }
            finally
            {
                CloseHandle(connection);
            }
        }

        /// <summary>
        /// A directory path is queried with GetFileInfoEx family 1, and a file path with
        /// GetFileStats into a temporary buffer. Only the status decides the answer; the returned
        /// data is discarded.
        /// </summary>
        public bool Exists(string path)
	    {
            IntPtr connection = OpenHandle();
            int result = 0;
            try
            {
                DevicePath devicePath = new DevicePath(path);
                result = 0;
                if (devicePath.HasNoFileName)
                {
                    DeviceInfo2 info = new DeviceInfo2
                    {
                        Size = Marshal.SizeOf(typeof(DeviceInfo2))
                    };
                    result = NativeFileApi.GetFileInfoEx(
                        connection,
                        1,
                        null,
                        devicePath.Directory,
                        ref info, null);
                    // On success the returned info is terminated at once, because only the status
                    // is used.
                    if (result == 0) 
                        NativeFileApi.TerminateInfo(ref info);
                }
                else
                {
                    IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ContentMetadata)));
                    result = NativeFileApi.GetFileStats(
                        connection,
                        devicePath.FileName,
                        ptr,
                        devicePath.Directory);

                    // The native data in ptr is freed only when the call succeeded, while the
                    // buffer itself is always freed.
                    if (result == 0) NativeFileApi.FreePtr(ptr);
                    Marshal.FreeCoTaskMem(ptr);
                }
                // These two codes make Exists return false. Any other negative status throws. That
                // exception is caught below and replaced by a new MobileDeviceException with the
                // same result.
                if (result == -2143289340
                    || result == -2142240763)
                    return false;

                if (result >= 0) return true;
                throw new MobileDeviceException(result);
            }
            catch
            {
                throw new MobileDeviceException(result);
            }
            finally
            {
                CloseHandle(connection);
            }
        }

        /// <summary>
        /// Returns null for a directory path without any native query. For a file, the stats are
        /// copied from the unmanaged buffer into a managed ContentMetadata, and DeviceFileInfo is
        /// built from that copy before the buffer is freed.
        /// </summary>
        public DeviceFileInfo ReadFileInfo(string path)
        {
            IntPtr connection = OpenHandle();
            int result = 0;
            try
            {
                DevicePath devicePath = new DevicePath(path);
                result = 0;
                if (!devicePath.HasNoFileName)
                {
                    ContentMetadata info;
                    IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ContentMetadata)));

                    result = NativeFileApi.GetFileStats(
                        connection,
                        devicePath.FileName,
                        ptr,
                        devicePath.Directory);
                    // The copy is made before the status check, but it is used only when result is
                    // non-negative.
                    info = (ContentMetadata)Marshal.PtrToStructure(ptr, typeof(ContentMetadata));
                   
                    if (result >= 0)
                    {
                        DeviceFileInfo fileInfo = new DeviceFileInfo(info, path);
                        NativeFileApi.FreePtr(ptr);
                        Marshal.FreeCoTaskMem(ptr);
                        return fileInfo;
                    }
                    else
                    {
                        NativeFileApi.FreePtr(ptr);
                    }
                    Marshal.FreeCoTaskMem(ptr);
                }
                return null;
            }
            catch
            {
                throw new MobileDeviceException(result);
            }
            finally
            {
                this.CloseHandle(connection);
            }
        }

        /// <summary>
        /// Same result as ReadFileInfo, typed as the interface; null for directory paths.
        /// </summary>
        public IDeviceFileInfo GetFileInfo(string path)
        {
            return ReadFileInfo(path);
        }

        /// <summary>
        /// Any exception is traced and swallowed, so a failed listing returns null rather than an
        /// empty array.
        /// </summary>
        public IDeviceFileInfo[] GetFiles(string path)
        {
            // Starts as IntPtr.Zero, so the finally block can call CloseHandle safely even when
            // OpenHandle throws.
            IntPtr connection = IntPtr.Zero;
            IDeviceFileInfo[] files = null;

            try
            {
                connection = OpenHandle();
                files = EnumerateFiles(path, connection);
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.StackTrace);
            }
            finally
            {
                CloseHandle(connection);
            }

            return files;
        }

        /// <summary>
        /// Same pattern as GetFiles, but lists directories; a failure also yields null.
        /// </summary>
        public IDeviceFileInfo[] GetDirectories(string path)
        {
            IntPtr connection = IntPtr.Zero;
            IDeviceFileInfo[] files = null;
            try
            {
                connection = OpenHandle();
                files = EnumerateDirectories(path, connection);
            }
            catch (Exception er)
            {
                Trace.WriteLine(er.StackTrace);
            }
            finally
            {
                CloseHandle(connection);
            }
            return files;
        }

        #endregion Public Methods

        #region Listing Methods

        /// <summary>
        /// Uses the caller's open connection and does not release it. Each entry is read into one
        /// reused buffer, copied to ContentMetadata, and stored as a DeviceFileInfo with the full
        /// path. Listing stops at the end code. Any other negative status from FreePtr or
        /// GetNextFind throws, and the finally block still frees the buffer and closes the find
        /// handle.
        /// </summary>
        public IDeviceFileInfo[] EnumerateFiles(string path, IntPtr connection)
	    {
            List<DeviceFileInfo> list = new List<DeviceFileInfo>();
            int flags = 0;
	        IntPtr handle = IntPtr.Zero;


	        if (m_IsMATLab) flags = 128;

	        int result = NativeFileApi.OpenFind(connection,
	            flags, ref handle, path);
	        
	        // If OpenFind fails, the method returns an empty array instead of throwing.
	        if (result >= 0)
	        {
                IntPtr ptrInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(ContentMetadata)));

	            result = NativeFileApi.GetNextFind((int)handle, ptrInfo);
                try
                {
	                // When the very first GetNextFind already returns the end code, there are no
	                // entries and the array is empty.
	                if(result == -2144337920)
	                {
						return list.ToArray();
	                }
	                else if (result >= 0)
	                {
	                    ContentMetadata lpFindInfo = (ContentMetadata)
	                        Marshal.PtrToStructure(ptrInfo, typeof (ContentMetadata));
	                    while (result >= 0)
	                    {
	                        string fullPath = PathHelper.CombinePath(path, lpFindInfo.Name);
	                        DeviceFileInfo fileInfo = new DeviceFileInfo(lpFindInfo, fullPath);
	                        list.Add(fileInfo);
                            // Frees the native data attached to the buffer before the next
                            // GetNextFind reuses it.
                            result = NativeFileApi.FreePtr(ptrInfo);
	                        if(result < 0)
	                        {
	                            throw new MobileDeviceException(result);
	                        }

                        	result = NativeFileApi.GetNextFind((int)handle, ptrInfo);

                            // Copied before the status check; the copy is used only if the loop
                            // goes on.
                            lpFindInfo = (ContentMetadata)
                                            Marshal.PtrToStructure(ptrInfo, typeof(ContentMetadata));
							
							if (result == -2144337920) // EOF
								break;

	                        if(result < 0)
							{
	                            throw new MobileDeviceException(result);
	                        }
	                    }
	                }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(ptrInfo);
                    result = NativeFileApi.CloseFind(handle);
                }
	        }

	        return list.ToArray();
	    }

        /// <summary>
        /// Claims its own connection instead of calling OpenHandle. It returns true only when the
        /// first GetNextDirFind returns exactly 0. An OpenFind failure throws
        /// MobileDeviceException. Otherwise the finally block closes the find handle, releases the
        /// connection and frees the buffer.
        /// </summary>
        public bool HasEntries(string path)
        {
            int flags = 0;
            IntPtr handle = IntPtr.Zero;
            IntPtr connection = IntPtr.Zero;
            int eid = 16;
            int claimHandle = 0;
            int result = NativeFileApi.Claim(
                m_Device.DeviceProfile.SerialNumber,
                ref eid,
                out connection,
                ref claimHandle);
            if (m_IsMATLab) flags = 128;

            result = NativeFileApi.OpenFind(connection,
                flags, ref handle, path);
            if (result < 0) throw new MobileDeviceException(result);

            IntPtr ptr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(NativeFindInfo)));
            result = NativeFileApi.GetNextDirFind(handle, ptr);
            try
            {
                if (result == 0)
                {
                    return true;
                }
            }
            finally
            {
                result = NativeFileApi.CloseFind(handle);
                NativeFileApi.Release(connection);
                Marshal.FreeCoTaskMem(ptr);
            }

            return false;

        }

        /// <summary>
        /// Loops until GetNextDirFind returns a negative status, so the end of the listing and an
        /// error both stop it without throwing. For each entry it queries GetFileInfoEx family 2 on
        /// the full path through a second buffer. The entry's flag is lpInfo.Status &gt; 0. If that
        /// query fails, lpInfo keeps its freshly built value, whose Status is the default, so the
        /// flag is false.
        /// </summary>
        public IDeviceFileInfo[] EnumerateDirectories(string path, IntPtr connection)
	    {
            int flags = 0;
            IntPtr handle = IntPtr.Zero;
            List<DeviceFileInfo> list = new List<DeviceFileInfo>();
	        if (m_IsMATLab) flags = 128;
	        int result = NativeFileApi.OpenFind(connection,
	            flags, ref handle, path);

            if (result >= 0)
            {
                IntPtr ptrInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(RemoteFileInfo)));
                IntPtr param = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(DeviceInfo2)));
                try
                {
                    while ((result = NativeFileApi.GetNextDirFind(handle, ptrInfo)) >= 0)
                    {
                        NativeFindInfo info = (NativeFindInfo)
                            Marshal.PtrToStructure(ptrInfo, typeof(NativeFindInfo));
                        string fullPath = PathHelper.CombinePath(path, info.FileName);
                        int family = 2;
                        DeviceInfo2 lpInfo = new DeviceInfo2
                        {
                            Size = Marshal.SizeOf(typeof(DeviceInfo2))
                        };
                        // Writes a fresh structure with only Size set into param before each
                        // query, so no data from the previous entry is reused.
                        Marshal.StructureToPtr(lpInfo, param, false);
                        result = NativeFileApi.GetFileInfoEx(connection,
                            family,
                            null,
                            fullPath, param,
                            null);
                        if (result == 0)
                        {
                            lpInfo = (DeviceInfo2)Marshal.PtrToStructure(param, typeof(DeviceInfo2));
                            NativeFileApi.TerminateInfo(param);
                        }
                        DeviceFileInfo fileInfo = new DeviceFileInfo(info, fullPath, lpInfo.Status > 0);
                        list.Add(fileInfo);
                        // Frees this entry's native data before the next GetNextDirFind reuses
                        // ptrInfo.
                        NativeFileApi.FreeFindInfo(ptrInfo);
                    }
                }
                finally
                {
                    Marshal.FreeCoTaskMem(param);
                    Marshal.FreeCoTaskMem(ptrInfo);
                    result = NativeFileApi.CloseFind(handle);
                }
            }

            return list.ToArray();
	    }

        /// <summary>
        /// Lists files first, then directories; each part opens and closes its own connection.
        /// </summary>
        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            List<IDeviceFileInfo> list = new List<IDeviceFileInfo>();

            list.AddRange(GetFiles(path));
            list.AddRange(GetDirectories(path));
            return list.ToArray();
        }

        /// <summary>
        /// A file path returns false without a native call. A directory path is checked with
        /// Exists, which may throw for statuses it does not map to false.
        /// </summary>
        public bool IsDirectory(string path)
        {
            DevicePath t = new DevicePath(path);
            
            return t.HasNoFileName && Exists(path);
        }

        #endregion Listing Methods

        #region Must Be Implement Method

        public IAsyncTask PutFile(string deviceFile, IStreamSource sourceStream, SyncCompletedHandler completed, object userState)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Starts the task before returning it. The task claims its own connection by serial number
        /// and uses none of this manager's connections.
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, IStreamStorage destStream, SyncCompletedHandler completed, object userState)
        {
            var task = new GetFileTask(this.m_Device.DeviceProfile.SerialNumber, deviceFile, destStream, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies on a connection claimed directly, passing family 2. Any exception becomes
        /// ArgumentException with a fixed message. The CopyEx status is not returned to the caller,
        /// and the connection is released in finally.
        /// </summary>
        public void CopyFile(string source, string destination)
        {
            IntPtr connection = IntPtr.Zero;
            try
            {
                int family = 2;
                DevicePath srcPath = new DevicePath(source);
                DevicePath dstPath = new DevicePath(destination);
                int eid = 16;
                int handle = 0;
                int result = NativeFileApi.Claim(
                    m_Device.DeviceProfile.SerialNumber,
                    ref eid,
                    out connection,
                    ref handle);
                result = NativeFileApi.CopyEx(
                    connection,
                    family,
                    srcPath.FileName,
                    srcPath.Directory,
                    dstPath.FullPath);

            }
            catch
            {
                throw new ArgumentException("Can't copy this folder to your computer");
            }
            finally
            {
                NativeFileApi.Release(connection);
            }
        }

        /// <summary>
        /// Opens a DeviceFileStream by serial number and wraps it with FullBufferedStream.Buffered
        /// according to options.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess fileAccess, FileOptions options)
	    {
            var stream = new DeviceFileStream(this.m_Device.DeviceProfile.SerialNumber, deviceFile, fileAccess);
            return FullBufferedStream.Buffered(stream, options);
	    }

        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            // Always throws NotSupportedException, as do GetThumbnail and GetFileMd5 below.
            throw new NotSupportedException();
        }

        public IAsyncTask GetThumbnail(IStreamStorage stream, string path, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public string GetFileMd5(string path)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// OnWork claims a connection, reads the file's stats, sizes the destination stream to the
        /// file length, and hands GetRange the ReadBuffer callback, which writes each chunk and
        /// reports progress.
        /// </summary>
        private sealed class GetFileTask : AsyncTask
        {
            private string m_Psn;
            private IStreamStorage m_Destination;
            private Stream writeStream;
            private DevicePath m_Path;
            /// <summary>
            /// Owned by the task. ConnectionRelease resets it to IntPtr.Zero, so a second release
            /// from Dispose does nothing.
            /// </summary>
            private IntPtr connection = IntPtr.Zero;
            public GetFileTask(string psn, string source, IStreamStorage destination, SyncCompletedHandler completed, object userState)
                : base(completed, userState)
            {
                this.m_Psn = psn;
                this.m_Destination = destination;
                m_Path = new DevicePath(source);
            }

            private void ConnectionRelease()
            {
                if (this.connection != IntPtr.Zero)
                {
                    NativeFileApi.Release(this.connection);
                    connection = IntPtr.Zero;
                }

            }
            protected override void Dispose(bool disposing)
            {
                // Cancels any running work before the connection is released, then lets the base
                // class dispose.
                this.Cancel();
                this.ConnectionRelease();
                base.Dispose(disposing);
            }

            /// <summary>
            /// Returns true only when Claim, GetFileStats and GetRange all return 0. The
            /// destination stream is disposed in finally even if GetRange throws, and the
            /// connection is released at the end of a normal run.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                int eid = 16;
                int handle = 0;
                int result = NativeFileApi.Claim(
                    this.m_Psn,
                    ref eid,
                    out connection,
                    ref handle);
                if (result == 0)
                {
                    // Allocated with AllocHGlobal, so it is freed below with FreeHGlobal rather
                    // than FreeCoTaskMem.
                    IntPtr fileIdentifier = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ContentMetadata)));
                    result = NativeFileApi.GetFileStats(
                        this.connection,
                        m_Path.FileName,
                        fileIdentifier,
                        m_Path.Directory);

                    if (result == 0)
                    {
                        //Stream
                        Stream stream = this.writeStream = this.m_Destination.Create(FileOptions.SequentialScan);
                        try
                        {
                            ContentMetadata fileID = (ContentMetadata)Marshal.PtrToStructure(fileIdentifier, typeof(ContentMetadata));
                            // Setting the length up front gives ReadBuffer a fixed Length for its
                            // percentage.
                            writeStream.SetLength((long)fileID.Length);
                            result = NativeFileApi.GetRange(
                                this.connection, ref fileID,
                                0x6000000, new FileSystemCallback(ReadBuffer),
                                0x10000, m_Path.Directory);
                        }
                        finally
                        {
                            if (stream != null)
                                stream.Dispose();
                        }

                    }
                    NativeFileApi.FreePtr(fileIdentifier);
                    Marshal.FreeHGlobal(fileIdentifier);
                }
                this.ConnectionRelease();
                return result == 0;
            }




            /// <summary>
            /// Copies bufferRead bytes from clientData into writeStream one byte at a time, then
            /// reports Position * 100 / Length. For example, 32768 of 65536 bytes written gives 50.
            /// Any exception, including division by a zero Length, is only traced. After
            /// cancellation it returns a nonzero code instead of 0.
            /// </summary>
            private unsafe int ReadBuffer(int type,
                                                    ref int id,
                                                    int bufferSize,
                                                    ref int bufferRead,
                                                    IntPtr clientData)
            {
                try
                {
                    unsafe
                    {
                        byte* pData = (byte*)((void*)clientData);
                        for (int I = 0; I < bufferRead; I++)
                        {
                            writeStream.WriteByte(*pData);
                            pData++;
                        }
                        base.OnProgress((int)(writeStream.Position * 100 / writeStream.Length));
                    }
                }
                catch (Exception er)
                {
                    Trace.WriteLine("File transfer callback error:" + er.Message);
                }


                if (this.IsCancelled) return -2146435040;
                return 0;
            }


        }

        #endregion Must Be Implement Method

        /// <summary>
        /// The device passed to the constructor.
        /// </summary>
        public MobileDevice Session
	    {
            get
            {
                return this.m_Device;
            }
	    }

        /// <summary>
        /// Returns the static PathCombiner shared by all instances.
        /// </summary>
        public IDevicePath Path
        {
            get
            {
                return m_Path;
            }
	    }

        #region PathCombiner class

        /// <summary>
        /// Joins paths with PathHelper.CombinePath and reports a backslash as the separator.
        /// </summary>
        private class PathCombiner : IDevicePath
        {
            public string Combine(string path1, string path2)
            {
                return PathHelper.CombinePath(path1, path2);
            }
            public char DirectorySeparatorChar { get { return '\\'; } }
        }
        #endregion PathCombiner class
    }

}
