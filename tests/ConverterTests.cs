using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The media-converter server (Syromex.Multimedia.Converter) as its own program: it serves unless told to register or unregister.
    /// </summary>
    public class ConverterTests
    {
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Syromex.Converter.exe");

        static Process StartConverter(string arguments, string display)
        {
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            if (display != null)
                info.EnvironmentVariables["DISPLAY"] = display;
            return Process.Start(info);
        }

        [Fact]
        public void WithRegServerTheServerEndsAtOnce()
        {
            using (Process converter = StartConverter("-RegServer", null))
            {
                Assert.True(converter.WaitForExit(60000));
                Assert.Equal(0, converter.ExitCode);
                Assert.Equal("", converter.StandardError.ReadToEnd());
            }
        }

        [Fact]
        public void WithEmbeddingItServesInItsMessageLoopUntilStopped()
        {
            // The message loop needs a display: a virtual one.
            var xinfo = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process xvfb = Process.Start(xinfo))
            {
                try
                {
                    string display = ":" + xvfb.StandardOutput.ReadLine();
                    using (Process converter = StartConverter("-Embedding", display))
                    {
                        bool ended = converter.WaitForExit(5000);
                        string error = ended ? converter.StandardError.ReadToEnd() : "";
                        Assert.False(ended, "the server ended: " + error);
                        converter.Kill();
                        Assert.True(converter.WaitForExit(30000));
                    }
                }
                finally
                {
                    xvfb.Kill();
                    xvfb.WaitForExit();
                }
            }
        }
    }
}
