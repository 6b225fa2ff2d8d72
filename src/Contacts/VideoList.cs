/*
 * Holds the videos of one folder. AddFromFile builds a Video tied to the owning folder and the
 * given file manager, then appends it. Adding by file name throws NotSupportedException, including
 * through the one-argument overload. The explicit interface members forward to the base list.
 */
using System;
using ZALRELIN.Device;

namespace Contacts
{
    #region VideoList
    internal partial class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        #region Private Members
        /// <summary>
        /// Every Video created by AddFromFile is given this folder, so its Folder property points
        /// back to the list's owner.
        /// </summary>
        private VideoFolder _videoFolder;
        #endregion


        #region Constructor
        public VideoList(VideoFolder videoFolder)
        {
            _videoFolder = videoFolder;
        }
        #endregion

        #region IVideoList Members
        public IVideo Add(string fileName)
        {
            return Add(fileName, MediaCategoryType.Movie);
        }

        /// <summary>
        /// The item is appended without checking for an existing entry with the same path, so
        /// loading the same file twice adds it twice.
        /// </summary>
        public IVideo AddFromFile(IDeviceFileInfo fileInfo, DeviceFileManager fileManager)
        {
            var media = new Video(_videoFolder, fileManager, fileInfo);
            base.Add(media);
            return media;
        }

        /// <summary>
        /// As in the photo list, a new file is not added to a folder of the phone here.
        /// </summary>
        public IVideo Add(string fileName, MediaCategoryType category)
        {
            throw new NotSupportedException();
        }

        void IVideoList.Clear()
        {
            Clear();
        }

        bool IVideoList.Remove(IVideo item)
        {
            return Remove(item);
        }

        void IVideoList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        IVideo IVideoList.this[int index]
        {
            get => this[index];
        }
        #endregion
    }
    #endregion
}
