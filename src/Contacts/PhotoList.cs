/*
 * Holds the photos of one PhotoAlbum, numbers each photo added from a file and finds photos by
 * their object id. The IPhotoList members forward to the base list, and adding by file name is not
 * supported.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace Contacts
{
    class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList
    {
        private PhotoAlbum _parent;
        /// <summary>
        /// Last id handed out. Ids start at 1 and keep rising, because Clear and Remove do not
        /// reset this counter.
        /// </summary>
        private int _photoId;

        public PhotoList(PhotoAlbum parent)
        {
            _parent = parent;
        }

        public IPhoto Find(object id)
        {
            foreach (IPhoto photo in this)
            {
                // Ids are boxed ints, so a key of another numeric type, such as 1L, never matches.
                if (object.Equals(((IObjectIdKeyDataItem)photo).Id, id))
                {
                    return photo;
                }
            }
            return null;
        }

        public IPhoto AddFile(IDeviceFileInfo fileInfo, DeviceFileManager deviceProvider)
        {
            Photo photo = new Photo(_parent, deviceProvider, fileInfo);
            // Assigned after construction because LoadFrom sets Id to 0; the first photo in a list
            // gets 1.
            photo.PhotoId = ++_photoId;
            Add(photo);
            return photo;
        }
        public IPhoto Add(string destFileName)
        {
            throw new NotSupportedException();
        }
        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            throw new NotSupportedException();
        }
        void IPhotoList.Clear()
        {
            base.Clear();
        }
        bool IPhotoList.Remove(IPhoto item)
        {
            return base.Remove(item);
        }
        void IPhotoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }
        IPhoto IPhotoList.this[int index]
        {
            get { return base[index]; }
        }
    }
}
