/*
 * Implements IFileManager on top of an IFileAccess device handle. Most members forward to one
 * device call. Listings fetch paths and then rebuild each entry through GetFileInfo. Uploads and
 * downloads run as AsyncTask subclasses that start before they are returned. Device paths are
 * joined with '/' by one static helper exposed through Path. Static helpers copy synchronously
 * between a device stream and a local file or stream through StreamCopier, with success read from
 * a callback object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device;
namespace App.Media {
  internal class DeviceFileManager : ZALRELIN.Device.IFileManager
  {
    internal const String DirectoryTypeName = "S_IFDIR";

    /// <summary>
    /// The helper is static and holds no state, so all managers share this one instance through
    /// Path.
    /// </summary>
    private static DeviceFileManager.DevicePathHelper devicePath = new DeviceFileManager.DevicePathHelper();
    private IFileAccess deviceAccess;
    internal DeviceFileManager(IFileAccess deviceAccess)
    {
      this.deviceAccess = deviceAccess;
    }

    /// <summary>
    /// StartUploadTask calls Start before returning, so the caller receives a task that is already
    /// running.
    /// </summary>
    public IAsyncTask PutFile(String deviceFile, IStreamSource source, SyncCompletedHandler completed, Object userState)
    {
      return
        DeviceFileManager.StartUploadTask(deviceAccess, deviceFile, source, completed, userState);
    }

    public IAsyncTask GetFile(String deviceFile, IStreamStorage storage, SyncCompletedHandler completed, Object userState)
    {
      return
        DeviceFileManager.StartDownloadTask(deviceAccess, deviceFile, storage, completed, userState);
    }

    /// <summary>
    /// Wrapping the local path in FileStorage lets this reuse the same download task as GetFile.
    /// </summary>
    public IAsyncTask GetFileToLocalPath(String deviceFile, String localFile, SyncCompletedHandler completed, Object userState)
    {
      return
        DeviceFileManager.StartDownloadTask(deviceAccess, deviceFile, new FileStorage(localFile), completed, userState);
    }

    public bool Delete(String path)
    {
      TrackRecord record;
      if (deviceAccess.TryGetFile(out record, path))
      {
        if (record.Owner == EntryKind.Directory2)
          return deviceAccess.DirectoryExists(path);
        if (record.Owner == EntryKind.File2)
          return deviceAccess.DeleteFile(path);
      }
      return false;
    }

    public bool Rename(String existingFileName, String fileName)
    {
      return deviceAccess.RenameFile(existingFileName, fileName);
    }

    public IAsyncTask MoveFile(String srcFileName, String destFileName, Boolean copy, SyncCompletedHandler completed, Object userState)
    {
      var task = new DummyAsyncTask(false, completed, userState);
      return task;
    }

    /// <summary>
    /// A missing path and an empty file both give 0, so a result of 0 cannot tell them apart.
    /// </summary>
    public Int64 FileSize(String path)
    {
      IDeviceFileInfo deviceFileInfo = GetFileInfo(path);
      if (deviceFileInfo != null)
        return deviceFileInfo.Length;
      return 0;
    }

    public Boolean CreateDirectory(String path)
    {
      return deviceAccess.FileExists(path);
    }

    public 
    Boolean DeleteFileEntry(String path)
    {
      return deviceAccess.DirectoryExists(path);
    }

    public Boolean DeleteDirectory(String path, Boolean recursive)
    {
      return deviceAccess.DirectoryExists(path);
    }

    public Boolean Exists(String path)
    {
      if (deviceAccess.DeleteDirectory(path))
        return true;
      if (deviceAccess.PathExists(path))
        return true;
      return false;
    }

    public String GetFileMd5(String path)
    {
      return string.Empty;
    }

    public IDeviceFileInfo GetFileInfo(String path)
    {
      TrackRecord record;
      if (deviceAccess.TryGetFile(out record, path))
      {
        // hasChildFolder is computed with a second device call that lists directories under the
        // path. Each GetFileInfo therefore costs a lookup plus a listing.
        return new DeviceFileInfo(record, (deviceAccess.ListDirectories(path).Length > 0));
      }
      return null;
    }

    public IDeviceFileInfo[] GetFiles(String path)
    {
      List<IDeviceFileInfo> deviceFileInfoList = new List<IDeviceFileInfo>();
      // Each listed path is looked up again. A path that TryGetFile no longer finds adds a null
      // element to the returned array.
      foreach (String file in deviceAccess.ListFiles(path))
        deviceFileInfoList.Add(GetFileInfo(file));
      return deviceFileInfoList.ToArray();
    }

    public IDeviceFileInfo[] GetDirectories(String path)
    {
      List<IDeviceFileInfo> deviceFileInfoList = new List<IDeviceFileInfo>();
      foreach (String directory in deviceAccess.ListDirectories(path))
        deviceFileInfoList.Add(GetFileInfo(directory));
      return deviceFileInfoList.ToArray();
    }

    public IDeviceFileInfo[] GetFileAndDirectories(String path)
    {
      List<IDeviceFileInfo> deviceFileInfoList =
        new List<IDeviceFileInfo>();
      // Combining the File2 and Directory2 flags returns both kinds in one listing. Each entry
      // then goes through GetFileInfo, with the same null-for-missing rule as GetFiles.
      foreach (String entryPath in
        deviceAccess.ListFilesFiltered(path,
          EntryKind.File2 |
          EntryKind.Directory2))
      {
        IDeviceFileInfo fileInfo = GetFileInfo(entryPath);
        deviceFileInfoList.Add(fileInfo);
      }
      return deviceFileInfoList.ToArray();
    }

    public Boolean IsDirectory(String path)
    {
      TrackRecord record;
      // The && short-circuits, so record.Owner is read only after TryGetFile has filled the
      // record.
      return
        deviceAccess.TryGetFile(out record, path) &&
        record.Owner == EntryKind.Directory2;
    }

    public IAsyncTask GetThumbnail(IStreamStorage stream, String path, System.Drawing.Size resolution, SyncCompletedHandler completed, Object userState)
    {
      var task = new DummyAsyncTask(false, completed, userState);
      return task;
    }

    public IAsyncTask Search(String path, String key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, Object userState)
    {
      return null;
    }

    public Stream Open(String deviceFile, FileStreamAccess fileAccess, FileOptions options)
    {
      // None stays in place when fileAccess matches none of the three cases, for example when
      // no flags are set.
      var fileMode = FileOpenMode.None;

      // The switch compares exact values, so only exactly Read|Write maps to Rdwr. For example,
      // Read alone maps to RdOnly.
      switch (fileAccess)
      {
        case FileStreamAccess.Read | FileStreamAccess.Write:
          fileMode = FileOpenMode.Rdwr;
          break;
        case FileStreamAccess.Write:
          fileMode = FileOpenMode.WrOnly;
          break;
        case FileStreamAccess.Read:
          fileMode = FileOpenMode.RdOnly;
          break;
      }

      return deviceAccess.OpenStream(deviceFile, fileMode);
    }

    private class DevicePathHelper : IDevicePath
    {
      #region Implementation of IDevicePath

      public String Combine(String path1, String path2)
      {
        // Combine joins with the platform separator, and Replace then turns that into '/'. On
        // Windows, Combine("Music", "a.mp3") yields "Music\a.mp3" and then "Music/a.mp3". Where
        // the platform separator is already '/', Replace changes nothing.
        return System.IO.Path.Combine(path1, path2).Replace(System.IO.Path.DirectorySeparatorChar, DirectorySeparatorChar);
      }

      public Char DirectorySeparatorChar
      {
        get { return '/'; }
      }

      #endregion
    }

    /// <summary>
    /// Both factories construct the task and call Start in one step, so no caller holds an
    /// unstarted transfer task.
    /// </summary>
    internal static IAsyncTask StartDownloadTask(IFileAccess deviceAccess, String deviceFile, IStreamStorage storage, SyncCompletedHandler completed, Object userState)
    {
      var task = new DeviceFileManager.FileDownloadTask(deviceAccess, deviceFile, storage, completed, userState);
      task.Start();
      return task;
    }

    internal static IAsyncTask StartUploadTask(IFileAccess deviceAccess, String deviceFile, IStreamSource source, SyncCompletedHandler completed, Object userState)
    {
      var task = new DeviceFileManager.FileUploadTask(deviceAccess, deviceFile, source, completed, userState);
      task.Start();
      return task;
    }

    #region Nested type: FileDownloadTask

    private class FileDownloadTask : AsyncTask
    {
      private String deviceFile;
      private IFileAccess deviceAccess;
      private IStreamStorage storage;

      public FileDownloadTask(IFileAccess deviceAccess, String deviceFile, IStreamStorage storage, SyncCompletedHandler completed, Object userState)
        : base(completed, userState)
      {
        this.deviceAccess = deviceAccess;
        this.deviceFile = deviceFile;
        this.storage = storage;
      }

      /// <summary>
      /// When the first deviceAccess call returns false, the task fails with ErrorText built from
      /// string-table entry 5129 and the device path. No stream is opened in that case.
      /// </summary>
      protected override Boolean OnWork(Object workUserState)
      {
        if (!deviceAccess.DeleteDirectory(deviceFile))
        {
          this.ErrorText = string.Format(StringTable.ReadString(5129),
                                         deviceFile);
          return false;
        }

        using (var deviceStream = deviceAccess.OpenStream(deviceFile, FileOpenMode.RdOnly))
        {
          // The local stream is created with a SequentialScan hint. The finally block disposes it
          // even if the copy throws, and the null check covers Create returning null.
          Stream stream = storage.Create(FileOptions.SequentialScan);
          try
          {
            return ExecuteTask(StreamHelper.CopyToAsync(deviceStream, stream));
          }
          finally
          {
            if (stream != null)
            {
              stream.Dispose();
            }
          }
        }
      }
    }

    #endregion

    #region Nested type: FileUploadTask

    private class FileUploadTask : AsyncTask
    {
      private String deviceFile;
      private IFileAccess deviceAccess;
      private IStreamSource source;

      public FileUploadTask(IFileAccess deviceAccess, String deviceFile, IStreamSource source, SyncCompletedHandler completed, Object userState)
        : base(completed, userState)
      {
        this.deviceAccess = deviceAccess;
        this.deviceFile = deviceFile;
        this.source = source;
      }

      protected override Boolean OnWork(Object workUserState)
      {
        // The task fails without copying when the device path already exists. It uses the same
        // message entry as the download.
        if (deviceAccess.PathExists(deviceFile))
        {
          this.ErrorText = string.Format(StringTable.ReadString(5129),
                                         deviceFile);
          return false;
        }

        // The source opens before the device stream, and the nested usings dispose the device
        // stream first, then the source.
        using (Stream sourceStream = source.OpenRead(FileOptions.SequentialScan))
        {
          using (Stream deviceStream = deviceAccess.OpenWrite(deviceFile))
          {
            return ExecuteTask(StreamHelper.CopyToAsync(sourceStream, deviceStream));
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Creates the local parent folder, then checks free space on the local drive against the
    /// device stream length. It copies in 65536-byte chunks through StreamCopier. The inner catch
    /// turns any open or copy failure into Failure and still reaches NotifyComplete. Failures
    /// outside it, such as creating the folder, return false without notifying the callback.
    /// </summary>
    internal static Boolean CopyFileFromDevice(IFileAccess deviceAccess, String deviceFile, String localFile, ISyncCallback callback)
    {
      Boolean flag;
      try
      {
        String dir = System.IO.Path.GetDirectoryName(localFile);
        if (Directory.Exists(dir) == false)
        {
          var created = Directory.CreateDirectory(dir);
        }

        try
        {
          using (Stream deviceStream = deviceAccess.OpenStream(deviceFile, FileOpenMode.RdOnly))
          {
            DriveInfo drive = new DriveInfo(System.IO.Path.GetPathRoot(localFile));
            // For example, a 10 MB device file with 5 MB free fails here, and no local file is
            // created.
            if (drive.AvailableFreeSpace <
              deviceStream.Length)
            {
              // Because of |=, error bits already set on the callback are kept.
              callback.ErrorCode |= 257;
              // INSUFFICIENT_FREE_SPACE
              callback.ErrorText = StringTable.ReadString(5080);
              callback.Result = SyncResult.Failure;
            }
            else
            {
              using (FileStream localStream = System.IO.File.Create(localFile))
              {
                var copier = new StreamCopier(deviceStream, localStream, callback, null, 65536, false);

                copier.Copy();

              }
            }
          }
        }
        catch
        {
          callback.Result = SyncResult.Failure;
        }
        callback.NotifyComplete();
        // The result is read back from the callback, so a copier that reports failure through it
        // makes this false.
        return callback.Result == SyncResult.Success;
      }
      catch
      {
        flag = false;
      }
      return flag;
    }

    internal static Boolean CopyStreamToDevice(IFileAccess deviceAccess, String deviceFile, Stream source)
    {
      // The device stream is opened read-write, and the using closes it after the copy.
      using (Stream deviceStream = deviceAccess.OpenStream(deviceFile, FileOpenMode.Rdwr))
      {
        var state = new SyncCallback();

        // 1048576 bytes is a 1 MiB buffer. Success is read from the SyncCallback after Copy returns.
        var copier = new StreamCopier(source, deviceStream, state, null, 1048576);
        copier.Copy();

        return state.Result == SyncResult.Success;
      }
    }

    #region Implementation of IFileManager

    public IDevicePath Path
    {
      get { return devicePath; }
    }

    #endregion
  }
}
