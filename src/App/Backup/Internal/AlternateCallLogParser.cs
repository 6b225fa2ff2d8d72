/*
 * Parses one call-log record into a CallLogEntry. The base class reads the section header first,
 * then a loop reads items, each a length, an ID byte and a payload, into local values. The loop
 * stops at a zero-length item, an item that would run past the array, or when the running count
 * reaches RecordLength. The result is stored in a field that Record exposes, so Record reflects
 * only the most recent ReadRecord call.
 */
using System;
using System.Diagnostics;
using System.Text;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class AlternateCallLogParser<T> : CallLogParserBase<T> where T: class
    {
        /// <summary>
        /// Replaced on every ReadRecord call, and set to null when parsing throws, which makes
        /// Record return null.
        /// </summary>
        private CallLogEntry _messageinfo;

        public AlternateCallLogParser(string section) : base(section) { }

        /// <summary>
        /// Returns the offset just past the last byte consumed, so a caller can chain calls over
        /// consecutive records in the same buffer.
        /// </summary>
        public override Int32 ReadRecord(byte[] bytes, Int32 indexOffset)
        {
            try
            {
                // The header must be consumed first so that indexOffset points at the first item
                // and RecordLength is set before the loop compares against it.
                indexOffset = base.ReadRecord(bytes, indexOffset);
                
                Int16 itemLength = 0; //Length of information item
                int nbrElements = 7;
                string number = string.Empty;
                string contactName = string.Empty;
                Int32 duration = 0;
                CallType eCallType = CallType.Unknown;
                DateTime calldate = new DateTime(1970, 1, 1, 00, 00, 00);

                // nbrElements starts positive and only ever grows, so the loop ends only through
                // one of the breaks below.
                while (nbrElements > 0)
                {
                    // Each item is a 2-byte length, a 1-byte ID, then the payload; reading a
                    // length past the end of the array throws and lands in the catch.
                    itemLength = BitConverter.ToInt16(bytes, indexOffset);
                    indexOffset += 2;

                    byte itemID = bytes[indexOffset];   // type of information
                    indexOffset++;

                    // The payload must fit in the array; a negative length passes this test but
                    // then fails the itemLength > 0 check and ends the loop.
                    if ((indexOffset + itemLength) <= bytes.Length)
                    {
                        if (itemLength > 0)
                        {
                            switch (itemID)
                            {
                                case 0x04: // event type
                                    // Only the first payload byte is examined, and unlisted values
                                    // leave the call type Unknown.
                                    switch (bytes[indexOffset])
                                    {
                                        case 0x00:
                                            eCallType = CallType.OutMissed;
                                            break;
                                        case 0x01:
                                            eCallType = CallType.InMissed;
                                            break;
                                        // In this layout 0x02 means refused, which counts as an incoming missed call.
                                        case 0x02:
                                            eCallType = CallType.InMissed;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                case 0x02: // duration
                                    duration = BitConverter.ToInt32(bytes, indexOffset);
                                    break;
                                case 0x03:
                                    Int64 calldateTicks = BitConverter.ToInt64(bytes, indexOffset);
                                    // The value is milliseconds since 1970-01-01; that date has
                                    // Unspecified kind, which ToLocalTime treats as UTC, so
                                    // 86,400,000 gives 1970-01-02 00:00 UTC shifted to local time.
                                    // Out-of-range values throw into the catch.
                                    calldate = calldate.AddMilliseconds(Convert.ToDouble(calldateTicks)).ToLocalTime();
                                    break;

                                case 0x05:
                                    number = Encoding.UTF8.GetString(bytes, indexOffset, itemLength);
                                    break;
                                case 0x0a:
                                    // Each byte becomes the char with the same code, unlike the
                                    // UTF-8 decoding used for ID 0x8a.
                                    for (int j = 0; j < itemLength; j++)
                                    {
                                        contactName += (Convert.ToChar(bytes[indexOffset + j]));
                                    }
                                    break;
                                case 0x8a:
                                    contactName = Encoding.UTF8.GetString(bytes, indexOffset, itemLength);
                                    break;
                            }

                            indexOffset += itemLength;
                            // Counts 3 header bytes plus the payload, so a 4-byte duration item
                            // raises the count from 7 to 14.
                            nbrElements += 3 + itemLength;

                            if (nbrElements >= RecordLength) // break all if we've reached the items we need.
                                break;
                        }
                        else // this should occur at the end of the section - itemLength = 0
                            break;
                    }
                    else
                        break;
                }

                // Trailing NUL padding is stripped from the name here; CallLogEntry trims the
                // number itself.
                this._messageinfo = new CallLogEntry(eCallType, number, duration, calldate, contactName.Trim('\0'));
                return indexOffset;
            }
            catch (Exception ex)
            {
                // On any exception the entry is dropped and the offset reached so far is returned,
                // so the caller can still move on.
                Trace.WriteLine("CallerIdSectionParser::Parse " + ex.Message);
                this._messageinfo = null;
                return indexOffset;
            }

        }

        internal override T Record
        {
            // The as cast yields null when the stored record cannot be viewed as T.
            get { return this._messageinfo == null ? null : this._messageinfo.CallRecord as T; }
        }
    }
}
