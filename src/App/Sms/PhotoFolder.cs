/*
 * Represents one device photo folder whose id, name and path live in a FolderRecord, with a
 * PhotoList of its photos and attribute flags. The constructors either build a folder from a local
 * path, resolved against the device picture path, or from a folder node in a device listing. Id 3
 * marks the camera folder and id 0 marks a folder the device has not assigned an id to yet.
 * CreateSaveTask turns the item state into an add, update or remove file request, and OnFileSaved
 * gives the folder a nonzero id afterwards. PhotoSyncManager creates these folders and clears
 * their Local flag when the device reports them.
 */
using System;

namespace App.Sms{/// <summary>
/// 表示一个媒体文件夹。
/// </summary>
class PhotoFolder : ZALRELIN.Device.DataItem<PhotoFolder.FolderRecord>, ZALRELIN.Device.IPhotoFolder, ZALRELIN.Device.IMediaFolder, ZALRELIN.Device.IBaseFolder, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync, ZALRELIN.Device.IPhotoAlbum {
 public class FolderRecord : ZALRELIN.Device.DataRecord {
  public int id;

  public string name;

  public string path;

  public FolderRecord() {
  }

  /// <summary>
  /// Copies the device's id and name verbatim; the path comes from the caller because the node
  /// carries no path of its own here.
  /// </summary>
  public void CopyFrom(ZALRELIN.Device.Android.Protocols.Packets.MediaFolderNode node, string path) {
   this.id=node.id;
   this.name=node.name;
   this.path=path;
  }
 }

 private PhotoSyncManager manager;

 private ZALRELIN.Device.MediaFolderCategory category;

 private ZALRELIN.Device.MediaAttributes attributes;

 private PhotoList photos;

 /// <summary>
 /// New local folders are Local, SyncItem and Visible, so the manager's last-page pruning never
 /// drops them while they are empty.
 /// </summary>
 internal PhotoFolder(PhotoSyncManager manager, string path, ZALRELIN.Device.MediaFolderCategory category)
  : this(manager, path, category, ZALRELIN.Device.MediaAttributes.Local |ZALRELIN.Device.MediaAttributes.SyncItem |ZALRELIN.Device.MediaAttributes.Visible) {
 }

 internal PhotoFolder(PhotoSyncManager manager, string path,
  ZALRELIN.Device.MediaFolderCategory category, ZALRELIN.Device.MediaAttributes attributes) {
  this.manager=manager;
  this.category=category;
  // Id 0 means the device has not assigned this folder an id yet, which CreateSaveTask treats as
  // not present on the device.
  this.Record.id=0;
  string cameraPath=manager.Device.StorageInfos.PicturePath;
  // An empty path becomes the picture path itself. A path with no parent part is placed under the
  // picture path. Any other path is kept as given.
  if (string.IsNullOrEmpty(path))
   this.Record.path=path=cameraPath;
  else if (string.IsNullOrEmpty(DataConverter.GetParentPath(path)))
   this.Record.path=DataConverter.CombinePaths(cameraPath, path);
  else
   this.Record.path=path;
  // Reads the possibly reassigned local path, so an empty argument names the folder after the
  // picture path's last segment.
  this.Record.name=System.IO.Path.GetFileName(path);
  if (category==ZALRELIN.Device.MediaFolderCategory.Camera)
   this.Record.id=3;
  this.photos=new PhotoList(this);
  this.attributes=attributes;
 }

 internal PhotoFolder(PhotoSyncManager manager, ZALRELIN.Device.Android.Protocols.Packets.MediaFolderNode node, string path) {
  this.manager=manager;
  this.Record.CopyFrom(node, path);
  // Id 3 maps back to the Camera category, mirroring the local constructor; such folders lack the
  // Visible flag that Library folders get.
  if (this.Record.id==3) {
   this.category=ZALRELIN.Device.MediaFolderCategory.Camera;
   this.attributes=ZALRELIN.Device.MediaAttributes.Modified |ZALRELIN.Device.MediaAttributes.SyncItem;
  }
  else {
   this.category=ZALRELIN.Device.MediaFolderCategory.Library;
   this.attributes=ZALRELIN.Device.MediaAttributes.Modified |ZALRELIN.Device.MediaAttributes.Visible | ZALRELIN.Device.MediaAttributes.SyncItem;
  }
  this.photos=new PhotoList(this);
 }

 /// <summary>
 /// Only the Local bit changes; the other attribute flags are left as they are.
 /// </summary>
 internal void SetLocal(bool local) {
  if (local)
   this.attributes|=ZALRELIN.Device.MediaAttributes.Local;
  else
   this.attributes&=~ZALRELIN.Device.MediaAttributes.Local;
 }

 #region IDataItem

 /// <summary>
 /// 异步获所当前图片的缩略图数据流。
 /// </summary>
 /// <param name="storage">安排从数据库或者硬盘缓存中获取图片缩略数据。</param>
 /// <param name="imageSize">设置返回的缩略图片大小。</param>
 /// <param name="completed">当操作完成时回调处理委托。</param>
 /// <param name="userState">设置用户状态数据。</param>
 /// <returns>该异步请求的异步模式对象。</returns>
 public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size imageSize, ZALRELIN.Device.SyncCompletedHandler completed, object userState) {
  // Always returns null; no thumbnail request is made for a folder.
  return null;
 }

