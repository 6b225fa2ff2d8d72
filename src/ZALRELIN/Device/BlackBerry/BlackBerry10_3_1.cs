/*
 * Reads the call log from the PIM SQLite database inside an extracted device workspace.
 * CalllogItem is the row shape that the query's column aliases fill. CallLogReader picks the
 * database folder and query by version: V10_3_1 reads the number from PhoneLog, while other
 * versions take the joined Accounts row's DisplayName. Each row with a number becomes a
 * BaseCalllogRecord with local time, a duration in seconds, and a CallType chosen from the type
 * string and duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device.Connection;
using ZALRELIN.Common.Data;
using ZALRELIN.Common;
using System.IO;

namespace ZALRELIN.Device.BlackBerry
{
    /// <summary>
    /// The public field names match the query aliases id, number, time, duration, calltype and
    /// contactid. contactName has no matching column in either query.
    /// </summary>
    public class CalllogItem : DataRecord
    {
        public int id;
        public string number;
        public DateTime time;
        public int duration;
        public string calltype;
        public int contactid;
        public string contactName;
    }
}

namespace DeviceSync
{
    class CallLogReader
    {
        const string PROCESS_KEY_DB_PATH_1 = "S/settings/accounts/1000/sysdata/pim/db";
        const string PROCESS_KEY_DB_PATH_2 = "S/settings/accounts/1000/_startup_data/sysdata/pim/db";

        const string PIM_DB_NAME = "8-pim.db";

        private SqliteHelper m_SQLiteHelper;
        private VersionKind m_Version;
        private string m_DbPath;

        public CallLogReader(VersionKind version, string workspace)
        {
            m_Version = version;

            string dbPath = string.Empty;
            // For V10_3_1 the first path is used with its slashes turned into backslashes. Other
            // versions use the second path as written, and off Windows the combined path is turned
            // back to forward slashes.
            if (version == VersionKind.V10_3_1)
            {
                dbPath = PROCESS_KEY_DB_PATH_1.Replace(@"/", @"\");
            }
            else
            {
                dbPath = PROCESS_KEY_DB_PATH_2;
            }

            // For example, workspace C:\ws with V10_3_1 on Windows gives
            // C:\ws\S\settings\accounts\1000\sysdata\pim\db\8-pim.db.
            m_DbPath = Path.Combine(workspace, Path.Combine(dbPath, PIM_DB_NAME));
            if (!OSUtils.IsWindows)
            {
                m_DbPath = m_DbPath.Replace(@"\", @"/");
            }
        }

        public IList<BaseCalllogRecord> ReadCallLogs()
        {
            IList<BaseCalllogRecord> recordList = new List<BaseCalllogRecord>();
            // Without the database file an empty list comes back and no SqliteHelper is created.
            if (!File.Exists(m_DbPath))
            {
                return recordList;
            }

            List<CalllogItem> calllogList = null;
            try
            {
                string querySql = string.Empty;
                if (m_Version == VersionKind.V10_3_1)
                {
                    querySql = Queries.CallLogQueryV10_3_1;
                } else {
                    querySql = Queries.CallLogQueryLegacy;
                }
                // ExecuteDataList fills CalllogItem objects from the aliased columns. Any
                // exception from here on is logged, and the records gathered so far are still
                // returned.
                calllogList = SQLiteHelper.ExecuteDataList<CalllogItem>(querySql);
                foreach (var calllogItem in calllogList)
                {
                    // Rows with a null or empty number are dropped entirely.
                    if (string.IsNullOrEmpty(calllogItem.number))
                    {
                        continue;
                    }

                    BaseCalllogRecord record = new BaseCalllogRecord();
                    record.id = calllogItem.id;
                    record.number = calllogItem.number;
                    // DateTime.ToLocalTime treats a value of Unspecified kind as UTC when
                    // converting.
                    record.time = calllogItem.time.ToLocalTime();
                    // Duration is stored in whole seconds, so 125 becomes 00:02:05.
                    record.duration = new TimeSpan(0, 0, calllogItem.duration);
                    record.contactid = calllogItem.contactid;

                    // A type string matching none of these cases leaves calltype unassigned here.
                    switch (calllogItem.calltype)
                    {
                        case "outgoing-normal":
                            // An outgoing call that lasted 0 seconds was dialed but not answered:
                            // it is reported as OutMissed rather than OutAccept.
                            if (calllogItem.duration > 0)
                            {
                                record.calltype = CallType.OutAccept;
                            }
                            else
                            {
                                record.calltype = CallType.OutMissed;
                            }
                            break;
                        case "missed-normal":
                            record.calltype = CallType.InMissed;
                            break;
                        case "incoming-normal":
                            // An incoming call with zero or negative duration is classed as
                            // InMissed, the same as missed-normal.
                            if (calllogItem.duration > 0)
                            {
                                record.calltype = CallType.InAccept;
                            }
                            else
                            {
                                record.calltype = CallType.InMissed;
                            }
                            break;

                    }

                    recordList.Add(record);
                }
            }
            catch (Exception err)
            {
                // The failure is written at Error level with the exception message and is not
                // rethrown.
                Loger.WriteLine(string.Format("Read Calllog from BlackBerry failed, {0}.", err.Message), LogLevel.Error);
            }

            return recordList;
        }

        /// <summary>
        /// The helper is created for m_DbPath on first use and reused for the rest of this reader's
        /// life.
        /// </summary>
        private SqliteHelper SQLiteHelper
        {
            get
            {
                if (m_SQLiteHelper == null)
                {
                    m_SQLiteHelper = new SqliteHelper(m_DbPath);
                }
                return m_SQLiteHelper;
            }
        }

        class Queries
        {
            public static string CallLogQueryV10_3_1 = @"
Select  PhoneLog.ID as id, PhoneLog.Num as number, PhoneLog.Time as time,
PhoneLog.Duration as duration, PhoneLog.PhoneType as calltype, PhoneLog.ContactID as contactid
FROM PhoneLog;";
            /// <summary>
            /// The inner join on AccountID drops any PhoneLog row that has no matching Accounts
            /// row.
            /// </summary>
            public static string CallLogQueryLegacy = @"
Select PhoneLog.ID as id, Accounts.DisplayName as number, PhoneLog.Time as time,
PhoneLog.Duration as duration, PhoneLog.PhoneType as calltype, PhoneLog.ContactID as contactid
FROM PhoneLog join Accounts on PhoneLog.AccountID = Accounts.ID;";
        }

    }
}
