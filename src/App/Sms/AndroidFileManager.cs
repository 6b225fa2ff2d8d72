using System;
using System.Xml.Serialization;
using System.Collections;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
	internal class AndroidFileManager : IFileManager, IUpdateDirectoryUserID
	{
		private class FileListState
		{
			public string path;
			public System.Collections.Generic.List<DeviceFileEntry> files;
			public IQResponseEventArgs response;

			public FileListState(
				string path,
				System.Collections.Generic.List<DeviceFileEntry> files)
			{
				this.path = path;
				this.files = files;
			}
		}

		private class DevicePathHelper : IDevicePath
		{
			public string Combine(string path1, string path2)
			{
				return DataConverter.CombinePaths(path1, path2);
			}

			public char DirectorySeparatorChar
			{
				// Device paths always use '/', whatever the desktop separator is.
				get { return '/'; }
			}
		}

		private AndroidDevice device;

		/// <summary>
		/// Every transfer, install, scan and thumbnail task is queued on this scheduler.
		/// </summary>
		readonly IAsyncTaskScheduler taskScheduler = new SingleAsyncTaskScheduler();
		readonly IAsyncTaskScheduler auxiliaryScheduler = new SingleAsyncTaskScheduler();

		internal AndroidFileManager(AndroidDevice device)
		{
			this.device = device;
		}

		public static string[] ExtensionsOfTypeOne = new string[] {
			EmbeddedStrings.DecodeString(3722),
			EmbeddedStrings.DecodeString(3729),
			EmbeddedStrings.DecodeString(3736),
			EmbeddedStrings.DecodeString(3745),
			EmbeddedStrings.DecodeString(3752),
			EmbeddedStrings.DecodeString(3759),
			EmbeddedStrings.DecodeString(3766),
			EmbeddedStrings.DecodeString(3773),
			EmbeddedStrings.DecodeString(3780),
			EmbeddedStrings.DecodeString(3787),
			EmbeddedStrings.DecodeString(3794),
			EmbeddedStrings.DecodeString(3801),
			EmbeddedStrings.DecodeString(3808),
			EmbeddedStrings.DecodeString(3815),
			EmbeddedStrings.DecodeString(3820),
			EmbeddedStrings.DecodeString(3829),
			EmbeddedStrings.DecodeString(3836),
			EmbeddedStrings.DecodeString(3843),
			EmbeddedStrings.DecodeString(3852),
			EmbeddedStrings.DecodeString(3859),
			EmbeddedStrings.DecodeString(3864),
			EmbeddedStrings.DecodeString(3871),
			EmbeddedStrings.DecodeString(3876),
			EmbeddedStrings.DecodeString(3887)
		};

		public static string[] ExtensionsOfTypeTwo = new string[] { 
			EmbeddedStrings.DecodeString(3894),
			EmbeddedStrings.DecodeString(3901),
			EmbeddedStrings.DecodeString(3908),
			EmbeddedStrings.DecodeString(3915),
			EmbeddedStrings.DecodeString(3922),
			EmbeddedStrings.DecodeString(3931),
			EmbeddedStrings.DecodeString(3938),
			EmbeddedStrings.DecodeString(3943),
			EmbeddedStrings.DecodeString(3952),
			EmbeddedStrings.DecodeString(3959),
			EmbeddedStrings.DecodeString(3966),
			EmbeddedStrings.DecodeString(3973),
			EmbeddedStrings.DecodeString(3980),
			EmbeddedStrings.DecodeString(3987),
			EmbeddedStrings.DecodeString(3994),
			EmbeddedStrings.DecodeString(4001),
			EmbeddedStrings.DecodeString(4008),
			EmbeddedStrings.DecodeString(4015),
			EmbeddedStrings.DecodeString(3729),
			EmbeddedStrings.DecodeString(4022),
			EmbeddedStrings.DecodeString(4027) 
		};

		public static string[] ExtensionsOfTypeFour = new string[] { 
			EmbeddedStrings.DecodeString(4034), 
			EmbeddedStrings.DecodeString(4041), 
			EmbeddedStrings.DecodeString(4050), 
			EmbeddedStrings.DecodeString(4059),
			EmbeddedStrings.DecodeString(4066),
			EmbeddedStrings.DecodeString(4073)
		};

		private static DevicePathHelper devicePath = new DevicePathHelper();

		#region IFileManager Members
		public IAsyncTask PutFile(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			FileUploadTask task = new FileUploadTask(device, source, deviceFile, completed, userState);
			bool res = taskScheduler.Start(task);
			return task;
		}

		public IAsyncTask GetFile(string deviceFile, IStreamStorage destStorage, SyncCompletedHandler completed, object userState)
		{
			FilePullTask task = new FilePullTask(device, deviceFile, destStorage, completed, userState);
			bool res = taskScheduler.Start(task);
			return task;
		}

		public IAsyncTask PutStream(IStreamSource source, int size, SyncCompletedHandler completed, object userState)
		{
			PartUploadTask task = new PartUploadTask(device, source, null, size, completed, userState);

			taskScheduler.Start(task);
			return task;
		}

		public IAsyncTask PutStreamToPath(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			MediaScanTask task = new MediaScanTask(device, source, deviceFile, completed, userState);
			bool res = taskScheduler.Start(task);

			return task;
		}

		public IAsyncTask PutStreamToLocation(string deviceFile, IStreamSource source, AppInstallLocation location, SyncCompletedHandler completed, object userState)
		{
			AppInstallTask task = new AppInstallTask(device, source, deviceFile, location, completed, userState);
			bool res = taskScheduler.Start(task);
			return task;
		}

		public IAsyncTask PutStreamWithHandler(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			MediaIndexTask task = new MediaIndexTask(device, source, deviceFile, completed, userState);
			bool res = taskScheduler.Start(task);

			return task;
		}

		public Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options)
		{
			// 60000 is the stream timeout in milliseconds.
			return MobileFileStream.Open(device.SessionMgr, deviceFile, mode, options, 60000, null, null);
		}

		public MediaType GetMediaType(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return MediaType.Unknown;
			}
			// Compared after trimming the leading dot and upper-casing, so the lists hold bare
			// upper-case extensions. A name with no extension yields an empty string and falls
			// through to None.
			string extension = System.IO.Path.GetExtension(fileName).TrimStart('.').ToUpper();
			// Order matters: an extension present in more than one list takes the first match.
			// Video is checked before Image, so an entry shared by the video and image lists is
			// reported as Video.
			if (Array.Exists<string>(
				ExtensionsOfTypeTwo,
				new Predicate<string>(
					delegate(string str) { return str == extension; }
				))
				  )
			{
				return MediaType.Video;
			}
			if (Array.Exists<string>(
				ExtensionsOfTypeOne,
				new Predicate<string>(
					delegate(string str) { return str == extension; }
				))
				  )
			{
				return MediaType.Image;
			}
			if (Array.Exists<string>(
				ExtensionsOfTypeFour,
				new Predicate<string>(
					delegate(string str) { return str == extension; }
				))
				  )
			{
				return MediaType.Audio;
			}
			return MediaType.Unknown;
		}

		public IAsyncTask CreateThumbnail(int index, Size resolution, string path, IStreamStorage storage, MediaType mediaType, SyncCompletedHandler completed, object userState)
		{
			// The index argument is ignored and 0 is always passed to the task.
			PhotoThumbnailTask task = new PhotoThumbnailTask(device, 0, path, storage, mediaType, resolution, completed, userState);
			bool res = taskScheduler.Start(task);
			return task;
		}

		public IAsyncTask GetThumbnail(IStreamStorage storage, string path, Size resolution, SyncCompletedHandler completed, object userState)
		{
			// The media kind is derived from the file extension, so a path with an unknown
			// extension is sent as None.
			MediaType mtype = GetMediaType(path);
			return CreateThumbnail(0, resolution, path, storage, mtype, completed, userState);
		}

		public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
		{
			// Results are requested in pages of 50. Each page passes through OnSearchFile, which
			// reduces it to a list of paths.
			return FileRequests.SearchFiles(device.Session, 50, path, key, OnSearchFile, pageCompleted, callback, userState);
		}

		public bool Delete(string path)
		{
			IAsyncTask res = FileRequests.DeleteFile(device.Session, path, null);
			// Waits up to 60 seconds; false means the delete did not finish in time or failed.
			return res.WaitDone(60000);
		}

		public bool Rename(string ExistingFileName, string FileName)
		{
			IAsyncTask res = FileRequests.RenameFile(device.Session, ExistingFileName, FileName, null);
			// Rename allows only 20 seconds, a shorter wait than delete.
			return res.WaitDone(20000);
		}

		public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
		{
			// One packet serves both operations; the copy flag selects Copy or Move.
			return device.Session.SendAsync(new IQPacket(IQPacketType.set, new CopyFileQuery(copy ? FileAction.copy : FileAction.move, srcFileName, destFileName)), completed, userState);
		}

		public bool Exists(string path)
		{
			var info = GetFileInfo(path);
			return (info != null);
		}

		public string GetFileMd5(string path)
		{
			// Stays empty when the path is empty, the query times out after 60 seconds, or the
			// device answers with anything other than a normal response.
			string md5 = string.Empty;
			if (!string.IsNullOrEmpty(path))
			{
				// The handler writes into the local captured by the closure; the method reads it
				// only after the wait, so the value seen is whatever arrived within the timeout.
				IQResponseEventHandler responseHandler = delegate(object sender, IQResponseEventArgs e)
				{
					if (e.State == IQResponseType.response)
					{
						var result = e.GetResponse<FileMd5Response>();
						md5 = result.MD5;
					}
				};

				IAsyncTask res = FileRequests.QueryFileMd5(device.Session, path, responseHandler);
				res.WaitDone(60000);
			}
			return md5;
		}

		/// <summary>
		/// Returns info about specified file
		/// </summary>
		/// <param name="path">Name of file which information will be returned</param>
		/// <returns>If file exists returns instance of IDeviceFileInfo, else return null</returns>
		public IDeviceFileInfo GetFileInfo(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				IIQAsyncResult res = FileRequests.GetFileProperties(device.Session, path, null);
				if (res.WaitDone())
				{
					FilePropResponse info = res.Response.GetResponse<FilePropResponse>();
					// A response can arrive for a path that does not exist; only an item flagged
					// as existing counts, so Exists, FileSize and IsDirectory all treat a missing
					// item as absent.
					if (info.item != null && info.item.isexists)
					{
						return new DeviceFileEntry(info.item);
					}
				} 
			}
			return null;

		}

		public long FileSize(string path)
		{
			IDeviceFileInfo info = GetFileInfo(path);
			if (null != info)
			{
				return info.Length;
			}
			// -1 marks a missing file or a failed query, so it stays distinct from a real
			// zero-length file.
			return -1;
		}

		public bool CreateDirectory(string path)
		{
			IIQAsyncResult res = FileRequests.CreateDirectory(device.Session, path, null, null, null);
			// Waits without an explicit timeout, unlike Delete and Rename.
			return (res.WaitDone());
		}

		public IIQAsyncResult CreateDirectoryAsync(string path, IQResponseEventHandler responseHandler, SyncCompletedHandler completed, object userState)
		{
			IIQAsyncResult res = FileRequests.CreateDirectory(device.Session, path, responseHandler, completed, userState);


			return res;
		}

		public bool UpdateDirectoryUserId(int uid, string path)
		{
			IIQAsyncResult res = FileRequests.UpdateUid(device.Session, uid, path, null);
			return (res.WaitDone());
		}

		public bool DeleteDirectoryRecursive(string path)
		{
			return (DeleteDirectory(path, true));
		}

		public bool DeleteDirectory(string path, bool recursive)
		{
			// A non-recursive delete refuses when the listing shows any plain file. Only files are
			// listed here, not subfolders, so a folder holding only subfolders still goes on to be
			// deleted.
			if (!recursive)
			{
				//check for children
				IDeviceFileInfo[] files = GetFiles(path);
				if (null != files && files.Length > 0)
				{
					return false;
				}
			}
			IIQAsyncResult res = FileRequests.DeleteFile(device.Session, path, null);
			return (res.WaitDone());
		}

		public IDeviceFileInfo[] GetFiles(string path)
		{
			System.Collections.Generic.List<DeviceFileEntry> files = new System.Collections.Generic.List<DeviceFileEntry>();
			FileListState state = new FileListState(path, files);

			// Lists only plain files, 50 per page; the false flag differs from the other two
			// listings, which pass true.
			IIQAsyncResult res = FileRequests.ListDirectory(
				device.Session,
				50,
				path,
				FileSearchOption.file,
				false,
				OnFileListResponse,
				null,
				null,
				state);

			if (!res.WaitDone())
			{
				if (state.response != null)
				{
					// Only error code 6 is raised as an exception; any other failure, or a failure
					// with no response at all, returns whatever entries arrived before it,
					// possibly none.
					if (state.response.ErrorCode == 6)
					{
						throw new MobileIOException(state.response.ErrorText, state.response.ErrorCode);
					}
				}
			}
			return files.ToArray();

		}

		public IDeviceFileInfo[] GetDirectories(string path)
		{
			System.Collections.Generic.List<DeviceFileEntry> files = new System.Collections.Generic.List<DeviceFileEntry>();
			FileListState state = new FileListState(path, files);

			IIQAsyncResult res = FileRequests.ListDirectory(
				device.Session,
				50,
				path,
				FileSearchOption.dir,
				true,
				OnFileListResponse,
				null,
				null,
				state);

			if (!res.WaitDone())
			{
				if (state.response != null)
				{
					if (state.response.ErrorCode == 6)
					{
						throw new MobileIOException(state.response.ErrorText, state.response.ErrorCode);
					}
				}
			}
			return files.ToArray();
		}

		public IDeviceFileInfo[] GetFileAndDirectories(string path)
		{
			System.Collections.Generic.List<DeviceFileEntry> files = new System.Collections.Generic.List<DeviceFileEntry>();
			FileListState state = new FileListState(path, files);

			IIQAsyncResult res = FileRequests.ListDirectory(
				device.Session,
				50,
				path,
				FileSearchOption.all,
				true,
				OnFileListResponse,
				null,
				null,
				state);

			if (!res.WaitDone())
			{
				if (state.response != null)
				{
					if (state.response.ErrorCode == 6)
					{
						throw new MobileIOException(state.response.ErrorText, state.response.ErrorCode);
					}
				}
			}
			return files.ToArray();
		}

		void OnFileListResponse(object sender, IQResponseEventArgs e)
		{
			// Runs once per page of the listing, so entries accumulate across pages into the
			// shared list. The last response seen is kept so the caller can inspect its error
			// after the wait.
			FileListState state = (FileListState)e.UserState;
			state.response = e;
			if (e.State == IQResponseType.response)
			{
				var result = e.GetResponse<FileResponse>();
				if (null != result.items)
				{
					foreach (FileResponse.FileNode node in result.items)
					{
						// Entries are built with the listed directory path so each one can carry
						// its full location.
						DeviceFileEntry item = new DeviceFileEntry(node, state.path);
						state.files.Add(item);
					}
				}
			}
		}

		void OnSearchFile(object sender, IQResponseEventArgs e)
		{
			if (e.State == IQResponseType.response)
			{
				FileSearchResponse result = e.GetResponse<FileSearchResponse>();
				if (null != result.items)
				{
					ArrayList paths = new ArrayList();
					foreach (FileSearchResponse.SearchFileNode node in result.items)
					{
						paths.Add(node.path);
					}
					// Set only when the page has items; an empty or failed page leaves PageItems
					// as it was.
					e.PageItems = paths;
				}
			}
		}

		/// <summary>
		/// Checks if the specified path is a directory or file from remote device.
		/// </summary>
		/// <param name="path">The path to check.</param>
		/// <returns>true if the specified path is a directory;otherwise, false.</returns>
		public bool IsDirectory(string path)
		{
			var info = GetFileInfo(path);
			// A missing path reports false, the same as an existing file.
			return (null != info) ? info.IsFolder : false;
		}

		public IDevicePath Path
		{
			get { return devicePath; }
		}
		#endregion
	}
}
