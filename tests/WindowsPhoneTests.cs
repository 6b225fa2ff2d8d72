using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ContactSync;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;

namespace MobileTrans.Tests
{
    /// <summary>
    /// ContactSync: the Windows Phone backup readers on records and backups made here, OneDrive's refusal, and a
    /// phone folder's new video.
    /// </summary>
    public class WindowsPhoneTests : IDisposable
    {
        private const string CallLogs = "通话记录(已拨/已接/未接/拒听)";
        private const string RecentCalls = "最近通话(已拨/已接/未接)";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "wp-" + Guid.NewGuid().ToString("N"));

        public WindowsPhoneTests()
        {
            // The signed-in phone downloads into the settings' cache folder.
            if (ZALRELIN.Configuration.BaseConfig.Instance == null)
            {
                new ZALRELIN.Configuration.BaseConfig(Path.Combine(folder, "config.ini"));
            }
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private static byte[] Item(byte id, byte[] data)
        {
            return BitConverter.GetBytes((short)data.Length).Concat(new[] { id }).Concat(data).ToArray();
        }

        /// <summary>A record: the 13-byte header, whose length counts 7 plus the items, then the items.</summary>
        private static byte[] Record(params byte[][] items)
        {
            int length = 7 + items.Sum(i => i.Length);
            var header = new List<byte>();
            header.AddRange(BitConverter.GetBytes((short)0));
            header.AddRange(BitConverter.GetBytes(length));
            header.Add(1);
            header.AddRange(BitConverter.GetBytes((short)1));
            header.AddRange(BitConverter.GetBytes(0));
            return header.Concat(items.SelectMany(i => i)).ToArray();
        }

        /// <summary>A data file: 37 bytes of header text, version, flag, a big-endian field count and a byte, the section field, the records.</summary>
        private static byte[] DataFile(string section, params byte[][] records)
        {
            var data = new List<byte>(Encoding.UTF8.GetBytes("Windows Phone backup data".PadRight(37)));
            data.AddRange(new byte[] { (byte)'1', 0, 0, 1, 0 });
            byte[] text = Encoding.UTF8.GetBytes(section);
            data.AddRange(BitConverter.GetBytes((short)(text.Length + 1)));
            data.AddRange(text);
            data.Add(0);
            data.AddRange(records.SelectMany(r => r));
            return data.ToArray();
        }

        private string Backup(Dictionary<string, byte[]> dataFiles)
        {
            var index = new StringBuilder("<Backup><Protocol>1</Protocol><categoryStatistics><items>");
            var entries = new Dictionary<string, byte[]>();
            int uid = 3;
            foreach (var file in dataFiles)
            {
                index.AppendFormat("<item UID=\"{0}\" DataCount=\"1\">{1}</item>", uid, file.Key);
                entries["res/" + uid + ".dat"] = file.Value;
                uid++;
            }
            index.Append("</items></categoryStatistics></Backup>");
            entries["ii_en.dat"] = Encoding.UTF8.GetBytes(index.ToString());
            string path = Path.Combine(folder, "backup.zip");
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                foreach (var entry in entries)
                {
                    zip.PutNextEntry(new ZipEntry(entry.Key));
                    zip.Write(entry.Value, 0, entry.Value.Length);
                }
            }
            return path;
        }

        [Fact]
        public void TheBackupReaderReadsBothCallLogFilesAndDropsCallsWithoutANumber()
        {
            long ms = 1500000000000;
            byte[] log = DataFile("Call_log_incoming",
                Record(Item(0x02, new byte[] { 0x01 }), Item(0x03, BitConverter.GetBytes(42)), Item(0x04, BitConverter.GetBytes(ms)),
                    Item(0x0c, Encoding.UTF8.GetBytes("10086\0")), Item(0x9f, Encoding.UTF8.GetBytes("Ann"))),
                Record(Item(0x03, BitConverter.GetBytes(5)), Item(0x1f, Encoding.UTF8.GetBytes("Nobody"))));
            byte[] recent = DataFile("Recent",
                Record(Item(0x04, new byte[] { 0x00 }), Item(0x02, BitConverter.GetBytes(9)), Item(0x05, Encoding.UTF8.GetBytes("555")),
                    Item(0x0a, Encoding.ASCII.GetBytes("Bo"))));
            var reader = new BackupFileManager(new MtpDevice(), Backup(new Dictionary<string, byte[]> { { CallLogs, log }, { RecentCalls, recent } }));

            CalllogRecord[] calls = reader.ReadRecords<CalllogRecord>();

            Assert.Equal(new[] { "10086", "555" }, calls.Select(c => c.Number));
            Assert.Equal(CallType.InMissed, calls[0].CallType);
            Assert.Equal(42, calls[0].Duration);
            Assert.Equal("Ann", calls[0].ContactName);
            Assert.Equal(new DateTime(1970, 1, 1).AddMilliseconds(ms).ToLocalTime(), calls[0].Time);
            Assert.Equal(CallType.OutMissed, calls[1].CallType);
            Assert.Equal(9, calls[1].Duration);
            Assert.Equal("Bo", calls[1].ContactName);
            reader.CloseArchive();
            Assert.Empty(reader.ReadRecords<CalllogRecord>());
        }

