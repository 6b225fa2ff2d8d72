/*
 * Manages the device's photo library as a list of PhotoFolder objects and tracks one sync state
 * across loading, saving and clearing. Load requests the image listing page by page, and
 * OnImagePageResponse rebuilds folders and photos from each page. On the first page it keeps
 * photos that still await a scan, and on the last page it drops empty device folders. Save gathers
 * every changed photo from every folder into one paged task. PrepareSave chooses between finishing
 * at once, reloading and ClearAll based on its purpose and the current state.
 */
using System;
using System.Collections.Generic;

namespace App.Sms{/// <summary>
/// 表示设备照片库管理类。
/// </summary>
class PhotoSyncManager : ZALRELIN.Device.IPhotoManager, ZALRELIN.Device.IMobilePageReadSync, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IFavoriteManager, ZALRELIN.Device.IMediaCapacitability {
 private ZALRELIN.Device.Android.AndroidDevice device;

 private PhotoFolderList folderList;

 private ZALRELIN.Device.SyncState syncState;

 public PhotoSyncManager(ZALRELIN.Device.Android.AndroidDevice device) {
  this.device=device;
  this.folderList=new PhotoFolderList(this);
 }

 /// <summary>
 /// One shared array; SupportFileExtensions hands out this same instance.
 /// </summary>
 static string[] supportedExtensions=new[]{
  EmbeddedStrings.DecodeString(5643),
  EmbeddedStrings.DecodeString(5650),
  EmbeddedStrings.DecodeString(5659),
  EmbeddedStrings.DecodeString(5666)
 };

 /// <summary>
 /// Resetting to None makes a later PrepareSave(Change) reload instead of treating the library as
 /// current.
 /// </summary>
 internal void ResetState() {
  this.syncState=ZALRELIN.Device.SyncState.None;
  this.folderList.ListClear();
 }

 #region IMobileListSync

 /// <summary>
 /// 开始加载列表。
 /// </summary>
 /// <param name="callback">设置用于捕获数据同步完成的回调处理委托，可用参数 null 跳过。</param>
 /// <param name="userState">设置用户状态数据。</param>
 /// <returns>返加该异步请求的异步模式对象，失败则返回 null。</returns>
 public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
  // Uses a default page size of 50 and no per-page handler.
  return this.Load(50, (ZALRELIN.Device.SyncPageReadHandler)null, callback, userState);
 }

 /// <summary>
 /// 开始加载列表。
 /// </summary>
 /// <param name="pageSize">设置分页页面大小。</param>
 /// <param name="pageComplated">设置页面完成事件处理委托，可用参数 null 跳过。</param>
 /// <param name="callback">设置用于捕获数据同步完成的回调处理委托，可用参数 null 跳过。</param>
 /// <param name="userState">设置用户状态数据。</param>
 /// <returns>返加该异步请求的异步模式对象，失败则返回 null。</returns>
 public ZALRELIN.Device.IAsyncTask Load(int pageSize, ZALRELIN.Device.SyncPageReadHandler pageComplated, ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
  // Marked Loading before the request; OnImagePageResponse sets Completed or ErrorOccurred.
  this.syncState=ZALRELIN.Device.SyncState.Loading;
  return MediaRequests.GetImagePage(this.device.Session,
   pageSize,
   new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(this.OnImagePageResponse),
   pageComplated,
   callback,
   userState);
 }

 #endregion

 #region IMobileWriteSync

