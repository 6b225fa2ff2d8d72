/*
 * Reads the device's photo folders into the folder list. Load sets the state to Changing and
 * starts an async task. Its worker clears the list, opens a device handle, walks the directory
 * tree from a root path, and then closes the handle. In each folder, files that are readable,
 * non-empty and carry a listed extension are added as photos, and folders left with no items are
 * rejected. Each run ends in Completed or Error and increments the version counter, so callers can
 * tell that a reload happened. The worker locks the manager so that two loads cannot interleave,
 * and saving throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device;

namespace Contacts
{
    class PhotoSyncManager : IPhotoManager
    {
        private SyncState m_nPhotoSyncState;
        /// <summary>
        /// Incremented once per finished load, failed ones included.
        /// </summary>
        private int m_nPhotoSyncVersion;
        private PhotoFolderList m_photoFolders;
        private DeviceFileManager m_parent;

        public PhotoSyncManager(DeviceFileManager parent)
        {
            m_parent = parent;
            m_photoFolders = new PhotoFolderList(this);
            m_nPhotoSyncState = SyncState.Idle;
        }

        /// <summary>
        /// Extensions accepted by IsSupportedExtension, which matches them against the lower-cased
        /// name suffix without its dot; SupportFileExtensions returns this same array.
        /// </summary>
        private static string[] m_Extensions = { 
                                                   StringTable.GetString(4498),
                                                   StringTable.GetString(4505),
                                                   StringTable.GetString(4514),
                                                   StringTable.GetString(4521),
                                                   StringTable.GetString(4528),
                                                   StringTable.GetString(4535),
                                                   StringTable.GetString(4542),
                                                   StringTable.GetString(4551),
                                                   StringTable.GetString(4558)
                                               };

        /// <summary>
        /// As the video manager, the photos are only read from the phone.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Uses a page size of 0x32 (50) and no page callback.
            return Load(0x32, null, callback, userState);
        }

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // The state is set before the task starts, so readers see Changing while the walk is
            // running.
            m_nPhotoSyncState = SyncState.Changing;

            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(onChangeSyncTask), null, completed, userState);

            task.Start();

            return task;
        }

        /// <summary>
        /// Task worker; it returns true only when the walk reached Completed.
        /// </summary>
        bool onChangeSyncTask(AsyncTask sender, object userState)
        {
            lock (this)
            {
                string dir = StringTable.GetString(4224);
                // The list is cleared before the handle is opened, so a load that fails on the
                // handle leaves no folders.
                m_photoFolders.ListClear();
                IntPtr hMobileDevice = m_parent.OpenHandle();
                try
                {
                    // A zero handle means the device could not be opened, so the state becomes
                    // Error and no walk is made.
                    if (hMobileDevice != IntPtr.Zero)
                    {
                        SyncFolderTree(dir, hMobileDevice);
                        m_nPhotoSyncState = SyncState.Completed;
                    }
                    else
                    {
                        m_nPhotoSyncState = SyncState.Error;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the walk are traced and turn the state to Error; folders
                    // added before the failure stay in the list.
                    m_nPhotoSyncState = SyncState.Error;
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                }
                finally
                {
                    // The handle is closed in finally, so it is released even when the walk
                    // throws.
                    m_parent.CloseHandle(hMobileDevice);
                }
                // The version is raised inside the lock after every run, whatever the outcome.
                ++m_nPhotoSyncVersion;
            }
            return m_nPhotoSyncState == SyncState.Completed;
        }

        /// <summary>
        /// Depth-first walk: each subfolder is processed, then its own subfolders are walked
        /// recursively with the same open handle.
        /// </summary>
        internal void SyncFolderTree(string path, IntPtr hMobileDevice)
        {
            IDeviceFileInfo[] diInfo = m_parent.EnumerateDirectories(path, hMobileDevice);
            foreach (IDeviceFileInfo di in diInfo)
            {
                if (di.IsFolder)
                {
                    string folderPath = di.Path;
                  
                    IPhotoFolder photoFolder;
                    
                    MediaFolderCategory photoFolderCategory = ParsePhotoFolderCategory(folderPath);
                    if (photoFolderCategory == MediaFolderCategory.Camera)
                    {
                        // All camera-like folders share one camera album, so photos from nested
                        // camera subfolders are collected into the first one created.
                        photoFolder = m_photoFolders.FindCategoryFolder(); 
                        if (photoFolder == null)
                        {
                            string cameraPath = folderPath;
                            // For a path with segments A, B, C and D, four is more than three, so
                            // the path is rebuilt from the root string and the first three
                            // segments joined by a table separator; paths with three or fewer
                            // segments are kept unchanged.
                            string[] si = cameraPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                            if (si.Length > 3)  
                            {
                                cameraPath = StringTable.GetString(4224) + string.Join(StringTable.GetString(4106), si, 0, 3);  
                            }
                            photoFolder = m_photoFolders.CreateFolder(Path.GetFileName(cameraPath), cameraPath, photoFolderCategory);
                        }
                    }
                    else
                    {
                        photoFolder = m_photoFolders.GetOrAddFolder(di, photoFolderCategory);
                    }
                    IDeviceFileInfo[] efiInfo = m_parent.EnumerateFiles(folderPath, hMobileDevice);
                    foreach (IDeviceFileInfo efi in efiInfo)
                    {
                        if (!efi.IsFolder)
                        {
                            // A file is added only if it has the Read attribute, a length above
                            // zero and a supported extension.
                            if ((efi.FileAttributes & FileAttribute.Read) == FileAttribute.Read)
                            {
                                if (efi.Length > 0)
                                {
                                    if (IsSupportedExtension(efi.Name))
                                    {
                                        System.Diagnostics.Trace.WriteLine(StringTable.GetString(4396) + efi.Path);
                                        // The cast holds because every folder in the list is
                                        // created as a PhotoAlbum.
                                        IPhoto photo = ((PhotoAlbum)photoFolder).Photos.AddFile(efi, m_parent);
                                        photo.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                    // A folder that gained no items gets RejectChanges instead of AcceptChanges.
                    if (((ICollection)photoFolder.Items).Count > 0)
                        photoFolder.AcceptChanges();
                    else
                        photoFolder.RejectChanges();

                    SyncFolderTree(di.Path, hMobileDevice);
                }
            }
        }

        internal static bool IsSupportedExtension(string fileName)
        {
            // For "Photo.JPG" the compared value is "jpg", so matching ignores case.
            string extension = Path.GetExtension(fileName).TrimStart('.').ToLower();
            return Array.Exists(m_Extensions, extPattern => extPattern == extension);
        }

        /// <summary>
        /// The checks run in order, so a path ending with the download string returns Download even
        /// if it also contains a camera string.
        /// </summary>
        private MediaFolderCategory ParsePhotoFolderCategory(string path)
        {
            if (path.EndsWith(StringTable.GetString(4425)))  
            {
                return MediaFolderCategory.Download;
            }
            if (path.Contains(StringTable.GetString(4444)))    
            {
                return MediaFolderCategory.Camera;
            }
            if (path.Contains(StringTable.GetString(4475))) 
            {
                return MediaFolderCategory.Camera;
            }
            return MediaFolderCategory.None;
        }

        public IPhotoFolderList Folders
        {
            get { return m_photoFolders; }
        }

        public int PhotoCount
        {
            get
            {
                // Summed over all folders on every read, so the count follows the latest load.
                int nCount = 0;
                foreach (PhotoAlbum folder in m_photoFolders)
                {
                    nCount += folder.Photos.Count;
                }
                return nCount;
            }
        }

        public DeviceFileManager Device
        {
            get { return m_parent; }
        }

        #region IMobil+IPhotoManager Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Load; }
        }

        #endregion

        #region IPhotoManager Members

        public string[] SupportFileExtensions
        {
            get
            {
                return m_Extensions;
            }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }

        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Read | MediaCapacitability.Save; }
        }

        #endregion

        #region IMobilReadSync Members

        public SyncState SyncState
        {
            get { return m_nPhotoSyncState; }
        }

        public int SyncVersion
        {
            get { return m_nPhotoSyncVersion; }
        }

        #endregion

        #region IMobiFavoritMana Members

        public IFavoriteFolders FavoriteFolders
        {
            get { return null; }
        }

        #endregion
    }
}
