/*
 * Presents an Android device's music and videos as one media library. A load starts the device's
 * music manager, copies its tracks into a shared PlayableMediaList, then loads the video manager
 * and appends every video from each of its folders. Load wraps this work in an AsyncTask and marks
 * the state Loading before starting it, and the worker records Success or Error when it finishes.
 * Categories are built on first use as a fixed two-entry MediaCategoryList with localized titles,
 * and playlists come straight from the music manager. PlayableMediaList searches the merged items
 * and sends additions to the music manager's track list.
 */
using System;
using System.Collections.Generic;
using DORLAVIO.Localization;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// Android media library management
    /// </summary>
    class MobileMediaLibrary : IMediaLibManager, IMobilePrepareSaveSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IPlaylistManager, IMediaCategoryManager, IMediaCapacitability
    {
        AndroidDevice owner;
        public MobileMediaLibrary(AndroidDevice Owner)
        {
            this.owner = Owner;
            // The list keeps references to both managers but receives items only when LoadWork
            // runs; until the first load it is empty.
            medias = new PlayableMediaList(Owner.MusicManager, Owner.VideoManager);
            // The stored reference is the music manager's own playlists object, so changes made
            // through either owner are seen by both.
            playlists = ((IPlaylistManager)Owner.MusicManager).Playlists;// 此处不会产生IO操作

        }

        #region IMediaLibManager Members

        MediaCategoryList categories;
        public IMediaCategoryList Categories
        {
            get
            {
                // Built on first access and reused afterwards; its entries are fixed once the
                // constructor has run.
                if (categories == null)
                {
                    categories = new MediaCategoryList(this);//构造活动类型根
                }
                return categories;
            }
        }

        public string[] GetSupportFileExtensions(MediaCategoryType category)
        {
            throw new NotImplementedException();
        }

        public IEncodeParams GetEncodeParams(MediaType sourceMediaType, MediaCategoryType toCategory)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMobileReadSync Members

        SyncState syncState;
        public MediaCapacitability Capacitabilities
        {
            get { return MediaCapacitability.Read | MediaCapacitability.Save | MediaCapacitability.Delete; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return MobileSyncMethods.Load | MobileSyncMethods.Save;
            }
        }


        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask task = CreateLoadTask(callback, userState);
            // The state is set before Start so that the Success or Error written by the worker is
            // never overwritten by Loading afterwards.
            this.syncState = SyncState.Loading;
            task.Start();
            //状态将再AsyncTask的回调中修改。
            return task;
        }
        AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState)
        {
            // LoadWork becomes the task body, and the caller's callback and userState travel with
            // the task.
            return new AsyncTask(LoadWork, null, callback, userState);
        }

        /// <summary>
        /// Synchronized locks on this instance for the whole call, so overlapping loads of the same
        /// library run one after another instead of clearing and filling the list at the same time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        bool LoadWork(AsyncTask task, object userState)
        {
            // The music load is started before the list is cleared, and its own completion
            // callback is null because the result is awaited just below.
            IAsyncTask lj_asynd = owner.MusicManager.Load(null, userState);
            lock (medias.SyncRoot)
            {
                medias.ListClear();
            }
            // If the music load fails, the list stays empty, the state becomes Error and the video
            // load is never started.
            if (task.WaitTaskDone(lj_asynd))
            {
                // 使用MusicManager的数据填充本列表
                lock (medias.SyncRoot)
                {
                    foreach (IPlayableMedia item in this.owner.MusicManager.Musics)
                    {
                        medias.ListAdd(item);
                        item.AcceptChanges();
                    }
                }

                // Videos load only after music succeeds; if this second load fails, the music
                // items already copied stay in the list, the state becomes Error and the method
                // returns false.
                IAsyncTask lj_asynv = owner.VideoManager.Load(null, userState);
                if (task.WaitTaskDone(lj_asynv))
                {
                    // 使用VideoManager的数据填充本列表
                    lock (medias.SyncRoot)
                    {
                        // Videos are flattened into one list, so the combined order is all tracks
                        // first, then videos folder by folder.
                        foreach (IVideoFolder folder in owner.VideoManager.Folders)
                        {
                            foreach (IVideo item in folder.Items)
                            {
                                medias.ListAdd(item);
                                item.AcceptChanges();
                            }
                        }
                    }

                    this.syncState = SyncState.Success;
                    return true;
                }
                else
                {
                    Trace.WriteLine("ZALRELIN Android File load video error.");
                    this.syncState = SyncState.Error;
                }
            }
            else
            {
                Trace.WriteLine("ZALRELIN Android File load music error.");
                this.syncState = SyncState.Error;
                return false;
            }
            return false;
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            // The version is read from the media list itself; this class keeps no counter of its
            // own.
            get { return ((DataItemListInternal)medias).SyncVersion; }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.LoadSupport | MobileSyncSupports.SaveSupport;
            }
        }

        #endregion

        #region IMobileListSync Members

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotImplementedException();
        }

        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region IMobileWriteSync Members

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMobilePrepareSaveSync Members

        /// <summary>
        /// Returns null rather than a task, so callers get nothing to wait on.
        /// </summary>
        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IPlaylistManager Members
        readonly IPlaylists playlists;
        public IPlaylists Playlists
        {
            get { return playlists; }
        }

        #endregion

        #region IMediaLibManager Members

        private PlayableMediaList medias;
        public IPlayableMediaList Medias
        {
            get { return medias; }
        }

        #endregion

        #region IMusicManager Members

        public IAudioCategoryList Artists
        {
            get { throw new NotImplementedException(); }
        }

        public IAudioCategoryList Albums
        {
            get { throw new NotImplementedException(); }
        }

        public IAudioCategoryList Genres
        {
            get { throw new NotImplementedException(); }
        }

        public string[] SupportFileExtensions
        {
            get { throw new NotImplementedException(); }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion
    }


    class PlayableMediaList : DataItemList<IPlayableMedia, IPlayableMedia>, IPlayableMediaList
    {
        IVideoManager videoManager;
        IMusicManager musicManager;
        public PlayableMediaList(IMusicManager MusicManager, IVideoManager VideoManager)
        {
            this.musicManager = MusicManager;
            this.videoManager = VideoManager;
        }

        /// <summary>
        /// Linear scan returning the first item whose path compares equal under String.Compare,
        /// which is case-sensitive and culture-aware; for example "/sdcard/A.mp3" does not match
        /// "/sdcard/a.mp3". Returns null when nothing matches, including on an empty list.
        /// </summary>
        public IPlayableMedia Find(string path)
        {
            foreach (var item in this)
            {
                if (String.Compare(item.Path, path) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Scans in list order and returns the first match or null; a null id matches items whose
        /// Id is also null, since Object.Equals treats two nulls as equal.
        /// </summary>
        public IPlayableMedia Find(object id)
        {
            foreach (var item in this)
            {
                // Ids are compared by value, so a boxed value equal in content matches even when it
                // is a different instance.
                if (Object.Equals(item.Id, id))
                {
                    return item;
                }
            }
            return null;
        }


        /// <summary>
        /// Every addition goes to the music manager's track list whatever the category, and this
        /// method does not place the new item in this list; it reaches this list when a later load
        /// copies the tracks.
        /// </summary>
        public IPlayableMedia Add(string destFileName, MediaCategoryType category)
        {
            return musicManager.Musics.Add(destFileName, category);
        }

        /// <summary>
        /// The explicit interface members forward to the base list, so callers holding an
        /// IPlayableMediaList get the DataItemList behaviour.
        /// </summary>
        bool IPlayableMediaList.Contains(IPlayableMedia item)
        {
            return base.Contains(item);
        }

        #region IPlayableMediaList Members


        void IPlayableMediaList.Clear()
        {
            base.Clear();
        }

        bool IPlayableMediaList.Remove(IPlayableMedia item)
        {
            return base.Remove(item);
        }

        void IPlayableMediaList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// Through this interface the indexer only has a getter, so items cannot be replaced by
        /// index.
        /// </summary>
        IPlayableMedia IPlayableMediaList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }

    class MediaCategoryList : IMediaCategoryList
    {
        MobileMediaLibrary library;
        /// <summary>
        /// The items field is initialised before this body runs, so adding here is valid. Only
        /// Media and Music are listed, and they take ids 0 and 1 in that order from the running
        /// index.
        /// </summary>
        public MediaCategoryList(MobileMediaLibrary library)
        {
            this.library = library;
            List<MediaCategoryType> types = new List<MediaCategoryType>();
            types.Add(MediaCategoryType.Media);
            types.Add(MediaCategoryType.Music);
            int index = 0;
            foreach (MediaCategoryType type in types)
            {
                this.items.Add(
                    new MediaCategoryItem(
                        index++, GetCategoryTitle(type),
                        type));
            }
        }

        /// <summary>
        /// Maps a category to a localization key and a fallback text, both passed to ML.GetText. A
        /// category with no case leaves the key empty and gets an empty title without that call.
        /// Cases beyond Media and Music exist, though the constructor requests only those two.
        /// </summary>
        private string GetCategoryTitle(MediaCategoryType category)
        {
            string title = String.Empty;
            string multilanguage = String.Empty;
            string multilanguagecss = String.Empty;

            switch (category)
            {
                case MediaCategoryType.Media:
                    multilanguage = "AndroidDevice_general";
                    multilanguagecss = "常规";
                    break;
                case MediaCategoryType.Photo:
                    multilanguage = "AndroidDevice_images";
                    multilanguagecss = "图片";
                    break;
                case MediaCategoryType.Music:
                    multilanguage = "AndroidDevice_audio";
                    multilanguagecss = "音频";
                    break;
                case MediaCategoryType.Movie:
                    multilanguage = "AndroidDevice_video";
                    multilanguagecss = "视频";
                    break;
                case MediaCategoryType.Data:
                    multilanguage = "AndroidDevice_documents";
                    multilanguagecss = "文档";
                    break;
                case MediaCategoryType.App:
                    multilanguage = "AndroidDevice_apk";
                    multilanguagecss = "应用";
                    break;
                case MediaCategoryType.Book:
                    multilanguage = "AndroidDevice_ebook";
                    multilanguagecss = "电子书";
                    break;
            }
            if (!String.IsNullOrEmpty(multilanguage))
            {
                title = ML.GetText(multilanguage, multilanguagecss);
            }
            return title;

        }

        #region IMediaCategoryList Members

        List<IMediaCategory> items = new List<IMediaCategory>();
        public bool Contains(IMediaCategory value)
        {
            return items.Contains(value);
        }

        public IMediaCategory this[int index]
        {
            get
            {
                return items[index];
            }
        }

        /// <summary>
        /// Goes through the non-generic ICollection path, so the target may be any Array whose
        /// element type accepts IMediaCategory; an incompatible array type throws.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)items).CopyTo(array, index);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsSynchronized
        {
            get { return true; }
        }

        /// <summary>
        /// The backing list itself is handed out as SyncRoot, so anyone locking on it shares the
        /// same lock object; the list is only added to in the constructor.
        /// </summary>
        public object SyncRoot
        {
            get { return items; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// A fixed category entry whose id, title and type are set once; the id is the position
    /// assigned by MediaCategoryList.
    /// </summary>
    class MediaCategoryItem : IMediaCategory, IIntIdKeyDataItem
    {
        private Int32 id;
        private string title;
        private MediaCategoryType categoryType;
        public MediaCategoryItem(int SyncID, string title, MediaCategoryType type)
        {
            this.id = SyncID;
            this.title = title;
            this.categoryType = type;
        }
        #region IMediaCategory 成员

        public Int32 Id
        {
            get { return id; }
        }

        public string Title
        {
            get { return title; }
        }

        public MediaCategoryType CategoryType
        {
            get { return categoryType; }
        }

        #endregion
    }
}
