using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using App.Media;
using Syromex.IOSDatabase.Calendars;
using Syromex.IOSDatabase.Calllogs;
using Xunit;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    public class IOSDatabaseTests
    {
        // Seconds from 1970 to 2001.
        const long Offset2001 = 978307200;
        static readonly DateTime Noon = new DateTime(2015, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        internal static string MakeDb(params string[] sql)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".db");
            using (var connection = new SQLiteConnection("Data Source=" + file))
            {
                connection.Open();
                foreach (string s in sql)
                    using (var command = new SQLiteCommand(s, connection))
                        command.ExecuteNonQuery();
            }
            return file;
        }

        class Call : BaseCalllog<BaseCalllogRecord>
        {
            public override IAsyncTask Save(SyncItemCompletedHandler callback, object userState) { return null; }
        }

        static long Unix(DateTime time) { return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        [Fact]
        public void CallHistoryBefore8IsReadAndAddedCallsAndDeletesReachTheFile()
        {
            string file = MakeDb(
                "CREATE TABLE call_log (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, id INTEGER, name TEXT, country_code TEXT, network_code TEXT, read INTEGER, assisted INTEGER, face_time_data BLOB, originalAddress TEXT, answered INTEGER)",
                "INSERT INTO call_log (address, date, duration, flags, read) VALUES ('5550001', " + Unix(Noon) + ", 60, 1, 1)",
                "INSERT INTO call_log (address, date, duration, flags, read) VALUES ('5550002', " + Unix(Noon.AddHours(1)) + ", 0, 4, 0)");
            try
            {
                using (ICallLogDB db = CallLogDB.GetDB(new Version(7, 1), file))
                {
                    Assert.IsType<CallLogDB7>(db);
                    var calls = db.GetItems();
                    Assert.Equal(new[] { "5550002", "5550001" }, calls.Select(c => c.number));
                    Assert.Equal(Noon.AddHours(1), calls[0].time.ToUniversalTime());
                    Assert.Equal(CallType.InMissed, calls[0].calltype);
                    Assert.False(calls[0].read);
                    Assert.Equal(CallType.OutAccept, calls[1].calltype);
                    Assert.Equal(TimeSpan.FromSeconds(60), calls[1].duration);

                    var list = new DataItemList<Call, ICallItem>();
                    var added = new Call();
                    list.Add(added);
                    added.Number = "5550003";
                    added.Time = Noon.AddHours(2);
                    added.Duration = TimeSpan.FromSeconds(30);
                    added.CallType = CallType.OutAccept;
                    Assert.Equal(1, db.UpdateCallItem(added, "us"));
                    Assert.Equal(3, added.Id);

                    calls = db.GetItems();
                    Assert.Equal(3, db.GetCallCount());
                    Assert.Equal("5550003", calls[0].number);
                    Assert.Equal(Noon.AddHours(2), calls[0].time.ToUniversalTime());
                    Assert.Equal(CallType.OutAccept, calls[0].calltype);

                    added.AcceptChanges();
                    added.Delete();
                    Assert.Equal(1, db.UpdateCallItem(added, "us"));
                    Assert.Equal(2, db.GetCallCount());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void CallHistoryFrom8IsReadWithItsDatesFrom2001AndDeletesReachTheFile()
        {
            string file = MakeDb(
                "CREATE TABLE ZCALLRECORD (Z_PK INTEGER PRIMARY KEY AUTOINCREMENT, Z_ENT INTEGER, Z_OPT INTEGER, ZANSWERED INTEGER, ZCALLTYPE INTEGER, ZDISCONNECTED_CAUSE INTEGER, ZFACE_TIME_DATA INTEGER, ZNUMBER_AVAILABILITY INTEGER, ZORIGINATED INTEGER, ZREAD INTEGER, ZDATE TIMESTAMP, ZDURATION FLOAT, ZADDRESS VARCHAR, ZDEVICE_ID VARCHAR, ZISO_COUNTRY_CODE VARCHAR, ZLOCATION VARCHAR, ZNAME VARCHAR, ZUNIQUE_ID VARCHAR)",
                "INSERT INTO ZCALLRECORD (ZADDRESS, ZDATE, ZDURATION, ZORIGINATED, ZANSWERED) VALUES ('5550001', " + (Unix(Noon) - Offset2001) + ", 0, 1, 0)",
                "INSERT INTO ZCALLRECORD (ZADDRESS, ZDATE, ZDURATION, ZORIGINATED, ZANSWERED) VALUES ('5550002', " + (Unix(Noon.AddHours(1)) - Offset2001) + ", 42, 0, 1)");
            try
            {
                using (ICallLogDB db = CallLogDB.GetDB(new Version(9, 3), file))
                {
                    Assert.IsType<CallLogDB8>(db);
                    var calls = db.GetItems();
                    Assert.Equal(2, db.GetCallCount());
                    Assert.Equal(new[] { 2, 1 }, calls.Select(c => c.id));
                    Assert.Equal(Noon.AddHours(1), calls[0].time.ToUniversalTime());
                    Assert.Equal(CallType.InAccept, calls[0].calltype);
                    Assert.Equal(CallType.OutMissed, calls[1].calltype);
                    Assert.Equal(TimeSpan.FromSeconds(42), calls[0].duration);

                    var list = new DataItemList<Call, ICallItem>();
                    var call = new Call();
                    list.Add(call);
                    call.Id = 2;
                    call.Number = "5550002";
                    call.Time = Noon;
                    call.CallType = CallType.InAccept;
                    // A new row carries a location text from the hidden string table: adding stops there.
                    Assert.Throws<TypeInitializationException>(() => db.UpdateCallItem(call, "us"));
                    Assert.Equal(2, db.GetCallCount());

                    call.AcceptChanges();
                    call.Delete();
                    Assert.Equal(1, db.UpdateCallItem(call, "us"));
                    Assert.Equal("5550001", db.GetItems().Single().number);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        class Cal : BaseCalendar<BaseCalendarRecord>, ICalendar
        {
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) { return null; }
        }

        class Ev : BaseCalendarEvent<BaseCalendarEventRecord>, ICalendarEvent
        {
            public ICalendarReminderList Reminders { get { return null; } }
            public ICalendarAttendeeList Attendees { get { return null; } }
            public IAsyncTask Save(SyncItemCompletedHandler completed, object userState) { return null; }
        }

        class SyncList<T> : Collection<T>
        {
            public SyncState SyncState { get { return SyncState.Synced; } }
            public MobileSyncSupports SyncSupports { get { return default(MobileSyncSupports); } }
            public MobileSyncMethods SupportSyncMethods { get { return default(MobileSyncMethods); } }
            public int SyncVersion { get { return 0; } }
            public IAsyncTask Load(SyncCompletedHandler completed, object userState) { return null; }
            public IAsyncTask Save(SyncCompletedHandler completed, object userState) { return null; }
            public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState) { return null; }
        }

        class CalList : SyncList<ICalendar>, ICalendarList
        {
            public ICalendar Add() { return null; }
            public ICalendar Find(int id) { return this.FirstOrDefault(c => c.Id == id); }
            public void RejectChanges() { }
        }

        class EvList : SyncList<ICalendarEvent>, ICalendarEventList
        {
            public ICalendarEvent Add() { return null; }
            public ICalendarEvent Find(int id) { return this.FirstOrDefault(e => e.Id == id); }
            public void RejectChanges() { }
        }

        internal static readonly string[] CalendarSchema =
        {
            "CREATE TABLE Store (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT)",
            "CREATE TABLE Calendar (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, store_id INTEGER, title TEXT, flags INTEGER, supported_entity_types INTEGER, UUID TEXT, color TEXT, color_is_display INTEGER)",
            "CREATE TABLE CalendarItem (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, summary TEXT, location_id INTEGER, description TEXT, start_date REAL, start_tz TEXT, end_date REAL, all_day INTEGER, calendar_id INTEGER, orig_item_id INTEGER, orig_date REAL, organizer_id INTEGER, self_attendee_id INTEGER, status INTEGER, availability INTEGER, privacy_level INTEGER, url TEXT, sequence_num INTEGER, birthday_id INTEGER, modified_properties INTEGER, external_tracking_status INTEGER, unique_identifier TEXT, hidden INTEGER, has_recurrences INTEGER, has_attendees INTEGER, UUID TEXT, entity_type INTEGER, priority INTEGER, due_date REAL, due_all_day INTEGER, completion_date REAL, creation_date REAL, store_id INTEGER)",
            "CREATE TABLE Location (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, title TEXT, item_owner_id INTEGER, alarm_owner_id INTEGER)",
            "CREATE TABLE Recurrence (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, frequency INTEGER, interval INTEGER, week_start INTEGER, count INTEGER, end_date REAL, owner_id INTEGER, UUID TEXT, specifier TEXT)",
            "CREATE TABLE Alarm (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, trigger_date REAL, trigger_interval INTEGER, type INTEGER, owner_id INTEGER, external_id TEXT, UUID TEXT, proximity INTEGER, disabled INTEGER, location_id INTEGER)",
            "CREATE TABLE OccurrenceCache (day REAL, event_id INTEGER, calendar_id INTEGER, store_id INTEGER, occurrence_date REAL, occurrence_start_date REAL, occurrence_end_date REAL)",
            "INSERT INTO Store (name) VALUES ('Default')",
        };

        [Fact]
        public void ACalendarWithAWeeklyEventIsWrittenAndReadBack()
        {
            string file = MakeDb(CalendarSchema);
            try
            {
                var calendars = new CalList();
                var events = new EvList();
                var work = new Cal();
                work.Id = 7;
                work.Title = "Work";
                calendars.Add(work);
                var meeting = new Ev();
                meeting.CalendarId = 7;
                meeting.Title = "Review";
                meeting.Place = "Room 4";
                meeting.Notes = "bring notes";
                meeting.StartTime = Noon.ToLocalTime();
                meeting.EndTime = Noon.AddHours(1).ToLocalTime();
                meeting.Repeat = CalendarEventRepeatType.EveryWeek;
                meeting.RepeatUntilTime = Noon.AddDays(14).ToLocalTime();
                events.Add(meeting);

                using (ICalendarDB db = new CalendarDB(new Version(9, 0), file))
                    Assert.True(db.SaveCalendar(calendars, events));
                using (ICalendarDB db = new CalendarDB(new Version(9, 0), file))
                {
                    var savedCalendar = db.GetCalendarList().Single();
                    Assert.Equal("Work", savedCalendar.title);
                    Assert.Equal("Default", savedCalendar.accountName);
                    var saved = db.GetCalendarEventList().Single();
                    Assert.Equal("Review", saved.Title);
                    Assert.Equal("Room 4", saved.Place);
                    Assert.Equal("bring notes", saved.Notes);
                    Assert.Equal(savedCalendar.id, saved.CalendarId);
                    Assert.Equal(Noon, saved.StartTime.ToUniversalTime());
                    Assert.Equal(Noon.AddHours(1), saved.EndTime.ToUniversalTime());
                    Assert.Equal(CalendarEventRepeatType.EveryWeek, saved.Repeat);
                    Assert.Equal(Noon.AddDays(14), saved.RepeatUtilTime.ToUniversalTime());
                }
                using (var check = new SQLiteConnection("Data Source=" + file))
                using (var count = new SQLiteCommand("SELECT COUNT(*) FROM OccurrenceCache", check))
                {
                    check.Open();
                    Assert.Equal(3L, count.ExecuteScalar());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACountLimitedRepeatWithNoStoredEndReadsAndSavesItsEstimatedEnd()
        {
            double start = Unix(Noon) - Offset2001;
            string source = MakeDb(CalendarSchema.Concat(new[]
            {
                "INSERT INTO Calendar (store_id, title, supported_entity_types) VALUES (1, 'Home', 4)",
                "INSERT INTO CalendarItem (summary, start_date, end_date, calendar_id) VALUES ('Run', " + start + ", " + (start + 3600) + ", 1)",
                "INSERT INTO Recurrence (frequency, interval, count, end_date, owner_id) VALUES (1, 1, 5, NULL, 1)",
            }).ToArray());
            string target = MakeDb(CalendarSchema);
            try
            {
                var calendars = new CalList();
                var events = new EvList();
                using (ICalendarDB db = new CalendarDB(new Version(9, 0), source))
                {
                    calendars.Add(new Cal { Record = db.GetCalendarList().Single() });
                    events.Add(new Ev { Record = db.GetCalendarEventList().Single() });
                }
                Assert.Equal(Noon.AddDays(4), events[0].RepeatUntilTime.ToUniversalTime());

                using (ICalendarDB db = new CalendarDB(new Version(9, 0), target))
                    Assert.True(db.SaveCalendar(calendars, events));
                using (var check = new SQLiteConnection("Data Source=" + target))
                using (var until = new SQLiteCommand("SELECT end_date FROM Recurrence", check))
                using (var count = new SQLiteCommand("SELECT COUNT(*) FROM OccurrenceCache", check))
                {
                    check.Open();
                    Assert.Equal(start + 4 * 86400, until.ExecuteScalar());
                    Assert.Equal(5L, count.ExecuteScalar());
                }
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }

        /// <summary>
        /// Records the calls it is told (with their first two arguments) and answers each with its return type's default, or with what a test names.
        /// </summary>
        class Fake : RealProxy
        {
            public readonly System.Collections.Generic.List<string> Said = new System.Collections.Generic.List<string>();
            private readonly System.Func<string, object> answer;

            public Fake(Type type, System.Func<string, object> answer = null) : base(type) { this.answer = answer ?? (name => null); }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                Said.Add(string.Join(" ", new object[] { call.MethodName }.Concat(call.Args.Take(2))));
                Type type = ((MethodInfo)call.MethodBase).ReturnType;
                object value = answer(call.MethodName) ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
                return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
            }
        }

        class Watcher : SyncWatcherBase
        {
            public Watcher(App.Media.MobileDevice device) : base(device, null, null) { }
        }

        static App.Media.MobileDevice DeviceOver(Fake media)
        {
            var session = new Fake(typeof(DeviceDescriptor), name => name == "get_BackupSource" ? media.GetTransparentProxy() : null);
            var device = (App.Media.MobileDevice)FormatterServices.GetUninitializedObject(typeof(App.Media.MobileDevice));
            typeof(App.Media.MobileDevice).GetField("c_debugReplacer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(device, session.GetTransparentProxy());
            return device;
        }

        [Fact]
        public void ATrackDeletedFromAPlaylistOnTheDeviceIsRemovedAndNotAddedBack()
        {
            var media = new Fake(typeof(IMediaSource));
            var device = DeviceOver(media);
            var playlists = new PlaylistCollection(new Watcher(device), null, null);
            var playlist = new DevicePlaylist(9, "Road");
            playlists.Add(playlist);
            PlaylistItem2 track = (PlaylistItem2)playlist.ItemList.AddItem(5);
            playlist.ItemList.AcceptChanges();
            playlists.AcceptChanges();

            track.Delete();
            ((IRefreshable)track.CreateSaveOperation(null, null)).Refresh();

            // The media source's AddTrackToPlaylist is its removal (MediaLibrary: RemovePageLink), SetPlaylistTimestamp its addition.
            Assert.Equal(new[] { "Start", "AddTrackToPlaylist 9 5", "Stop" }, media.Said);
        }

        [Fact]
        public void TracksNeverOnTheDeviceAreDeletedAndModifiedAtOnce()
        {
            var media = new Fake(typeof(IMediaSource));
            var device = DeviceOver(media);
            var tracks = new AudioItemList(new MobileMusicSyncProvider(device, null, null));
            var deleted = new AudioFileItem("a.mp3", MediaCategoryType.Music);
            var modified = new AudioFileItem("b.mp3", MediaCategoryType.Music);
            tracks.Add(deleted);
            tracks.Add(modified);
            tracks.AcceptChanges();
            var done = new System.Collections.Generic.List<SyncItemAction>();

            deleted.Delete();
            modified.SetModified();
            ((IRefreshable)deleted.CreateSaveOperation((sender, e) => done.Add(e.Action), null)).Refresh();
            ((IRefreshable)modified.CreateSaveOperation((sender, e) => done.Add(e.Action), null)).Refresh();

            Assert.Equal(new[] { SyncItemAction.Delete, SyncItemAction.Modify }, done.ToArray());
            Assert.Equal(new[] { modified }, tracks.ToArray());
        }

        [Fact]
        public void AnEditedTrackKeepsTheDateItWasAdded()
        {
            var media = new Fake(typeof(IMediaSource));
            var tracks = new AudioItemList(new MobileMusicSyncProvider(DeviceOver(media), null, null));
            var added = new DateTime(2020, 1, 2);
            var info = new MediaMetaInfo { PersistentId = 7, Name = "Old", DateAdded = added };
            // As AudioRecord(MediaMetaInfo) fills it, whose category lookup needs the hidden strings.
            var track = new AudioFileItem();
            track.SetObjectId(7);
            track.Record.AddedTime2 = added;
            typeof(AudioFileItem.AudioRecord).GetField("m_track", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(track.Record, info);
            tracks.Add(track);
            tracks.AcceptChanges();

            track.Title = "New";
            track.SetModified();
            ((IRefreshable)track.CreateSaveOperation(null, null)).Refresh();

            Assert.Equal("New", info.Name);
            Assert.Equal(added, info.DateAdded);
        }

        [Fact]
        public void ATrackUploadWhoseFileIsGoneFailsItsCallbackAndEndsTheBatch()
        {
            Type type = typeof(SyncCallback).Assembly.GetType("App.Media.MediaLibrary");
            Type worker = type.GetNestedType("ArtistSyncWorker", BindingFlags.NonPublic);
            Type item = type.GetNestedType("MediaItem", BindingFlags.NonPublic);
            Type entry = type.GetNestedType("MediaEntry", BindingFlags.NonPublic);
            object files = new Fake(typeof(IFileAccess)).GetTransparentProxy();
            object context = Activator.CreateInstance(worker, files, "cache", "drive", "lib", 0);
            var library = (IMediaSource)FormatterServices.GetUninitializedObject(type);
            type.GetField("fileSystem", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(library, files);
            type.GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(library, context);
            object track = FormatterServices.GetUninitializedObject(item);
            item.GetProperty("FilePath").SetValue(track, Path.Combine("drive", "a.mp3"));
            var callback = new SyncCallback();
            bool finished = false;
            callback.Finished += (sender, e) => finished = true;
            var queued = (System.Collections.IList)worker.GetField("Playlists").GetValue(context);
            queued.Add(Activator.CreateInstance(entry, track, new FileSource(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())), null, callback));

            library.Start();
            library.Stop();

            Assert.True(finished);
            Assert.Equal(SyncResult.Failure, callback.Result);
            Assert.False(library.IsActive);
        }
    }
}
