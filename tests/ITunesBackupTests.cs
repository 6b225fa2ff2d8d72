using System;
using System.IO;
using System.Linq;
using System.Text;
using App.Embedded;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesBackup;

namespace MobileTrans.Tests
{
    public class ITunesBackupTests
    {
        static readonly DateTime Noon = new DateTime(2015, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        const string SmsFile = "3d0d7e5fb2ce288813306e4d4636395e047a3d28";
        const string AddressBookFile = "31bb7ba8914766d4ba40d6dfb6113c8b614be442";
        const string CallHistoryFile = "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca";

        static string Plist(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n<plist version=\"1.0\"><dict>" + body + "</dict></plist>";
        }

        static string NewManifest(string folder)
        {
            string path = Path.Combine(folder, "Manifest.mbdb");
            File.WriteAllBytes(path, new byte[] { 0x6d, 0x62, 0x64, 0x62, 0x05, 0x00 });
            return path;
        }

        static long Unix(DateTime time) { return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }

        [Fact]
        public void ManifestRecordsWrittenAreReadBackWithTheirBackupFileNames()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string source = Path.Combine(folder, "sms.db");
                File.WriteAllBytes(source, new byte[1234]);
                File.SetLastWriteTimeUtc(source, Noon);
                var manifest = new Manifest(NewManifest(folder));
                Assert.True(manifest.AddDirectory("HomeDomain", "Library/SMS"));
                Assert.True(manifest.AddFile("HomeDomain", source, "Library/SMS/sms.db"));

                var records = manifest.ReadMBFileRecordList();
                Assert.Equal(2, records.Count);
                Assert.Equal("Library/SMS", records[0].Path);
                Assert.Equal(0x41C0, records[0].Mode);
                Assert.Equal(0, records[0].FileLength);
                Assert.Equal("HomeDomain", records[1].Domain);
                Assert.Equal("Library/SMS/sms.db", records[1].Path);
                Assert.Equal(0x81A4, records[1].Mode);
                Assert.Equal(1234, records[1].FileLength);
                Assert.Equal(SmsFile, records[1].key);
                Assert.Equal(Noon, records[1].aTime);
                Assert.Empty(records[1].Properties);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ABackupFolderIsParsedAndOpenedForItsDeviceInfoCallLogAndMessages()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "0123456789abcdef0123456789abcdef01234567");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(Path.Combine(folder, "Info.plist"), Plist("<key>Device Name</key><string>Ann's iPhone</string><key>Display Name</key><string>Ann's iPhone</string><key>IMEI</key><string>013977000123456</string><key>iTunes Version</key><string>12.1</string>"));
                File.WriteAllText(Path.Combine(folder, "Status.plist"), Plist("<key>BackupState</key><string>new</string><key>Date</key><date>2015-03-01T12:00:00Z</date><key>IsFullBackup</key><false/><key>SnapshotState</key><string>finished</string><key>Version</key><string>2.4</string>"));
                File.WriteAllText(Path.Combine(folder, "Manifest.plist"), Plist("<key>IsEncrypted</key><false/><key>Lockdown</key><dict><key>ProductType</key><string>iPhone8,1</string><key>ProductVersion</key><string>7.1.2</string><key>SerialNumber</key><string>C39ABC</string><key>DeviceName</key><string>Ann's iPhone</string></dict>"));
                var manifest = new Manifest(NewManifest(folder));
                File.WriteAllBytes(Path.Combine(folder, AddressBookFile), new byte[0]);
                string calls = IOSDatabaseTests.MakeDb(
                    "CREATE TABLE call_log (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, address TEXT, date INTEGER, duration INTEGER, flags INTEGER, read INTEGER)",
                    "INSERT INTO call_log (address, date, duration, flags, read) VALUES ('5550001', " + Unix(Noon) + ", 60, 1, 1)",
                    "INSERT INTO call_log (address, date, duration, flags, read) VALUES ('5550002', " + Unix(Noon.AddHours(1)) + ", 0, 0, 0)");
                File.Move(calls, Path.Combine(folder, CallHistoryFile));
                manifest.AddFile("HomeDomain", Path.Combine(folder, AddressBookFile), "Library/AddressBook/AddressBook.sqlitedb");
                manifest.AddFile("WirelessDomain", Path.Combine(folder, CallHistoryFile), "Library/CallHistory/call_history.db");

                // Without its message database the folder is no backup, and the listing skips it.
                var info = new BackupDiretoryInfo(folder);
                Assert.False(info.ParseBackupInfo());

