/*
 * Keeps the in-memory list of audio files on a device's MTP storage for a MobileMusicManager and
 * exposes it through IAudioList. Items enter in two ways: AddFromMtp wraps objects the manager
 * finds on the device during a load, while Add(string) creates a new entry whose path is placed in
 * the storage root and made unique against paths already in the list. Lookups scan the whole list
 * by Path or ObjectId, and the explicit IAudioList members forward to the DataItemList base.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using ZALRELIN.Device;
using ZALRELIN.Device.MtpPlatform;
using System.IO;

namespace ContactSync
{
	/// <summary>
	/// Every lookup casts items back to MtpAudioItem, so the list is meant to hold only that type.
	/// </summary>
	internal class AudioItemList : DataItemList<MtpAudioItem, IAudio>, IAudioList, ICollection, IEnumerable
    {
        /// <summary>
        /// Back-reference that Add uses to reach the device's storage root path.
        /// </summary>
        private MobileMusicManager owner;

        public MobileMusicManager Owner
        {
            get
            {
                return this.owner;
            }
        }

        public AudioItemList(MobileMusicManager owner)
        {
            this.owner = owner;
        }

        public IAudio AddFromMtp(MtpObject mtpObject)
        {
            // Wraps an existing device object as it is; unlike Add(string), no name sanitizing or
            // uniqueness check is done.
            MtpAudioItem audioItem = new MtpAudioItem(this, mtpObject);
            base.Add(audioItem);
            return audioItem;
        }

        private bool PathExists(string path)
        {
            // The match is an exact, case-sensitive string equality on the full path, so paths
            // that differ only in case count as different.
            using (IEnumerator<IAudio> enumerator = ((IEnumerable<IAudio>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MtpAudioItem audioItem = (MtpAudioItem)enumerator.Current;
                    if (audioItem.Path == path)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private string GetUniqueFileName(string path)
        {
            int index = 1;
            string directoryName = Path.GetDirectoryName(path);
            string extension = Path.GetExtension(path);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
            string fileName = fileNameWithoutExtension + extension;
            // Example: with 'song.mp3' taken, the loop tries 'song(1).mp3', then 'song(2).mp3',
            // and so on; the index starts at 1 and the first free name wins. Only the file name is
            // returned, not the directory.
            while (this.PathExists(directoryName + "\\" + fileName))
            {
                fileName = string.Format("{0}({1}){2}", fileNameWithoutExtension, index, extension);
                index++;
            }
            return fileName;
        }

        public IAudio Add(string destFilePath)
        {
            // Only the file name part of the argument is kept; its directory is dropped and
            // replaced by the storage root.
            string fileName = Path.GetFileName(destFilePath);
            fileName = MtpDevice.ReplaceInvalidChars(fileName, '_');
            destFilePath = this.owner.MtpDevice.Storage.StorageMtpObject.FullPath + "\\" + fileName;
            fileName = this.GetUniqueFileName(destFilePath);
            // The path is rebuilt because GetUniqueFileName may have added a '(n)' suffix.
            destFilePath = this.owner.MtpDevice.Storage.StorageMtpObject.FullPath + "\\" + fileName;
            MtpAudioItem value = new MtpAudioItem(this, destFilePath, 0)
            {
                FileName = fileName,
                Path = destFilePath
            };
            base.Add(value);
            return value;
        }

        public IAudio Add(string destFileName, MediaCategoryType category)
        {
            // Delegates to Add(string), so the category has no effect on the chosen path.
            return this.Add(destFileName);
        }

        public IAudio Find(string path)
        {
            using (IEnumerator<IAudio> enumerator = ((IEnumerable<IAudio>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MtpAudioItem audioItem = (MtpAudioItem)enumerator.Current;
                    if (audioItem.Path == path)
                    {
                        return audioItem;
                    }
                }
            }
            return null;
        }

        public IAudio Find(object id)
        {
            using (IEnumerator<IAudio> enumerator = ((IEnumerable<IAudio>)this).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    MtpAudioItem audioItem = (MtpAudioItem)enumerator.Current;
                    // The explicit cast throws InvalidCastException when id is not a string; a
                    // null id matches items whose ObjectId is null.
                    if (audioItem.ObjectId == (string)id)
                    {
                        return audioItem;
                    }
                }
            }
            return null;
        }

        bool IAudioList.Contains(IAudio audio)
        {
            return base.Contains(audio);
        }

        void IAudioList.Clear()
        {
            base.Clear();
        }

        bool IAudioList.Remove(IAudio audio)
        {
            return base.Remove(audio);
        }

        void IAudioList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAudio IAudioList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
