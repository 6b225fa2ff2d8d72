/*
 * Represents one playlist entry, holding its item id, media id and order, and writes a pending
 * change to the device store through a queued sync task. Save builds the task with
 * CreateSaveOperation, which first sets attribute flags from ItemState, then enqueues it on the
 * playlist's queue. While the task runs, progress events start the playlist store and completion
 * stops it. OnExecute chooses the store calls by item state, and OnCompleting clears the flags,
 * accepts changes only on success and reports the action to the callback.
 */
namespace App.Media{
 internal class PlaylistItem2:ZALRELIN.Device.DataItem < PlaylistItem2.PlaylistItemRecord > , ZALRELIN.Device.IPlaylistItem, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync{
[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
private bool
isChecked;private DevicePlaylist playlist;private ZALRELIN.Device.IPlayableMedia media;private ZALRELIN.Device.MediaAttributes attributes;
/// <summary>
/// The one id fills both ItemId and MediaId of the new record, so id 42 gives ItemId 42, MediaId 42
/// and Order2 0 through the two-argument constructor.
/// </summary>
public PlaylistItem2(DevicePlaylist playlist,long id,int order){this.playlist=playlist;Record=new PlaylistItemRecord(id,id,order);}public PlaylistItem2(DevicePlaylist
playlist,long
id):
this(playlist,id,0){}public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler callback,object userState){IDeviceOperation e=(CreateSaveOperation(callback,userState));
// The queued operation is also returned, so the caller can track the same task it enqueued.
playlist.Queue.Enqueue((IRefreshable)e);
return e;}public IDeviceOperation CreateSaveOperation(
ZALRELIN.Device.SyncItemCompletedHandler callback,object
userState){switch(ItemState){
// Deleted items get IsDeleteting. Added and Modified items both get NewAdded. The flags are OR'd
// in and cleared again in OnCompleting.
case ZALRELIN.Device.DataItemState.Deleted:attributes|=ZALRELIN.Device.MediaAttributes.IsDeleteting;break;case ZALRELIN.Device.DataItemState.Added:
attributes|=ZALRELIN.Device.MediaAttributes.NewAdded;break;case ZALRELIN.Device.DataItemState.Modified:
attributes|=ZALRELIN.Device.MediaAttributes.NewAdded;break;}SaveOperation p=new SaveOperation(playlist,this,callback,userState);
// These handlers tie the store's running state to this operation: any progress starts it and
// completion stops it.
p.Progress+=new System.EventHandler(OnOperationProgress);p.Completed+=new System.EventHandler(OnOperationCompleted);
return p;}private void OnOperationCompleted(object
sender,System.EventArgs args){playlist.Store.Stop();}
private void OnOperationProgress(object sender,System.EventArgs args){
playlist.Store.Start();}object ZALRELIN.Device.IObjectIdKeyDataItem.Id{
get{return Record.ItemId;}}public long
ItemId{get{return Record.ItemId;}}public long MediaId{
get{return Record.MediaId;}}object ZALRELIN.Device.IPlaylistItem.MediaId{get{return Record.MediaId;}}
 public int Order{get{return Record.Order2;}set{Record.Order2=value;}}public bool Checked{
get{return isChecked;}set{isChecked=value;}}public ZALRELIN.Device.IPlayableMedia Media{get{return media;}set{
media=value;}}public class PlaylistItemRecord:ZALRELIN.Device.DataRecord{public
long ItemId;public int Order2;public long MediaId;
public PlaylistItemRecord(){}public PlaylistItemRecord(long itemId,long
mediaId,int order){this.
ItemId=itemId;this.MediaId=mediaId;
this.Order2=order;}}private class SaveOperation:SingleSyncTask {
private DevicePlaylist playlist;private PlaylistItem2
item;private ZALRELIN.Device.SyncItemCompletedHandler callback;private ZALRELIN.Device.SyncItemAction
action;public SaveOperation(DevicePlaylist
playlist,PlaylistItem2 item,ZALRELIN.Device.SyncItemCompletedHandler
callback,object userState):base(playlist,userState,null){
// Only playlist is checked, and callback may be null, in which case OnCompleting skips the
// notification.
if(playlist==null)throw new System.ArgumentNullException(StringTable.ReadString(69464));
this.playlist=playlist;this.item=
item;this.callback=callback;}protected override void OnExecute(){
// An Unchanged item completes at once without calling the store, and action keeps its default
// value.
IMediaSource e=playlist.Store;switch(
item.ItemState){case ZALRELIN.Device.DataItemState.Added:
AddItem(e,this);action=ZALRELIN.Device.SyncItemAction.Add;break;case ZALRELIN.Device.DataItemState.Modified:
action=ZALRELIN.Device.SyncItemAction.Modify;UpdateItem(e,this);break;case ZALRELIN.Device.DataItemState.Deleted:
RemoveItem(e,this);action=ZALRELIN.Device.SyncItemAction.Delete;break;case ZALRELIN.Device.DataItemState.Unchanged:NotifyComplete();break;}}
/// <summary>
/// The flags are cleared on every completion, and AcceptChanges runs only on Success, so a failed
/// item keeps its state and can be saved again.
/// </summary>
protected override void OnCompleting(System.EventArgs args){item.
attributes&=~(ZALRELIN.Device.MediaAttributes.NewAdded | ZALRELIN.Device.MediaAttributes.IsDeleteting);if(base.SyncResult==ZALRELIN.Device.SyncResult.Success)
item.AcceptChanges();if(callback!=null)callback.Invoke(item,new
ZALRELIN.Device.SyncItemCompletedEventArgs(userState,playlist,base.SyncResult,0,ErrorMessage,
action));base.OnCompleting(args);}private void AddItem(
IMediaSource source,ISyncCallback syncCallback){ IPlaylistInfo e=
source.FindPlaylist(playlist.
ItemId);bool v=source.SetPlaylistTimestamp(e.Id,item.MediaId,syncCallback);
// AddItem finds the playlist by ItemId, calls SetPlaylistTimestamp with its Id, then stores the
// found info on the playlist. RemoveItem completes at once when the playlist ItemId is 0 and
// otherwise hands off to the store.
playlist.ReplaceRecord(e);}private void RemoveItem(IMediaSource
source,ISyncCallback
syncCallback){if(playlist.ItemId==0L)syncCallback.NotifyComplete();
else source.AddTrackToPlaylist(playlist.ItemId,item.MediaId,syncCallback);
}private void UpdateItem(IMediaSource source,ISyncCallback
syncCallback){ProgressScaler e=new ProgressScaler(syncCallback,2);
// The scaler splits progress into 2 steps, one per store call. The first call uses the
// OriginalRecord media id and the second the current one, so a change from 7 to 9 passes 7, then
// 9.
e.AdvanceStep();bool s=source.AddTrackToPlaylist(playlist.ItemId,item.
OriginalRecord.MediaId,e);e.AdvanceStep();bool v=source.SetPlaylistTimestamp(playlist.
ItemId,item.MediaId,e);e.NotifyComplete();}}}}