 #endregion

 #region IMobileItemSync

 /// <summary>
 /// 异步提交修改。
 /// </summary>
 /// <param name="completed">当操作完成时回调处理委托。</param>
 /// <param name="userState">设置用户状态数据。</param>
 /// <returns>该异步请求的异步模式对象。</returns>
 public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState) {
  // The task is null when nothing needs sending, and that null is what the caller gets back.
  PageReadTask query=this.CreateSaveTask(completed, userState);
  if (query!=null) {
   var task=query.Start(this.manager.Session);
  }
  return query;
 }

 /// <summary>
 /// 创建提交当前文件夹修改的同步任务。
 /// </summary>
 /// <param name="itemCompleted">通知每个项目完成事件的处理委托，可用参数 null 跳过。</param>
 /// <param name="userState">设置用户自定义状态数据。</param>
 public PageReadTask CreateSaveTask(ZALRELIN.Device.SyncItemCompletedHandler itemCompleted,
  object userState) {
  PageReadTask query=null;
  // Added always sends an add request. Modified and Deleted send only when FolderId is nonzero,
  // because a folder with id 0 has nothing to update or remove on the device. Any other state
  // yields null.
  switch (this.ItemState) {
  case ZALRELIN.Device.DataItemState.Added:
   query=this.CreateFileTask(ZALRELIN.Device.Android.Protocols.Packets.FileAction.add,
     new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(this.OnFileSaved),
     itemCompleted,
     userState);
   break;
  case ZALRELIN.Device.DataItemState.Modified:
   if (this.FolderId!=0) {
    query=this.CreateFileTask(ZALRELIN.Device.Android.Protocols.Packets.FileAction.update,
     new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(this.OnFileSaved),
     itemCompleted,
     userState);
   }
   break;
  case ZALRELIN.Device.DataItemState.Deleted:
   if (this.FolderId!=0) {
    query=this.CreateFileTask(ZALRELIN.Device.Android.Protocols.Packets.FileAction.remove,
     new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(this.OnFileRemoved),
     itemCompleted,
     userState);
   }
   else {
    // A deleted folder that the device never knew is settled locally at once and reported as a
    // Success toward storage, with no request sent.
    this.AcceptChanges();
    if (itemCompleted!=null)
     itemCompleted(this,
      new ZALRELIN.Device.SyncItemCompletedEventArgs(
       userState, this,
       ZALRELIN.Device.SyncResult.Success, 0,
       string.Empty,
       ZALRELIN.Device.SyncItemAction.SyncToStorage));
   }
   break;
  }
  return query;
 }

 PageReadTask CreateFileTask(ZALRELIN.Device.Android.Protocols.Packets.FileAction action,
  ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler,
  ZALRELIN.Device.SyncItemCompletedHandler itemCompleted,
  object userState) {
  // Every action uses the same set packet carrying the folder path, so renames must update Path
  // before saving.
  ZALRELIN.Device.Android.Protocols.Packets.IQPacket query=new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(
   ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set,
   new ZALRELIN.Device.Android.Protocols.Packets.CreateFileQuery(action, this.Path, true));
  return new DataItemSyncTask(this,
   query, responseHandler, itemCompleted, userState);
 }

 void OnFileSaved(object sender,
  ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e) {
  // Gives the folder a random id from 1 up to Int32.MaxValue - 1, which is never 0, so later
  // Modified or Deleted saves send their request.
  this.Record.id=(new System.Random(Guid.NewGuid().GetHashCode())).Next(1, System.Int32.MaxValue);
 }

 void OnFileRemoved(object sender,
  ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e) {
 }

 #endregion


 #region Properties

 internal PhotoSyncManager Manager {
  get {
   return this.manager;
  }
 }

 object ZALRELIN.Device.IObjectIdKeyDataItem.Id {
  get {
   return this.Record.id;
  }
 }

 public int FolderId {
  get {
   return this.Record.id;
  }
  set {
   // Writes are dropped while no record is attached.
   if (this.Record!=null)
    this.Record.id=value;
  }
 }

 public string Title {
  get {
   return this.Record.name;
  }
  set {
   // Renaming rewrites the path as parent path, then an embedded string, then the new name, so
   // Path stays in step with Title. Assigning the current name leaves the path untouched.
   if (value!=this.Record.name) {
    this.Record.name=value;
    this.Record.path=DataConverter.GetParentPath(this.Record.path)+EmbeddedStrings.DecodeString(5430)+value;
   }
  }
 }

 /// <summary>
 /// 获像是否为用户自定义的静态文件夹或者系统中存在的动态文件夹。
 /// </summary>
 public ZALRELIN.Device.MediaFolderCategory Category {
  get {
   return this.category;
  }
 }

 public string Path {
  get {
   return this.Record.path;
  }
  set {
   this.Record.path=value;
  }
 }

 public bool IsLocal {
  get {
   return (this.attributes&ZALRELIN.Device.MediaAttributes.Local)==ZALRELIN.Device.MediaAttributes.Local;
  }
 }

 public ZALRELIN.Device.MediaAttributes Attributes {
  get {
   return this.attributes;
  }
 }

 public PhotoList Photos {
  get {
   return this.photos;
  }
 }

 ZALRELIN.Device.IPhotoList ZALRELIN.Device.IPhotoFolder.Items {
  get {
   return this.photos;
  }
 }

 #endregion
}
}
