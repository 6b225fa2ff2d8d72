using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Archive;

namespace MobileTrans.Tests
{
    public class BlackBerryBackupTests
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// An IPD database file: the header, the database names, then records of fields, as the
        /// desktop software writes it.
        /// </summary>
        internal class Ipd
        {
            private readonly List<string> names = new List<string>();
            private readonly MemoryStream records = new MemoryStream();

            public Ipd(params string[] databases)
            {
                names.AddRange(databases);
            }

            public void Record(string database, params byte[][] fields)
            {
                byte[] body = fields.SelectMany(f => f).ToArray();
                var w = new BinaryWriter(records);
                w.Write((short)names.IndexOf(database));
                w.Write(7 + body.Length);
                w.Write((byte)0);
                w.Write((short)1);
                w.Write(0x1234);
                w.Write(body);
            }

            public byte[] ToArray()
            {
                var ms = new MemoryStream();
                var w = new BinaryWriter(ms);
                w.Write(Encoding.ASCII.GetBytes("Inter@ctive Pager Backup/Restore File\n"));
                w.Write((byte)2);
                w.Write((byte)(names.Count >> 8));
                w.Write((byte)names.Count);
                w.Write((byte)0);
                foreach (string name in names)
                {
                    w.Write((short)(name.Length + 1));
                    w.Write(Encoding.ASCII.GetBytes(name + "\0"));
                }
                w.Write(records.ToArray());
                return ms.ToArray();
            }
        }

        internal static byte[] Field(byte type, byte[] data)
        {
            return BitConverter.GetBytes((short)data.Length).Concat(new[] { type }).Concat(data).ToArray();
        }

        internal static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        internal static long Ms(DateTime utc)
        {
            return (long)(utc - Epoch).TotalMilliseconds;
        }

        /// <summary>
        /// The fields of a text message: the header field (sent flag, time, encoding), the numbers,
        /// the body and the conversation.
        /// </summary>
        internal static byte[][] Sms(bool sent, DateTime time, bool unicode, string body, long session, params string[] numbers)
        {
            var header = new byte[32];
            header[0] = (byte)(sent ? 1 : 0);
            BitConverter.GetBytes(Ms(time)).CopyTo(header, 13);
            header[29] = (byte)(unicode ? 2 : 0);
            var fields = new List<byte[]> { Field(1, header) };
            foreach (string number in numbers)
            {
                fields.Add(Field(2, new byte[] { 1, 0, 0, 0 }.Concat(Text(number)).ToArray()));
            }
            fields.Add(Field(4, unicode ? Encoding.BigEndianUnicode.GetBytes(body) : Encoding.UTF8.GetBytes(body)));
            fields.Add(Field(17, BitConverter.GetBytes(session)));
            return fields.ToArray();
        }

        /// <summary>
        /// A Mac desktop backup: its information file, then all databases in one IPD file.
        /// </summary>
        internal static BackupFileInfo WriteBackup(string root, Ipd ipd)
        {
            Directory.CreateDirectory(root);
            string bbb = Path.Combine(root, "BlackBerry Bold (2A0B0C0D) (2012-04-02) - Full.bbb");
            using (var zip = new ZipOutputStream(File.Create(bbb)))
            {
                zip.PutNextEntry(new ZipEntry("BlackBerry_Backup.xml"));
                byte[] info = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?><BlackBerry_Backup><Date>2012-04-02</Date></BlackBerry_Backup>");
                zip.Write(info, 0, info.Length);
                zip.PutNextEntry(new ZipEntry("Databases/Databases.ipd"));
                byte[] data = ipd.ToArray();
                zip.Write(data, 0, data.Length);
            }
            return new BackupFileInfo(bbb);
        }

        private static IAsyncTaskCompletedEventArgs Load(IMobileReadSync list)
        {
            return list.Load(null, null).WaitResult(10000);
        }

