/*
 * Represents one audio track on an Android device. It is backed by a MusicRecord of plain fields,
 * filled either from a device AudioNode with its album, artist and genre folders, or locally for a
 * file not yet uploaded. Put uploads content and, when the device's media scan answers, merges the
 * scan result into the record. Save and GetSaveTask turn a Deleted or Modified state into an IQ
 * set packet built by MusicRecord.ToNode, and the matching response handler finishes the change
 * locally. The attributes flags track a pending upload and local changes separately from the item
 * state kept by DataItem.
 */
using System;
using System.Drawing;
using System.IO;
using System.ComponentModel;

using App.Sms;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    internal class Music : DataItem<Music.MusicRecord>, IAudio
    {
        AndroidMusicSync android;
        /// <summary>
        /// Holds the Modified and IsUploading flags. The device-node constructor leaves this at its
        /// default value.
        /// </summary>
        MediaAttributes attributes;

        internal Music(AndroidMusicSync android, AudioNode node, FolderInfo album, FolderInfo artist, FolderInfo genre)
        {
            this.android = android;
            // The record starts with its field defaults and is then overwritten entirely from the
            // node and folder titles.
            UpdateRecord(node, album, artist, genre);
        }

        /// <summary>
        /// Builds a track that exists only locally and is not yet uploaded. It is marked Modified so
        /// the next sync knows it carries local changes.
        /// </summary>
        internal Music(AndroidMusicSync android, int id, string name, string path, DateTime addedTime, DateTime modifiedTime)
        {
            this.android = android;
            // The id comes from the caller; MusicList passes its count plus one.
            this.Record = new Music.MusicRecord(id, name, path, addedTime, modifiedTime);
            attributes = MediaAttributes.Modified;
        }

        internal void UpdateRecord(AudioNode node, FolderInfo album, FolderInfo artist, FolderInfo genre)
        {
            Record.Apply(node, album, artist, genre);
        }

        /// <summary>
        /// Uploads the track's content to Path. The size is recorded before the transfer starts,
        /// and IsUploading stays set until the completion callback runs.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // Size reports the new length as soon as the upload begins, not after it succeeds.
            Record.fileSize = source.Length;
            attributes |= MediaAttributes.IsUploading;

            return android.Device.FileManager.PutFile(Path, source,
                (SyncCompletedHandler)delegate(object sender, SyncCompletedEventArgs e)
                {
                    // Both flags are cleared whatever the result, so a failed upload no longer
                    // counts as modified or uploading.
                    attributes &= ~MediaAttributes.Modified;
                    attributes &= ~MediaAttributes.IsUploading;

                    // Only a MediaScanTask sender carries scan data. The record is updated and
                    // changes accepted only on success and only if the item is still attached to a
                    // list.
                    if (sender is MediaScanTask)
                    {
                        MediaScanTask task = (MediaScanTask)sender;

                        if (e.Result == SyncResult.Success && ItemState != DataItemState.Detached)
                        {
                            if (task.ScanResponse != null)
                            {
                                if (task.ScanResponse.mediascanner != null)
                                {
                                    UpdateRecord(task.ScanResponse.mediascanner);
                                }
                            }

                            AcceptChanges();
                        }
                    }

                    // The caller's callback runs last, so it sees the cleared flags and the merged
                    // scan data.
                    if (completed != null)
                    {
                        completed(sender, e);
                    }
                },
            userState);
        }

        internal void UpdateRecord(MediaScanResponse.MediaNode node)
        {
            Record.Apply(node);
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            // The device builds the thumbnail from the record id, path and media type and writes
            // it into the given storage.
            return android.Device.FileManager.CreateThumbnail(Record.id, resolution, Path, storage, MediaType,
                completed, userState);
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return android.Device.FileManager.GetFile(Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            return android.Device.FileManager.Open(Path, mode, options);
        }

        /// <summary>
        /// Clears only Modified. IsUploading is left alone because an upload may still be running.
        /// </summary>
        internal void ClearSyncFlag()
        {
            attributes &= ~MediaAttributes.Modified;
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            // When GetSaveTask returns null there is nothing to send, and Save returns null
            // without starting anything.
            PageReadTask task = GetSaveTask(completed, userState);

            if (task != null)
            {
                task.Start(android.Session);
            }

            return task;
        }

        /// <summary>
        /// Get a task to save a associated BeginItem.
        /// </summary>
        public PageReadTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            // Only Deleted and Modified states produce work. Any other state, and a Modified item
            // with id 0, returns null without calling the completion handler.
            switch (ItemState)
            {
                case DataItemState.Deleted:

                    // An id of 0 means the phone never knew this track, so the deletion is just
                    // accepted locally and reported as a successful Delete with no round trip.
                    if (Id != 0)
                    {
                        return BuildSaveTask(MediaAction.remove,
                           OnRemoveResponse,
                           completed, userState);
                    }
                    else
                    {
                        // This branch completes synchronously, calling the handler before
                        // GetSaveTask returns null.
                        AcceptChanges();

                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty,
                               SyncItemAction.Delete));
                        }
                    }

                    break;

                case DataItemState.Modified:

                    if (Id != 0)
                    {
                        return BuildSaveTask(MediaAction.update,
                            OnUpdateResponse,
                            completed, userState);
                    }

                    break;
            }

            return null;
        }

        PageReadTask BuildSaveTask(MediaAction action, IQResponseEventHandler iqCompleted,
            SyncItemCompletedHandler completed, object userState)
        {
            // ToNode uses the current item state to choose which fields go into the packet. The
            // task then links this item to the response handler and the caller's completion
            // handler.
            AudioNode node = Record.ToNode(ItemState);
            IQPacket packet = new IQPacket(IQPacketType.set,
                new AudioQuery(action, node));

            return new DataItemSyncTask(this, packet, iqCompleted, completed, userState);
        }

        void OnRemoveResponse(object sender, IQResponseEventArgs e)
        {
            // An error whose text starts with one embedded string (ignoring case) and ends with
            // another is turned into a success. The deletion is then accepted locally, and any
            // other error is left as reported.
            if (e.State == IQResponseType.@error)
            {
                string errormsg = e.ErrorText;

                if (!string.IsNullOrEmpty(errormsg))
                {
                    bool isIgnoredError = false;

                    isIgnoredError =
                        errormsg.StartsWith(EmbeddedStrings.DecodeString(5433), StringComparison.InvariantCultureIgnoreCase) &&
                        errormsg.EndsWith(EmbeddedStrings.DecodeString(5454));

                    if (isIgnoredError)
                    {
                        e.State = IQResponseType.response;

                        AcceptChanges();
                    }
                }
            }
        }

        void OnUpdateResponse(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // After a successful update the file is renamed to Title plus the old extension in
                // the same folder: old.mp3 with Title New becomes New.mp3.
                string extension = System.IO.Path.GetExtension(Record.path);
                string newPath = DataConverter.CombinePaths(DataConverter.GetParentPath(Record.path),
                    System.IO.Path.ChangeExtension(Record.name, extension)); // Path.ChangeExtension automatically add '.'

                // The path is edited and accepted only when it actually changes, so an unchanged
                // name leaves the item state alone.
                if (newPath != Record.path)
                {
                    BeginEdit();

                    Record.path = newPath;

                    EndEdit();

                    AcceptChanges();
                }
            }
        }

        public void Erase()
        {
            Delete();
        }

        #region  propeties

        object IObjectIdKeyDataItem.Id
        {
            // Returns the id boxed as an int, which is what MusicList.Find(object) compares
            // against.
            get { return Record.id; }
        }

        public int Id
        {
            get { return Record.id; }
        }

        public string Title
        {
            get { return Record.name; }
            // A new Title is written straight into the record, and a later update response renames
            // the file after it.
            set { Record.name = value; }
        }

        public string FileName
        {
            get { return Record.filename; }
        }

        public string Extension
        {
            get { return Record.extension; }
        }

        public string Path
        {
            get { return Record.path; }
        }

        public double Duration
        {
            get { return Record.duration; }
        }

        public long Size
        {
            get { return Record.fileSize; }
        }

        public string MimeType
        {
            get { return Record.mimeType; }
        }

        /// <summary>
        /// A track kept in the phone's own memory.
        /// </summary>
        internal bool IsInternal
        {
            get { return Record.storeMedium == StoreMedium.Memory; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.storeMedium; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedTime; }
            set { Record.modifiedTime = value; }
        }

        public DateTime CreateTime
        {
            // Shares addedTime with AddedTime, so setting either property changes both.
            get { return Record.addedTime; }
            set { Record.addedTime = value; }
        }

        public string Artist
        {
            get { return Record.artist; }
            set { Record.artist = value; }
        }

        public string Album
        {
            get { return Record.album; }
            set { Record.album = value; }
        }

        public string Genre
        {
            get { return Record.genre; }
            set { Record.genre = value; }
        }

        public int Year
        {
            get { return Record.year; }
            set { Record.year = value; }
        }

        public MediaType MediaType
        {
            get { return Record.type; }
        }

        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        public MediaCategoryType Category
        {
            get { return Record.cateType; }
        }
        #endregion //properties

         /// <summary>
         /// Public fields let Apply and ToNode copy values to and from protocol nodes without
         /// accessors.
         /// </summary>
         public class MusicRecord : DataRecord
        {
            public int id;
            public string name;
            public string filename;
            public string extension;
            public string path;
            public double duration;
            public long fileSize;
            public string mimeType;
            public DateTime addedTime;
            public DateTime modifiedTime;
            public string album;
            public string artist;
            public string genre;
            public int year;

            /// <summary>
            /// These three defaults are never set by either Apply, so they keep these values unless
            /// code outside this record changes them.
            /// </summary>
            public StoreMedium storeMedium = StoreMedium.Memory;
            public MediaType type = MediaType.Music;
            public MediaCategoryType cateType = MediaCategoryType.AllAudio;

            public MusicRecord()
            {
            }

            public MusicRecord(int newId, string name, string path, DateTime addedTime, DateTime modifiedTime)
            {
                this.id = newId;
                this.name = name;
                this.path = path;
                // The file name and extension come from the path, with the extension's dot
                // removed: ".../song.mp3" gives "song.mp3" and "mp3", and a path with no extension
                // gives an empty extension.
                this.filename = System.IO.Path.GetFileName(path);
                this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                this.addedTime = addedTime;
                this.modifiedTime = modifiedTime;
            }

            internal void Apply(AudioNode node, FolderInfo album, FolderInfo artist, FolderInfo genre)
            {
                this.id = node.id;
                this.name = node.name;
                // The node counts milliseconds and the record seconds; ToNode multiplies by 1000
                // on the way back.
                this.duration = node.duration / 1000;
                this.fileSize = node.filesize;
                this.addedTime = DataConverter.FromUnixTimestamp(node.addtime);
                this.modifiedTime = DataConverter.FromUnixTimestamp(node.lastmodified);
                // A missing folder becomes an empty string, so these fields are never null after
                // this Apply.
                this.album = album == null ? string.Empty : album.Title;
                this.artist = artist == null ? string.Empty : artist.Title;
                this.genre = genre == null ? string.Empty : genre.Title;
                this.year = node.year;
                this.mimeType = node.mimetype;

                // If reading the path throws, the error is logged and the path, file name and
                // extension keep any values set before the failure.
                try
                {
                    this.path = node.path;
                    this.filename = System.IO.Path.GetFileName(path);

                    // An empty node name falls back to the file name without its extension:
                    // "/x/Song.mp3" gives "Song".
                    if (string.IsNullOrEmpty(node.name))
                    {
                        name = System.IO.Path.GetFileNameWithoutExtension(path);
                    }

                    this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                }
                catch (Exception ex)
                {
                    ZALRELIN.Common.Loger.WriteLine(EmbeddedStrings.DecodeString(5575), ex);
                }
            }

            /// <summary>
            /// Merges a media scan result. Name and path change only when the scan supplies them,
            /// and filename is not updated here.
            /// </summary>
            internal void Apply(MediaScanResponse.MediaNode node)
            {
                this.id = node.id;
                this.duration = node.duration / 1000;
                this.fileSize = node.size;
                this.addedTime = DataConverter.FromUnixTimestamp(node.addtime);
                this.modifiedTime = DataConverter.FromUnixTimestamp(node.lastmodified);
                // A category name equal to one embedded string is stored as empty, the same as a
                // missing category.
                this.album = node.album == null ? string.Empty : (node.album.name == EmbeddedStrings.DecodeString(5594) ? string.Empty : node.album.name);
                this.artist = node.artist == null ? string.Empty : (node.artist.name == EmbeddedStrings.DecodeString(5594) ? string.Empty : node.artist.name);
                this.genre = node.genre == null ? string.Empty : (node.genre.name == EmbeddedStrings.DecodeString(5594) ? string.Empty : node.genre.name);

                this.year = node.year;
                this.mimeType = node.mediatype;

                if (!string.IsNullOrEmpty(node.name))
                {
                    this.name = node.name;
                }

                if (!string.IsNullOrEmpty(node.path))
                {
                    try
                    {
                        this.path = node.path;
                        // The extension is taken from the new path without its dot, as in the
                        // constructor.
                        this.extension = System.IO.Path.GetExtension(path).TrimStart('.');
                    }
                    catch (Exception ex)
                    {
                        ZALRELIN.Common.Loger.WriteLine(EmbeddedStrings.DecodeString(5613), ex);
                    }
                }
            }

            /// <summary>
            /// The id is always sent. An Added state sends the full file data, Added or Modified
            /// adds title, categories and year, and any other state sends the id alone.
            /// </summary>
            public AudioNode ToNode(DataItemState state)
            {
                AudioNode node = new AudioNode();

                node.id = this.id;

                // update modifield and depended data items.
                switch (state)
                {
                    case DataItemState.Added:
                        node.name = name;
                        node.path = path;
                        // Seconds go back to milliseconds: 2.5 becomes 2500.
                        node.duration = (long)(duration * 1000);
                        node.size = fileSize;
                        node.addtime = DataConverter.ToUnixMilliseconds(addedTime);
                        node.lastmodified = DataConverter.ToUnixMilliseconds(modifiedTime);
                        node.mimetype = mimeType;
                        break;
                }

                if (state == DataItemState.Added || state == DataItemState.Modified)
                {
                    // update other dependents not include path
                    node.name = name;

                    // Categories go out only when not null. A record from Apply sends empty names,
                    // while a locally created record sends none.
                    if (album != null)
                    {
                        node.album = new MediaCategoryNode();
                        node.album.name = album;
                    }

                    if (artist != null)
                    {
                        node.artist = new MediaCategoryNode();
                        node.artist.name = artist;
                    }

                    if (genre != null)
                    {
                        node.genre = new MediaCategoryNode();
                        node.genre.name = genre;
                    }

                    node.year = year;
                }

                return node;
            }
        }

    }
}
