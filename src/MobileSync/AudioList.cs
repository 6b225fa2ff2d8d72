using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using System.IO;

namespace MobileSync {
    /// <summary>
    /// Audio items kept for the music manager; new ids are assigned in increasing order from a
    /// counter held here.
    /// </summary>
    internal class AudioList : FileMediaCollection<AudioItem, IAudio>, ZALRELIN.Device.IAudioList, ICollection, IEnumerable {
        /// <summary>
        ///   The music path.
        /// </summary>
        private const string MusicPath = "Music";

        /// <summary>
        ///   The owning music manager.
        /// </summary>
        private MusicManager manager;

        /// <summary>
        ///   The last assigned audio id.
        /// </summary>
        private long lastAudioId;

        internal AudioList(MusicManager manager) {
            this.manager = manager;
        }

        #region IAudioList 


        /// <summary>
        ///   The add.
        /// </summary>
        /// <param name="destFileName"> The dest file name. </param>
        /// <returns> The ZALRELIN.Device.IAudio. </returns>
        public ZALRELIN.Device.IAudio Add(string destFileName) {
            return Add(destFileName, MediaCategoryType.Music);
        }

        /// <summary>
        ///   The add.
        /// </summary>
        /// <param name="destFileName"> The dest file name. </param>
        /// <param name="category"> The category. </param>
        /// <returns> The ZALRELIN.Device.IAudio. </returns>
        public ZALRELIN.Device.IAudio Add(string destFileName, ZALRELIN.Device.MediaCategoryType category) {
            string remoteFileName;
            // A bare file name is placed under the music folder on the storage card; a name that
            // already contains a directory is used as given, after invalid characters are
            // replaced.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(destFileName))) {
                remoteFileName = PathHelper.CombinePath(manager.Host.StorageInfos.Card.RootPath, PathHelper.CombinePath(StringTable.GetString(1217), ZALRELIN.Common.PathUtils.ReplaceFileNameInvalidChars(destFileName)));
            } else {
                remoteFileName = ZALRELIN.Common.PathUtils.ReplaceFileNameInvalidChars(destFileName);
            }

            // The id counter is moved past the ids already in the list and raised before use, so
            // the first item added gets id 1. The category argument is ignored, and every item is
            // created as Music.
            foreach (AudioItem item in this) {
                if (item.Record.Id > lastAudioId) {
                    lastAudioId = item.Record.Id;
                }
            }
            AudioItem audio = new AudioItem(manager, ++lastAudioId, remoteFileName, MediaCategoryType.Music);
            base.Add(audio);
            return audio;
        }

        ZALRELIN.Device.IAudio IAudioList.Find(string path) {
            return FindByPath(path);
        }

        ZALRELIN.Device.IAudio IAudioList.Find(object id) {
            return base.FindById(id);
        }

        bool IAudioList.Contains(ZALRELIN.Device.IAudio item) {
            return base.Contains(item);
        }

        void IAudioList.Clear() {
            base.Clear();
        }

        bool IAudioList.Remove(ZALRELIN.Device.IAudio item) {
            return base.Remove(item);
        }

        void IAudioList.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        ZALRELIN.Device.IAudio IAudioList.this[int index] {
            get {
                return base[index];
            }
        }
        #endregion
    }
}
