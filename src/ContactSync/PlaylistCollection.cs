/*
 * Holds the phone's playlists as DevicePlaylist items and syncs them with the MTP device through
 * the manager. The Load task clears the list and scans the storage children for playlist files. It
 * wraps each one in a DevicePlaylist, loads each playlist's contents, accepts changes, and moves
 * syncState from Syncing to Synced. The Save task saves the playlists one at a time, waiting for
 * each before starting the next.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.MtpPlatform;

namespace ContactSync
{
internal class PlaylistCollection : DataItemList<DevicePlaylist, IPlaylist>,  IPlaylists, System.Collections.ICollection, System.Collections.IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
{
private MobileMusicManager manager;
protected  SyncState syncState;

public  PlaylistCollection(MobileMusicManager manager) {
this.manager = manager;
}
public MobileMusicManager Device {
get {
return this.manager;
}
}
public SyncState SyncState {
get {
return this.syncState;
}
}
public MobileSyncSupports SyncSupports {
get {
return MobileSyncSupports.ReadWrite;
}
}

/// <summary>
/// The cast throws InvalidCastException when id is not a string.
/// </summary>
IPlaylist IPlaylists.Find(object id) {
return this.FindById((string)id);
}
/// <summary>
/// Scans the playlists in order and returns the first whose ObjectId equals id, or null when none
/// does.
/// </summary>
public DevicePlaylist FindById(string id) {
foreach (IPlaylist item in (System.Collections.Generic.IEnumerable<IPlaylist>)this) {
DevicePlaylist playlist = (DevicePlaylist)item;
if (playlist.ObjectId == id) {
return playlist;
}
}
return null;
}
public MobileSyncMethods SupportSyncMethods {
get {
return MobileSyncMethods.Full;
}
}
/// <summary>
/// When a playlist whose Title equals name under == already exists, it is returned and nothing is
/// added. Otherwise the new playlist is added and changes are accepted for the whole collection.
/// </summary>
public IPlaylist Add(string name) {
foreach (IPlaylist item in (System.Collections.Generic.IEnumerable<IPlaylist>)this) {
DevicePlaylist playlist = (DevicePlaylist)item;
if (playlist.Title == name) {
return playlist;
}
}
DevicePlaylist created = new DevicePlaylist(this, name);
base.Add(created);
this.AcceptChanges();
return created;
}
/// <summary>
/// Adds without accepting changes; LoadFromDevice accepts them once every playlist has been loaded.
/// </summary>
public IPlaylist AddFromDevice(MtpPlayList mtpPlayList) {
DevicePlaylist playlist = new DevicePlaylist(this, mtpPlayList);
base.Add(playlist);
return playlist;
}
public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState) {
return this.Save(allCompleted, userState);
}
public IAsyncTask Save(SyncCompletedHandler completed, object userState) {
return new AsyncTask(new AsyncTaskWorkCallback(this.SaveAllWork), null, completed, userState);
}

/// <summary>
/// Blocks on each playlist's WaitDone in turn and returns true whatever each wait returns.
/// </summary>
private bool SaveAllWork(AsyncTask task, object state) {
foreach (IPlaylist item in (System.Collections.Generic.IEnumerable<IPlaylist>)this) {
DevicePlaylist playlist = (DevicePlaylist)item;
IAsyncTask saveTask = playlist.Save(null, null);
bool done = saveTask.WaitDone();
}
return true;
}

protected bool LoadFromDevice(AsyncTask task, object state) {
// Clearing first makes a reload replace the list instead of appending to it.
base.Clear();
this.syncState = SyncState.Syncing;
// With no storage root object the scan is skipped; the list stays empty and the state still ends
// as Synced.
if (null != this.manager.MtpDevice.Storage.StorageMtpObject) {
System.Collections.Generic.List<MtpObject> children = this.manager.MtpDevice.Storage.GetAllChildren();
foreach (MtpObject child in children) {
// Only children whose file type is the playlist type are added; all other children are skipped.
if (child.FileType == MtpObject.MTP_File_Type.MTP_playlist) {
System.Diagnostics.Trace.WriteLine(StringResources.GetString(3075) + child.Name + StringResources.GetString(3118) + child.FileType);
IPlaylist added = this.AddFromDevice(new MtpPlayList(child));
}
}
}
// Contents are loaded only after the scan has finished, and each playlist accepts its changes
// before the collection accepts its own.
foreach (IPlaylist item in (System.Collections.Generic.IEnumerable<IPlaylist>)this) {
DevicePlaylist playlist = (DevicePlaylist)item;
playlist.LoadFromDevice();
playlist.AcceptChanges();
}
this.AcceptChanges();
this.syncState = SyncState.Synced;
return true;
}

public IAsyncTask Load(SyncCompletedHandler callback, object userState) {
return new AsyncTask(new AsyncTaskWorkCallback(this.LoadFromDevice), null, callback, userState);
}

bool IPlaylists.Contains(IPlaylist item) {
return base.Contains(item);
}
void IPlaylists.Clear() {
base.Clear();
}
bool IPlaylists.Remove(IPlaylist item) {
return base.Remove(item);
}
void IPlaylists.RemoveAt(int index) {
base.RemoveAt(index);
}
IPlaylist IPlaylists.this[int index] {
get {
return base[index];
}
}

int IMobileReadSync.SyncVersion {
get {
return base.SyncVersion;
}
}

}
}
