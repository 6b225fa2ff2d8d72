using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Common;

namespace MobileTrans.Tests
{
    public class ZipHelperTests
    {
        [Fact]
        public void AFolderIsZippedAndAPasswordZipUnzippedWithoutEntriesLeavingTheTarget()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                string source = Path.Combine(root, "logs");
                Directory.CreateDirectory(Path.Combine(source, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
                string zip = Path.Combine(root, "out", "logs.zip");
                ZipHelper.ZipDirectory(source, zip);
                string plain = Path.Combine(root, "plain");
                Assert.True(ZipHelper.UnZipFile(zip, plain, null, null));
                Assert.Equal("beta", File.ReadAllText(Path.Combine(plain, "logs", "sub", "b.txt")));

                string locked = Path.Combine(root, "locked.zip");
                using (var zipStream = new ZipOutputStream(File.Create(locked)))
                {
                    zipStream.Password = "secret";
                    foreach (var name in new[] { "../escape.txt", "inside.txt" })
                    {
                        zipStream.PutNextEntry(new ZipEntry(name));
                        var bytes = System.Text.Encoding.UTF8.GetBytes(name);
                        zipStream.Write(bytes, 0, bytes.Length);
                    }
                }
                string target = Path.Combine(root, "target");
                Assert.True(ZipHelper.UnZipFile(locked, target, "secret", null));
                Assert.Equal("inside.txt", File.ReadAllText(Path.Combine(target, "inside.txt")));
                Assert.False(File.Exists(Path.Combine(root, "escape.txt")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
