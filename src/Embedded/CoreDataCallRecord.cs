/*
 * Builds one call-history row in a Core Data style layout from a device call item and its call-log
 * record. The constructor derives the answered, originated, read, date, duration and address
 * columns and fixes the entity and version markers. Z_PK, ZNAME, ZDEVICE_ID and the other columns
 * it does not assign keep their default values for the caller to set.
 */
using ZALRELIN.Device;
namespace Embedded
{
    internal class CoreDataCallRecord
    {
        public int Z_PK;
        public int Z_ENT;
        public int Z_OPT;
        public int ZANSWERED;
        public int ZCALLTYPE;
        public int ZDISCONNECTED_CAUSE;
        public int ZFACE_TIME_DATA;
        public int ZNUMBER_AVAILABILITY;
        public int ZORIGINATED;
        public int ZREAD;
        public System.DateTime ZDATE;
        public long ZDURATION;
        public string ZADDRESS;
        public string ZDEVICE_ID;
        public string ZISO_COUNTRY_CODE;
        public string ZLOCATION;
        public string ZNAME;
        public string ZUNIQUE_ID;

        public CoreDataCallRecord(ZALRELIN.Device.ICallItem call, ZALRELIN.Device.BaseCalllogRecord record, string countryCode)
        {
            // Answered needs both a positive duration and an accepted call type on the record, so
            // an accepted call lasting 0 ms is stored as 0. This uses record.calltype, while
            // ZORIGINATED below uses call.CallType.
            this.ZANSWERED = (record.duration.TotalMilliseconds > 0) && ((record.calltype == ZALRELIN.Device.CallType.InAccept) || (record.calltype == ZALRELIN.Device.CallType.OutAccept)) ? 1 : 0;
            this.ZCALLTYPE = 1;
            // The seconds value returned by ToEpoch2001 is added to a UTC Unix-epoch base, so the
            // stored DateTime is that many seconds after the Unix epoch.
            this.ZDATE = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.Globalization.CultureInfo.InvariantCulture.Calendar, System.DateTimeKind.Utc).AddSeconds(System.DateTimeUtils.ToEpoch2001(call.Time));
            this.ZADDRESS =  record.number;
            // The cast truncates fractional seconds, so a call of 65.9 s is stored as 65.
            this.ZDURATION = (long)record.duration.TotalSeconds;
            this.ZISO_COUNTRY_CODE = countryCode;
            // A new upper-case GUID is made on every construction, so two records built from the
            // same call get different unique ids.
            this.ZUNIQUE_ID = System.Guid.NewGuid().ToString().ToUpper();
            this.ZREAD = call.Read ? 1 : 0;
            // Outgoing calls, answered or not, count as originated.
            this.ZORIGINATED = (call.CallType == ZALRELIN.Device.CallType.OutAccept || call.CallType == ZALRELIN.Device.CallType.OutMissed) ? 1 : 0;
            this.Z_ENT = 2;
            this.Z_OPT = 1;
            // The location text is read from the decoded string table at a fixed offset.
            this.ZLOCATION = StringResources.ReadInternedString(7760);
        }
    }
}
