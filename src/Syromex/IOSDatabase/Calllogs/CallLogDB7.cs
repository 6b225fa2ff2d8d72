/*
 * Reads, counts and deletes rows of the call_log table for versions below 8. GetItems turns each
 * row into a BaseCalllogRecord, newest first. It takes the call direction from bit 0 of flags and
 * the answered state from the duration. Deletes run at once, so Commit has nothing to do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using System.Data.SQLite;

namespace Syromex.IOSDatabase.Calllogs
{
    public partial class CallLogDB7 : CallLogDB, ICallLogDB
    {

        public CallLogDB7(Version version, string dbPath)
            : base(version, dbPath)
        { }

        public IList<BaseCalllogRecord> GetItems()
        {
            List<BaseCalllogRecord> list = new List<BaseCalllogRecord>();
            // A missing database file gives an empty list without running the query.
            if (this.Exists)
            {
                // Null flags and durations read as 0, and a null read flag reads as read. The
                // date, counted from 1970, is read as seconds since 2001.
                string sql = "select ROWID as id,address, (date-" + integralFiveAndOne.ToString() + ") as date, COALESCE(flags, 0) as flags, COALESCE(duration, 0) as duration, COALESCE(read,1) as read from call_log order by [date] Desc";
                // For example, a stored date of 978310800 becomes 3600 before DateTimeFrom2001
                // converts it.
                IList<CallLogDBItem> calllist = helper.ExecuteDataList<CallLogDBItem>(sql);
                // A null or empty result leaves the list empty.
                if (calllist != null && calllist.Count > 0)
                {
                    foreach (var item in calllist)
                    {
                        CallType callType;
                        // Bit 0 of flags marks an outgoing call. Zero duration means not answered
                        // (rejected when outgoing, missed when incoming). Since the bit is only 0
                        // or 1, Unknown is never reached.
                        if ((item.flags & 1) == 1)
                        {
                            if (item.duration != 0)
                                callType = CallType.OutAccept;
                            else
                                callType = CallType.OutMissed;
                        }
                        else if ((item.flags & 1) == 0)
                        {
                            if (item.duration != 0)
                                callType = CallType.InAccept;
                            else
                                callType = CallType.InMissed;
                        }
                        else
                        {
                            callType = CallType.Unknown;
                        }


                        BaseCalllogRecord log;
                        // Duration is whole seconds. Because the query coalesces nulls to 0, a
                        // null duration also counts as unanswered above, and read is the coalesced
                        // flag.
                        log = new BaseCalllogRecord()
                        {
                            id = item.id,
                            calltype = callType,
                            duration = TimeSpan.FromSeconds(item.duration),
                            number = item.address,
                            time = DateTimeUtils.DateTimeFrom2001(item.date),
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
            return helper.ExecuteIntScalar("SELECT COUNT(*) FROM call_log");
        }

        /// <summary>
        /// 删除一条通话记录
        /// </summary>
        /// <returns></returns>
        private int DeleteRecord(ICallItem value)
        {
            // Deletes by ROWID, which GetItems exposes as the record id.
            return helper.ExecuteNonQuery("DELETE FROM call_log WHERE ROWID = @ID",
                new SQLiteParameter("@ID", (value as IRWIntIdKeyDataItem).Id));
        }

        public int ClearAll()
        {
            return helper.ExecuteNonQuery("DELETE FROM call_log");
        }

        /// <summary>
        /// Left empty because each delete is executed immediately, so nothing is pending.
        /// </summary>
        public void Commit()
        {
        }

    }
}
