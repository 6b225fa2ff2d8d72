/*
 * Extends the base message record with links to a chat and a handle, an error code, a GUID, read
 * and delivered times, and raw attributed-body and attachment-info blobs.
 */
using System;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.SMS
{
    public class IOSSmsRecord : BaseBaseSmsRecord
    {
        public int handle_id;
        public int chat_id;
        public int error;
        public string guid;
        public DateTime readTime;
        public DateTime deliveredTime;
        public byte[] attributedBody;
        public byte[] attachmentInfo;
    }
}
