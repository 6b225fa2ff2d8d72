using System;
using ZALRELIN.Device;
using Embedded;

namespace Syromex.IOSDatabase.Calllogs
{
    public partial class CallLogDB7
    {
        /// <summary>
        /// Writes one call of the list to the call_log table: a deleted item removes its row, a
        /// modified one updates it and an added one is inserted and gets the new row id. The date
        /// is stored as seconds since 1970, bit 0 of flags marks an outgoing call.
        /// </summary>
        public int UpdateCallItem(ICallItem item, string countryCode)
        {
            switch (item.ItemState)
            {
                case DataItemState.Deleted:
                    return DeleteRecord(item);
                case DataItemState.Modified:
                    return UpdateItem("call_log", item, ToRow(item, (BaseCalllogRecord)item.OriginalRecord, countryCode), ToRow(item, (BaseCalllogRecord)item.Record, countryCode));
                case DataItemState.Added:
                    return UpdateItem("call_log", item, ToRow(item, (BaseCalllogRecord)item.Record, countryCode));
            }
            return 0;
        }

        private static CallHistoryRow ToRow(ICallItem item, BaseCalllogRecord record, string countryCode)
        {
            bool outgoing = record.calltype == CallType.OutAccept || record.calltype == CallType.OutMissed;
            return new CallHistoryRow()
            {
                ROWID = item.Id,
                address = record.number,
                date = (long)record.time.ToEpoch2001() + integralFiveAndOne,
                duration = (int)record.duration.TotalSeconds,
                flags = outgoing ? 1 : 0,
                id = -1,
                country_code = countryCode,
                read = record.read ? 1 : 0,
                answered = record.duration > TimeSpan.Zero ? 1 : 0
            };
        }
    }
}
