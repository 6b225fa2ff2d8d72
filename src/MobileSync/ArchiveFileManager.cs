/*
 * Exposes a backup archive through the device file-manager interface, so code written for a live
 * device can read and write files inside the archive. Plist objects are read and written as binary
 * property lists. The archive file access happens under the archive's SyncRoot lock, and
 * serialization and deserialization happen outside it. File transfers run as AsyncTask work queued
 * on one scheduler per manager, and both directions share one copy loop that reports whole-percent
 * progress. Listing calls wrap archive entries in ArchiveFileEntry and ArchiveDirectoryEntry, and
 * paths are joined with '/' through a static resolver.
 */
using System;
using System.Collections.Generic;

namespace MobileSync {
	internal class ArchiveFileManager : ZALRELIN.Device.IFileManager {

		/// <summary>
		/// Used only to reach the device's BackupArchive; every archive call goes through it.
		/// </summary>
		private BackupMobileDevice device;
		/// <summary>
		/// Each manager has its own scheduler. PutFile and GetFile both queue onto it, so
		/// ClearTasks affects both kinds of task.
		/// </summary>
		private readonly ZALRELIN.Device.IAsyncTaskScheduler mScheduler = new ZALRELIN.Device.SingleAsyncTaskScheduler();

		public ArchiveFileManager(BackupMobileDevice device) {
			this.device = device;
		}

		/// <summary>
		/// Static and stateless, so every manager returns the same resolver from Path.
		/// </summary>
		private static DevicePathResolver devicePath = new DevicePathResolver();

		public void ClearTasks() {
			mScheduler.Clear();
		}

		/// <summary>
		/// Read on every use rather than cached, so each call works on whatever archive the device
		/// exposes at that moment.
		/// </summary>
		private ZALRELIN.Device.Backup.Archive.ArchiveInfo archiveInfo {
			get {
				return device.BackupArchive;
			}
		}

		private ZALRELIN.Device.IAsyncTaskScheduler scheduler {
			get {
				return mScheduler;
			}
		}

		/// <summary>
		/// A null from LoadObjectOfType, which includes a missing file, becomes default(T): null
		/// for reference types and a zeroed value for value types.
		/// </summary>
		public T LoadObject<T>(string deviceFile) {
			object value = LoadObjectOfType(deviceFile, typeof(T));
			if (value != null)
				return (T)value;
			else
				return default(T);
		}

		/// <summary>
		/// Returns null when the archive has no such file. The plist is parsed while the lock is
		/// held, but the conversion to the requested type runs after the lock is released, since it
		/// only touches the in-memory dictionary.
		/// </summary>
		public object LoadObjectOfType(string deviceFile, System.Type type) {

			ZALRELIN.Serialization.NSDictionary dic = null;

			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {

				ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fi = archiveInfo.GetFileInfo(deviceFile);
				if (fi.Exists) {
					using (System.IO.Stream stm = fi.OpenRead()) {
						dic = ZALRELIN.Serialization.NSDictionary.FromStream(
							stm, ZALRELIN.Serialization.NSPropertyListFormat.Binary);
					}
				}
			}
			if (dic != null) {
				ZALRELIN.Serialization.PListSerializer plistSerializer = new ZALRELIN.Serialization.PListSerializer();
				return plistSerializer.Deserialize(dic, type);
			}

			return null;
		}

		/// <summary>
		/// Reads the file the same way as LoadObjectOfType, but fills the caller's existing object
		/// instead of creating one. A missing file leaves value untouched.
		/// </summary>
		public void PopulateObject(string deviceFile, System.Type type, object value) {

			ZALRELIN.Serialization.NSDictionary dic = null;

			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {

				ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fi = archiveInfo.GetFileInfo(deviceFile);
				if (fi.Exists) {
					using (System.IO.Stream stm = fi.OpenRead()) {
						dic = ZALRELIN.Serialization.NSDictionary.FromStream(
							stm, ZALRELIN.Serialization.NSPropertyListFormat.Binary);
					}
				}
			}
			if (dic != null) {
				ZALRELIN.Serialization.PListSerializer plistSerializer = new ZALRELIN.Serialization.PListSerializer();
				plistSerializer.Deserialize(dic, value, type);
			}
		}

		/// <summary>
		/// Serializes under the runtime type of value, so value must not be null, or GetType throws
		/// a NullReferenceException.
		/// </summary>
		public bool SaveObject(string deviceFile, object value) {
			return this.SaveObjectOfType(deviceFile, value.GetType(), value);
		}

