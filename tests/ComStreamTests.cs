using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Syromex.COM;
using ZALRELIN.Device;
using ZALRELIN.Device.COMStream;
using Xunit;

namespace MobileTrans.Tests
{
    public class ComStreamTests
    {
        [Fact]
        public void AManagedStreamIsWrittenAndReadBackAsACOMStream()
        {
            var backing = new MemoryStream();
            IntPtr count = Marshal.AllocHGlobal(8);
            try
            {
                using (var storage = new ComStreamStorage(backing, "out.mp4", false))
                {
                    byte[] data = Encoding.ASCII.GetBytes("hello world");
                    storage.Create(0).Write(data, data.Length, count);
                    Assert.Equal(11, Marshal.ReadInt32(count));
                }

                IStream input = new ComStreamSource(backing, "out.mp4").OpenRead(0);
                input.Seek(6, 0, count);
                Assert.Equal(6, Marshal.ReadInt64(count));
                var buffer = new byte[16];
                input.Read(buffer, buffer.Length, count);
                Assert.Equal("world", Encoding.ASCII.GetString(buffer, 0, Marshal.ReadInt32(count)));
            }
            finally
            {
                Marshal.FreeHGlobal(count);
            }
        }

        [Fact]
        public void AnAsyncCopyOfACOMStreamCallsItsCompletionHandlerWithItsState()
        {
            IStream input = new ComStreamSource(new MemoryStream(Encoding.ASCII.GetBytes("hello")), "in.txt").OpenRead(0);
            var output = new MemoryStream();
            object state = null;
            AsyncTask task = input.CopyToAsync(output, (s, e) => state = e.UserState, "mine");
            Assert.True(task.Run());
            Assert.Equal("hello", Encoding.ASCII.GetString(output.ToArray()));
            Assert.Equal("mine", state);
        }
    }
}
