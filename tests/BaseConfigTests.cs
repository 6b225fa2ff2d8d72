using System.IO;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace MobileTrans.Tests
{
    public class BaseConfigTests
    {
        [Fact]
        public void SettingsWrittenThroughBaseConfigAreReadBackFromTheIniFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini");
            var config = new BaseConfig(file);
            config.Logger.Level = LogLevel.Error | LogLevel.Info;
            config.Converter.Quality = VideoQuality.HighQuality;
            config.System.DefaultLanguage = "fr-FR";

            var reread = new IniConfig(file);
            Assert.Equal((int)(LogLevel.Error | LogLevel.Info), reread.ReadInt("Logger", "Level", 0));
            Assert.Equal(VideoQuality.HighQuality, new BaseConfig(file).Converter.Quality);
            Assert.Equal("fr-FR", reread.ReadValue("System", "DefaultLanguage", null));

            reread.DeleteKey("System", "DefaultLanguage");
            Assert.Equal("en-US", new BaseConfig(file).System.DefaultLanguage);
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
