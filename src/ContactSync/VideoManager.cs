/*
 * Builds and serves the device's video library as folders of videos. Load starts a task that runs
 * SyncVideos, which under a lock clears the folder list, scans every object in device storage, and
 * groups files whose extensions match the supported list into one folder per parent path, marking
 * all loaded items as unchanged. SyncState and SyncVersion report the outcome of the latest scan,
 * and PrepareSave uses SyncState to skip a reload when a listing is already complete. The folder
 * list, extension list and sync fields are the state these members share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Device.MtpPlatform;

namespace ContactSync
{
	internal class VideoManager : ZALRELIN.Device.IVideoManager, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMediaCapacitability
	{
		public VideoManager(MtpDevice device)
		{
			this.device = device;
			folders = new VideoFolderList(this);
		}

		private bool IsVideoFile(string fileName)
		{
			bool isVideo = false;
			string extension = Path.GetExtension(fileName);
			foreach (string supportedExtension in supportedExtensions)
			{
				// The comparison ignores case and puts resource 2726 in front of each stored
				// extension before matching it against the value from Path.GetExtension; the first
				// match ends the loop.
				if (string.Compare(extension, StringResources.GetString(2726) + supportedExtension, true) == 0)
				{
					isVideo = true;
					break;
				}
			}
			return isVideo;
		}

		public virtual ZALRELIN.Device.IVideoFolderList Folders
		{
			get
			{
				return folders;
			}
		}

		public virtual int VideoCount
		{
			get
			{
				// Sums the video counts of every folder present at the time of the call, then
				// traces the total.
				int count = 0;
				IEnumerator<ZALRELIN.Device.IVideoFolder> enumerator = ((IEnumerable<ZALRELIN.Device.IVideoFolder>)folders).GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						VideoFolder folder = (VideoFolder)enumerator.Current;
						count += folder.Videos.Count;
					}
				}
				finally
				{
					if (enumerator != null)
					{
						enumerator.Dispose();
					}
				}
				Trace.WriteLine(string.Format(StringResources.GetString(3960), count));
				return count;
			}
		}

		public MtpDevice MtpDevice
		{
			get
			{
				return device;
			}
		}

		public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		/// <summary>
		/// Add and Change reuse a completed listing instead of reloading; Clear calls ClearAll,
		/// which returns null, so callers get no task.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			switch (purpose)
			{
			case ZALRELIN.Device.PurposeOfPrepareSave.Add:
			case ZALRELIN.Device.PurposeOfPrepareSave.Change:
			{
				if (SyncState == ZALRELIN.Device.SyncState.Completed)
				{
					return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
				}
				return Load(completed, userState);
			}
			case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
			{
				return ClearAll(completed, userState);
			}
			}
			// Any purpose other than Add, Change or Clear throws.
			throw new ArgumentOutOfRangeException(StringResources.GetString(1));
		}

		public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
		{
			throw new NotSupportedException();
		}

		public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
		{
			get
			{
				return ZALRELIN.Device.MobileSyncMethods.Load | ZALRELIN.Device.MobileSyncMethods.Save;
			}
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		public string[] SupportFileExtensions
		{
			get
			{
				// ToArray returns a new array, so callers cannot alter the stored extension list
				// through it.
				return supportedExtensions.ToArray();
			}
		}

		public ZALRELIN.Device.SyncState SyncState
		{
			get
			{
				return syncState;
			}
		}

		public int SyncVersion
		{
			get
			{
				return syncVersion;
			}
		}

		public ZALRELIN.Device.MobileSyncSupports SyncSupports
		{
			get
			{
				return ZALRELIN.Device.MobileSyncSupports.Support | ZALRELIN.Device.MobileSyncSupports.Write;
			}
		}

		public ZALRELIN.Device.IEncodeParams EncodeParams
		{
			get
			{
				return ZALRELIN.Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, ZALRELIN.Device.MediaType.Video, App.Embedded.PlatformKind.Windows);
			}
		}

		public ZALRELIN.Device.MediaCapacitability Capacitabilities
		{
			get
			{
				return ZALRELIN.Device.MediaCapacitability.Save | ZALRELIN.Device.MediaCapacitability.Read | ZALRELIN.Device.MediaCapacitability.Delete | ZALRELIN.Device.MediaCapacitability.Copy;
			}
		}

		protected bool SyncVideos(ZALRELIN.Device.AsyncTask task, object state)
		{
			bool loaded = false;
			// The lock keeps two overlapping loads from clearing and refilling the list at the
			// same time.
			lock (syncLock)
			{
				folders.ListClear();
				// State reads NotCompleted while the list is rebuilt, so PrepareSave starts a new
				// load instead of reusing a partial listing.
				syncState = ZALRELIN.Device.SyncState.NotCompleted;
				if (device.Storage.StorageMtpObject != null)
				{
					VideoFolder rootFolder;
					// The root folder is added first; it and every folder found later get the
					// category None.
					rootFolder = (VideoFolder)folders.Add(MtpDevice.Storage.StorageMtpObject.FullPath + StringResources.GetString(3993), ZALRELIN.Device.MediaFolderCategory.None);
					// The path passed to Add already begins with the root, so Add keeps it as
					// given; accepting changes marks the freshly added root folder as unchanged.
					rootFolder.AcceptChanges();
					Trace.WriteLine(string.Format(StringResources.GetString(4008)));
					// Success is set once the storage object exists, even if the scan then finds
					// no videos.
					loaded = true;
					List<MtpObject> allChildren = device.Storage.GetAllChildren();
					foreach (MtpObject mtpObject in allChildren)
					{
						if (IsVideoFile(mtpObject.Name))
						{
							// Folders are keyed by the parent object's full path; reusing a found
							// folder keeps all videos of one directory in a single folder.
							VideoFolder folder = (VideoFolder)folders.Find(mtpObject.Parent.FullPath);
							if (folder == null)
							{
								folder = (VideoFolder)folders.Add(mtpObject.Parent.FullPath, ZALRELIN.Device.MediaFolderCategory.None);
							}
							folder.Videos.AddFromDevice(mtpObject);
							// Both the list and the folder are accepted so loaded videos are not
							// treated as unsaved changes.
							folder.Videos.AcceptChanges();
							folder.AcceptChanges();
						}
					}
					Trace.WriteLine(string.Format(StringResources.GetString(4111)));
				}
				if (loaded)
				{
					syncState = ZALRELIN.Device.SyncState.Completed;
				}
				else
				{
					syncState = ZALRELIN.Device.SyncState.Failed;
				}
				// Raised under the lock on every run, whether it succeeded or failed.
				syncVersion++;
			}
			return loaded;
		}

		public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
		{
			ZALRELIN.Device.AsyncTask task = new ZALRELIN.Device.AsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SyncVideos), null, callback, userState);
			// The task is started before being returned, so the scan is already under way when the
			// caller receives it.
			task.Start();
			return task;
		}

		private MtpDevice device;

		private VideoFolderList folders;

		private int syncVersion;

		protected ZALRELIN.Device.SyncState syncState;

		private List<string> supportedExtensions = new List<string>
		{
			StringResources.GetString(4216),
			StringResources.GetString(4223),
			StringResources.GetString(4230),
			StringResources.GetString(4237),
			StringResources.GetString(4244),
			StringResources.GetString(4251)
		};

		/// <summary>
		/// Guards SyncVideos, serializing scans started by concurrent Load calls.
		/// </summary>
		private object syncLock = new object();
	}
}
