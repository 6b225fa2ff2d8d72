/*
 * Holds the fields of one message attachment, with its names, path, type, size, thumbnail bytes,
 * timestamps and storage medium, as plain public fields set by whoever builds the record.
 */
namespace ZALRELIN.Device.BlackBerry
{
    using System;

    public class BB10SmsAttachRecord : DataRecord
    {
        public long Id;
        public string Type;
        public string FileName;
        public string Extension;
        public string Path;
        public string MimeType;
        public byte[] Thumbnail;
        public string Title;
        public MediaType MediaType;
        public long Size;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
        public StoreMedium StoreMedium;
    }
}
