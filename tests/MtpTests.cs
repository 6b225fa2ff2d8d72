using System.Diagnostics;
using Xunit;
using ZALRELIN.Device.MtpPlatform;

namespace MobileTrans.Tests
{
    public class MtpTests
    {
        /// <summary>
        /// Opening a device lists the raw MTP devices through libmtp; with no phone attached the
        /// listing stays empty for all its rounds (at least five, half a second apart, whatever the
        /// try count), and no device comes back.
        /// </summary>
        [Fact]
        public void OpeningADeviceListsThroughLibmtpAndFindsNoPhone()
        {
            Stopwatch watch = Stopwatch.StartNew();

            MtpDevice device = MtpDeviceManager.GetMtpDeviceByID("4661:26720:3", 1);

            Assert.Null(device);
            Assert.True(watch.ElapsedMilliseconds >= 1900, "listed for " + watch.ElapsedMilliseconds + " ms");
        }
    }
}
