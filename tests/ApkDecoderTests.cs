using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Common.Apk.res;
using ZALRELIN.Device.Android.Common.Apk.res.data;

namespace MobileTrans.Tests
{
    public class ApkDecoderTests
    {
        const int RefType = 0x01, StringType = 0x03, IntType = 0x10;
        const int Label = 0x7F010000, Icon = 0x7F020000;
        static readonly byte[] MdpiIcon = { 1, 2, 3 }, HdpiIcon = { 4, 5, 6, 7 };

        [Fact]
        public void DecodePackageReadsPackageNameAndVersionFromTheBinaryManifest()
        {
            using (var apk = Apk(false))
            using (var decoder = new ApkDecoder(apk))
            {
                Assert.True(decoder.DecodePackage());
                Assert.Equal("com.example.app", decoder.PackageName);
                Assert.Equal(12, decoder.VersionCode);
                Assert.Equal("1.2", decoder.VersionName);
            }
        }

        [Fact]
        public void DecodeResolvesLabelPerLocaleAndPrefersTheHdpiIcon()
        {
            using (var apk = Apk(true))
            using (var decoder = new ApkDecoder(apk))
            {
                Assert.True(decoder.Decode());
                Assert.Equal("com.example.app", decoder.PackageName);
                Assert.Equal("Example", decoder.GetAppName(string.Empty, string.Empty));
                Assert.Equal("Exemplé", decoder.GetAppName("fr", null));
                Assert.Equal(HdpiIcon, decoder.DefaultAppIcon);
            }
        }

        [Fact]
        public void ATypeMissingFromThePackageIsReportedAsNoSuchType()
        {
            var package = new ResPackage(null, 0x7F, "com.example.app");
            Assert.Throws<UndefinedResObject>(() => package.getType("string"));
        }

        static MemoryStream Apk(bool withResources)
        {
            var apk = new MemoryStream();
            using (var zip = new ZipOutputStream(apk) { IsStreamOwner = false })
            {
                Entry(zip, "AndroidManifest.xml", Manifest());
                if (withResources)
                {
                    Entry(zip, "resources.arsc", Resources());
                    Entry(zip, "res/drawable-mdpi/icon.png", MdpiIcon);
                    Entry(zip, "res/drawable-hdpi/icon.png", HdpiIcon);
                }
            }
            apk.Position = 0;
            return apk;
        }

        static void Entry(ZipOutputStream zip, string name, byte[] data)
        {
            zip.PutNextEntry(new ZipEntry(name));
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }

        // Android binary XML: <manifest xmlns:android=... package android:versionCode android:versionName>
        // <application android:label="@string/app_name" android:icon="@drawable/icon"/></manifest>
        static byte[] Manifest()
        {
            var pool = StringPool(false, "android", "http://schemas.android.com/apk/res/android", "manifest", "package",
                "versionCode", "versionName", "com.example.app", "1.2", "application", "label", "icon");
            var body = Concat(pool,
                Node(0x0100, 0, 1),
                Element(2, new[] { 1, 4, -1, IntType, 12 }, new[] { 1, 5, 7, StringType, 7 }, new[] { -1, 3, 6, StringType, 6 }),
                Element(8, new[] { 1, 9, -1, RefType, Label }, new[] { 1, 10, -1, RefType, Icon }),
                Node(0x0103, -1, 8), Node(0x0103, -1, 2), Node(0x0101, 0, 1));
            return Chunk(0x0003, new byte[0], body);
        }

        static byte[] Element(int name, params int[][] attributes)
        {
            var ext = new List<int> { -1, name, 20 | (20 << 16), attributes.Length, 0 };
            foreach (var a in attributes)
                ext.AddRange(new[] { a[0], a[1], a[2], 8 | (a[3] << 24), a[4] });
            return Node(0x0102, ext.ToArray());
        }

        static byte[] Node(int type, params int[] ext)
        {
            return Chunk(type, Ints(1, -1), Ints(ext));
        }

        // resources.arsc: package 0x7F, string/app_name (default "Example", fr "Exemplé"),
        // drawable/icon (mdpi and hdpi files).
        static byte[] Resources()
        {
            var values = StringPool(true, "Example", "Exemplé", "res/drawable-mdpi/icon.png", "res/drawable-hdpi/icon.png");
            var name = new byte[256];
            Encoding.Unicode.GetBytes("com.example.app").CopyTo(name, 0);
            var types = StringPool(false, "string", "drawable");
            var keys = StringPool(false, "app_name", "icon");
            var packageHeader = Concat(Ints(0x7F), name, Ints(284, 0, 284 + types.Length, 0));
            var package = Chunk(0x0200, packageHeader, Concat(types, keys,
                Type(1, Config(0, 0), 0), Type(1, Config((byte)'f' | ((byte)'r' << 8), 0), 1),
                Type(2, Config(0, 160), 2), Type(2, Config(0, 240), 3)));
            return Chunk(0x0002, Ints(1), Concat(values, package));
        }

        // One type chunk whose entry 0 (key: the type's one name) holds a string of the value pool.
        static byte[] Type(int id, byte[] config, int valueString)
        {
            var header = Concat(Ints(id, 1, 20 + config.Length + 4), config);
            return Chunk(0x0201, header, Ints(0, 8, id - 1, 8 | (StringType << 24), valueString));
        }

        static byte[] Config(int language, int density)
        {
            var config = new byte[64];
            Ints(64, 0, language, density << 16).CopyTo(config, 0);
            return config;
        }

        static byte[] StringPool(bool utf8, params string[] strings)
        {
            var data = new MemoryStream();
            var offsets = new List<int>();
            foreach (var s in strings)
            {
                offsets.Add((int)data.Length);
                var text = (utf8 ? Encoding.UTF8 : Encoding.Unicode).GetBytes(s);
                var bytes = utf8 ? Concat(new[] { (byte)s.Length, (byte)text.Length }, text, new byte[1])
                    : Concat(BitConverter.GetBytes((ushort)s.Length), text, new byte[2]);
                data.Write(bytes, 0, bytes.Length);
            }
            while (data.Length % 4 != 0)
                data.WriteByte(0);
            var header = Ints(strings.Length, 0, utf8 ? 0x100 : 0, 28 + 4 * strings.Length, 0);
            return Chunk(0x0001, header, Concat(Ints(offsets.ToArray()), data.ToArray()));
        }

        static byte[] Chunk(int type, byte[] header, byte[] body)
        {
            int headerSize = 8 + header.Length;
            return Concat(BitConverter.GetBytes((ushort)type), BitConverter.GetBytes((ushort)headerSize),
                BitConverter.GetBytes(headerSize + body.Length), header, body);
        }

        static byte[] Ints(params int[] values)
        {
            var bytes = new List<byte>();
            foreach (var v in values)
                bytes.AddRange(BitConverter.GetBytes(v));
            return bytes.ToArray();
        }

        static byte[] Concat(params byte[][] parts)
        {
            var all = new List<byte>();
            foreach (var p in parts)
                all.AddRange(p);
            return all.ToArray();
        }
    }
}
