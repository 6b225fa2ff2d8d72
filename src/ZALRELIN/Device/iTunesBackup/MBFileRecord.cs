/*
 * Serializable value type holding one backup file entry's metadata: domain and path strings, mode
 * and ownership fields, three timestamps, a length, and a list of name/value properties, alongside
 * an error code enum.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.iTunesBackup
{
    [Serializable]
    public struct MBFileRecord
    {
        public String key;
        public String Domain;
        public String Path;
        public String LinkTarget;
        public String DataHash;
        public String alwaysNull;
        public String data;
        public UInt16 Mode;
        public Int32 alwaysZero;
        public UInt32 inode;
        public UInt32 UserId;
        public UInt32 GroupId;
        public DateTime aTime;
        public DateTime bTime;
        public DateTime cTime;
        public Int64 FileLength;
        public Byte flag;
        /// <summary>
        /// Stored as a byte, so it can count at most 255 properties.
        /// </summary>
        public Byte PropertyCount;
        public Property[] Properties;

        [Serializable]
        public struct Property
        {
            public String Name;
            public String Value;
        }
    }

    public enum PhotoErrorCode
    {
        PhotoDBDamaged = 4096 | 1,
    }
}
