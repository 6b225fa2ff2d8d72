using System;
using System.IO;
using App.Embedded;
using Xunit;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device;
using Phone = MobileTrans.Tests.MainControllerTests.Phone;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The licence rules from the program's start with typed commands, behind the registration stand-in, which
    /// always answers unregistered. The trial's five-contact cap, the warning before the last device and the
    /// register sheet after a copy are not reached here (README).
    /// </summary>
    [Collection("Console")]
    public class LicenceJobTests
    {
        [Fact]
        public void AnUnregisteredCopyAsksOnTheTrialSheetFirst()
        {
            using (var backup = new RestoreJobTests.HomeBackup())
            {
                string printed = backup.Restore(new IMobileDevice[] { new Phone("d", PlatformKind.Android) }, "changeSelectRestore: " + backup.Row,
                    "wait mobile:didChangeState: 1 3", "hasTryCopyInTrial", "set trialLimitWindowReturnStatus 1", "copyClicked",
                    "wait trialLimitWindow: sheet", "close trialLimitWindow", "hasTryCopyInTrial");

                // The source offers no contacts to try, and the sheet is ended with the code the window chose.
                string copy = printed.Substring(printed.IndexOf("-> TransfaceHandler: copyClicked", StringComparison.Ordinal));
                Assert.Contains("Transface: initializeTrialLimit: ()", copy);
                Assert.Contains("trialLimitWindow: sheet on connectWindow", copy);
                Assert.Contains("trialLimitWindow: sheet ended 1", copy);
                Assert.Contains("Transface <- False", printed.Substring(0, printed.Length - copy.Length));
                Assert.Contains("Transface <- True", copy);
            }
        }

        [Fact]
        public void ASourceBeyondTheDeviceLimitIsRefused()
        {
            if (ZalrelinConfig.AppConfig == null)
            {
                new ZalrelinConfig(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "config.ini"));
            }
            string before = LimitCommonUtil.GetDeviceInfosFromRegedit();
            System.Func<string, string> limit = recorded =>
            {
                LimitCommonUtil.SetDeviceInfosFromRegedit(recorded);
                var source = new Phone("s", PlatformKind.Android);
                source.DeviceInfo.IMEI = "350000000000009";
                return MainControllerTests.Run(new IMobileDevice[] { new Phone("d", PlatformKind.Android), source },
                    "changeWorkMode: kTransMode_Phone", "wait mobile:didChangeState: 0 3", "set transferLimitTimes 999", "getDeviceLimit");
            };
            try
            {
                // The window layer's limit is five phones, which no typed command lifts: a fifth is within it,
                // a sixth is refused.
                Assert.Contains("Transface <- 0", limit("350000000000001:1|350000000000002:1|350000000000003:1|350000000000004:1|"));
                string printed = limit("350000000000001:1|350000000000002:1|350000000000003:1|350000000000004:1|350000000000005:1|");
                Assert.Contains("Transface: commonAlert:withString: 25 \"5\"", printed);
                Assert.Contains("Transface <- 1", printed);
            }
            finally
            {
                LimitCommonUtil.SetDeviceInfosFromRegedit(before);
            }
        }

        [Fact]
        public void EraseIsRefusedWhileUnregistered()
        {
            string printed = MainControllerTests.Run(new IMobileDevice[] { new Phone("a", PlatformKind.Android) },
                "changeWorkMode: kTransMode_Erase", "wait mobile:didChangeState: 0 3", "wipeDataPrepare: 1", "wipeDataStart");

            Assert.Contains("-> TransfaceHandler: wipeDataStart", printed);
            Assert.DoesNotContain("openConfirmWipeWindow", printed);
            Assert.DoesNotContain("ForSE", printed);
        }

        [Fact]
        public void TheUsageCountsAreRecorded()
        {
            string printed = MainControllerTests.Run(new IMobileDevice[0], "changeWorkMode: kTransMode_Erase",
                "dataCollect:target:key: 0 LicenceJobTests Counted", "dataCollect:target:key: 0 LicenceJobTests Counted");

            Assert.Contains("WSHPHelper: commIncreaseDataCollect:key: \"HomeSelect\" \"Use_Wipe\"", printed);
            Assert.Contains("WSHPHelper: commIncreaseDataCollect:key: \"LicenceJobTests\" \"Counted\": 1", printed);
            Assert.Contains("WSHPHelper: commIncreaseDataCollect:key: \"LicenceJobTests\" \"Counted\": 2", printed);
        }
    }
}
