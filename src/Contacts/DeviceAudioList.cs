/*
 * Holds the phone's audio files as FileMediaItem entries and exposes them through IAudioList.
 * Items enter the list through AddAudioFromFile, which pairs a device file record with the file
 * manager that serves it. Adding by file name throws. The Find overloads scan a snapshot of the
 * items and return the first match or null. The explicit IAudioList members forward to the
 * inherited list operations.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using ZALRELIN.Device;

namespace Contacts
{
    class DeviceAudioList : DataItemList<FileMediaItem, IAudio>,
        IAudioList
    {
        #region IAudioList 成员

        /// <summary>
        /// Wraps the device file record together with its file manager, adds it to the inherited
        /// list and returns that same item, so the caller can keep working with it at once.
        /// </summary>
        public IAudio AddAudioFromFile(IDeviceFileInfo fileInfo, DeviceFileManager fileManager)
        {
            FileMediaItem r = new FileMediaItem(fileManager, fileInfo);
            Add(r);
            return r;
        }

        public IAudio Add(string fileName)
        {

            // Forwards with MediaCategoryType.Unknown, so this overload throws
            // NotSupportedException as well.
            return Add(fileName, MediaCategoryType.Unknown);
        }

        /// <summary>
        /// As in the photo list, a new file is not added to the phone's audio here.
        /// </summary>
        public IAudio Add(string fileName, MediaCategoryType category)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The first item whose path is the given one, ignoring case, or null.
        /// </summary>
        public IAudio Find(string path)
        {
            // Loops over a ToArray snapshot, so changes to the list during the search do not
            // disturb the loop.
            foreach (FileMediaItem item in ToArray())
            {
                if (String.Compare(item.Path, path, true) == 0)
                {
                    return item;
                }
            }
            return null;
        }

        public IAudio Find(object id)
        {
            foreach (FileMediaItem item in ToArray())
            {
                // object.Equals treats two nulls as equal and otherwise defers to the item id's
                // Equals, so a boxed value matches an equal boxed value.
                if (object.Equals(item.Id, id))
                {
                    return item;
                }
            }
            return null;
        }

        public IAudio FindByPathAndName(string path, string name)
        {
            return null;
        }

        #region IList<IAudio> 成员

        bool IAudioList.Contains(IAudio item)
        {
            return this.Contains(item);
        }

        void IAudioList.Clear()
        {
            this.Clear();
        }

        bool IAudioList.Remove(IAudio item)
        {
            return Remove(item);
        }

        void IAudioList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        IAudio IAudioList.this[int index]
        {
            get
            {
                return (this)[index];
            }
        }

        #endregion

        #endregion
    }
}