		/// <summary>
		/// Serializes before taking the lock to keep the lock short. ArchiveFileInfo.Create throws
		/// for a file the archive already holds, so an existing file is not overwritten; the method
		/// returns true whenever no exception is thrown.
		/// </summary>
		public bool SaveObjectOfType(string deviceFile, System.Type type, object value) {
			ZALRELIN.Serialization.PListSerializer plistSerializer = new ZALRELIN.Serialization.PListSerializer();
			ZALRELIN.Serialization.NSDictionary dic = new ZALRELIN.Serialization.NSDictionary();
			plistSerializer.Serialize(dic, type, value);

			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {
				ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fi = archiveInfo.GetFileInfo(deviceFile);

				using (System.IO.Stream stm = fi.Create()) {
					dic.Save(stm, ZALRELIN.Serialization.NSPropertyListFormat.Binary);
				}
			}

			return true;
		}

		public ZALRELIN.Device.IAsyncTask PutFile(string deviceFile, ZALRELIN.Device.IStreamSource source,
									ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
			// The task name comes from the string table and also becomes the worker thread's name
			// when AsyncTask starts one. deviceFile and source are captured by NewTask's closure,
			// and completed and userState go to the task.
			ZALRELIN.Device.AsyncTask task = ZALRELIN.Device.AsyncTask.NewTask<string, ZALRELIN.Device.IStreamSource>(StringTable.GetString(1066), PutFileWork, deviceFile, source, completed, userState);
			bool ret = scheduler.Start(task);
			// Debug.Assert is checked only in debug builds; in release builds a false result from
			// Start is ignored and the task is still returned.
			System.Diagnostics.Debug.Assert(ret);
			return task;
		}

		/// <summary>
		/// The whole copy, from opening the source to the flush, runs inside the archive lock, so
		/// other locked calls on this archive wait until the upload ends.
		/// </summary>
		private bool PutFileWork(ZALRELIN.Device.AsyncTask task, string deviceFile, ZALRELIN.Device.IStreamSource localFileSource) {
			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {
				using (System.IO.Stream stmSrc = localFileSource.OpenRead(System.IO.FileOptions.SequentialScan)) {
					using (System.IO.Stream stmSandbox = archiveInfo.Create(deviceFile)) {
						// 64 KB is only the requested buffer size; the copy loop shrinks it for
						// smaller files.
						return PutFileWork(task, stmSrc, stmSandbox, bufferSize: 1024 * 64);
					}
				}
			}
		}

		/// <summary>
		/// Shared copy loop for both directions. It returns true even when a cancel stops it
		/// mid-copy, because AsyncTask.Execute checks IsCancelled afterwards and records the task
		/// as Cancelled.
		/// </summary>
		private bool PutFileWork(ZALRELIN.Device.AsyncTask task, System.IO.Stream src, System.IO.Stream dest, int bufferSize) {
			long total = src.Length;
			// Caps the buffer at a quarter of the source length, but never below 8 KB, so
			// mid-sized files still report several progress steps. Example: a 102400-byte source
			// gives a chunk of 25600, so a 64 KB request shrinks to 25600 and full reads report
			// 25, 50, 75 and 100.
			long chunk = Math.Max(1024 * 8, total / 4);
			if (bufferSize > chunk)
				bufferSize = (int)chunk;
			byte[] buffer = new byte[bufferSize];
			int nRead;
			long sum = 0;
			int progress = 0;
			while (!task.IsCancelled && (nRead = src.Read(buffer, 0, buffer.Length)) > 0) {
				dest.Write(buffer, 0, nRead);
				sum += nRead;
				// The percent is computed in long before narrowing, so sum*100 cannot overflow for
				// large files. An event is raised only when the whole percent rises, so small
				// reads that don't move it raise none.
				int newProgress = (int)((sum * 100 / total));
				if (newProgress > progress) {
					progress = newProgress;
					task.OnProgress(progress);
				}
			}
			// Flushes while the destination is still open, before the callers' using blocks
			// dispose the streams.
			dest.Flush();
			return true;
		}

		public ZALRELIN.Device.IAsyncTask GetFile(string deviceFile, ZALRELIN.Device.IStreamStorage storage,
											ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
			ZALRELIN.Device.AsyncTask task = ZALRELIN.Device.AsyncTask.NewTask<string, ZALRELIN.Device.IStreamStorage>(StringTable.GetString(1081), GetFileWork, deviceFile, storage, completed, userState);
			bool ret = scheduler.Start(task);
			System.Diagnostics.Debug.Assert(ret);
			return task;
		}