 /// <summary>
 /// 开始保存修改。
 /// </summary>
 /// <param name="allCompleted">设置用于处理本次同步的所有项目完成事件的委托实现。</param>
 /// <param name="itemCompleted">设置通知每个项目完成事件的处理委托，可用参数 null 跳过。</param>
 /// <param name="userState">设置用户自定义状态数据。</param>
 /// <returns>返回异步工作对象。</returns>
 public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState) {
  // The state becomes Completed only if the whole task succeeds; on failure it stays Saving.
  this.syncState=ZALRELIN.Device.SyncState.Saving;
  var task=new PagedSyncTask(this.device.Session,
   new ZALRELIN.Device.SyncCompletedHandler(this.OnSaveCompleted),
   allCompleted,
   userState);
  // Only photo changes are queued; folder records themselves are saved through PhotoFolder.Save.
  foreach (PhotoFolder folder in this.folderList) {
   foreach (Photo item in folder.Photos.GetChanges()) {
    task.AddPageTask(item.StartSync(itemCompleted, userState));
   }
  }
  task.Start();
  return task;
 }

 public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, object userState) {
  return this.Save(allCompleted, (ZALRELIN.Device.SyncItemCompletedHandler)null, userState);
 }

 void OnSaveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e) {
  if (e.Result==ZALRELIN.Device.SyncResult.Success)
   this.syncState=ZALRELIN.Device.SyncState.Completed;
 }

 #endregion

 #region Private method

 void OnImagePageResponse(object sender,
  ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e) {
  if (e.State==ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response) {
   ZALRELIN.Device.Android.Protocols.Packets.ImageResponse msg=e.GetResponse<ZALRELIN.Device.Android.Protocols.Packets.ImageResponse>();
   // Both maps are local to this call, so on pages after the first they start empty. Existing
   // folders are then found by path, and every item becomes a new Photo.
   Dictionary<int, PhotoFolder> folders=new Dictionary<int, PhotoFolder>();
   Dictionary<string, Photo> changes=new Dictionary<string, Photo>();
   // The first page strips every photo from every folder. Folders with a nonzero id are indexed by
   // id, and photos flagged NeedsScan are kept by lower-cased path so the listing can match them.
   if (msg.IsFirstPage) {// 清除缓存中的数据
    foreach (PhotoFolder folder in this.folderList) {
     if (folder.FolderId!=0) {
      if (!folders.ContainsKey(folder.FolderId))
       folders.Add(folder.FolderId, folder);
     }
     for (int i=folder.Photos.Count-1; i>=0; i--) {
      Photo photo=(Photo)folder.Photos[i];
      folder.Photos.ListRemoveAt(i);
      if (photo.NeedsScan)
       changes.Add(photo.Path.ToLower(), photo);
     }
    }
   }
   if (msg.items!=null || msg.IsFirstPage) {
    if (msg.items!=null)
    foreach (ZALRELIN.Device.Android.Protocols.Packets.ImageNode item in msg.items) {// 更新数据
     // Items without a folder, with folder id 0, or with no path are skipped.
     if (item.folder!=null && item.folder.id!=0&&!string.IsNullOrEmpty(item.path)) {
      int folderId=item.folder.id;
      PhotoFolder folder;
      if (folders.TryGetValue(folderId, out folder)) {
       // The refresh runs inside an edit and is then accepted, so copying device values is not
       // recorded as a pending change.
       folder.BeginEdit();
       folder.FolderId=folderId;
       folder.Title=item.folder.name;
       folder.EndEdit();
       folder.AcceptChanges();
      }
      else {
       string folderPath=DataConverter.GetParentPath(item.path);
       if (!string.IsNullOrEmpty(folderPath)) {
        // A folder not known by id is matched by the item's parent path. Only a newly created one
        // is indexed by id, so later items of the same folder on this page hit the id branch.
        folder=this.folderList.FindByPath(folderPath);
        if (folder==null) {
         folder=new PhotoFolder(this, item.folder, folderPath);
         this.folderList.ListAdd(folder);
         folder.AcceptChanges();
         folders.Add(folderId, folder);
        }
       }
      }
      if (folder!=null) {
       // A folder reported by the device loses Local, which makes it removable on the last page if
       // it ends up empty.
       folder.SetLocal(false);
       Photo photo;
       // A pending photo matching this path only has its scan flag cleared; it is not duplicated,
       // since the block below puts it back.
       if (changes.TryGetValue(item.path.ToLower(), out photo))
        photo.ClearNeedsScan();
       else {
        photo=new Photo(folder, item);
        folder.Photos.ListAdd(photo);
        photo.AcceptChanges();
       }
      }
     }
    }
    if (msg.IsFirstPage) {// 将新增的数据添加到所有对应的文件夹中，需要在可以添加到文件夹里后再来修改新的文件。
     // Each pending photo returns to its own Folder's list, after all device photos of this page
     // have been placed.
     foreach (Photo photo in changes.Values) {
      photo.Folder.Photos.ListAdd(photo);
     }
    }
    if (msg.IsLastPage) {//最后一个文件夹尾部的数据
     PhotoFolder rootCamere=null;
     // If no folder exists at the end of the listing, an OtherPhoto folder at the picture path is
     // added so the library is never left without a folder.
     if (this.folderList.Count==0) {
      string path=this.device.StorageInfos.PicturePath;
      rootCamere=this.folderList.FindByPath(path);
      if (rootCamere==null) {
       rootCamere=new PhotoFolder(this, path, ZALRELIN.Device.MediaFolderCategory.OtherPhoto);
       this.folderList.Add(rootCamere);
      }
     }
     // Walks backwards so a removal does not shift folders not yet visited. Non-local folders with
     // no photos are dropped, except the folder just created above.
     for (int i=this.folderList.Count-1; i>=0; i--) {
      PhotoFolder folder=(PhotoFolder)this.folderList[i];
      if (folder!=rootCamere && !folder.IsLocal) {
       if (folder.Photos.Count==0) {
        this.folderList.ListRemoveAt(i);
       }
      }
     }
    }
   }
   // Completion follows the response's own last-page flag; any non-response state marks
   // ErrorOccurred regardless of page.
   if (e.IsLastPage)
    this.syncState=ZALRELIN.Device.SyncState.Completed;
  }
  else
   this.syncState=ZALRELIN.Device.SyncState.ErrorOccurred;
 }


 #endregion

 #region IMobilePrepareSaveSync, IMobilePrepareFormatSync

 public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
  // Sends one set packet asking the device to remove media of the kind named by an embedded
  // string; the local list is cleared only on a successful response.
  return this.Session.SendAsync(
   new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(
    ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set,
    new ZALRELIN.Device.Android.Protocols.Packets.MediaIQQuery(EmbeddedStrings.DecodeString(5632), ZALRELIN.Device.Android.Protocols.Packets.MediaAction.remove)),
   new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(this.OnClearAllResponse),
   completed,
   userState);
 }

 void OnClearAllResponse(object sender,
  ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e) {
  if (e.State==ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response) {
   this.folderList.ListClear();
   this.syncState=ZALRELIN.Device.SyncState.Completed;
  }
  else
   this.syncState=ZALRELIN.Device.SyncState.ErrorOccurred;
 }

 public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
  // Add finishes at once. Change finishes at once only if the library is already Completed,
  // otherwise it reloads. Clear removes everything. Any other purpose throws.
  switch (purpose) {
  case ZALRELIN.Device.PurposeOfPrepareSave.Add:
   return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
  case ZALRELIN.Device.PurposeOfPrepareSave.Change:
   if (this.SyncState==ZALRELIN.Device.SyncState.Completed)
    return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
   return this.Load(completed, userState);
  case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
   return this.ClearAll(completed, userState);
  default:
   throw new ArgumentOutOfRangeException(EmbeddedStrings.DecodeString(34));
  }
 }

 public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
  // Always returns null; no check is made.
  return null;
 }

 #endregion

 #region Properties

 public ZALRELIN.Device.Android.AndroidDevice Device {
  get {
   return this.device;
  }
 }

 public DeviceSession Session {
  get {
   return this.device.Session;
  }
 }

 public PhotoFolderList FolderList {
  get {
   return this.folderList;
  }
 }

 #endregion

 #region IPhotoManager Members

 /// <summary>
 /// [not implemented!]
 /// </summary>
 public ZALRELIN.Device.IFavoriteFolders FavoriteFolders {
  get {
   return null;
  }
 }

 ZALRELIN.Device.IPhotoFolderList ZALRELIN.Device.IPhotoManager.Folders {
  get {
   return this.folderList;
  }
 }

 public int PhotoCount {
  get {
   int count=0;
   // Summed over all folders on every read; nothing is cached.
   foreach (PhotoFolder folder in this.folderList) {
    count+=folder.Photos.Count;
   }
   return count;
  }
 }

 #endregion

 #region IMobileSync

 public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
  get {
   return ZALRELIN.Device.MobileSyncMethods.All;
  }
 }

 public ZALRELIN.Device.SyncState SyncState {
  get {
   return this.syncState;
  }
 }

 public ZALRELIN.Device.MobileSyncSupports SyncSupports {
  get {
   return ZALRELIN.Device.MobileSyncSupports.Contents;
  }
 }

 public string[] SupportFileExtensions {
  get {
   return supportedExtensions;
  }
 }

 public ZALRELIN.Device.IEncodeParams EncodeParams {
  get {
   return null;
  }
 }

 public int SyncVersion {
  get {
   // Relies on the folder list also being a DataItemListInternal; the cast throws if it is not.
   return ((ZALRELIN.Device.DataItemListInternal)this.folderList).SyncVersion;
  }
 }

 #endregion

 #region IMediaCapacitability

 public ZALRELIN.Device.MediaCapacitability Capacitabilities {
  get {
   return
    ZALRELIN.Device.MediaCapacitability.Music|
    ZALRELIN.Device.MediaCapacitability.Video|
    ZALRELIN.Device.MediaCapacitability.Photo;
  }
 }

 #endregion
}
}
