using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    /// <summary>
    /// ZALRELIN.Conversion: the encode parameters and the conversion task's own rules. ConvertSettings stops at its
    /// hidden strings and a conversion at the multimedia engine's stand-in, so the task is given
    /// its settings here.
    /// </summary>
    public class ConversionTests
    {
        class Settings : IConvertSettings
        {
            public IEncodeParams EncodeParams { get; set; }
            public string OutputLocation { get; set; }
            public bool OpenFolderOnComplete { get; set; }
            public bool DeleteOriginalFile { get; set; }
            public bool AddToITunes { get; set; }
            public bool Merge { get; set; }
            public string MergedFilename { get; set; }
        }

        static EPEncodeParams Build(int width, int height, ZALRELIN.Device.MediaType type)
        {
            // The program makes its configuration at its start; the defaults come from it.
            if (BaseConfig.Instance == null)
                new BaseConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            return EPEncodeParams.Build(new Size(width, height), type, App.Embedded.PlatformKind.iOS);
        }

        [Fact]
        public void TheEncodeParamsAreSavedAndReadBack()
        {
            EPEncodeParams built = Build(480, 640, ZALRELIN.Device.MediaType.Video);
            built.TVNorm = (EPTVNorm)1;
            built.VideoVBR = true;
            built.FormatName = "MPEG-4";
            var doc = new XmlDocument();
            var node = (XmlElement)doc.AppendChild(doc.CreateElement("EncodeParams"));
            built.SaveToXml(node);

            EPEncodeParams read = EPEncodeParams.FromXml(node);

            // A portrait size comes out landscape.
            Assert.Equal(640, read.VideoWidth);
            Assert.Equal(480, read.VideoHeight);
            Assert.Equal("MP4 ", Syromex.Multimedia.MediaUtils.StringFromFourCC(read.FileFourCC));
            foreach (var property in typeof(IEncodeParams).GetProperties())
                Assert.Equal(property.GetValue(built), property.GetValue(read));
            Assert.Equal("MPEG-4", read.FormatName);
        }

        [Fact]
        public void TheOutputNameCarriesTheSizeAndTheFormatsExtension()
        {
            string output = Path.Combine(Path.GetTempPath(), "converted");
            EPEncodeParams video = Build(640, 480, ZALRELIN.Device.MediaType.Video);
            video.FormatExt = "mp4";
            EPEncodeParams audio = EPEncodeParams.BuildAudioEncodeParams(App.Embedded.PlatformKind.iOS);
            audio.FormatExt = ".m4a";

            Assert.Equal(Path.Combine(output, "clip_(640*480).mp4"),
                new ConversionTaskItem("/music/clip.avi", new Settings { EncodeParams = video, OutputLocation = output }).OutputFileName);
            Assert.Equal(Path.Combine(output, "clip.m4a"),
                new ConversionTaskItem("/music/clip.avi", new Settings { EncodeParams = audio, OutputLocation = output }).OutputFileName);
            Assert.Throws<System.ArgumentException>(() =>
                new ConversionTaskItem("/music/clip.avi", new Settings { EncodeParams = audio, OutputLocation = output, Merge = true }));
        }

        [Fact]
        public void UnusableEncodeParamsFailTheTaskBeforeAConverterIsMade()
        {
            // An image target leaves every code zero: no container, no encoder.
            var settings = new Settings { EncodeParams = Build(640, 480, ZALRELIN.Device.MediaType.Image), OutputLocation = Path.GetTempPath() };
            SyncCompletedEventArgs done = null;
            var steps = new System.Collections.Generic.List<string>();
            var task = new ConversionTaskItem("/music/clip.avi", settings);
            task.Completed += (sender, e) => done = e;
            task.StepChanged += (sender, e) => steps.Add(e.Name);

            Assert.True(task.Start(true));
            Assert.Equal(TaskCompletedStatus.Failure, done.Status);
            // It ends at its first step, before a converter is made.
            Assert.Single(steps);
        }
    }
}
