/*
 * Parses one call-log record in the same item format as AlternateCallLogParser, but with a
 * different set of item IDs. The call type is decoded only for the section labelled
 * "Call_log_incoming", and timestamps are checked against MaxTimeMilliseconds before they are
 * converted. Parsed values build a CallLogEntry that Record exposes after ReadRecord.
 */
using System;
using System.Diagnostics;
using System.Text;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class ClassicCallLogParser<T> : CallLogParserBase<T> where T: class
    {
        private CallLogEntry _callinfo;

        public ClassicCallLogParser(string section) : base(section) { }
        
        public override Int32 ReadRecord(byte[] bytes, Int32 indexOffset)
        {
            try
            {
                // The header has to be read first, since it sets RecordLength and moves the offset
                // to the first item.
                indexOffset = base.ReadRecord(bytes, indexOffset);
                short itemLength = 0; //Length of information item
                int nbrElements = 7;
                string number = string.Empty;
                string contactName = string.Empty;
                Int32 duration = 0;
                CallType eCallType = CallType.Unknown;
                DateTime calldate = new DateTime(1970, 1, 1, 00, 00, 00);

                // The count only grows from 7, so the loop exits through the breaks on a
                // zero-length item, an item that would overrun the array, or RecordLength being
                // reached.
                while (nbrElements > 0)
                {
                    itemLength = BitConverter.ToInt16(bytes, indexOffset);
                    indexOffset += 2;

                    byte itemID = bytes[indexOffset];   // type of information
                    indexOffset++;

                    // Short payloads that would run past the array stop parsing, and any values
                    // read so far are kept.
                    if ((indexOffset + itemLength) <= bytes.Length)
                    {
                        if (itemLength > 0)
                        {
                            switch (itemID)
                            {
                                case 0x02:
                                    // Other section labels skip this block, so their entries keep
                                    // the Unknown call type.
                                    if (this.Label == "Call_log_incoming")
                                    {
                                        switch (bytes[indexOffset])
                                        {
                                            // A first payload byte of 0x00 maps to OutMissed and
                                            // 0x01 to 0x03 map to InMissed, while any other value
                                            // leaves Unknown.
                                            case 0x00:
                                                eCallType = CallType.OutMissed;
                                                break;
                                            case 0x01:
                                                eCallType = CallType.InMissed;
                                                break;
                                            case 0x02:
                                                eCallType = CallType.InMissed;
                                                break;
                                            case 0x03:
                                                eCallType = CallType.InMissed;
                                                break;

                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                case 0x03: // duration
                                    duration = BitConverter.ToInt32(bytes, indexOffset);
                                    break;
                                case 0x04:
                                    Int64 calldateTicks = BitConverter.ToInt64(bytes, indexOffset);
                                    // Timestamps at or beyond the limit leave the date at the 1970
                                    // epoch instead of throwing from AddMilliseconds.
                                    if (MaxTimeMilliseconds > calldateTicks)
                                    {
                                        // The epoch date has Unspecified kind, so ToLocalTime
                                        // treats the sum as UTC and then converts it to local
                                        // time.
                                        calldate = calldate.AddMilliseconds(Convert.ToDouble(calldateTicks)).ToLocalTime();
                                    }
                                    break;
                                case 0x0c:
                                    number = Encoding.UTF8.GetString(bytes, indexOffset, itemLength);
                                    break;
                                case 0x1f:
                                // Both IDs carry the contact name as UTF-8, and a later item
                                // overwrites an earlier one.
                                case 0x9f:
                                    contactName = Encoding.UTF8.GetString(bytes, indexOffset, itemLength);
                                    break;
                            }

                            indexOffset += itemLength;
                            // Adds 3 header bytes plus the payload; for example, a 12-byte number
                            // item takes the count from 7 to 22.
                            nbrElements += 3 + itemLength;

                            // The sum is compared against the section length read by the base
                            // header.
                            if (nbrElements >= RecordLength) // break all if we've reached the items we need.
                                break;
                        }
                        else // this should occur at the end of the section - itemLength = 0
                            break;
                    }
                    else
                        break;
                }

                // NUL padding is trimmed from the name before the entry is built.
                this._callinfo = new CallLogEntry(eCallType, number, duration, calldate, contactName.Trim('\0'));

                return indexOffset;
            }
            catch (Exception ex)
            {
                // Logs the exception and returns the offset reached when it was thrown.
                Trace.WriteLine("CallsSectionParser::Parse " + ex.Message);
                return indexOffset;
            }
        }

        internal override T Record
        {
            // Returns null when no entry exists yet or when the record cannot be cast to T.
            get { return this._callinfo == null ? null : this._callinfo.CallRecord as T; }
        }
    }
}
