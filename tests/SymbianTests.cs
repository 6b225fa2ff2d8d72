using Contacts;
using Xunit;

namespace MobileTrans.Tests
{
    /// <summary>
    /// 030: the Symbian phone is reached through Nokia's connectivity library, which this machine lacks.
    /// </summary>
    public class SymbianTests
    {
        [Fact]
        public void WithoutTheConnectivityLibraryTheSessionFindsNoPhone()
        {
            Assert.False(RapiSession.Initialize());
            Assert.False(RapiSession.IsConnected);

            string port = "COM3";
            Assert.False(new RapiSession().TryFindFile("RapiDevice", ref port));
            Assert.Equal("COM3", port);
        }
    }
}