		private bool GetFileWork(ZALRELIN.Device.AsyncTask task, string deviceFile, ZALRELIN.Device.IStreamStorage storage) {
			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {
				// Copies the other way from PutFileWork: the archive entry is the source and the
				// caller's storage is the destination. It uses the same loop with a larger 128 KB
				// request.
				using (System.IO.Stream stmSrc = archiveInfo.OpenRead(deviceFile)) {
					using (System.IO.Stream stmDest = storage.Create(System.IO.FileOptions.SequentialScan)) {
						return PutFileWork(task, stmSrc, stmDest, bufferSize: 1024 * 128);
					}
				}
			}
		}

		/// <summary>
		/// Wraps the local path in a FileStorage and goes through GetFile, so the copy is queued on
		/// the same scheduler.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask GetFileToLocal(string deviceFile, string localFile,
									ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
			return GetFile(deviceFile, new ZALRELIN.Device.FileStorage(localFile), completed, userState);
		}

		/// <summary>
		/// Any mode other than Write opens for reading. The lock covers only the opening; the
		/// caller reads or writes the returned stream after the lock is released, and is
		/// responsible for disposing it.
		/// </summary>
		public System.IO.Stream Open(string deviceFile, ZALRELIN.Device.FileStreamAccess mode, System.IO.FileOptions options) {

			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {

				ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fi = archiveInfo.GetFileInfo(deviceFile);
				if (mode == ZALRELIN.Device.FileStreamAccess.Write) {
					// A write returns the archive entry's stream directly, without buffering.
					return fi.Create();
				} else {

					return ZALRELIN.Common.FullBufferedStream.Buffered(fi.OpenRead(), options);
				}
			}
		}

		/// <summary>
		/// Returns whether the file existed before the call; Delete is called either way.
		/// </summary>
		public bool Delete(string path) {
			// 防止读写文件冲突
			lock (archiveInfo.SyncRoot) {
				ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fi = archiveInfo.GetFileInfo(path);
				bool ret = fi.Exists;
				fi.Delete();
				return ret;
			}
		}

		public bool Rename(string ExistingFileName, string newFileName) {
			throw new System.NotSupportedException();
		}


		public ZALRELIN.Device.IAsyncTask MoveFile(string srcFileName, string destFileName,
									bool copy, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
			throw new System.NotSupportedException();
		}

		public long FileSize(string path) {
			return archiveInfo.GetFileInfo(path).Length;
		}

		/// <summary>
		/// Returns true when the directory already existed or was created. Any exception is written
		/// to the trace and turned into false.
		/// </summary>
		public bool CreateDirectory(string path) {
			try {
				// 防止读写文件冲突
				lock (archiveInfo.SyncRoot) {
					ZALRELIN.Device.Backup.Archive.ArchiveDirectoryInfo info = archiveInfo.GetDirectoryInfo(path);
					if (!info.Exists)
						info.Create();
					return true;
				}
			} catch (System.Exception e) {
				System.Diagnostics.Trace.WriteLine("CreateDirectory fail: " + e.Message);
			}
			return false;
		}

		public bool DeleteDirectory(string path, bool recursive) {
			return true;
		}

		public bool Exists(string path) {
			return archiveInfo.GetFileInfo(path).Exists;
		}

		public ZALRELIN.Device.IDeviceFileInfo GetFileInfo(string path) {
			return new ArchiveFileEntry(archiveInfo.GetFileInfo(path));
		}

