/*
 * Presents the audio items a MusicManager loads as an IAudioList and keeps a back-reference to
 * that manager. The interface's Contains, Clear, Remove, RemoveAt and indexer go straight to the
 * inherited DataItemList storage, so they act on the same items MusicManager.ExecuteLoad adds.
 * Adding by file name and finding by path or id throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace DeviceSync
{
    internal class AudioList : DataItemList<AudioItem, IAudio>, IAudioList
    {
        private MusicManager _Manager;
        public AudioList(MusicManager manager)
        {
            _Manager = manager;
        }

        public MusicManager Manager
        {
            get { return _Manager; }
        }

        #region IMediaDB 成员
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

        /// <summary>
        /// Explicit implementations let IAudio-typed callers use the base list's methods without
        /// exposing a second storage.
        /// </summary>
        bool IAudioList.Contains(IAudio item)
        {
            return base.Contains(item);
        }

        void IAudioList.Clear()
        {
            base.Clear();
        }

        bool IAudioList.Remove(IAudio item)
        {
            return base.Remove(item);
        }

        void IAudioList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAudio IAudioList.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
