/*
 * Defines an interface for items carrying an index and a label, and MediaItem2, a video item whose
 * data lives in a nested MediaRecord that nearly every property reads or writes. An item is built
 * either from a device Track, which copies its metadata and keeps the device for Context, or from
 * a local file path, which fills only the names, path, extension and category and marks the item
 * editable. Content is read through Get, which hands Path to FileServices.FileManager, or through
 * Open, which opens Path directly. Volume depends on Location being assigned first.
 */
using System;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using ZALRELIN.Device.DeviceConnection;

using ZALRELIN.Device.iTunesBackup;

using Syromex.iTunes;

namespace App.Contacts
{
    internal interface IIndexedItem
    {
        int Index { get; set; }
        string Label { get; set; }
    }

    internal class MediaItem2 :
        DataItem<MediaItem2.MediaRecord>, IVideo
    {
        /// <summary>
        /// Set only by the Track constructor; Context returns null when it is unset.
        /// </summary>
        private SyncDevice device;

        /// <summary>
        /// Set only by the file-path constructor; items built from a Track keep the default
        /// MediaAttributes value.
        /// </summary>
        private MediaAttributes attributes;

        public MediaItem2(SyncDevice device,
            Track track)
        {
            this.device = device;
            Record = new MediaRecord(track);
        }

        public MediaItem2(string filePath, MediaCategoryType category)
        {
            Record = new MediaRecord();
            // For "C:\v\clip.mp4" this gives Title3 "clip", FileName3 "clip.mp4" and Extension3
            // ".mp4" with its dot, unlike the Track constructor, which strips the dot.
            Record.Title3 = System.IO.Path.GetFileNameWithoutExtension(filePath);
            Record.FileName3 = System.IO.Path.GetFileName(filePath);
            Record.Path3 = filePath;
            Record.Extension3 = System.IO.Path.GetExtension(filePath);
            Record.Category2 = category;
            attributes = MediaAttributes.Editable;
        }

        public void SetId(long id)
        {
            // Id can change after construction; the explicit IObjectIdKeyDataItem.Id reads the
            // same field, so both views stay in step.
            Record.Id = id;
        }

        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            // Always throws NotSupportedException, so callers must not set thumbnails on this
            // type.
            throw new NotSupportedException();
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return FileServices.FileManager.GetFile(Path, storage, completed, userState);
        }

        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            // Opens an existing file at Path for reading; FileMode.Open throws if the file is
            // missing.
            return File.Open(Path, FileMode.Open, FileAccess.Read);
        }

        public DeviceContext Context
        {
            get
            {
                if (device != null)
                    return device.LibrarySource;
                return null;
            }
        }

        public double Duration
        {
            get { return Record.Duration3; }
        }

        public string MimeType
        {
            get { return Record.MimeType3; }
        }

        public string Artist
        {
            get { return Record.Artist2; }
            set { Record.Artist2 = value; }
        }

        public string Album
        {
            get { return Record.Album2; }
            set { Record.Album2 = value; }
        }

        public string Genre
        {
            get { return Record.Genre2; }
            set { Record.Genre2 = value; }
        }

        public int Year
        {
            get { return Record.Year2; }
            set { Record.Year2 = value; }
        }

        public string Title
        {
            get { return Record.Title3; }
            set { Record.Title3 = value; }
        }

        public string FileName
        {
            get { return Record.FileName3; }
        }

        public string Path
        {
            get { return Record.Path3; }
            set { Record.Path3 = value; }
        }

        public string Extension
        {
            get { return Record.Extension3; }
        }

        public long Size
        {
            get { return Record.Size3; }
        }

        public DateTime AddedTime
        {
            get { return Record.AddedTime3; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime3; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.Store; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaKind; }
        }

        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        public MediaCategoryType Category
        {
            get { return Record.Category2; }
        }

        public long Id
        {
            get { return Record.Id; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }

        public BackupMusicManager Volume
        {
            // Dereferences location without a check, so Location must be set before Volume is
            // read.
            get { return location.Library; }
        }

        /// <summary>
        /// Assigned from within the assembly only, through the internal setter of Location.
        /// </summary>
        private AudioList location;
        public AudioList Location
        {
            get { return location; }
            internal set { location = value; }
        }

        /// <summary>
        /// Plain field bag holding the item's state; fields a constructor leaves unset keep the
        /// defaults declared here, so for Track-built records MimeType3 stays empty and Category2
        /// stays Video.
        /// </summary>
        internal class MediaRecord : DataRecord
        {
            public long Id;
            public string Title3;
            public string FileName3;
            public string Extension3;
            public string Path3;
            public double Duration3;
            public long Size3;
            public DateTime AddedTime3;
            public DateTime ModifiedTime3;
            public Size Resolution3 = default(Size);
            public string Album2;
            public string Artist2;
            public string Genre2;
            public int Year2;
            public string MimeType3 = string.Empty;
            public StoreMedium Store = StoreMedium.LocalAndRemote;
            public MediaType MediaKind = MediaType.Family;
            public MediaCategoryType Category2 = MediaCategoryType.Video;

            /// <summary>
            /// Holds the source Track; only the Track constructor sets it.
            /// </summary>
            private Track track;
            public MediaRecord() { }

            public MediaRecord(Track track)
            {
                Id = track.Id;
                Title3 = track.Name;
                Path3 = track.Path;
                FileName3 = System.IO.Path.GetFileName(Path3);
                // The leading dot is trimmed, so "a/b.m4v" gives "m4v".
                Extension3 = System.IO.Path.GetExtension(Path3).TrimStart('.');
                // Divides TotalTime by 1000, so a value of 90000 becomes a Duration3 of 90.
                Duration3 = track.TotalTime / 1000;
                Size3 = track.Size;
                AddedTime3 = track.DateAdded;
                ModifiedTime3 = track.DateModified;
                Album2 = track.Album;
                Artist2 = track.Artist;
                Genre2 = track.Genre;
                Year2 = track.Year;
                this.track = track;
            }
        }
    }
}
