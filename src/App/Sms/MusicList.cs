/*
 * Keeps the music track list of an Android device and a list of audio category folders. MusicList
 * turns a caller's file name into a device path, builds a local Music entry that shares the list's
 * AndroidMusicSync, and appends it. Its Find methods and IAudioList members search the base
 * DataItemList or forward to it. AudioCategoryList is a thin wrapper over a List of FolderInfo
 * that exposes it through IAudioCategoryList and ICollection-style members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
	class MusicList : DataItemList<Music, IAudio>, IAudioList
	{
        /// <summary>
        /// Passed to every Music this list creates, so new tracks reach the same device, file
        /// manager and session.
        /// </summary>
        AndroidMusicSync android;

        internal MusicList(AndroidMusicSync android)
        {
            this.android = android;
        }

		public IAudio Add(string fileName)
		{
			return Add(fileName, MediaCategoryType.AllAudio);
		}

        /// <summary>
        /// Returns the new item after appending it, so the caller can upload content to it with
        /// Put.
        /// </summary>
        public IAudio Add(string destFileName, MediaCategoryType category)
		{
            if (!string.IsNullOrEmpty(destFileName))
            {
                // A name whose root contains one embedded string, or that starts with another, is
                // cut down to its bare file name. It then falls into the device music folder below
                // instead of keeping its own directory.
                if (Path.GetPathRoot(destFileName).Contains(EmbeddedStrings.DecodeString(4983)) ||
                    destFileName.StartsWith(EmbeddedStrings.DecodeString(5430)))
                {
                    destFileName = Path.GetFileName(destFileName);
                }
            }

            string path = destFileName;
            string dirPath = android.Device.StorageInfos.MusicPath;

            // Only a name with no directory part is joined to the device music folder, so
            // "song.mp3" goes there. A name that already has a directory keeps it unchanged.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(destFileName)))
            {
                path = DataConverter.CombinePaths(dirPath, destFileName);
            }

            string name = Path.GetFileNameWithoutExtension(destFileName);

            // The id is one more than the current count, so a list of 3 items gives id 4. Added
            // and modified times both start at the current local time.
            Music item = new Music(android, Count + 1, name, path, DateTime.Now, DateTime.Now);

            Add(item);

			return item;
		}

        /// <summary>
        /// Works like Add, except the caller picks the folder and no prefix stripping is done, so a
        /// name with a directory is still kept as given.
        /// </summary>
        public IAudio AddToDirectory(string directory, string destFileName)
        {
            string path = destFileName;
            string dirPath = directory;

            if (string.IsNullOrEmpty(Path.GetDirectoryName(destFileName)))
            {
                path = DataConverter.CombinePaths(dirPath, destFileName);
            }

            string name = Path.GetFileNameWithoutExtension(destFileName);

            Music item = new Music(android, Count + 1, name, path, DateTime.Now, DateTime.Now);

            Add(item);

            return item;
        }

        public IAudio Find(object id)
        {
            foreach (Music item in this)
            {
                // Id is an int, so int.Equals(object) matches only a boxed int of the same value.
                // A long or a string id never matches, and the first match wins.
                if(item.Id.Equals(id))
                {
                    return item;
                }
            }

            return null;
        }

        public IAudio Find(string path)
        {
            foreach (Music item in this)
            {
                // The whole path is compared without regard to case, and the first matching track
                // is returned.
                if (string.Compare(item.Path, path, true) == 0)
                {
                    return item;
                }
            }

            return null;
        }

		/// <summary>
		/// The explicit IAudioList members pass straight through to the base list.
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
    }

    class AudioCategoryList : IAudioCategoryList
    {
        List<FolderInfo> list;

        public AudioCategoryList()
        {
            list = new List<FolderInfo>();
        }

        /// <summary>
        /// Returns the index the item will occupy, which is the count before appending: 0 for an
        /// empty list.
        /// </summary>
        public int Add(FolderInfo item)
        {
            int result = list.Count;

            list.Add(item);

            return result;
        }

        public void Clear()
        {
            list.Clear();
        }

        IAudioCategory IAudioCategoryList.Find(string title)
        {
            return FindByTitle(title);
        }

        public FolderInfo FindByTitle(string title)
        {
            // Matching uses an exact, case-sensitive string comparison, and the first folder with
            // that title wins.
            foreach (FolderInfo item in this)
            {
                if (item.Title == title)
                {
                    return item;
                }
            }

            return null;
        }

        public bool Contains(IAudioCategory item)
        {
            // The cast means an IAudioCategory that is not a FolderInfo throws
            // InvalidCastException here and in Remove.
            return list.Contains((FolderInfo)item);
        }

        public void Remove(IAudioCategory item)
        {
            list.Remove((FolderInfo)item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public IAudioCategory this[int index]
        {
            get { return list[index]; }
        }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)list).CopyTo(array, index);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)list).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)list).SyncRoot; }
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
