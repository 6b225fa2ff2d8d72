/*
 * Decodes binary backup records into in-memory items. SmsMessageParser and FileItemParser each
 * call the base ReadRecord first. They then walk a run of fields, each a 2-byte length and a
 * 1-byte type followed by the payload, advancing index in the buffer and a counter pos that starts
 * at 7 and is compared with RecordLength. SMS fields fill a MessageItemHolder that the parser
 * creates once; file fields fill a fresh FileAttachmentRecord, and a content field may write the
 * attachment bytes into a new folder under the transfer cache. Both parsers expose their result
 * through Record as TItem, and both trace any exception and return the index reached so far.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

#endregion

namespace App.Backup.Internal
{
    class ContactData
    {
        public ContactRecord Contact { get; private set; }
        public List<ContactGroupRecord> ContactGroups { get; private set; }
        /// <summary>
        /// The IM address, SIP, note and nickname lists start as empty arrays. ContactGroups starts
        /// as an empty list.
        /// </summary>
        public ContactData()
        {
            Contact = new ContactRecord
            {
                IMAddresses = new ContactRecord.IMAddressPropertyRecord[0],
                Sips = new ContactRecord.NormalPropertyRecord[0],
                Notes = new ContactRecord.StringPropertyRecord[0],
                NickNames = new ContactRecord.StringPropertyRecord[0]
            };

            ContactGroups = new List<ContactGroupRecord>();
        }
    }
    abstract class DummyAsyncDataItem<TItem> : DataItem<TItem> where TItem : class, ICloneable, new()
    {
        /// <summary>
        /// Wraps the caller's callback and user state in a DummyAsyncTask, passing false as its
        /// first argument.
        /// </summary>
        public IAsyncTask CreateDummyTask(SyncItemCompletedHandler callback, object userState)
        {
            return new DummyAsyncTask(false, callback, userState);
        }
    }

    class SmsMessageParser<TItem> : CallLogParserBase<TItem> where TItem : class
    {
        /// <summary>
        /// Created once in the constructor and reused by every ReadRecord call on this parser, then
        /// handed out through Record.
        /// </summary>
        private MessageItemHolder messageItem;
        public SmsMessageParser(string filePath)
            : base(filePath)
        {
            messageItem = new MessageItemHolder();
        }
        public override int ReadRecord(byte[] bytes, int index)
        {
            try
            {
                index = base.ReadRecord(bytes, index);
                // Field parsing runs only for a record with positive length and at least 16 bytes
                // left after the base header; otherwise the base's index is returned unchanged.
                if (RecordLength > 0 && (index + 16) <= bytes.Length)
                {
                    int pos = 7;
                    int length;
                    var dstPos = index;
                    // The offsets here and below are counted from dstPos, the index just after the
                    // base header, and stay fixed while index moves on through the fields.
                    long unixTime = BitConverter.ToInt64(bytes, dstPos + 16);
                    var startDate = new DateTime(1970, 1, 1, 0, 0, 0);
                    // A value outside (0, MaxTimeMilliseconds] leaves the date at the 1970 epoch;
                    // 1000 gives 00:00:01 on that day.
                    if (MaxTimeMilliseconds >= unixTime && unixTime > 0)
                    {
                        startDate = startDate.AddMilliseconds(unixTime);
                    }

                    // startDate has Unspecified kind, so ToLocalTime treats it as UTC when
                    // converting.
                    messageItem.Message.Time = startDate.ToLocalTime();
                    // The byte at offset 4 picks the send state. Every listed code except 96, 112
                    // and 120 gives Fail, and so does any unlisted code.
                    switch (bytes[dstPos + 4])
                    {
                        case 0:
                        case 16:
                        case 24:
                        case 32:
                        case 48:
                        case 56:
                        case 224:
                        case 248:
                            messageItem.Message.SendState = SmsSendState.Fail;
                            break;
                        case 96:
                        case 112:
                        case 120:
                            {
                                // For codes 96, 112 and 120 the byte at offset 11 decides: 1 gives
                                // Fail, 127 gives Sending, and any other value leaves SendState as
                                // it was.
                                if (bytes[dstPos + 11] == 1)
                                    messageItem.Message.SendState = SmsSendState.Fail;
                                else if (bytes[dstPos + 11] == 127)
                                    messageItem.Message.SendState = SmsSendState.Sending;
                                break;
                            }
                        default:
                            messageItem.Message.SendState = SmsSendState.Fail;
                            break;
                    }
                    // When the byte at offset 3 is 1, both branches set Sent, so the state becomes
                    // Sent whatever the offset-4 byte held. This overrides the choice made above.
                    if (bytes[dstPos + 3] == 1)
                    {
                        switch (bytes[dstPos + 4])
                        {
                            case 0:
                            case 1:
                            case 16:
                            case 17:
                            case 24:
                            case 25:
                            case 33:
                            case 57:
                                messageItem.Message.SendState = SmsSendState.Sent;
                                break;
                            default:
                                messageItem.Message.SendState = SmsSendState.Sent;
                                break;
                        }
                    }

                    // pos is positive from the start, so only the breaks below end this loop: a
                    // payload that would overrun the buffer, or pos reaching RecordLength.
                    while (pos > 0)
                    {
                        length = BitConverter.ToInt16(bytes, index);
                        index += sizeof(short);
                        var type = bytes[index++];
                        // If a payload would overrun the buffer, parsing stops with index already
                        // past that field's 3-byte header.
                        if (index + length <= bytes.Length)
                        {
                            if (length > 0)
                            {
                                if (type == 2)
                                {
                                    byte[] numbytes = new byte[length];
                                    Array.Copy(bytes, index, numbytes, 0, length);
                                    // Outer NULs are trimmed. If a NUL is still inside, only the
                                    // text after the last one is kept, so "A\0B" becomes "B".
                                    var number = Encoding.UTF8.GetString(numbytes).Trim('\0');
                                    var lastZeroIdx = number.LastIndexOf('\0');
                                    if (lastZeroIdx > 0)
                                    {
                                        if (lastZeroIdx + 1 < number.Length)
                                        {
                                            number = number.Substring(lastZeroIdx + 1);
                                        }
                                    }

                                    // Numbers accumulate with ',' after each, so several
                                    // recipients fit one message. Appending to a null Number
                                    // yields just the new text.
                                    messageItem.Message.Number += number.Trim() + "" + ',';
                                }
                                // Field 17 holds an 8-byte session id.
                                if (type == 17)
                                {
                                    messageItem.SessionId = BitConverter.ToInt64(bytes, index);
                                }
                                // The byte at offset 32 equal to 2 marks the body as two-byte
                                // characters.
                                bool unicode = bytes[dstPos + 32] == 2;
                                if (type == 4)
                                {
                                    byte[] outbuf = new byte[length];
                                    Array.Copy(bytes, index, outbuf, 0, length);
                                    if (unicode)
                                    {
                                        // ii advances twice per pass, taking the bytes in pairs
                                        // with the high byte first, so 0x00 0x41 appends 'A'. The
                                        // two-byte branch appends to Content, while the UTF-8
                                        // branch replaces it.
                                        for (int ii = 0; ii < length; ii++)
                                        {
                                            long charCode = outbuf[ii++] * 256 + outbuf[ii];
                                            messageItem.Message.Content += (Char)charCode;
                                        }
                                    }
                                    else
                                    {
                                        messageItem.Message.Content = Encoding.UTF8.GetString(outbuf);
                                    }
                                }

                                index += length;
                                // pos counts the 3-byte header plus the payload, matching the
                                // advance of index.
                                pos += 3 + length;
                                if (pos >= RecordLength)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // A zero or negative length counts only the header. index is
                                // already past the header and does not move.
                                pos += 3;
                                if (pos >= RecordLength)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Strips the trailing separators added by the number field, so "123,456,"
                    // becomes "123,456".
                    messageItem.Message.Number = messageItem.Message.Number.TrimEnd(new[] { ',' });
                }
                return index;
            }
            catch (Exception e)
            {
                // Any exception is logged and the index reached so far is returned. The fields
                // already decoded stay in the holder.
                Trace.WriteLine("Sms::CreateNewItem:" + e.Message);
                return index;
            }
        }

        internal override TItem Record
        {
            // Yields null when TItem is not compatible with MessageItemHolder.
            get { return messageItem as TItem; }
        }
    }

    class FileItemParser<TItem> : CallLogParserBase<TItem> where TItem : class
    {
        private FileAttachmentRecord attachment;

        public FileItemParser(string filePath)
            : base(filePath)
        {
        }

        public override int ReadRecord(byte[] bytes, int index)
        {
            try
            {
                index = base.ReadRecord(bytes, index);

                int pos = 7;
                int length;
                long contentSize = 0;
                // A new record on every call, so each record read replaces the previous
                // attachment.
                attachment = new FileAttachmentRecord();

                // Unlike the SMS loop, this loop checks pos against RecordLength before each
                // field. A record no longer than 7 therefore reads no fields and returns the base
                // index.
                while (pos < RecordLength)
                {
                    length = System.BitConverter.ToInt16(bytes, index);
                    index += sizeof(short);
                    var type = bytes[index++];

                    switch (type)
                    {
                        case 1:
                            // Type 1 sets the path, with NULs trimmed. Type 3 sets a 4-byte size.
                            // Type 5 sets the path type as raw text. Type 6 is skipped.
                            attachment.Path = Encoding.UTF8.GetString(bytes, index, length).Trim('\0');
                            break;
                        case 3:
                            attachment.Size = System.BitConverter.ToInt32(bytes, index);
                            break;
                        case 5:
                            attachment.PathType = Encoding.UTF8.GetString(bytes, index, length);
                            break;
                        case 6:
                            break;
                        case 7:
                            // Type 7 appears twice. A field with a real length first supplies the
                            // 8-byte contentSize; a later one with length -1 is followed by that
                            // many content bytes. If the path field has not been read, the content
                            // is not saved; if no size came first, contentSize is 0 and an empty
                            // file is written.
                            if (length == -1)
                            {
                                if (!string.IsNullOrEmpty(attachment.Path))
                                {
                                    string tmpPath = BaseConfig.Instance.WorkingDirectory.TransferCachePath;
                                    string tmpName = "BlackBerryBackupDevice";
                                    var uuid = Guid.NewGuid();
                                    var guid = uuid.ToString().Replace("-", string.Empty);
                                    string saveDir = PathUtils.Combine(tmpPath, tmpName, guid);
                                    if (!Directory.Exists(saveDir))
                                    {
                                        Directory.CreateDirectory(saveDir);
                                    }
                                    string imagePath = Path.Combine(saveDir, Path.GetFileName(attachment.Path));
                                    if (File.Exists(imagePath))
                                    {
                                        File.Delete(imagePath);
                                    }

                                    using (FileStream aFile = new FileStream(imagePath, FileMode.Create, FileAccess.ReadWrite))
                                    {
                                        byte[] outbuf = new byte[contentSize];
                                        Array.Copy(bytes, index, outbuf, 0, outbuf.Length);
                                        aFile.Write(outbuf, 0, outbuf.Length);
                                        // Size is overwritten with the number of bytes actually
                                        // written, replacing any type-3 value.
                                        attachment.Size = contentSize;
                                        attachment.LocalPath = imagePath;
                                    }
                                }
                            }
                            else
                            {
                                contentSize = System.BitConverter.ToInt64(bytes, index);
                            }
                            break;
                    }

                    if (length > 0)
                    {
                        pos += 3 + length;
                        index += length;
                    }
                    else if (type == 7)
                    {
                        // A length-less type 7 skips the content and every remaining byte of the
                        // record, then ends the loop. For RecordLength 100, pos 20 and contentSize
                        // 50: pos becomes 73, index moves by 50 + 27, and pos is set to 100.
                        pos += 3 + (int)contentSize;
                        index += (int)contentSize + (RecordLength - pos);
                        pos = RecordLength;
                    }
                    else
                    {
                        // Any other field with a zero or negative length counts only its header.
                        pos += 3;
                    }
                }

                return index;
            }
            catch (Exception ex)
            {
                // On failure the attachment built so far stays available through Record, and the
                // index reached is returned.
                System.Diagnostics.Trace.WriteLine("IO.cs::PhotoFrameReader::CreateNewFrameItem:" + ex.Message);
                return index;
            }
        }

        internal override TItem Record
        {
            get { return attachment as TItem; }
        }
    }

    /// <summary>
    /// Path and PathType come from fields 1 and 5. Size comes from field 3 or from the content
    /// length. LocalPath is the cache file written for field 7.
    /// </summary>
    class FileAttachmentRecord
    {
        public string Path { get; set; }
        public long Size { get; set; }
        public string PathType { get; set; }
        public string LocalPath { get; set; }
    }
}
