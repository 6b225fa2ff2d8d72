/*
 * Reads the fixed header that starts each call-log section and keeps its fields for subclasses,
 * which then read the items that follow. ReadRecord must run before the protected properties hold
 * meaningful values.
 */
using System;
using System.Security.Cryptography;

namespace App.Backup.Internal
{
    internal class CallLogParserBase<T>
    {
        private string _sectionName;
        private short _sectionVersion = 0;
        private Int32 _sectionLength = 0;
        private byte _sectionType = 0;
        private short _itemCount = 0;
        private Int32 _itemCountIndex = 0;

        public CallLogParserBase(string section)
        {
            _sectionName = section;
        }
        protected virtual short Version { get { return _sectionVersion; } }
        protected virtual Int32 RecordLength { get { return _sectionLength; } }
        protected virtual byte Flags { get { return _sectionType; } }
        protected virtual short Checksum { get { return _itemCount; } }
        protected virtual Int32 Timestamp { get { return _itemCountIndex; } }
        public string Label { get { return _sectionName; } }

        /// <summary>
        /// Milliseconds from 1970-01-01 to 9999-12-12, used as an upper bound before adding a
        /// timestamp to the epoch date.
        /// </summary>
        public long MaxTimeMilliseconds
        {
            get
            {
                DateTime dt = new DateTime(9999, 12, 12);
                DateTime dtb = new DateTime(1970, 01, 01);
                long millisecondsToForever = Convert.ToInt64((dt - dtb).TotalMilliseconds);
                return millisecondsToForever;
            }
        }

        /// <summary>
        /// The header is 13 bytes in the order 2, 4, 1, 2, 4, or 19 bytes when the first field is
        /// negative. The method returns the offset of the first item.
        /// </summary>
        public virtual Int32 ReadRecord(byte[] bytes, Int32 indexOffset)
        {
            _sectionVersion = BitConverter.ToInt16(bytes, indexOffset);
            indexOffset += 2;

            if (_sectionVersion < 0) //deal with the negative right away
            {
                // A negative version pushes the length field 6 bytes further on, so with an offset
                // of 0 the length is read at 8 instead of 2.
                indexOffset += 6;   // skip the next 6 bytes
            }
            // section Length
            _sectionLength = BitConverter.ToInt32(bytes, indexOffset);
            indexOffset += 4;
            // section Type
            _sectionType = bytes[indexOffset];
            indexOffset++;
            // checksum
            _itemCount = BitConverter.ToInt16(bytes, indexOffset);
            indexOffset += 2;
            // timestamp
            _itemCountIndex = BitConverter.ToInt32(bytes, indexOffset);
            indexOffset += 4;
            return indexOffset;
        }

        /// <summary>
        /// Subclasses override this, and the base version yields null for reference types.
        /// </summary>
        internal virtual T Record
        {
            get { return default(T); }
        }
    }
}