                string sms = IOSDatabaseTests.MakeDb(
                    "CREATE TABLE handle (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT, service TEXT)",
                    "CREATE TABLE chat (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, chat_identifier TEXT, service_name TEXT, room_name TEXT, display_name TEXT, group_id TEXT, account_id TEXT, account_login TEXT)",
                    "CREATE TABLE message (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, text TEXT, handle_id INTEGER, service TEXT, date INTEGER, date_read INTEGER, date_delivered INTEGER, is_from_me INTEGER, is_read INTEGER, error INTEGER)",
                    "CREATE TABLE chat_message_join (chat_id INTEGER, message_id INTEGER)",
                    "CREATE TABLE chat_handle_join (chat_id INTEGER, handle_id INTEGER)",
                    "CREATE TABLE attachment (ROWID INTEGER PRIMARY KEY AUTOINCREMENT, guid TEXT, filename TEXT, mime_type TEXT, transfer_name TEXT, total_bytes INTEGER, created_date INTEGER)",
                    "CREATE TABLE message_attachment_join (message_id INTEGER, attachment_id INTEGER)",
                    "INSERT INTO handle (id, service) VALUES ('+15550001', 'SMS')",
                    "INSERT INTO chat (guid, chat_identifier, service_name) VALUES ('SMS;-;+15550001', '+15550001', 'SMS')",
                    "INSERT INTO chat_handle_join VALUES (1, 1)",
                    "INSERT INTO message (guid, text, handle_id, service, date, is_from_me, is_read, error) VALUES ('A', 'Lunch?', 1, 'SMS', " + (Unix(Noon) - 978307200) + ", 0, 1, 0)",
                    "INSERT INTO message (guid, text, handle_id, service, date, is_from_me, is_read, error) VALUES ('B', 'Yes', 1, 'SMS', " + (Unix(Noon.AddMinutes(5)) - 978307200) + ", 1, 0, 0)",
                    "INSERT INTO chat_message_join VALUES (1, 1)",
                    "INSERT INTO chat_message_join VALUES (1, 2)");
                File.Move(sms, Path.Combine(folder, SmsFile));
                manifest.AddFile("HomeDomain", Path.Combine(folder, SmsFile), "Library/SMS/sms.db");

                Assert.True(info.ParseBackupInfo());
                Assert.Equal("Ann's iPhone", info.Name);
                Assert.Equal(Noon, info.CreationTime.ToUniversalTime());
                Assert.False(info.IsEncryption);
                Assert.Equal(new[] { AddressBookFile, CallHistoryFile, SmsFile }, info.BackupFileRecordList.Select(r => r.key));

                IMobileDevice device = info.Device;
                Assert.True(device.Connect());
                IDeviceInfo details = device.DeviceInfo;
                Assert.Equal("7.1.2", details.OSVersion);
                Assert.Equal(new Version(7, 1), details.OSVersionCode);
                Assert.Equal("C39ABC", details.SerialNumber);
                Assert.Equal("013977000123456", details.IMEI);
                Assert.Equal("Apple", details.Manufacturer);
                Assert.Equal(PlatformKind.iOS, details.OSPlatform);

                ICallItemList callLog = device.CallManager.CallLog;
                callLog.Load(null, null).WaitDone();
                Assert.Equal(2, callLog.Count);
                Assert.Equal("5550002", callLog[0].Number);
                Assert.Equal(CallType.InMissed, callLog[0].CallType);
                Assert.Equal(Noon.AddHours(1), callLog[0].Time.ToUniversalTime());
                Assert.Equal(CallType.OutAccept, callLog[1].CallType);

                ISmsManager messages = device.SmsManager;
                messages.Threads.Load(null, null).WaitDone();
                ISmsThread thread = messages.Threads[0];
                Assert.Equal(1, messages.Threads.Count);
                Assert.Equal(new[] { "+15550001" }, thread.Numbers);
                Assert.Equal("Yes", thread.Snippet);
                Assert.Equal(2, messages.SMSCount);
                Assert.Equal(new[] { "Lunch?", "Yes" }, thread.Items.Cast<ISmsItem>().Select(m => m.Body));
                Assert.Equal(SmsSendState.InBox, thread.Items[0].SendState);
                Assert.Equal(SmsSendState.Sent, thread.Items[1].SendState);
                Assert.Equal(Noon, thread.Items[0].Time.ToUniversalTime());

                info.Delete();
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
