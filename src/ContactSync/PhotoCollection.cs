/*
 * Holds the photo and video items of one PhotoFolder and hands them out through IPhotoList. Items
 * added by file name are created without a device object. Their file name is stripped of
 * directories and invalid characters, then altered until no existing item has that name. Items
 * built from a device object are added without that naming step. Lookups scan the list in order
 * and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Device;
using ZALRELIN.Device.MtpPlatform;
using System.IO;

namespace ContactSync
{
    internal class PhotoCollection : DataItemList<PhotoItem, IPhoto>, IPhotoList
    {
        /// <summary>
        /// Owning folder, passed to every PhotoItem this list creates.
        /// </summary>
        private PhotoFolder folder;
        public PhotoCollection(PhotoFolder Folder)
        {
            this.folder = Folder;
        }

         #region IPhotoList Members

        /// <summary>
        /// Casts id to string, so a non-string id throws; a null id matches an item whose ObjectId
        /// is null.
        /// </summary>
        public IPhoto Find(object id)
        {
            foreach (PhotoItem item in this)
            {
                if (item.ObjectId == (string)id)
                    return item;
            }
            return null;
        }

        private bool Exists(string fileName)
        {
            foreach (PhotoItem item in this)
            {
                if (item.FileName == fileName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the name when it is free, else tries the resource 2975 format with counts 1, 2, 3
        /// and so on; with "a.jpg" taken, the first candidate formats "a", 1 and ".jpg". Matching
        /// in Exists is an exact, case-sensitive string comparison.
        /// </summary>
        private string BuildUniqueFileName(string destFileName)
        {
            string extName = Path.GetExtension(destFileName);
            string originalName = Path.GetFileNameWithoutExtension(destFileName);
            string curName = originalName + extName;
            int tryCount = 1;
            while (Exists(curName))
            {
                curName = string.Format(StringResources.GetString(2975), originalName, tryCount, extName);
                tryCount++;
            }
            return curName;
        }

        bool IPhotoList.Remove(IPhoto item)
        {
            return base.Remove(item);
        }

        void IPhotoList.Clear()
        {
            base.Clear();
        }

        void IPhotoList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPhoto IPhotoList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion

        #region IPhotoList Members

        public IPhoto Add(string fileName)
        {
            string name = Path.GetFileName(fileName);
            name = MtpDevice.ReplaceInvalidChars(name, '_');
            PhotoType photoType = PhotoType.Photo;

            string Extname = Path.GetExtension(name);
            // The sanitized name's extension is compared case-sensitively with the resource 3514
            // string; any other extension leaves the item a photo.
            if (Extname == StringResources.GetString(3514))
            {
                photoType = PhotoType.Video;
            }

            PhotoItem photo = new PhotoItem(this.folder, null, photoType);
            // Named before base.Add, so the new item is never matched against itself.
            photo.FileName = BuildUniqueFileName(name);
            base.Add(photo);
            return photo;
        }
        /// <summary>
        /// Neither sanitizes nor de-duplicates a file name, unlike the two Add overloads.
        /// </summary>
        public IPhoto AddFromMtpObject(MtpObject mtpObject, PhotoType photoType)
        {
            PhotoItem photo = new PhotoItem(this.folder, mtpObject, photoType);
            base.Add(photo);
            return photo;
        }
        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            string fileName = Path.GetFileName(destFileName);
            fileName = MtpDevice.ReplaceInvalidChars(fileName, '_');
            PhotoType photoType = PhotoType.Photo;
            if (mediaType == MediaType.Video)
            {
                photoType = PhotoType.Video;
            }


            PhotoItem photo = new PhotoItem(this.folder, null, photoType);
            photo.FileName = BuildUniqueFileName(fileName);
            base.Add(photo);
            return photo;
        }

        #endregion
}
}
