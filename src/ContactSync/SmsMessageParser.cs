/*
 * Parses one binary message record into a MessageState. After the base header, fixed offsets in
 * the record body give the send time, send state and text encoding. A run of length-and-type
 * chunks then supplies phone numbers, a session id and the message text. The method returns the
 * position where it stopped, including on errors.
 */
using System;
using System.Diagnostics;
using System.Text;
using ZALRELIN.Device;

namespace ContactSync {
    class SmsMessageParser<TRecord> : ContactReaderBase<TRecord>
        where TRecord : class {
        /// <summary>
        /// Created once in the constructor and reused by every ParseRecord call, so each call
        /// writes into the same MessageState.
        /// </summary>
        MessageState smsRecord;

        public SmsMessageParser(string name) : base(name) {
            smsRecord = new MessageState();
        }

        public override int ParseRecord(byte[] buffer, int position) {
            try {
                position = base.ParseRecord(buffer, position);
                // Stops early when the base reported no record length or fewer than 16 bytes
                // follow the header.
                if (RecordLength <= 0 || position + 16 > buffer.Length)
                    return position;


                int id = 7;
                int chunkSize = 0;

                // Keeps the start of the record body, since position moves as chunks are read; the
                // fixed fields below are read at offsets from it.
                int tempOffset = position;

                // Milliseconds since 1970-01-01 are read at offset 16. Zero, negative or values
                // above MaxTimestamp leave the time at the epoch. For example, 1000 gives
                // 00:00:01, which ToLocalTime treats as UTC because its kind is unspecified.
                long sentMillis = BitConverter.ToInt64(buffer, tempOffset + 16);
                DateTime sentTime = new DateTime(1970, 1, 1);
                if (MaxTimestamp >= sentMillis && sentMillis > 0)
                    sentTime = sentTime.AddMilliseconds(sentMillis);
                smsRecord.MessageItem.Time = sentTime.ToLocalTime();

                short size = 0;
                // Byte 4 picks the send state. 0x60, 0x70 and 0x78 defer to byte 11: 1 means sent,
                // 127 means failed, and any other value leaves SendState unchanged. Every other
                // byte 4 value means sent.
                switch (buffer[tempOffset + 4]) {
                    case 0x00:
                    case 0x10:
                    case 0x18:
                    case 0x20:
                    case 0x30:
                    case 0x38:
                    case 0xE0:
                    case 0xF8:
                        smsRecord.MessageItem.SendState = SmsSendState.Sent;
                        break;
                    case 0x60:
                    case 0x70:
                    case 0x78:
                        if (buffer[tempOffset + 11] == 0x01)
                            smsRecord.MessageItem.SendState = SmsSendState.Sent;
                        else if (buffer[tempOffset + 11] == 127)
                            smsRecord.MessageItem.SendState = SmsSendState.Fail;
                        break;
                    default:
                        smsRecord.MessageItem.SendState = SmsSendState.Sent;
                        break;
                }
                // When byte 3 is 1 the message is marked as sending whatever byte 4 holds, since
                // every case reaches the same branch, overriding the state set above.
                if (buffer[tempOffset + 3] == 0x01) {
                    switch (buffer[tempOffset + 4]) {
                        case 0x00:
                        case 0x01:
                        case 0x10:
                        case 0x11:
                        case 0x18:
                        case 0x19:
                        case 0x21:
                        case 0x39:
                        default:
                            smsRecord.MessageItem.SendState = SmsSendState.Sending;
                            break;
                    }
                }
                // id starts at 7 and only grows, so the loop ends through a break: at the record's
                // length or when a payload would run past the buffer.
                while (id > 0) {


                    chunkSize++;
                    size = BitConverter.ToInt16(buffer, position);
                    position += 2;
                    byte type = buffer[position];
                    position++;
                    if (position + size <= buffer.Length) {
                        if (size > 0) {
                            if (type == 0x02) {
                                byte[] data = new byte[size];
                                Array.Copy(buffer, position, data, 0, size);
                                // Trims NULs at both ends and keeps only the text after the last
                                // remaining NUL; for example "ab\0cd" becomes "cd".
                                string name = Encoding.UTF8.GetString(data).Trim(new char[] { '\0' });
                                int lastIndex = name.LastIndexOf('\0');
                                if (lastIndex > 0) {
                                    if (lastIndex + 1 < name.Length) {
                                        name = name.Substring(lastIndex + 1);
                                    }
                                }
                                // Each number is appended with a separator string; trailing commas
                                // are trimmed after the loop.
                                smsRecord.MessageItem.Number += name.Trim() + StringResources.Get(1738);
                            }
                            if (type == 0x11)
                                smsRecord.SessionId = BitConverter.ToInt64(buffer, position);
                            // Byte 32 of the body sets the text encoding: 2 means two-byte
                            // big-endian characters, anything else UTF-8.
                            bool isUCS2 = buffer[tempOffset + 32] == 0x02;
                            if (type == 0x04) {
                                byte[] data = new byte[size];
                                Array.Copy(buffer, position, data, 0, size);
                                if (isUCS2) {
                                    // i advances twice per pass, once inside the expression, so
                                    // bytes 0x00 0x41 become 'A'.
                                    for (int i = 0; i < size; i++)
                                        smsRecord.MessageItem.Content += (char)(data[i++] * 0x100 + data[i]);
                                } else {
                                    smsRecord.MessageItem.Content = Encoding.UTF8.GetString(data);
                                }
                                smsRecord.MessageItem.Content = smsRecord.MessageItem.Content.Trim(new char[] { '\0' });
                            }

                            position += size;
                            id += 3 + size;
                            if (id >= RecordLength) {
                                chunkSize = 0;
                                break;
                            }
                        } else {
                            // An empty or negative-length chunk still counts its 3 header bytes
                            // toward the record length.
                            id += 3;
                            if (id >= RecordLength)
                                break;
                        }
                    } else {
                        break;
                    }
                }
                smsRecord.MessageItem.Number = smsRecord.MessageItem.Number.TrimEnd(new char[] { ',' });


                return position;
            } catch (Exception ex) {
                // The error is traced and the position reached so far is returned, leaving the
                // message partly filled.
                Trace.WriteLine(StringResources.Get(1899) + ex.Message);
                return position;
            }
        }

        internal override TRecord Record
        {
            get
            {
                // Null when TRecord isn't compatible with MessageState.
                return smsRecord as TRecord;
            }
        }
    }
}