		public string GetFileMd5(string path) {
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IDeviceFileInfo[] GetFiles(string path) {
			List<ArchiveFileEntry> results = new List<ArchiveFileEntry>();
			foreach (ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fileInfo in
				 archiveInfo.GetFiles(path, System.IO.SearchOption.TopDirectoryOnly)) {
				results.Add(new ArchiveFileEntry(fileInfo));
			}
			return results.ToArray();
		}

		public ZALRELIN.Device.IDeviceFileInfo[] GetDirectories(string path) {
			List<ArchiveDirectoryEntry> results = new List<ArchiveDirectoryEntry>();
			foreach (ZALRELIN.Device.Backup.Archive.ArchiveDirectoryInfo directoryInfo in
				 archiveInfo.GetDirectories(path, System.IO.SearchOption.TopDirectoryOnly)) {
				results.Add(new ArchiveDirectoryEntry(directoryInfo));
			}
			return results.ToArray();
		}

		/// <summary>
		/// Lists directories first, then files, each in the order the archive returns them. Only
		/// the top level under path is listed.
		/// </summary>
		public ZALRELIN.Device.IDeviceFileInfo[] GetFileAndDirectories(string path) {
			List<ZALRELIN.Device.IDeviceFileInfo> results = new List<ZALRELIN.Device.IDeviceFileInfo>();
			foreach (ZALRELIN.Device.Backup.Archive.ArchiveDirectoryInfo directoryInfo in
				 archiveInfo.GetDirectories(path, System.IO.SearchOption.TopDirectoryOnly)) {
				results.Add(new ArchiveDirectoryEntry(directoryInfo));
			}
			foreach (ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fileInfo in
				 archiveInfo.GetFiles(path, System.IO.SearchOption.TopDirectoryOnly)) {
				results.Add(new ArchiveFileEntry(fileInfo));
			}
			return results.ToArray();
		}

		public bool IsDirectory(string path) {
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, string path, System.Drawing.Size resolution,
										ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IAsyncTask Search(string path, string key,
									ZALRELIN.Device.SyncCompletedHandler callback,
									ZALRELIN.Device.SyncPageReadHandler pageCompleted, object userState) {
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IDevicePath Path {
			get {
				return devicePath;
			}
		}

		/// <summary>
		/// ZALRELIN.Device.IDevicePath implement
		/// </summary>
		private class DevicePathResolver : ZALRELIN.Device.IDevicePath {
			public DevicePathResolver() {
			}
			public string Combine(string path1, string path2) {
				// Joins paths through PathHelper. The separator reported below is always '/',
				// whatever the host system uses.
				return PathHelper.CombinePath(path1, path2);
			}

			public char DirectorySeparatorChar {
				get {
					return '/';
				}
			}
		}

		/// <summary>
		/// ZALRELIN.Device.IDeviceFileInfo implement
		/// </summary>
		internal class ArchiveFileEntry : ZALRELIN.Device.IDeviceFileInfo {
			/// <summary>
			/// Wraps one archive file; each property reads through to the wrapped ArchiveFileInfo
			/// when called.
			/// </summary>
			private ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fileInfo;

			public ArchiveFileEntry(ZALRELIN.Device.Backup.Archive.ArchiveFileInfo fileInfo) {
				this.fileInfo = fileInfo;
			}

			public string Path {

				get {
					return fileInfo.FullName;
				}
			}

			public ZALRELIN.Device.FileAttribute FileAttributes {
				get {
					return ZALRELIN.Device.FileAttribute.ReadWrite;
				}
			}

			public bool IsFolder {
				get {
					return false;
				}
			}

			/// <summary>
			/// Reports the entry's creation time as its last write time.
			/// </summary>
			public DateTime LastWriteTime {
				get {
					return fileInfo.CreationTime;
				}
			}

			public string ShortCutPath {
				get {
					return string.Empty;
				}
			}

			public bool HasChildFolder {
				get {
					return false;
				}
			}

			public string Name {
				get {
					return fileInfo.Name;
				}
			}

			public long Length {
				get {
					return fileInfo.Length;
				}
			}

			public DateTime CreationTime {
				get {
					return fileInfo.CreationTime;
				}
			}
		}

		/// <summary>
		/// ZALRELIN.Device.IDeviceFileInfo implement
		/// </summary>
		internal class ArchiveDirectoryEntry : ZALRELIN.Device.IDeviceFileInfo {
			/// <summary>
			/// Wraps one archive directory. It reports IsFolder as true, a Length of 0 and no child
			/// folders, and its ShortCutPath is its full path.
			/// </summary>
			private ZALRELIN.Device.Backup.Archive.ArchiveDirectoryInfo fileInfo;

			public ArchiveDirectoryEntry(ZALRELIN.Device.Backup.Archive.ArchiveDirectoryInfo fileInfo) {
				this.fileInfo = fileInfo;
			}

			public string Path {

				get {
					return fileInfo.FullName;
				}
			}

			public ZALRELIN.Device.FileAttribute FileAttributes {
				get {
					return ZALRELIN.Device.FileAttribute.ReadWrite;
				}
			}

			public bool IsFolder {
				get {
					return true;
				}
			}

			public DateTime LastWriteTime {
				get {
					return fileInfo.CreationTime;
				}
			}

			public string ShortCutPath {
				get {
					return fileInfo.FullName;
				}
			}

			public bool HasChildFolder {
				get {
					return false;
				}
			}

			public string Name {
				get {
					return fileInfo.Name;
				}
			}

			public DateTime CreationTime {
				get {
					return fileInfo.CreationTime;
				}
			}

			public long Length {
				get {
					return 0;
				}
			}
		}
	}
}
