/*
 * Defines a photo list bound to one folder and a family of asynchronous tasks that move files
 * between the PC and an Android device. Upload tasks push a source stream either through ADB or by
 * copying it into a MobileFileStream opened over the device's port forwarder. Subclasses either
 * swap the target stream or, after a successful copy, send a follow-up request: a media scan, a
 * file-receive notice or an app install. Pull tasks do the reverse, and they delete a partly
 * written local file when the copy does not succeed. Every task reads its device, forwarder and
 * session through AndroidTaskBase.
 */
using System;
using DORLAVIO.Localization;
using System.IO;
using System.Drawing;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    #region PhotoList
    /// <summary>
    /// Photo list owned by a single PhotoFolder, whose path is used as the prefix for every photo
    /// added through Add.
    /// </summary>
    class PhotoList :
        DataItemList<Photo, IPhoto>,
        IPhotoList
    {
        private PhotoFolder _folder;

        public PhotoList(PhotoFolder folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Runs the base commit handling first, then bumps the version of the manager's whole
        /// folder list, so a commit in any one folder's photo list is seen as a change of the
        /// folder list. The cast requires FolderList to be a DataItemListInternal.
        /// </summary>
        protected override void OnItemCommited(DataItemCommitEventArgs e)
        {
            base.OnItemCommited(e);

            ((DataItemListInternal)_folder.Manager.FolderList).IncVersion();
        }

        public IPhoto Add(string destFileName)
        {
            // Reads the clock once so that the create time and the modified time are identical.
            DateTime now = DateTime.Now;
            return Add(destFileName, MediaType.Photo, now, now);
        }

        public IPhoto Add(string destFileName, MediaType mediaType,
            DateTime createTime, DateTime modifiedTime)
        {
            // If the root of the name contains a drive separator, as "C:\\pics\\a.jpg" does, only
            // "a.jpg" is kept and placed directly in the folder. Names without such a root are
            // combined as given, so a relative subpath survives.
            if (Path.GetPathRoot(destFileName).Contains(":\\"))
            {
                destFileName = Path.GetFileName(destFileName);
            }
            string path = DataConverter.CombinePaths(_folder.Path, destFileName);
            // The display name drops the extension, so "a.jpg" is named "a" while the path keeps
            // the full file name.
            string name = Path.GetFileNameWithoutExtension(destFileName);

            // The new photo is built with 0 as its second argument and is added to this list
            // before it is returned, so callers get the same instance the list holds.
            Photo newItem = new Photo(_folder, 0, name, path, mediaType,
                createTime, modifiedTime);
            Add(newItem);

            return newItem;
        }

        // If success then return the Photo object, otheriwise return null.
        public Photo FindPhoto(object obj)
        {
            // Linear scan using MediaId.Equals(obj), so with duplicate ids the earliest item in
            // list order is returned.
            foreach (Photo item in this)
            {
                if (item.MediaId.Equals(obj))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// The interface lookup shares FindPhoto's scan and its null result when nothing matches.
        /// </summary>
        IPhoto IPhotoList.Find(object obj)
        {
            return FindPhoto(obj);
        }

        #region IPhotoList
        /// <summary>
        /// The explicit IPhotoList members only forward to the base list, so removal and clearing
        /// keep the base list's behaviour.
        /// </summary>
        void IPhotoList.Clear()
        {
            base.Clear();
        }

        bool IPhotoList.Remove(IPhoto value)
        {
            return base.Remove(value);
        }

        void IPhotoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// Through the interface the indexer is read-only.
        /// </summary>
        IPhoto IPhotoList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
        #endregion
    }
    #endregion

    #region AndroidDevice.Photos Task
    /// <summary>
    /// Common base for device tasks. It captures device.SessionMgr once at construction, and
    /// Session re-reads that forwarder's Protocol on each access.
    /// </summary>
    class AndroidTaskBase : AsyncTask
    {
        protected AndroidDevice device;
        protected AdbPortForwarder forwarder;

        public AndroidTaskBase(AndroidDevice device, SyncCompletedHandler onCompleted,
            object handlerArgs)
            : base(onCompleted, handlerArgs)
        {
            this.device = device;
            forwarder = device.SessionMgr;
        }

        public void MarkFailed()
        {
            // Only clears IsSuccess. The callbacks and catch blocks below use it to fail a task
            // without throwing.
            IsSuccess = false;
        }

        public AndroidDevice Device
        {
            get { return device; }
        }

        public AdbPortForwarder Forwarder
        {
            get { return forwarder; }
        }

        public DeviceSession Session
        {
            get { return forwarder.Protocol; }
        }
    }

    class FileUploadTask : AndroidTaskBase
    {
        private IStreamSource _source;
        private string _destFileName;

        public FileUploadTask(AndroidDevice device, IStreamSource source,
            string destFileName, SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, onCompleted, handlerArgs)
        {
            _source = source;
            _destFileName = destFileName;
        }

        /// <summary>
        /// Virtual so subclasses can supply the source stream another way; the default opens it for
        /// sequential reading.
        /// </summary>
        protected virtual Stream OpenSource()
        {
            return _source.OpenRead(FileOptions.SequentialScan);
        }

        /// <summary>
        /// Opens the remote file in create mode and passes the expected length. Subclasses override
        /// this to open a different kind of target.
        /// </summary>
        internal virtual MobileFileStream CreateTarget(long length)
        {
            return MobileFileStream.OpenAt(
                Forwarder, _destFileName, FileStreamMode.create, FileOptions.SequentialScan,
                length, 20000, null, null);
        }

        protected override bool OnWork(object args)
        {
            DeviceSession session = Session;
            IStorageSpaceInfo external = device.StorageInfos.ExternalCard;

            // True only when the destination is non-empty, the Android version is at least 4.4,
            // storage exists, the external card has free space and a root path, and the
            // destination contains that root. For example, with root "/storage/ext", the
            // destination "/storage/ext/DCIM/a.jpg" on 4.4 qualifies.
            bool inPhoneSdCard = !string.IsNullOrEmpty(_destFileName) 
                && device.DeviceInfo.OSVersionCode.CompareTo(new Version(4, 4)) >= 0 
                && device.IsStorageExists
                && external.Available > 0 
                && !string.IsNullOrEmpty(external.RootPath)
                && _destFileName.Contains(external.RootPath);

            // 1.Use ADB on Desktop OS
            if (device.Connection.IsSupportADB && (inPhoneSdCard || (session != null && !session.AvoidAdb)))
            {
                return ExecuteTask(ADBFileHelper.PushFile(
                    device.Connection.DeviceInfo.PSN,
                    _source, _destFileName, true, null, null), 1d);
            }

            StepCount = 1;

            // 2.Use MEI Communication API
            if (!IsCancelled && session != null)
            {
                try
                {
                    bool done = false;
                    using (Stream stream = OpenSource())
                    {
                        long streamLength = _source.Length;
                        // For a seekable stream only the remaining bytes count: a 1000-byte stream
                        // at position 200 gives 800.
                        if (stream.CanSeek)
                        {
                            streamLength = stream.Length - stream.Position;
                        }
                        else
                        {
                            try
                            {
                                // If Length throws here, the exception is logged and the length
                                // reported by the source is kept.
                                streamLength = stream.Length;
                            }
                            catch (Exception exp)
                            {
                                Loger.WriteLine("HTC的mms临时文件无法修改属性", exp);
                            }
                        }

                        using (MobileFileStream target = CreateTarget(streamLength))
                        {
                            // The target is pre-sized only for a positive length and a writable
                            // stream. A zero or unknown length skips the pre-sizing and leaves the
                            // copy to grow the file.
                            if (streamLength > 0 && target.CanWrite)
                            {
                                target.SetLength(streamLength);
                            }

                            // Copies in 65536-byte chunks and waits for that copy task, which
                            // counts with weight 1. Its result becomes the upload result.
                            done = ExecuteTask(StreamHelper.CopyToAsync(stream, target, 65536), 1d);
                            IncStep();
                        }
                    }

                    return done;
                }
                catch (MobileIOException exp)
                {
                    if (!IsCancelled)
                    {
                        Error = exp;
                        ErrorCode = (int)exp.ErrorCode;
                        ErrorText = exp.Message;

                        System.Diagnostics.Trace.WriteLine(ML.GetText("message.Failed", "message.Failed") + ErrorText);
                    }
                }
                catch (Exception exp)
                {
                    // A general exception carries no device error code, so only Error and
                    // ErrorText are set here.
                    if (!IsCancelled)
                    {
                        Error = exp;
                        ErrorText = exp.Message;

                        System.Diagnostics.Trace.WriteLine(ML.GetText("message.Failed", "message.Failed") + ErrorText);
                    }
                }
            }

            return false;
        }

        public IStreamSource Source
        {
            get { return _source; }
        }

        public string RemotePath
        {
            get { return _destFileName; }
        }
    }

    /// <summary>
    /// Upload variant whose target is an MMS part tied to a progress file id.
    /// </summary>
    class PartUploadTask : FileUploadTask
    {
        private int _progressFileID;

        public PartUploadTask(AndroidDevice device, IStreamSource source,
            string destFileName, int progressFileID, SyncCompletedHandler onCompleted,
            object handlerArgs)
            : base(device, source, destFileName, onCompleted, handlerArgs)
        {
            _progressFileID = progressFileID;
        }

        internal override MobileFileStream CreateTarget(long length)
        {
            // Opens the target through InitMms with the mmspart action and passes _progressFileID
            // along, instead of a plain file create.
            return MobileFileStream.InitMms(
                Forwarder, RemotePath, FileStreamMode.create, FileOptions.SequentialScan,
                FileAction.mmspart, length, 100000, _progressFileID, null, null);
        }
    }

    class MediaScanTask : FileUploadTask
    {
        private MediaScanResponse _response;

        public MediaScanTask(AndroidDevice device, IStreamSource source,
            string destFileName, SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, source, destFileName, onCompleted, handlerArgs) { }

        protected override bool OnWork(object args)
        {
            // Adds one step for the scan that follows the upload.
            StepCount++;

            // The scan request is sent only after a successful upload, and the method's result
            // then comes from waiting on that request.
            bool onWorkResult = base.OnWork(args);
            if (onWorkResult)
            {
                // Wait media content is updated
                onWorkResult = WaitTaskDone(MediaRequests.ScanMedia(Session, RemotePath, OnScanCompleted, null));
                IncStep();
            }

            return onWorkResult;
        }

        void OnScanCompleted(object sender, IQResponseEventArgs e)
        {
            // A missing response body or a timeout marks the task failed, and a cancelled reply
            // cancels the whole task. The error state records the code and text but does not call
            // MarkFailed.
            switch (e.State)
            {
                case IQResponseType.response:
                    _response = e.GetResponse<MediaScanResponse>();
                    if (_response == null)
                    {
                        MarkFailed();
                    }
                    break;
                case IQResponseType.cancelled:
                    Cancel();
                    break;
                case IQResponseType.error:
                    ErrorCode = e.ErrorCode;
                    ErrorText = e.ErrorText;
                    break;
                case IQResponseType.timeout:
                    MarkFailed();
                    break;
            }
        }

        public MediaScanResponse ScanResponse
        {
            get { return _response; }
        }
    }

    class MediaIndexTask : FileUploadTask
    {
        public MediaIndexTask(AndroidDevice device, IStreamSource source,
            string destFileName, SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, source, destFileName, onCompleted, handlerArgs) { }

        protected override bool OnWork(object args)
        {
            // Adds one step for the file-receive request that follows the upload.
            StepCount++;

            bool onWorkResult = base.OnWork(args);
            if (onWorkResult)
            {
                // Wait media content is updated
                onWorkResult = WaitTaskDone(FileRequests.RequestFileReceive(Session, RemotePath, null));
                IncStep();
            }

            return onWorkResult;
        }
    }

    class AppInstallTask : FileUploadTask
    {
        private InstallAppResponse _response;
        private AppInstallLocation _location;
        /// <summary>
        /// The install request is kept so that Cancel can stop it while it is in flight.
        /// </summary>
        private IAsyncTask _iqTask = null;

        public AppInstallTask(AndroidDevice device, IStreamSource source, string destFileName,
            AppInstallLocation location, SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, source, destFileName, onCompleted, handlerArgs)
        {
            _location = location;
        }

        public override void Cancel()
        {
            // Cancels the pending install request before the task itself. Before the upload
            // finishes, _iqTask is still null and only the base cancel runs.
            if (_iqTask != null)
            {
                _iqTask.Cancel();
            }

            base.Cancel();
        }

        protected override bool OnWork(object args)
        {
            // The return value is only the upload's result. The install outcome reaches the task
            // through OnInstallCompleted, which calls MarkFailed, and the value ExecuteTask
            // returns is not used.
            bool onWorkResult = base.OnWork(args);
            if (onWorkResult)
            {
                _iqTask = AppRequests.AddApp(Session, RemotePath, _location, OnInstallCompleted, null, null);
                ExecuteTask(_iqTask);
            }

            return onWorkResult;
        }

        void OnInstallCompleted(object sender, IQResponseEventArgs e)
        {
            // Cancelled, error and timeout replies are all handled alike: the code and text are
            // recorded and the task is marked failed. Only a normal response stores
            // InstallResponse.
            switch (e.State)
            {
                case IQResponseType.response:
                    _response = e.GetResponse<InstallAppResponse>();
                    break;
                case IQResponseType.cancelled:
                case IQResponseType.error:
                case IQResponseType.timeout:
                    ErrorCode = e.ErrorCode;
                    ErrorText = e.ErrorText;
                    MarkFailed();
                    break;
            }
        }

        public InstallAppResponse InstallResponse
        {
            get { return _response; }
        }
    }

    /// <summary>
    /// Adds nothing to FileUploadTask and runs the plain upload path unchanged.
    /// </summary>
    class SimpleFileUploadTask : FileUploadTask
    {
        public SimpleFileUploadTask(AndroidDevice device, IStreamSource source,
            string destFileName, SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, source, destFileName, onCompleted, handlerArgs) { }
    }

    /// <summary>
    /// Copies one remote file into local storage, either through ADB or through a MobileFileStream.
    /// </summary>
    class FilePullTask : AndroidTaskBase
    {
        protected string remotePath;
        protected IStreamStorage localStorage;

        public FilePullTask(AndroidDevice device, string remotePath, IStreamStorage localStorage,
            SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, onCompleted, handlerArgs)
        {
            this.remotePath = remotePath;
            this.localStorage = localStorage;
        }

        internal virtual MobileFileStream OpenRemoteStream()
        {
            return MobileFileStream.Open(
                device.SessionMgr, remotePath, FileStreamAccess.Read,
                FileOptions.SequentialScan, 20000, null, null);
        }

        internal virtual Stream CreateLocalStream()
        {
            return localStorage.Create(FileOptions.SequentialScan);
        }

        protected override bool OnWork(object args)
        {
            DeviceSession session = Session;

            // 1.Use ADB on Desktop OS
            if (device.Connection.IsSupportADB && session != null && !session.AvoidAdb && !string.IsNullOrEmpty(remotePath))
            {
                return ExecuteTask(ADBFileHelper.PullFile(
                    device.Connection.DeviceInfo.PSN,
                    remotePath, localStorage, true, null, null), 1d);
            }

            // Starts as false and is set only by a completed ExecuteTask, so any exception leaves
            // the result false and triggers the cleanup below.
            bool? onWorkResult = false;

            // 2.Use MEI Communication API
            if (!IsCancelled && session != null)
            {
                try
                {
                    // The remote stream is opened before the local one, so a failed remote open
                    // never creates a local file.
                    using (MobileFileStream source = OpenRemoteStream())
                    {
                        using (Stream target = CreateLocalStream())
                        {
                            AsyncTask task = StreamHelper.CopyToAsync(
                                source, target, 65536);

                            onWorkResult = ExecuteTask(task, 1d);
                        }
                    }
                }
                catch (MobileIOException exp)
                {
                    if (!IsCancelled)
                    {
                        Error = exp;
                        ErrorCode = (int)exp.ErrorCode;
                        ErrorText = exp.Message;

                        System.Diagnostics.Trace.WriteLine(ML.GetText("message.Failed", "message.Failed") + ErrorText);

                        // Unlike the upload catches, both pull catches call MarkFailed when the
                        // task was not cancelled.
                        MarkFailed();
                    }
                }
                catch (Exception exp)
                {
                    if (!IsCancelled)
                    {
                        ErrorText = exp.Message;

                        System.Diagnostics.Trace.WriteLine(ML.GetText("message.Failed", "message.Failed") + ErrorText);

                        MarkFailed();
                    }
                }
                finally
                {
                    // The finally block runs after both using blocks have closed the streams. The
                    // partly written file is deleted only when the storage is file-backed and
                    // exists, and other storage kinds are left as they are.
                    if (!(bool)onWorkResult)
                    {// Delete the partly createed file
                        IFileStreamStorage fileStore = localStorage as IFileStreamStorage;
                        if (fileStore != null)
                        {
                            if (fileStore.Exists)
                            {
                                fileStore.Delete();
                            }
                        }
                    }
                }
            }

            return (bool)onWorkResult;
        }

        public string RemotePath
        {
            get { return remotePath; }
        }

        public IStreamStorage LocalStorage
        {
            get { return localStorage; }
        }
    }

    /// <summary>
    /// Pull variant that fetches a thumbnail of the given size and media type, referenced by a
    /// transfer id.
    /// </summary>
    class PhotoThumbnailTask : FilePullTask
    {
        private int _transferID;
        private MediaType _mediaType;
        private Size _targetSize;

        public PhotoThumbnailTask(AndroidDevice device,
            int transferID, string srcFileName, IStreamStorage destStorage,
            MediaType mediaType, Size targetSize,
            SyncCompletedHandler onCompleted, object handlerArgs)
            : base(device, srcFileName, destStorage, onCompleted, handlerArgs)
        {
            _transferID = transferID;
            _mediaType = mediaType;
            _targetSize = targetSize;
        }

        /// <summary>
        /// Only the remote stream is replaced, so a local file is still deleted on failure. When
        /// the base ADB branch applies, the file at RemotePath is pulled as it is.
        /// </summary>
        internal override MobileFileStream OpenRemoteStream()
        {
            return MobileFileStream.OpenThumbnail(Forwarder, _transferID,
                RemotePath, _mediaType, _targetSize);
        }
    }
    #endregion
}
