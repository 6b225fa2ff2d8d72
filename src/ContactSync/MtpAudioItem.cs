/*
 * Represents one audio track on an MTP phone by pairing a TrackRecord of metadata with the
 * MtpObject for the file on the device. An item built from a path has no device object until Put
 * writes the file and stores the new MtpObject. An item built from a device object takes its name
 * and path from that object. Name, path, title, extension, size and id are read from the device
 * object when one is set and from the record otherwise. Get, Put and Save each run their work as
 * an AsyncTask callback.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.MtpPlatform;

namespace ContactSync
{
internal class MtpAudioItem : DataItem<MtpAudioItem.TrackRecord>,  IAudio, IPlayableMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IBaseMetaInfo, IObjectIdKeyDataItem
{
private MediaAttributes attributes;
private AudioItemList itemList;
private MtpObject mtpObject;

/// <summary>
/// Field bag of track metadata held as the item's Record; its defaults mark the track as music in
/// memory, with an empty MIME type.
/// </summary>
public class TrackRecord:
DataRecord
{
public string MimeType = string.Empty;
public string Title;
public string FileName;
public string Extension;
public string FullPath;
public double Duration;
public long ByteSize;
public System.DateTime AddedDate;
public System.DateTime ModifiedDate;
public  StoreMedium StoreMedium = StoreMedium.Memory;
public  MediaType MediaType = MediaType.Audio;
public  MediaCategoryType Category = MediaCategoryType.Music;
public string Album;
public string Artist;
public string Genre;
public int Year;
public long Number;
public  TrackRecord() {
}
/// <summary>
/// fullPath must not be null, because GetExtension returns null for it and TrimStart then throws.
/// For "Music/song.mp3" the title becomes "song", the file name "song.mp3" and the extension "mp3".
/// </summary>
public  TrackRecord(string fullPath, long number) {
this.Number = number;
this.Title = System.IO.Path.GetFileNameWithoutExtension(fullPath);
this.FullPath = fullPath;
this.FileName = System.IO.Path.GetFileName(fullPath);
this.Extension = System.IO.Path.GetExtension(fullPath).TrimStart(new char[]{ '.' });
}

}
/// <summary>
/// Builds an item for a file that is not yet on the device. mtpObject stays null, so the getters
/// read the record until Put assigns a device object.
/// </summary>
public  MtpAudioItem(AudioItemList itemList, string fullPath, int number) {
this.itemList = itemList;
this.Record = new MtpAudioItem.TrackRecord(fullPath,number);
}

/// <summary>
/// A null mtpObject leaves FileName and FullPath null, so Put later reads FileName.Length on a
/// null string.
/// </summary>
public  MtpAudioItem(AudioItemList itemList, MtpObject mtpObject) {
this.itemList = itemList;
this.mtpObject = mtpObject;
this.Record = new MtpAudioItem.TrackRecord();
if (null != mtpObject) {
this.Record.FileName = mtpObject.Name;
this.Record.FullPath = mtpObject.FullPath;
}
}

/// <summary>
/// Copies the device file into a new stream created by the storage. Exceptions thrown inside the
/// try, including from Create, Read, Write and Close, are written to the trace and make the method
/// return false. Open is called before the try, so an exception from it goes to the caller.
/// </summary>
private bool OnGetWork(AsyncTask task, object state) {
bool result = false;
IStreamStorage storage = (IStreamStorage)state;
// The buffer is twice this size, 542720 bytes, and each Read asks for that many bytes; a shorter
// read only shrinks the Write that follows.
uint chunkSize = 271360;
System.IO.Stream input = this.Open(FileStreamAccess.Read, System.IO.FileOptions.RandomAccess);
try {
System.IO.Stream output = storage.Create(System.IO.FileOptions.None);
try {
byte[] buffer = new byte[chunkSize * 2];
int read;
// The loop ends on the first Read that returns 0, after writing those 0 bytes, so a stream that
// returns partial blocks is still copied completely.
do {
read = input.Read(buffer, 0, (int)chunkSize * 2);
output.Write(buffer, 0, read);
} while (read > 0);
// Output is closed before result is set, so an exception raised while closing leaves the result
// false.
output.Close();
input.Dispose();
result = true;
} finally {
if (output != null) {
output.Dispose();
}
}
} catch (System.Exception ex) {
string message = ex.ToString();
System.Diagnostics.Trace.WriteLine(StringResources.GetString(3013) + message);
}
return result;
}

/// <summary>
/// Writes the source stream as a new file named FileName into the folder found under the storage
/// root. Returns false when there is no phone storage or the file name is empty.
/// </summary>
private bool OnPutWork(AsyncTask task, object state) {
bool result = false;
IStreamSource source = (IStreamSource)state;
if (null != this.itemList.Owner.MtpDevice.Storage) {
if (this.Record.FileName.Length > 0) {
// The folder path is the storage root's FullPath with a fixed resource string appended.
// GetMtpObjByPath must find that folder, because its MTPDevice is read next.
MtpObject folder = this.itemList.Owner.MtpDevice.Storage.GetMtpObjByPath(this.itemList.Owner.MtpDevice.Storage.StorageMtpObject.FullPath + StringResources.GetString(3062));
using (System.IO.Stream input = source.OpenRead(System.IO.FileOptions.None))
{
// mtpObject is replaced before the write starts, so Title, FileName, Path, Size and ObjectId
// already refer to the new device object even if writeMtpFile then fails.
this.mtpObject = new MtpObject(folder.MTPDevice, folder, this.Record.FileName, null, false);
result = this.mtpObject.writeMtpFile(task, input);
}
}
}
return result;
}

/// <summary>
/// Deletes the phone file only if the item is Detached or Deleted; a failed delete reports
/// failure and leaves the item pending. Reports success when nothing was to be removed.
/// </summary>
protected virtual bool DeleteMtpFile(AsyncTask task, object state) {
DataItemState itemState = base.ItemState;
if ((itemState == DataItemState.Detached) || (itemState == DataItemState.Deleted)) {
// mtpObject must be set here; an item created from a path gets one only once Put has run.
bool deleted = this.mtpObject.delMtpFile();
if (!deleted)
return false;
this.AcceptChanges();
}
return true;
}

/// <summary>
/// Accepts changes for the item only when the Save task reports SyncResult.Success.
/// </summary>
private void OnSaveCompleted(object sender, SyncCompletedEventArgs e) {
if (e.Result == SyncResult.Success) {
this.AcceptChanges();
}
}

/// <summary>
/// Runs DeleteMtpFile with no state argument, passing callback, userState and this item to the
/// task, and starts the task at once.
/// </summary>
public IAsyncTask Save(SyncItemCompletedHandler callback, object userState) {
SyncItemAsyncTask task = new SyncItemAsyncTask(new AsyncTaskWorkCallback(this.DeleteMtpFile), null, new SyncCompletedHandler(this.OnSaveCompleted), userState, callback, this);
task.Start();
return task;
}

/// <summary>
/// Starts the upload at once; the source reaches OnPutWork as its state object.
/// </summary>
public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState) {
AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(this.OnPutWork), source, completed, userState);
task.Start();
return task;
}

public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState) {
throw new System.NotSupportedException();
}

public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState) {
throw new System.NotSupportedException();
}

/// <summary>
/// The storage reaches OnGetWork as its state object.
/// </summary>
public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState) {
return new AsyncTask(new AsyncTaskWorkCallback(this.OnGetWork), storage, completed, userState);
}

/// <summary>
/// Only Read access is served, using the device object's read stream; any other access returns
/// null. Read access needs mtpObject to be set.
/// </summary>
public System.IO.Stream Open(FileStreamAccess access, System.IO.FileOptions options) {
if (access == FileStreamAccess.Read) {
return this.mtpObject.readMtpFile();
}
return null;
}

public double Duration {
get {
ulong milliseconds = 0;
return milliseconds / 1000;
}
}

public string MimeType {
get {
return this.Record.MimeType;
}
}

public string Artist {
get {
return null;
}
set {
this.Record.Artist = value;
}
}

public string Album {
get {
return null;
}
set {
this.Record.Album = value;
}
}

public string Genre {
get {
return null;
}
set {
this.Record.Genre = value;
}
}

public int Year {
get {
return this.Record.Year;
}
set {
this.Record.Year = value;
}
}

/// <summary>
/// When a device object is set, the title is its name without the extension, so "track.mp3" gives
/// "track". The setter writes only the record, so its value is returned only while no device object
/// is set.
/// </summary>
public string Title {
get {
if (null != this.mtpObject) {
return System.IO.Path.GetFileNameWithoutExtension(this.mtpObject.Name);
}
return this.Record.Title;
}
set {
this.Record.Title = value;
}
}

public string FileName {
get {
if (null != this.mtpObject) {
return this.mtpObject.Name;
}
return this.Record.FileName;
}
set {
this.Record.FileName = value;
}
}

public string Path {
get {
if (null != this.mtpObject) {
return this.mtpObject.FullPath;
}
return this.Record.FullPath;
}
set {
this.Record.FullPath = value;
}
}

/// <summary>
/// Replace turns the dot into a space, and TrimStart with an empty array removes leading
/// whitespace, so ".mp3" becomes "mp3". A null or empty device name falls back to the record.
/// </summary>
public string Extension {
get {
if (null != this.mtpObject && !string.IsNullOrEmpty(this.mtpObject.Name)) {
return System.IO.Path.GetExtension(this.mtpObject.Name).Replace('.',' ').TrimStart(new char[0]);
}
return this.Record.Extension;
}
}

/// <summary>
/// The size comes only from the device object; an item not yet on the device returns 0, and the
/// record's ByteSize is not read.
/// </summary>
public long Size {
get {
if (null != this.mtpObject) {
return this.mtpObject.FileSize;
}
return 0;
}
}

public System.DateTime AddedTime {
get {
return this.Record.AddedDate;
}
}

public System.DateTime ModifiedTime {
get {
return this.Record.ModifiedDate;
}
set {
this.Record.ModifiedDate = value;
}
}

/// <summary>
/// CreateTime and AddedTime share the record's AddedDate, so setting CreateTime also changes
/// AddedTime.
/// </summary>
public System.DateTime CreateTime {
get {
return this.Record.AddedDate;
}
set {
this.Record.AddedDate = value;
}
}

public StoreMedium StoreMedium {
get {
return this.Record.StoreMedium;
}
}

public MediaType MediaType {
get {
return this.Record.MediaType;
}
}

public MediaAttributes Attributes {
get {
return this.attributes;
}
}

public MediaCategoryType Category {
get {
return this.Record.Category;
}
}

public string ObjectId {
get {
if (null != this.mtpObject) {
return this.mtpObject.ObjectID;
}
return null;
}
}

/// <summary>
/// Returns the same value as ObjectId: null until the item has a device object.
/// </summary>
object IObjectIdKeyDataItem.Id {
get {
if (null != this.mtpObject) {
return this.mtpObject.ObjectID;
}
return null;
}
}

public MobileMusicManager ParentDevice {
get {
return this.itemList.Owner;
}
}

public AudioItemList Storage {
get {
return this.itemList;
}
internal set {
this.itemList = value;
}
}

}
}
