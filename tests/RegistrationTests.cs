using System;
using System.IO;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using Syromex.CBS;
using Xunit;

namespace MobileTrans.Tests
{
    [Collection("Console")]
    public class RegistrationTests
    {
        [Fact]
        public void TheProgramIsUnregisteredAndTheRegisterWindowsCodeIsRefused()
        {
            var app = new AppDelegate();
            // What the register window does with a typed email and code: it asks its delegate.
            var handler = new RegisterHandler();
            var registered = LibObjC.objc_msgSend(handler.Handle, Selector.GetHandle("registerEmail:sn:"),
                NSString.CreateNative("someone@example.com"), NSString.CreateNative("ABCD-EFGH-IJKL-MNOP"));

            Assert.False((bool)LibObjC.FromNative(registered, typeof(bool)));
            Assert.False(app.IsRegistered());
            Assert.Null(app.RegEmmail());
        }

        [Fact]
        public void AUsageCountReachesTheProductHelper()
        {
            var output = new StringWriter();
            var printed = Console.Out;
            var key = Guid.NewGuid().ToString("N");
            Console.SetOut(output);
            try
            {
                ProductClient.CommIncreaseDataCollect("HomeSelect", key);
                ProductClient.CommIncreaseDataCollect("HomeSelect", key);
            }
            finally
            {
                Console.SetOut(printed);
            }

            Assert.Contains("WSHPHelper: commIncreaseDataCollect:key: \"HomeSelect\" \"" + key + "\": 2", output.ToString());
        }
    }
}
