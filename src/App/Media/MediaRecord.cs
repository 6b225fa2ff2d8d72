/*
 * Holds one media item's device entry (MediaMetaInfo) together with local fields the entry does
 * not carry: file name, extension, MIME type and storage medium.
 */
using System;

using ZALRELIN.Device;

namespace App.Media
{
    partial class SyncMediaItem
    {
        public class MediaRecord : DataRecord
        {
            public MediaMetaInfo innerRecord;

            public String fileName;
            public String extension;

            public String mimeType = String.Empty;
            public StoreMedium storeMedium = StoreMedium.Memory;

            public MediaRecord()
            {
                this.innerRecord = new MediaMetaInfo();
            }

            public MediaRecord(MediaMetaInfo innerRecord)
            {
                this.innerRecord = innerRecord;
                // Both values are derived from the device Location; for example, "/a/song.mp3"
                // gives "song.mp3" and "mp3".
                this.fileName = System.IO.Path.GetFileName(innerRecord.Location);
                this.extension = System.IO.Path.GetExtension(innerRecord.Location).TrimStart('.');
            }

            public MediaMetaInfo GetDatabaseRecord(DataItemState state)
            {
                // The state argument is ignored; the same MediaMetaInfo instance that the item
                // edits is returned.
                return innerRecord;
            }
        }
    }
}
