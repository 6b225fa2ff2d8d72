/*
 * Wraps music data from an iTunes backup as read-only device audio objects. AudioCategoryList
 * stores AudioCategory pairs in a plain list. AudioList holds AudioTrack items together with a
 * BackupMusicManager. Each AudioTrack reaches that manager only through its owning list, and Get
 * uses it to fetch the file at the track's path. A track's values are copied from a Track into a
 * TrackRecord once, at construction. The adding, finding, saving and thumbnail-setting members
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using ZALRELIN.Device;
using Syromex.iTunes;

namespace App.Contacts
{
    /// <summary>
    /// Keeps concrete AudioCategory objects behind the IAudioCategory interface, so members that
    /// take an interface value cast it back to AudioCategory.
    /// </summary>
    internal class AudioCategoryList : IAudioCategoryList
    {
        List<AudioCategory> items;

        public AudioCategoryList()
        {
            items = new List<AudioCategory>();
        }

        /// <summary>
        /// Returns the index the value lands at, read before the add: with 3 items the result is 3
        /// and the value is stored at position 3.
        /// </summary>
        public int Append(AudioCategory value)
        {
            int result = items.Count;
            items.Add(value);
            return result;
        }

        #region IPlaylistList 成员

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Passing an IAudioCategory that is not an AudioCategory throws InvalidCastException, here
        /// and in Contains.
        /// </summary>
        public void Remove(IAudioCategory value)
        {
            items.Remove((AudioCategory)value);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public IAudioCategory this[int index]
        {
            get { return items[index]; }
        }

        #endregion

        #region ICollection 成员

        /// <summary>
        /// Goes through the non-generic ICollection so any compatible Array, not only an
        /// AudioCategory[], can receive the items.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)items).CopyTo(array, index);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public bool Contains(IAudioCategory value)
        {
            return items.Contains((AudioCategory)value);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((System.Collections.ICollection)items).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)items).SyncRoot; }
        }

        #endregion

        #region IPlaylistCollection 成员


        /// <summary>
        /// Lookup by title is unsupported, so callers have to walk the list with the indexer or
        /// enumerator.
        /// </summary>
        public IAudioCategory Find(string title)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// An id and title pair that cannot change after construction, with the id exposed as
    /// CategoryId.
    /// </summary>
    internal class AudioCategory : IAudioCategory, ILongIdKeyDataItem
    {
        int id;
        string title;

        public AudioCategory(int id, string title)
        {
            this.id = id;
            this.title = title;
        }

        public string Title
        {
            get { return title; }
        }

        public int CategoryId
        {
            get { return id; }
        }

        /// <summary>
        /// The long key throws, so categories cannot be used where items are looked up through
        /// ILongIdKeyDataItem.Id.
        /// </summary>
        long ILongIdKeyDataItem.Id
        {
            get { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// Typed list of AudioTrack items exposed as IAudio. Its manager is the route by which tracks
    /// reach the device file manager.
    /// </summary>
    internal class AudioList : DataItemList<AudioTrack, IAudio>, IAudioList
    {
        BackupMusicManager manager;

        public AudioList(BackupMusicManager manager)
        {
            this.manager = manager;
        }

        #region DeviceIndex

        /// <summary>
        /// Returns the same manager as LibrarySource. AudioTrack.Library reads LibrarySource, and
        /// AudioTrack.ListLibrary reads this one.
        /// </summary>
        public BackupMusicManager Library
        {
            get { return manager; }
        }

        #endregion

        public IAudio Add(string destFileName)
        {
            throw new NotSupportedException();
        }

        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            throw new NotSupportedException();
        }

        public IAudio Find(string path)
        {
            throw new NotSupportedException();
        }

        public IAudio Find(object id)
        {
            throw new NotSupportedException();
        }

        public IAudio ImportTrack(string title, string fileName)
        {
            throw new NotSupportedException();
        }

        public BackupMusicManager LibrarySource
        {
            get { return manager; }
        }

        /// <summary>
        /// These explicit IAudioList members forward to the DataItemList base.
        /// </summary>
        bool IAudioList.Contains(IAudio value)
        {
            return base.Contains(value);
        }

        void IAudioList.Clear()
        {
            base.Clear();
        }

        bool IAudioList.Remove(IAudio value)
        {
            return base.Remove(value);
        }

        void IAudioList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAudio IAudioList.this[int index]
        {
            get { return base[index]; }
        }
    }

    internal class AudioTrack : DataItem<AudioTrack.TrackRecord>, IAudio
    {
        /// <summary>
        /// Holds every value the track exposes. A TrackRecord built with no arguments keeps an
        /// empty MimeType, Local storage, Audio type and Music category until fields are set.
        /// </summary>
        public class TrackRecord : DataRecord
        {
            public long TrackId;
            public string Name, FileName, Extension, Path;
            public double Duration;
            public long Size;
            public DateTime AddedTime, ModifiedTime;
            public string Album, Artist, Genre;
            public int Year;

            public string MimeType = string.Empty;

            public StoreMedium StoreMedium = StoreMedium.Local;
            public MediaType MediaType = MediaType.Audio;
            public MediaCategoryType Category = MediaCategoryType.Music;

            Track track;

            public TrackRecord()
            {
            }

            public TrackRecord(Track track)
            {
                this.TrackId = track.Id;
                this.Name = track.Name;
                this.Path = track.Path;
                // With Path "/m/a/song.m4a", FileName is "song.m4a", and Extension is "m4a" once
                // the dot is trimmed. A null Path makes GetExtension return null, so TrimStart
                // throws.
                this.FileName = System.IO.Path.GetFileName(Path);
                this.Extension = System.IO.Path.GetExtension(Path).TrimStart('.');
                // Duration is TotalTime divided by 1000. If TotalTime has an integer type, the
                // division truncates before widening to double, so 215999 gives 215.
                this.Duration = track.TotalTime / 1000;
                this.Size = track.Size;
                this.AddedTime = track.DateAdded;
                this.ModifiedTime = track.DateModified;

                this.Album = track.Album;
                this.Artist = track.Artist;
                this.Genre = track.Genre;
                this.Year = track.Year;

                this.track = track;
            }
        }

        /// <summary>
        /// Tying the track to its list is what makes Library and Get work.
        /// </summary>
        public AudioTrack(AudioList ownerList, Track track)
        {
            this.ownerList = ownerList;
            this.Record = new TrackRecord(track);
        }

        /// <summary>
        /// Builds a track from a file name alone: "song.mp3" gives Name "song", FileName "song.mp3"
        /// and Extension ".mp3". Path and the owner list stay null, so Library returns null. Only
        /// this constructor sets Attributes to FileGenerate; the other leaves the default.
        /// </summary>
        public AudioTrack(string fileName, MediaCategoryType category)
        {
            this.Record = new TrackRecord();
            this.Record.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            this.Record.FileName = System.IO.Path.GetFileName(fileName);
            this.Record.Extension = System.IO.Path.GetExtension(fileName);
            this.Record.Category = category;

            this.attributes = MediaAttributes.FileGenerate;
        }

        MediaAttributes attributes;
        AudioList ownerList;

        /// <summary>
        /// Overwrites TrackId, which both LongId and the object id key read.
        /// </summary>
        public void SetId(long id)
        {
            this.Record.TrackId = id;
        }

        #region IDataItem 成员

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IItemMetaInfo 成员

        /// <summary>
        /// Returns null rather than a task, as GetThumbnail does, so callers must check for null
        /// before using the result.
        /// </summary>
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
            throw new NotSupportedException();
        }

        /// <summary>
        /// Passes the track's Path to the device file manager. It needs an owner list, because
        /// Library is null without one and the chained call then throws.
        /// </summary>
        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return Library.OwnerDevice.FileManager.GetFile(Path, storage, completed, userState);
        }
        #endregion

        #region IUploadStore Members

        /// <summary>
        /// 打开一个Stream用于读取文件内容
        /// </summary>		
        /// <returns>一个Stream对象</returns>
        public Stream Open(FileStreamAccess access, FileOptions options)
        {
            // The access and options arguments are ignored. The file at Path is always opened,
            // existing and read-only, from the local file system, so a missing file throws.
            FileMode mode = FileMode.Open;
            FileAccess ioaccess = FileAccess.Read;

            return System.IO.File.Open(this.Path, mode, ioaccess);
        }

        #endregion

        #region DeviceIndex

        /// <summary>
        /// 获取一个引用表示介质容器对象
        /// </summary>
        public BackupMusicManager Library
        {
            // Null for tracks built from a file name, which have no owner list.
            get
            {
                if (this.ownerList != null)
                    return ownerList.LibrarySource;

                return null;
            }
        }

        #endregion

        public double Duration
        {
            get
            {
                return this.Record.Duration;
            }
        }
        public string MimeType
        {
            get { return Record.MimeType; }
        }

        public string Artist
        {
            get { return Record.Artist; }
            set { Record.Artist = value; }
        }

        public string Album
        {
            get { return Record.Album; }
            set { Record.Album = value; }
        }

        public string Genre
        {
            get { return Record.Genre; }
            set { Record.Genre = value; }
        }

        public int Year
        {
            get { return Record.Year; }
            set { Record.Year = value; }
        }

        public string Title
        {
            get
            {
                return Record.Name;
            }
            set
            {
                Record.Name = value;
            }
        }

        public string FileName
        {
            get
            {
                return Record.FileName;
            }
        }

        public string Path
        {
            get
            {
                return Record.Path;
            }
        }

        public string Extension
        {
            get
            {
                return Record.Extension;
            }
        }

        public long Size
        {
            get
            {
                return Record.Size;
            }
        }

        public DateTime AddedTime
        {
            get
            {
                return Record.AddedTime;
            }
        }

        /// <summary>
        /// Shares its storage with AddedTime, so setting CreateTime also changes AddedTime.
        /// </summary>
        public DateTime CreateTime
        {
            get { return Record.AddedTime; }
            set { Record.AddedTime = value; }
        }

        public DateTime ModifiedTime
        {
            get
            {
                return Record.ModifiedTime;
            }
            set { Record.ModifiedTime = value; }
        }

        public StoreMedium StoreMedium
        {
            get { return Record.StoreMedium; }
        }

        public MediaType MediaType
        {
            get { return Record.MediaType; }
        }

        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        public MediaCategoryType Category
        {
            get { return Record.Category; }
        }

        /// <summary>
        /// Both id views return TrackId; the object key hands it back as a boxed long.
        /// </summary>
        public long LongId
        {
            get { return Record.TrackId; }
        }

        #region IIdKeyDataItem 成员
        object IObjectIdKeyDataItem.Id
        {
            get { return Record.TrackId; }
        }
        #endregion

        #region DeviceIndex

        /// <summary>
        /// Dereferences ownerList directly, so unlike Library it throws NullReferenceException for
        /// a track that has no list.
        /// </summary>
        public BackupMusicManager ListLibrary
        {
            get { return ownerList.Library; }
        }

        #endregion

        public AudioList ContainingList
        {
            get { return ownerList; }
        }
    }
}
