using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The BB10 backup's readers over SQLite databases laid out as the readers expect them in an
    /// unpacked backup.
    /// </summary>
    public class BlackBerry10Tests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "bb10-" + Path.GetRandomFileName());

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private string MakeDatabase(string relativePath, params string[] sql)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (string statement in sql)
                {
                    using (var command = new SQLiteCommand(statement, connection))
                        command.ExecuteNonQuery();
                }
            }
            return path;
        }

        [Fact]
        public void CalendarsAndTheirEventsAreReadWithRepeatsRemindersAndAttendees()
        {
            MakeDatabase("calendar/calendarModel.db",
                "create table folders (id integer, account_id integer, creation_date datetime, modification_date datetime, type integer, name text, sync_config integer, visible boolean, read_only boolean, owner_email text, IS_PUBLIC integer)",
                "create table events (id integer, sensitivity integer, guid text, account_id integer, folder_id integer, parent_id integer, sync_id text, original_start_time datetime, modification_date datetime, creation_date datetime, url text, subject text, location_description text, timezone text, start_time datetime, end_time datetime, body text, busy_status integer, duration integer, reminder integer, rrule text, rrule_end_date datetime, meeting_status integer, all_day boolean, notes text, read_only boolean, event_status integer)",
                "create table attendees (id integer, event_id integer, email text, name text, type text, contact_id integer, status integer, creation_date datetime, modification_date datetime)",
                "insert into folders (id, account_id, type, name, IS_PUBLIC) values (7, 3, 1, 'Home', 0), (8, 3, 1, 'Shared', 1), (9, 3, 2, 'Tasks', 0)",
                "insert into events (id, sensitivity, account_id, folder_id, parent_id, subject, location_description, timezone, start_time, end_time, body, busy_status, reminder, rrule, all_day, event_status) values " +
                "(1, 2, 3, 7, -1, 'Review', 'Room 4', 'UTC', '2020-03-02 09:00:00', '2020-03-02 10:30:00', 'Notes', 2, 15, 'FREQ=WEEKLY;INTERVAL=2;UNTIL=20201231T235900Z', 0, 0)," +
                "(2, 0, 3, 7, -1, 'Run', '', 'UTC', '2020-03-03 07:00:00', '2020-03-03 08:00:00', '', 1, -1, 'FREQ=DAILY;COUNT=5', 0, 0)," +
                "(3, 0, 3, 7, -1, 'Elsewhere', '', 'Asia/Taipei', '2020-03-04 07:00:00', '2020-03-04 08:00:00', '', 0, -1, '', 0, 0)," +
                "(4, 0, 3, 7, -1, 'Removed', '', 'UTC', '2020-03-05 07:00:00', '2020-03-05 08:00:00', '', 0, -1, '', 0, 1)," +
                "(5, 0, 3, 8, -1, 'Other folder', '', 'UTC', '2020-03-06 07:00:00', '2020-03-06 08:00:00', '', 0, -1, '', 0, 0)," +
                "(6, 0, 3, 7, 1, 'Review moved', '', 'UTC', '2020-03-17 09:00:00', '2020-03-17 10:00:00', '', 0, -1, '', 0, 0)," +
                "(7, 0, 3, 7, -1, 'Holiday', '', 'UTC', '2020-03-09 00:00:00', '2020-03-10 00:00:00', '', 0, -1, '', 1, 0)",
                "update events set rrule_end_date = '2020-04-01 00:00:00' where id = 2",
                "update events set original_start_time = '2020-03-16 09:00:00' where id = 6",
                "insert into attendees (id, event_id, email, name) values (11, 1, 'ann@example.com', 'Ann'), (12, 1, 'bob@example.com', 'Bob'), (13, 2, 'cy@example.com', 'Cy')");

            var calendar = new CalendarDB(root, VersionKind.V10_3_1);
            calendar.GetCalendarListAndEvents();

            Assert.Equal(new[] { 7 }, calendar.BB10CalendarArray.Select(c => c.Id));
            BB10CalendarEventItem[] events = calendar.BB10CalendarEventArray;
            Assert.Equal(new[] { "Holiday", "Review", "Review moved", "Run" }, events.Select(e => e.Title).OrderBy(t => t));

            BB10CalendarEventItem review = events.Single(e => e.Id == 1);
            Assert.Equal(CalendarEventRepeatType.EveryWeek, review.Repeat);
            Assert.Equal(2, review.Interval);
            Assert.Equal(new DateTime(2020, 12, 31, 23, 59, 0, DateTimeKind.Utc), review.RepeatEndTime);
            Assert.Equal(new DateTime(2020, 3, 2, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), review.StartTime);
            Assert.Equal(TimeSpan.FromMinutes(90), review.Duration);
            Assert.True(review.HasAlarm);
            Assert.Equal(15, review.ReminderArray.Single().Minutes);
            Assert.True(review.IsBusy);
            Assert.Equal(CalendarEventVisibility.Private, review.Visibility);
            Assert.Equal("Room 4", review.Place);
            Assert.Equal(new[] { "Ann", "Bob" }, review.AttendeeArray.Select(a => a.Name));

            BB10CalendarEventItem run = events.Single(e => e.Id == 2);
            Assert.Equal(CalendarEventRepeatType.EveryDay, run.Repeat);
            Assert.Equal(5, run.RepeatCount);
            Assert.Equal(new DateTime(2020, 4, 1), run.RepeatEndTime);
            Assert.False(run.HasAlarm);
            Assert.False(run.IsBusy);
            Assert.Equal(CalendarEventStatus.Tentative, run.Status);
            Assert.Equal("Cy", run.AttendeeArray.Single().Name);

            // An all-day event and a moved occurrence's original start are shifted to local time once, as other times are.
            BB10CalendarEventItem holiday = events.Single(e => e.Id == 7);
            Assert.Equal(new DateTime(2020, 3, 9, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), holiday.StartTime);
            Assert.Equal(new DateTime(2020, 3, 10, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), holiday.EndTime);
            Assert.Equal(new DateTime(2020, 3, 16, 9, 0, 0, DateTimeKind.Utc).ToLocalTime(), events.Single(e => e.Id == 6).parentDateTime);
        }

        [Fact]
        public void MessageThreadsAreReadWithTheirParticipantsBodiesAndStates()
        {
            long sent = (long)(new DateTime(2021, 5, 1, 12, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            MakeDatabase("DataFiles/Comms/Messages/SQLite Database/messages.db",
                "create table threads (_id integer primary key)",
                "create table messages (_id integer primary key, account_id integer, folder_id integer, thread_id integer, type text, subject text, time_stamp integer, status integer, transmission_status integer, inbound integer, senders_name text, senders_address text, senders_id integer)",
                "create table participants (thread_id integer, name text, external_ref text)",
                "create table message_parts (_id integer primary key, name text, mimetype text, local_path text, service_id_path text, message_id integer, encoding text, body_bytes text, attach_index integer)",
                "insert into threads (_id) values (1), (2)",
                "insert into messages values (10, 1, 1, 1, 'message/rfc822', '', " + sent + ", 1, 0, 1, 'Ann', '+15550001', 21)",
                "insert into messages values (11, 1, 4, 1, 'message/rfc822', '', " + (sent + 60000) + ", 0, 0, 0, '', '', 0)",
                "insert into messages values (12, 1, 2, 2, 'message/rfc822', '', " + (sent + 120000) + ", 0, 0, 0, '', '', 0)",
                "insert into participants values (1, 'Ann', '+15550001'), (2, 'Bob', '+15550002'), (2, 'Cy', '+15550003')",
                "insert into message_parts (name, mimetype, local_path, message_id, body_bytes, attach_index) values ('', 'text/plain', '', 10, 'Hello', 0), ('', 'text/plain', '', 11, 'Hi Ann', 0), ('', 'text/plain', '', 12, 'Draft to two', 0)");

            var messages = new SimSmsDB(root);
            List<ThreadRecord> threads = messages.GetSimThreadList(false);

            ThreadRecord ann = threads.Single(t => t.Id == 1);
            Assert.Equal(new[] { "+15550001" }, ann.Numbers);
            Assert.Equal(2, ann.MessageCount);
            SmsRecord received = ann.Items.Single(m => m.Id == 10);
            Assert.Equal("Hello", received.Content);
            Assert.Equal("+15550001", received.Number);
            Assert.Equal(SmsSendState.InBox, received.SendState);
            Assert.False(received.Read);
            Assert.Equal(new DateTime(1970, 1, 1).ToLocalTime().AddMilliseconds(sent), received.Time);
            Assert.Equal(SmsSendState.Sent, ann.Items.Single(m => m.Id == 11).SendState);

            ThreadRecord group = threads.Single(t => t.Id == 2);
            Assert.Equal(new[] { "+15550002", "+15550003" }, group.Numbers);
            Assert.Equal("Bob , Cy", group.DisplayName);
            Assert.Equal(SmsSendState.Draft, group.Items.Single().SendState);
            Assert.Equal("Draft to two", group.Items.Single().Content);
            Assert.Equal(3, messages.SimSmsArray.Length);
        }

        [Fact]
        public void BbmThreadsAreReadFromBothDatabases()
        {
            MakeDatabase("BBXMVID/BBM.db",
                "create table mePin (userId integer)",
                "create table conversations (asynchronousPackets integer, uri text, externalId text, ownerId integer, isPrivate integer, invitorId integer, Subject text, isConference integer, draftMessage text, timestamp integer)",
                "create table packets (packetId integer, ordinal integer, lastOrdinal integer)",
                "create table contacts (userId integer, name text, nickName text, email text, pin text)",
                "create table participants (userId integer, conversationId integer)",
                "create table v_otr_messages (message integer, packetIndex integer, packetId integer, conversationId integer, owner integer, incoming integer, timestamp integer, body text, pAttach integer, iAttach integer, inviteType integer, inviteState integer)",
                "insert into mePin values (1)",
                "insert into conversations (asynchronousPackets, timestamp) values (3, 1600000000)",
                "insert into packets values (3, 1, 1)",
                "insert into contacts values (2, 'Ann', '', '', 'P2')",
                "insert into participants values (2, 3)",
                "insert into v_otr_messages values (30, 1, 3, 3, 2, 1, 1600000000, 'Hi', -1, -1, 0, 0)");
            MakeDatabase("BBXMVID/BlackBerry.db",
                "create table groupProperties (conversationId integer)",
                "create table propertyRecords (propertyId integer, keyId integer, value text)",
                "create table groups (groupId integer, ontology text)",
                "create table records (groupId integer, tableId integer, pData integer, pinAuthor text, key text, value blob)",
                "insert into groupProperties values (7)",
                "insert into groups values (7, 'dm.implicit.multiperson')",
                "insert into records values (7, 104, 32, 'P2', '', x'')");

            List<ThreadRecord> threads = new BbmDatabase(root, VersionKind.V10_2_1).GetThreads();

            Assert.Equal(new[] { "P2" }, threads.Single(t => t.Id == 7).Numbers);
            ThreadRecord ann = threads.Single(t => t.Id == 3);
            Assert.Equal("Ann", ann.DisplayName);
            Assert.Equal("Hi", ann.Items.Single().Content);
            Assert.Equal("P2", ann.Items.Single().Number);
        }

        private static IList<BaseCalllogRecord> ReadCallLogs(VersionKind version, string workspace)
        {
            // The reader is internal to the device layer, which reaches it through its call manager.
            Type readerType = typeof(CalendarDB).Assembly.GetType("DeviceSync.CallLogReader", true);
            object reader = Activator.CreateInstance(readerType, version, workspace);
            return (IList<BaseCalllogRecord>)readerType.GetMethod("ReadCallLogs").Invoke(reader, null);
        }

        [Fact]
        public void CallLogsAreReadWithTheirKindsFromEitherDatabaseLayout()
        {
            MakeDatabase("S/settings/accounts/1000/sysdata/pim/db/8-pim.db",
                "create table PhoneLog (ID integer, Num text, Time datetime, Duration integer, PhoneType text, ContactID integer)",
                "insert into PhoneLog values (1, '+15550001', '2021-05-01 12:00:00', 125, 'outgoing-normal', 4), (2, '+15550002', '2021-05-01 13:00:00', 0, 'outgoing-normal', 0), " +
                "(3, '+15550003', '2021-05-01 14:00:00', 0, 'missed-normal', 0), (4, '+15550004', '2021-05-01 15:00:00', 30, 'incoming-normal', 0), " +
                "(5, '+15550005', '2021-05-01 16:00:00', 0, 'incoming-normal', 0), (6, '', '2021-05-01 17:00:00', 10, 'incoming-normal', 0)");

            IList<BaseCalllogRecord> calls = ReadCallLogs(VersionKind.V10_3_1, root);

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, calls.Select(c => c.id));
            Assert.Equal(new[] { CallType.OutAccept, CallType.OutMissed, CallType.InMissed, CallType.InAccept, CallType.InMissed }, calls.Select(c => c.calltype).ToArray());
            Assert.Equal(TimeSpan.FromSeconds(125), calls[0].duration);
            Assert.Equal(4, calls[0].contactid);
            Assert.Equal(new DateTime(2021, 5, 1, 12, 0, 0, DateTimeKind.Utc).ToLocalTime(), calls[0].time);

            MakeDatabase("S/settings/accounts/1000/_startup_data/sysdata/pim/db/8-pim.db",
                "create table Accounts (ID integer, DisplayName text)",
                "create table PhoneLog (ID integer, AccountID integer, Time datetime, Duration integer, PhoneType text, ContactID integer)",
                "insert into Accounts values (9, '+15550009')",
                "insert into PhoneLog values (1, 9, '2021-05-01 12:00:00', 20, 'incoming-normal', 0), (2, 8, '2021-05-01 13:00:00', 20, 'incoming-normal', 0)");

            BaseCalllogRecord legacy = ReadCallLogs(VersionKind.V10_2_1, root).Single();
            Assert.Equal("+15550009", legacy.number);
            Assert.Equal(CallType.InAccept, legacy.calltype);
        }

        [Fact]
        public void AVideoFolderAddedForADirectoryIsFoundByItsPath()
        {
            var folders = new DeviceSync.VideoFolderList(null);
            IVideoFolder folder = folders.Add("/accounts/1000/shared/videos", MediaFolderCategory.None);

            Assert.Equal("/accounts/1000/shared/videos", folder.Path);
            Assert.Same(folder, folders.Find("/accounts/1000/shared/videos"));
        }
    }

    /// <summary>
    /// BB10 backup files (.bbb): telling one from other files, reading its manifest, and the
    /// decrypt, whose key comes from BlackBerry ID.
    /// </summary>
    public class BlackBerry10BackupTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bbb-" + Path.GetRandomFileName());

        public BlackBerry10BackupTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            string unpacked = Path.Combine(BaseConfig.MyAppDataPath, BlackBerry10Utils.DecompressDirName);
            if (Directory.Exists(unpacked))
                Directory.Delete(unpacked, true);
        }

        /// <summary>
        /// A BB10 backup: a zip whose first entry is under Archive/, with the backup's manifest.
        /// </summary>
        private string MakeBackup(string client)
        {
            string path = Path.Combine(folder, "phone.bbb");
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                Add(zip, "Archive/settings.tar", "tar");
                Add(zip, "Manifest.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Manifest>" +
                    "<BackupMetadata key=\"2A0B33C4\"><Client value=\"" + client + "\"/></BackupMetadata>" +
                    "<DeviceMetadata><device><id value=\"someone@example.com\"/></device></DeviceMetadata></Manifest>");
            }
            return path;
        }

        private static void Add(ZipOutputStream zip, string name, string text)
        {
            zip.PutNextEntry(new ZipEntry(name));
            byte[] data = Encoding.UTF8.GetBytes(text);
            zip.Write(data, 0, data.Length);
        }

        [Fact]
        public void ABackupIsToldFromOtherFilesAndItsManifestIsRead()
        {
            string backup = MakeBackup("10.1.0.2039");
            string other = Path.Combine(folder, "other.bbb");
            File.WriteAllText(other, "an older desktop backup, or no backup at all");

            Assert.Equal(1, DecryptHelper.IsBlackBerry10(backup));
            Assert.Equal(2, DecryptHelper.IsBlackBerry10(other));

            var packet = Assert.IsType<BB10BackupFileInfo>(DecryptHelper.ParseBB10Packet(backup));
            Assert.Equal("someone@example.com", packet.BlackBerryId);
            Assert.Equal("2A0B33C4", packet.DevicePin);
            Assert.Equal("10.1.0.2039", packet.OsVersion);
            Assert.Equal(VersionKind.V10_2_0, packet.ReadKind);
            Assert.False(packet.Decompressed);
        }

        [Fact]
        public void DecryptIsRefusedWithoutAPassword()
        {
            var packet = new BB10BackupFileInfo(MakeBackup("10.1.0.2039"), "someone@example.com", "2A0B33C4", "10.3.1.1000");

            IAsyncTaskCompletedEventArgs withoutKey = BB10BackupManager.Instance.StartDecrypt(string.Empty, packet, null, null, null).WaitResult(10000);
            Assert.Equal(TaskCompletedStatus.Failure, withoutKey.Status);
            Assert.Equal((int)BatchProcessResult.PASSWDNEEDED, withoutKey.ErrorCode);
            Assert.False(packet.Decompressed);
        }
    }
}
