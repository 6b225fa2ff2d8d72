/*
 * Shared base for the call log stores. It opens one SqliteHelper on the database path with
 * Unix-epoch UTC dates and journaling off, and disposes it when done. GetDB chooses the concrete
 * store by the major version, and derived classes read and write through the protected helper.
 * UpdateItem writes an item according to its state and, after a successful add, copies the new row
 * id back into the item.
 */
using System;
using ZALRELIN.Common.Data;
using System.Data.SQLite;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.Calllogs
{
    public abstract class CallLogDB 
    {
        protected string dbPath;
        protected Version version;
        protected SqliteHelper helper;

        /// <summary>
        /// Seconds from 1970-01-01 to 2001-01-01 (UTC): call_log dates count from the first, Core
        /// Data's ZDATE from the second.
        /// </summary>
        protected const long integralFiveAndOne = 978307200;

        public CallLogDB(Version version, string dbPath)
        {
            this.version = version;
            this.dbPath = dbPath;
            helper = new SqliteHelper(this.dbPath, SQLiteDateFormats.UnixEpoch, DateTimeKind.Utc, SQLiteJournalModeEnum.Off);
        }

        ~CallLogDB()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When this is called from the finalizer, disposing is false and the helper is left alone,
        /// since managed objects may already have been finalized by then.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (helper != null)
                {
                    helper.Dispose();
                }
            }
        }

        public static ICallLogDB GetDB(Version version, string dbPath)
        {
            // For example, version 7.1 gives CallLogDB7, and 8.0 or later gives CallLogDB8.
            if (version.Major < 8)
                return new CallLogDB7(version, dbPath);
            else
                return new CallLogDB8(version, dbPath);
        }

        public bool Exists
        {
            get { return System.IO.File.Exists(this.dbPath); }
        }

        private int GetLastInsertRowId()
        {
            return (int)helper.GetLastInsertRowId();
        }

        internal int UpdateItem(string tableName, IDataItem item, object originalObj)
        {
            return UpdateItem(tableName, item, null, originalObj);
        }

        internal int UpdateItem(string tableName, IDataItem item, object condition, object originalObj)
        {
            int result = helper.UpdateTableByDataItem(tableName, item.ItemState, condition, originalObj);
            // The id is read back only when rows changed, the state is Added and the item can take
            // an int id. It is the connection's last inserted row id, cast to int.
            if (result > 0)
            {
                if (item.ItemState == DataItemState.Added)
                {
                    IRWIntIdKeyDataItem realItem = item as IRWIntIdKeyDataItem;
                    if (realItem != null)
                        realItem.Id = this.GetLastInsertRowId();
                }
            }
            return result;
        }
    }
}
