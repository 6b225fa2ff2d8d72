using System.IO;
using System.Linq;
using DataCollector;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    public class LogCollectorTests
    {
        class DataFolder : BaseConfig
        {
            DataFolder() : base(string.Empty) { }

            public static string PointAt(string path)
            {
                string old = myAppDataPath;
                myAppDataPath = path;
                return old;
            }
        }

        [Fact]
        public void TheUploadTaskZipsTheCollectorsLogsWithoutEarlierUploads()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(root, "Logs"));
            string old = DataFolder.PointAt(root);
            try
            {
                var collector = new LogCollector(Path.Combine(root, "Logs", "connect.log"));
                collector.SetStepBegin("Connect");
                collector.SetStepInfo("Connect", 2, "no daemon");
                File.WriteAllText(Path.Combine(root, "settings.ini"), "[Logger]");
                File.WriteAllText(Path.Combine(root, "earlier.zip"), "an earlier upload");

                var task = new UploadLogFileTask();
                Assert.True(task.Start());
                Assert.True(task.WaitDone(10000));
                Assert.Equal(TaskCompletedStatus.Success, task.CompletedStatus);

                string zip = Assert.Single(Directory.GetFiles(root, "*.zip"));
                using (var archive = new ZipFile(zip))
                {
                    var names = archive.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
                    Assert.Equal(new[] { "connect.log", "settings.ini" }, names);
                    string log = new StreamReader(archive.GetInputStream(archive.GetEntry("connect.log"))).ReadToEnd();
                    string[] lines = log.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal(2, lines.Length);
                    Assert.Contains("Connect", lines[1]);
                    Assert.Contains("no daemon", lines[1]);
                }
            }
            finally
            {
                DataFolder.PointAt(old);
                Directory.Delete(root, true);
            }
        }
    }
}
