using System;
using System.IO;
using Xunit;
using ZALRELIN.Serialization;

namespace MobileTrans.Tests
{
    public class PropertyListTests
    {
        [Fact]
        public void XmlPropertyListIsSavedAndReadBackFromAFileOfUnknownFormat()
        {
            var dict = new NSDictionary();
            dict["Name"] = "iPhone";
            dict["Size"] = 3000000000L;
            dict["Count"] = 42;
            dict["Date"] = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            dict["Data"] = new byte[] { 1, 2, 3 };
            dict["Items"] = new NSArray("a", true, 1.5);
            string file = Path.GetTempFileName();
            try
            {
                new NSPropertyList(dict).ToXml().Save(file);
                NSDictionary read = NSPropertyList.FromFile(file).ContentDict;

                Assert.Equal("iPhone", read["Name"]);
                Assert.Equal(3000000000L, read["Size"]);
                Assert.Equal(42, read["Count"]);
                Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), ((DateTime)read["Date"]).ToUniversalTime());
                Assert.Equal(new byte[] { 1, 2, 3 }, read["Data"]);
                Assert.Equal(new object[] { "a", true, 1.5 }, ((NSArray)read["Items"]).ToArray());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnXmlRealInExponentNotationIsRead()
        {
            byte[] xml = System.Text.Encoding.UTF8.GetBytes("<plist version=\"1.0\"><dict><key>r</key><real>1.5E+3</real></dict></plist>");
            Assert.Equal(1500.0, NSPropertyList.FromData(xml).ContentDict["r"]);
        }

        [Fact]
        public void BinaryPropertyListIsRead()
        {
            // {"a": 1, "b": "hi"} in the binary format: five objects, one-byte offsets and references.
            byte[] data =
            {
                (byte)'b', (byte)'p', (byte)'l', (byte)'i', (byte)'s', (byte)'t', (byte)'0', (byte)'0',
                0xD2, 1, 2, 3, 4,
                0x51, (byte)'a',
                0x51, (byte)'b',
                0x10, 1,
                0x52, (byte)'h', (byte)'i',
                8, 13, 15, 17, 19,
                0, 0, 0, 0, 0, 0, 1, 1,
                0, 0, 0, 0, 0, 0, 0, 5,
                0, 0, 0, 0, 0, 0, 0, 0,
                0, 0, 0, 0, 0, 0, 0, 22,
            };
            NSDictionary read = NSPropertyList.FromData(data).ContentDict;
            Assert.Equal(2, read.Count);
            Assert.Equal(1, read["a"]);
            Assert.Equal("hi", read["b"]);
        }

        [Fact]
        public void AnArrayAndADictionaryAreReadFromAParsedXmlDocument()
        {
            var doc = new System.Xml.XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<plist version=\"1.0\">\n<array>\n<string>a</string>\n<integer>1</integer>\n</array>\n</plist>");
            Assert.Equal(new object[] { "a", 1 }, new NSArray(doc).ToArray());
            var dict = new NSDictionary { { "b", "hi" } };
            Assert.Equal("hi", new NSDictionary(dict.ToXml())["b"]);
        }
    }
}
