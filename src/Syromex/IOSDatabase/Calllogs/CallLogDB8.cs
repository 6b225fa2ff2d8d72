/*
 * Reads and writes the Core Data call history for version 8 and later. Records live in ZCALLRECORD
 * keyed by Z_PK, and ZRRECENTS holds call timer totals. GetItems reads records newest first and
 * shifts ZDATE onto the 1970 epoch. UpdateCallItem deletes, updates or inserts one record
 * according to its item state; an insert takes its Z_PK from SQLITE_SEQUENCE and writes that key
 * back into the item. Commit makes sure ZRRECENTS row 1 exists, adding it with zeroed timers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using System.Data.SQLite;
using Embedded;

namespace Syromex.IOSDatabase.Calllogs
{
    public partial class CallLogDB8 : CallLogDB, ICallLogDB
    {
        /// <summary>
        /// Z_PK of the last record that UpdateCallItem added with a positive result.
        /// </summary>
        private int sroutPk;

        public CallLogDB8(Version version, string dbPath)
            : base(version, dbPath)
        { }

        /// <summary>
        /// Makes sure ZRRECENTS row 1 exists.
        /// </summary>
        public void Commit()
        {
            UpdateZRRecentsBySroutPk(1);
        }

        public IList<BaseCalllogRecord> GetItems()
        {
            List<BaseCalllogRecord> list = new List<BaseCalllogRecord>();
            if (this.Exists)
            {
                // ZDATE is counted from 2001; with the offset added it is read as seconds since
                // 1970. read is 1 only when ZANSWERED is 0.
                string sql = "select ZCALLRECORD.Z_PK as id, ZCALLRECORD.ZADDRESS as address, (ZCALLRECORD.ZDATE+" + integralFiveAndOne + ") as date,0 as flags, (ZCALLRECORD.ZDURATION) as duration, (CASE ZCALLRECORD.ZANSWERED WHEN 0 THEN 1 ELSE 0 END) as read,ZCALLRECORD.ZORIGINATED as originated  from ZCALLRECORD order by ZDATE Desc";
                // For example, ZDATE 3600 becomes 978310800, which is then read as seconds since
                // 1970. Every row gets flags 0; the direction comes from originated instead.
                IList<CallLogDBItem> calllist = helper.ExecuteDataList<CallLogDBItem>(sql);
                if (calllist != null && calllist.Count > 0)
                {
                    foreach (var item in calllist)
                    {
                        CallType callType;
                        // ZORIGINATED 1 means outgoing. Zero duration means not answered: rejected
                        // for outgoing calls and missed for incoming ones.
                        if (item.originated == 1)
                        {
                            if (item.duration != 0)
                                callType = CallType.OutAccept;
                            else
                                callType = CallType.OutMissed;
                        }
                        else
                        {
                            if (item.duration != 0)
                                callType = CallType.InAccept;
                            else
                                callType = CallType.InMissed;
                        }

                        BaseCalllogRecord log;
                        // The date here is converted from 1970, unlike CallLogDB7, which subtracts
                        // the offset and converts from 2001.
                        log = new BaseCalllogRecord()
                        {
                            id = item.id,
                            calltype = callType,
                            duration = TimeSpan.FromSeconds(item.duration),
                            number = item.address,
                            time = DateTimeUtils.DateTimeFrom1970(item.date),
                            read = item.read
                        };
                        list.Add(log);
                    }
                }
            }
            return list;

        }

        public int GetCallCount()
        {
            return helper.ExecuteIntScalar("SELECT COUNT(*) FROM ZCALLRECORD");
        }

        /// <summary>
        /// 获取最后插入一条记录的Pk
        /// </summary>
        /// <returns></returns>
        private int GetLastInsertPk()
        {
            // Returns the current sequence value for ZCALLRECORD, and an add uses one more; for
            // example, SEQ 41 gives the new record Z_PK 42.
            return helper.ExecuteIntScalar("SELECT SEQ FROM SQLITE_SEQUENCE WHERE NAME='ZCALLRECORD'");
        }

        /// <summary>
        /// 删除一条通话记录
        /// </summary>
        /// <returns></returns>
        private int DeleteRecord(int pk)
        {
            return helper.ExecuteNonQuery("DELETE FROM ZCALLRECORD WHERE Z_PK = @Z_PK", new SQLiteParameter("@Z_PK", pk));
        }

        /// <summary>
        /// 更新in ZRRECENTS
        /// </summary>
        int UpdateZRRecentsBySroutPk(int sroutPk)
        {
            // An existing row is kept; a fresh row with empty timer totals is inserted only when
            // none exists.
            int res = 0;
            // The query returns the matching Z_PK, so any other result means the row is missing.
            // The new row gets Z_ENT and Z_OPT of 1.
            if (helper.ExecuteIntScalar("select Z_PK from ZRRECENTS where Z_PK=@Z_PK", new SQLiteParameter("@Z_PK", sroutPk)) != sroutPk)
            {
                CoreDataCallTimerRecord _zRRecents = new CoreDataCallTimerRecord()
                {
                    Z_PK = sroutPk,
                    Z_ENT = 1,
                    Z_OPT = 1,
                    ZTIMER_ALL = 0f,
                    ZTIMER_INCOMING = 0f,
                    ZTIMER_LAST = 0f,
                    ZTIMER_LIFETIME = 0f,
                    ZTIMER_OUTGOING = 0f
                };
                // Holds the insert's result; it stays 0 when the row already existed.
                res = helper.UpdateTableByDataItem("ZRRECENTS", DataItemState.Added, _zRRecents);
            }
            return res;
        }

        private int DeleteCallItemRecord(ICallItem value)
        {
            // The item must be an IRWIntIdKeyDataItem. Its Id is the Z_PK that GetItems reads as
            // id.
            return helper.ExecuteNonQuery("DELETE FROM ZCALLRECORD WHERE Z_PK = @Z_PK",
                new SQLiteParameter("@Z_PK", (value as IRWIntIdKeyDataItem).Id));
        }

        public int UpdateCallItem(ICallItem item, string countryCode)
        {
            int result = 0;
            // Any state other than Deleted, Modified or Added returns 0 without a database call.
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    {
                        return DeleteCallItemRecord(item);
                    }
                case DataItemState.Modified:
                    {
                        // Both records are built from the same item and countryCode, one from
                        // OriginalRecord and one from Record. The first is passed to
                        // UpdateTableByDataItem as the condition and the second as its last
                        // argument.
                        CoreDataCallRecord origRecord = new CoreDataCallRecord(item, (BaseCalllogRecord)item.OriginalRecord, countryCode);
                        CoreDataCallRecord record = new CoreDataCallRecord(item, (BaseCalllogRecord)item.Record, countryCode);
                        result = UpdateItem("ZCALLRECORD", item, origRecord, record);
                        break;
                    }
                case DataItemState.Added:
                    {
                        CoreDataCallRecord record = new CoreDataCallRecord(item, (BaseCalllogRecord)item.Record, countryCode);
                        // The key is set explicitly before the insert, as one past the table's
                        // sequence value.
                        record.Z_PK = this.GetLastInsertPk() + 1;
                        // When rows changed, UpdateItem sets the item's Id from the last inserted
                        // row id. The next line then sets it to Z_PK whatever the result.
                        result = UpdateItem("ZCALLRECORD", item, record);
                        (item as IRWIntIdKeyDataItem).Id = record.Z_PK;
                        // sroutPk changes only when the insert reported changed rows.
                        if (result > 0)
                            sroutPk = record.Z_PK;
                        break;
                    }
            }
            return result;
        }

        public int ClearAll()
        {
            // Removes every ZCALLRECORD row and leaves ZRRECENTS untouched.
            return helper.ExecuteNonQuery("DELETE FROM ZCALLRECORD");
        }
    }
}
