using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using App.Embedded;
using Xunit;
using ZALRELIN.Serialization;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace MobileTrans.Tests
{
    /// <summary>
    /// ZALRELIN.Device.Android's adb wrappers against the adb stand-in (stubs/AdbStandIn), whose stand-in phone is a folder, and its
    /// packet classes. Whole IQ and message packets stop at the hidden string table (their element names and
    /// type and id attributes), so the packets are tested through their query and reply content.
    /// </summary>
    [Collection("AdbStandIn")]
    public class AndroidTests : IDisposable
    {
        private const string Serial = "STANDIN-01";
        private readonly string phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public AndroidTests()
        {
            if (BaseConfig.Instance == null)
            {
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            BaseConfig.Instance.Drivers.WriteValue("ADBPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.exe"));
            Directory.CreateDirectory(phone);
            File.WriteAllLines(Path.Combine(phone, "device.prop"), new[] { "ro.serialno=" + Serial, "ro.product.model=Stand-in One", "ro.build.version.release=9" });
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", phone);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ADB_STANDIN_PHONE", null);
            Directory.Delete(phone, true);
        }

        [Fact]
        public void AdbListsThePhoneAndReadsItsStateAndProperties()
        {
            Assert.Equal(new[] { Serial }, AdbHelper.GetDevices(null));
            Assert.Equal(AndroidDeviceStatus.Online, AdbHelper.GetDeviceState(null, Serial));
            string model;
            Assert.True(AdbHelper.GetDeviceModel(null, Serial, out model));
            Assert.Equal("Stand-in One", model);

            // A serial adb does not list is no device, and its commands fail.
            Assert.Equal(AndroidDeviceStatus.NoDevice, AdbHelper.GetDeviceState(null, "OTHER"));
            Assert.False(AdbHelper.GetDeviceProp(null, "OTHER", "ro.product.model", 20000, out model));

            File.WriteAllText(Path.Combine(phone, "state"), "unauthorized");
            Assert.Equal(AndroidDeviceStatus.Unauthorized, AdbHelper.GetDeviceState(null, Serial));
        }

        [Fact]
        public void AFilePushedToThePhoneIsPulledBackUnchanged()
        {
            string local = Path.Combine(phone, "local.bin");
            byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(local, content);

            AsyncTask push = ADBFileHelper.PushFile(Serial, new FileSource(local), "/sdcard/Download/copy.bin", true, null, null);
            Assert.True(push.Run());

            string back = Path.Combine(phone, "back.bin");
            AsyncTask pull = ADBFileHelper.PullFile(Serial, "/sdcard/Download/copy.bin", new FileStorage(back), true, null, null);
            Assert.True(pull.Run());
            Assert.Equal(content, File.ReadAllBytes(back));

            Assert.False(ADBFileHelper.PullFile(Serial, "/sdcard/missing.bin", new FileStorage(back), true, null, null).Run());
        }

        [Fact]
        public void AFailedPortForwardDoesNotConnectTheAgent()
        {
            var info = new USBDeviceBaseInfo("IOService:/AppleUSBHostController/Stand-in@14100000", "Stand-in", "Stand-in", "Stand-in", "One", PlatformKind.Android, string.Empty, string.Empty, false);
            info.PSN = "OTHER";
            var device = new AndroidDevice(new AdbConnections.AdbUsbConnection(info));

            // adb lists no such phone, so its forward fails and no session is made.
            Assert.False(device.SessionMgr.ForwardDefault(null, "localhost"));
            device.SessionMgr.Dispose();
        }

        [Fact]
        public void AQuerySavedIntoItsElementIsReadBackAsAReply()
        {
            XmlDocument document = new XmlDocument();
            XmlElement packet = document.CreateElement("packet");
            XmlElement query = document.CreateElement("query");
            packet.AppendChild(query);
            SmsThreadResponse.SmsThreadNode node = new SmsThreadResponse.SmsThreadNode { id = 7, read = 1, snippet = "hello" };
            new SmsThreadUpdateQuery(MediaAction.update, node).Save(query);

            Assert.Equal("ThreadEvent", query.GetAttribute("ns"));
            Assert.Equal("update", query["action"].InnerText);
            // Fields at their DefaultValue are left out.
            Assert.Null(query["thread"]["msgcount"]);

            SmsThreadResponse reply = (SmsThreadResponse)new IQResponsePacket(packet, typeof(SmsThreadResponse)).Response;
            Assert.Equal(7, reply.items.Single().id);
            Assert.Equal("hello", reply.items.Single().snippet);
            Assert.False(reply.IsPaging);
            Assert.True(reply.IsLastPage);
        }

        public class ScanReply : IQResponse
        {
            public Phase phase;
            public enum Phase { Idle, Done }
        }

        [Fact]
        public void AMemberOfANestedEnumTypeIsReadAndWrittenAsItsText()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<packet><query ns='Scan'><phase>Done</phase></query></packet>");

            var reply = (ScanReply)new IQResponsePacket(document.DocumentElement, typeof(ScanReply)).Response;
            Assert.Equal(ScanReply.Phase.Done, reply.phase);

            XmlElement saved = document.CreateElement("query");
            new SimpleXmlSerializer().Serialize(saved, reply);
            Assert.Equal("<phase>Done</phase>", saved["phase"].OuterXml);
        }

        [Fact]
        public void APagedReplyTellsItsPageAndProgress()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<packet><query ns='ThreadEvent' pageindex='1' pagecount='3' pagesize='2' total='5'>"
                + "<thread id='3'><number>555</number></thread><thread id='4'><msgcount>2</msgcount></thread></query></packet>");

            SmsThreadResponse page = (SmsThreadResponse)new IQResponsePacket(document.DocumentElement, typeof(SmsThreadResponse)).Response;
            Assert.True(page.IsPaging);
            Assert.False(page.IsFirstPage);
            Assert.False(page.IsLastPage);
            Assert.Equal(66, page.ProgressPercentage);
            Assert.Equal(5, page.Total);
            Assert.Equal(new[] { 3, 4 }, page.items.Select(t => t.id));
            Assert.Equal("555", page.items[0].numbers);
            Assert.Equal(2, page.items[1].msgcount);

            document.DocumentElement["query"].SetAttribute("pageindex", "2");
            Assert.True(new IQResponsePacket(document.DocumentElement, typeof(SmsThreadResponse)).Response.IsLastPage);
        }

        /// <summary>A reply as the session hands it to its handler: a response holding the query given.</summary>
        private static IQResponseEventArgs Reply(string query)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<packet>" + query + "</packet>");
            // The reply's type attribute is read through the hidden string table, so the response is made here.
            IQResponseEventArgs reply = new IQResponseEventArgs(IQResponseType.response, null);
            typeof(IQResponseEventArgs).GetField("node", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reply, document.DocumentElement);
            return reply;
        }

        [Fact]
        public void APagedLoadKeepsTheCallsAndEventsOfEveryPage()
        {
            var calls = new App.Sms.CallLogList(null);
            MethodInfo onCallPage = typeof(App.Sms.CallLogList).GetMethod("OnLoadResponsePacketReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            onCallPage.Invoke(calls, new object[] { null, Reply("<query pageindex='0' pagecount='2' pagesize='1' total='2'><calllog id='1'><number>555</number></calllog></query>") });
            onCallPage.Invoke(calls, new object[] { null, Reply("<query pageindex='1' pagecount='2' pagesize='1' total='2'><calllog id='2'><number>556</number></calllog></query>") });
            Assert.Equal(new[] { "555", "556" }, calls.Cast<ICallItem>().Select(c => c.Number));

            var events = new App.Sms.CalendarEventList(null);
            events.OnLoadResponse(null, Reply("<query pageindex='0' pagecount='2' pagesize='1' total='2'><event id='1'><name>a</name></event></query>"));
            events.OnLoadResponse(null, Reply("<query pageindex='1' pagecount='2' pagesize='1' total='2'><event id='2'><name>b</name></event></query>"));
            Assert.Equal(2, events.Count);
        }

        [Fact]
        public void AnEditedFullNameIsWhatAContactSends()
        {
            var contacts = new App.Sms.ContactList(null, null);
            var contact = new App.Sms.Contact(null, new ContactResponse.ContactNode { id = 3, name = "Ann Lee" });
            contacts.ListAdd(contact);
            contact.AcceptChanges();
            contact.BeginEdit();
            contact.FullName = "Ann Smith";
            contact.EndEdit();
            Assert.Equal("Ann Smith", contact.ToNode().name);
        }
    }
}