        [Fact]
        public void ADataFileWithAMalformedHeaderFieldIsRejected()
        {
            byte[] log = DataFile("Call_log_incoming", Record(Item(0x0c, Encoding.UTF8.GetBytes("10086"))));
            log[42] = 0x7f; // the section field claims more bytes than the file holds
            var reader = new BackupFileManager(new MtpDevice(), Backup(new Dictionary<string, byte[]> { { CallLogs, log } }));

            Assert.Throws<InvalidDataException>(() => reader.ReadRecords<CalllogRecord>());
        }

        [Fact]
        public void TheVCardReaderDecodesTheContactBlockAndStopsAtTheHiddenAccountName()
        {
            byte[] utf16 = new byte[] { 0x01 }.Concat(Encoding.BigEndianUnicode.GetBytes("Zoë")).ToArray();
            byte[] fields = Item(0xA0, utf16)
                .Concat(Item(0x01, Encoding.ASCII.GetBytes("zoe@example.org")))
                .Concat(Item(0xC5, new byte[] { 0x00 }.Concat(Encoding.UTF8.GetBytes("北京")).ToArray()))
                .Concat(Item(0xA1, new byte[] { 0x00 }.Concat(Encoding.UTF8.GetBytes("Acme")).ToArray()))
                .Concat(Item(0x37, Encoding.ASCII.GetBytes("CTO"))).ToArray();
            // Three blocks before the contact block, which is the fourth and of type 0x0A.
            byte[] record = Record(Item(0x01, new byte[] { 1 }), Item(0x02, new byte[] { 2 }), Item(0x0A, new byte[] { 3 }), Item(0x0A, fields));
            var reader = new VCardContactReader<ContactStore>("contacts");

            Assert.Throws<NotSupportedException>(() => reader.ParseRecord(record, 0));

            ContactRecord contact = reader.Record.Contact;
            Assert.Equal("Zoë", contact.GivenName);
            Assert.Equal("zoe@example.org", contact.Emails.Single().Value);
            Assert.Equal("北京", contact.Addresses.Single().City);
            Assert.Equal("Acme", contact.Organizations.Single().Company);
            Assert.Equal("CTO", contact.Organizations.Single().Title);
            Assert.Null(contact.AccountName);
        }

        [Fact]
        public void TheSmsParserReadsFlagsFromTheFirstItemAndUcs2Content()
        {
            long ms = 1400000000000;
            byte[] flags = new byte[30];
            flags[1] = 0x60;  // a sent message, whose result is at +11
            flags[8] = 127;   // failed
            BitConverter.GetBytes(ms).CopyTo(flags, 13);
            flags[29] = 0x02; // UCS-2 content
            byte[] record = Record(Item(0x01, flags), Item(0x04, Encoding.BigEndianUnicode.GetBytes("你好")), Item(0x11, BitConverter.GetBytes(77L)));
            var parser = new SmsMessageParser<MessageState>("sms");

            // A message is finished by trimming its numbers; the failure text of a message without
            // one comes from the hidden string table.
            Assert.Throws<NotSupportedException>(() => parser.ParseRecord(record, 0));

            Assert.Equal("你好", parser.Record.MessageItem.Content);
            Assert.Equal(77L, parser.Record.SessionId);
            Assert.Equal(SmsSendState.Fail, parser.Record.MessageItem.SendState);
            Assert.Equal(new DateTime(1970, 1, 1).AddMilliseconds(ms).ToLocalTime(), parser.Record.MessageItem.Time);
        }

        [Fact]
        public void AVideoAddedToAPhoneFolderIsAVideo()
        {
            var videos = new VideoFolder(null, "/Videos", default(MediaFolderCategory)).Videos;

            var video = (VideoItem)videos.Add("clip.mp4");

            Assert.Equal(MediaType.Video, video.MediaType);
        }

        [Fact]
        public void OneDriveRefusesTheSignInSoTheSignedInPhoneHasNoContactsAndItsMessagesFail()
        {
            // As WinphoneManager.CreatDeviceByToken makes it; the manager itself stops at its
            // hidden client id when first used.
            var phone = new MtpDevice();
            ((IOneDriveToken)phone).Token = "access-token";
            phone.initDevice();
            IMobileDevice device = phone;

            var contacts = (AsyncTask)device.ContactManager.Load(null, null);
            Assert.False(contacts.WaitDone(10000));
            Assert.True(contacts.IsCompleted);
            Assert.Empty(device.ContactManager.Contacts);

            var threads = (AsyncTask)device.SmsManager.Threads.Load(null, null);
            Assert.False(threads.WaitDone(10000));
            Assert.True(threads.IsCompleted);
            Assert.IsType<UnauthorizedAccessException>(threads.Error);
        }
    }
}