        [Fact]
        public void AClassicBackupOpensAsADeviceWithItsCallLogMessagesAndContacts()
        {
            DateTime called = new DateTime(2012, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            DateTime missed = new DateTime(2012, 3, 5, 8, 0, 0, DateTimeKind.Utc);
            DateTime texted = new DateTime(2012, 4, 1, 12, 0, 0, DateTimeKind.Utc);

            var ipd = new Ipd("Phone Call Logs", "Phone History", "SMS Messages", "Address Book - All");
            ipd.Record("Phone Call Logs",
                Field(0x03, BitConverter.GetBytes(95)),
                Field(0x04, BitConverter.GetBytes(Ms(called))),
                Field(0x0c, Text("+15550001111")),
                Field(0x1f, Encoding.UTF8.GetBytes("Ada")));
            ipd.Record("SMS Messages", Sms(true, texted, false, "Meet at noon", 7, "+15550002222"));
            ipd.Record("Phone History",
                Field(0x02, BitConverter.GetBytes(0)),
                Field(0x03, BitConverter.GetBytes(Ms(missed))),
                Field(0x04, new byte[] { 1 }),
                Field(0x05, Text("+15550003333")));
            ipd.Record("SMS Messages", Sms(false, texted.AddMinutes(5), true, "Grüße zurück", 7, "+15550002222"));
            ipd.Record("SMS Messages", Sms(true, texted.AddDays(1), false, "Hello both", 9, "+15550004444", "+15550005555"));
            ipd.Record("Address Book - All",
                Field(1, new byte[] { 0 }), Field(2, new byte[] { 0 }), Field(3, new byte[] { 0 }),
                Field(10, Field(32, Encoding.UTF8.GetBytes("Grace")).Concat(Field(1, Encoding.UTF8.GetBytes("grace@example.org"))).ToArray()));

            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var backup = WriteBackup(root, ipd);
                string bbb = backup.FilePath;
                IMobileDevice device = backup.Device;

                // Call log: the classic log and the phone history, read for their own fields.
                ICallItemList calls = device.CallManager.CallLog;
                Assert.Equal(TaskCompletedStatus.Success, Load(calls).Status);
                Assert.Equal(2, calls.Count);
                ICallItem first = calls[0];
                Assert.Equal("+15550001111", first.Number);
                Assert.Equal("Ada", first.ContactName);
                Assert.Equal(TimeSpan.FromSeconds(95), first.Duration);
                Assert.Equal(called, first.Time.ToUniversalTime());
                ICallItem second = calls[1];
                Assert.Equal("+15550003333", second.Number);
                Assert.Equal(CallType.InMissed, second.CallType);
                Assert.Equal(missed, second.Time.ToUniversalTime());

                // Messages: one thread for each conversation, a message to two numbers once for each.
                ISmsThreadList threads = device.SmsManager.Threads;
                Assert.Equal(TaskCompletedStatus.Success, Load(threads).Status);
                Assert.Equal(2, threads.Count);
                Assert.Equal(4, device.SmsManager.SMSCount);
                ISmsThread talk = threads.Find(new[] { "+15550002222" });
                Assert.NotNull(talk);
                Assert.Equal(new[] { "Meet at noon", "Grüße zurück" }, Enumerable.Range(0, talk.Items.Count).Select(i => talk.Items[i].Body));
                Assert.Equal(SmsSendState.Sent, talk.Items[0].SendState);
                Assert.Equal(texted, talk.Items[0].Time.ToUniversalTime());
                ISmsThread group = threads.Find(new[] { "+15550004444", "+15550005555" });
                Assert.NotNull(group);
                Assert.NotEqual(talk.Id, group.Id);
                Assert.Same(group, threads.Find(group.Id));

                // Contacts: the card is read as far as its account name, which is in the hidden
                // string table (entry 191); the parser's own error line, entry 303, ends the load.
                IAsyncTaskCompletedEventArgs contacts = Load(device.ContactManager);
                Assert.NotEqual(TaskCompletedStatus.Success, contacts.Status);
                Assert.IsType<NotSupportedException>(contacts.Error);
                Assert.Contains("(entry 303)", contacts.Error.Message);

                // Deleting the backup closes its archive first.
                backup.Delete();
                Assert.False(File.Exists(bbb));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ACallLogBackedUpOnItsOwnIsRead()
        {
            // A backup of the call log alone: its database is the first and only one.
            var ipd = new Ipd("Phone Call Logs");
            ipd.Record("Phone Call Logs", Field(0x03, BitConverter.GetBytes(12)), Field(0x0c, Text("5550100")));
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ICallItemList calls = WriteBackup(root, ipd).Device.CallManager.CallLog;
                Assert.Equal(TaskCompletedStatus.Success, Load(calls).Status);
                Assert.Equal("5550100", Assert.Single(calls).Number);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ACallRecordThatCannotBeReadIsLeftOut()
        {
            // The first phone-history record's time is past the calendar's end.
            var ipd = new Ipd("Phone History");
            ipd.Record("Phone History", Field(0x03, BitConverter.GetBytes(long.MaxValue)), Field(0x05, Text("+15550006666")));
            ipd.Record("Phone History", Field(0x03, BitConverter.GetBytes(Ms(new DateTime(2012, 3, 5, 8, 0, 0, DateTimeKind.Utc)))), Field(0x05, Text("+15550003333")));
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ICallItemList calls = WriteBackup(root, ipd).Device.CallManager.CallLog;
                Assert.Equal(TaskCompletedStatus.Success, Load(calls).Status);
                Assert.Equal("+15550003333", Assert.Single(calls).Number);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
