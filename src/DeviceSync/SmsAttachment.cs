/*
 * Represents one attachment of an SMS message and keeps its fields in an attachment record. It is
 * built either fresh, from a title, file name, MIME type and media type with an id derived from
 * the parent message, or around a record already loaded from the device. File access (opening,
 * fetching content, thumbnails) goes through FileMediaHelper using the record's path. Open,
 * GetThumbnail and GetThumbnailImage first check that the file exists. Put and SetThumbnail throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Drawing;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;
namespace DeviceSync
{
    class SmsAttachment : DataItem<BB10SmsAttachRecord>, IAttachment
    {
        private SmsItem parent;
        public SmsAttachment(SmsItem parent, string title, string fileName, string mimeType, MediaType mediaType) : base()
        {
            this.parent = parent;
            // The id is the parent id plus the parent's current attachment count plus 200. For
            // example, parent id 5 with 2 attachments gives 207. The parent's Attachments must be
            // non-null here, or reading Count throws.
            this.Record.Id = parent.Id + ((System.Collections.ICollection)parent.Attachments).Count + 200;

            this.Record.Title = title;
            this.Record.FileName = fileName;
            this.Record.MimeType = mimeType;
            this.Record.MediaType = mediaType;
        }

        public SmsAttachment(SmsItem parent, BB10SmsAttachRecord msgAttach) : base()
        {
            this.parent = parent;
            this.Record = msgAttach;
        }

        public Image GetThumbnailImage(Size resolution)
        {
            Image image = null;

            // Returns null unless the media type is Image and a file exists at Path.
            if (image == null)
            {
                if (this.MediaType == MediaType.Image)
                {
                    if (File.Exists(this.Path))
                    {
                        FileMediaHelper helper = new FileMediaHelper(this.Record.Path);
                        image = helper.GetThumbnailImage(resolution);
                    }
                }
            }

            return image;
        }

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
            if (File.Exists(this.Path))
            {
                // Returns null instead of throwing when the file is absent, so callers must check
                // the result.
                FileMediaHelper helper = new FileMediaHelper(this.Path);

                return helper.Open(mode, options);
            }

            return null;
        }

        public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            // Unlike Open and GetThumbnail, there is no existence check here, so a missing file is
            // handled by FileMediaHelper.
            return new FileMediaHelper(this.Path).Get(storage, completed, userState);
        }


        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
           throw new NotSupportedException();
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {

            if (File.Exists(this.Path))
            {
                return new FileMediaHelper(this.Record.Path).GetThumbnail(storage, resolution, completed, userState);
            }

            // Null means no task was started because no file exists at Path.
            return null;
        }

        public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            return null;
        }

        public SmsItem OwnerMessage => this.parent;

        public string FileName => this.Record.FileName;

        public string Path => Record.Path;

        public string Extension => Record.Extension;

        public string MimeType => this.Record.MimeType;

        public StoreMedium StoreMedium => this.Record.StoreMedium;

        /// <summary>
        /// Always reports no attributes, whatever the record holds.
        /// </summary>
        public MediaAttributes Attributes => MediaAttributes.None;

        public string Title { get => this.Record.Title; set => this.Record.Title = value; }

        public MediaType MediaType => this.Record.MediaType;

        public long Size => this.Record.Size;

        public DateTime AddedTime => Record.AddedTime;

        public DateTime ModifiedTime => Record.ModifiedTime;
        /// <summary>
        /// The record id is returned as object. AttachmentCollection.Find compares it with
        /// object.Equals.
        /// </summary>
        public object Id => this.Record.Id;
    }
}
