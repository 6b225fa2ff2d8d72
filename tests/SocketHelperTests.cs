using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using ZALRELIN.Common;

namespace MobileTrans.Tests
{
    public class SocketHelperTests
    {
        [Fact]
        public void FixedSizeTransferCarriesABigEndianLengthAndALargeBuffer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                client.Connect((IPEndPoint)listener.LocalEndpoint);
                using (var server = listener.AcceptSocket())
                {
                    var payload = new byte[100000];
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] = (byte)(i * 7);
                    var sending = Task.Run(() =>
                    {
                        Assert.True(client.Send((uint)payload.Length));
                        return client.FixSizeSend(payload, 0, payload.Length);
                    });

                    var length = new byte[4];
                    Assert.Equal(4, server.FixSizeReceive(length, 0, 4));
                    Assert.Equal(new byte[] { 0, 1, 0x86, 0xA0 }, length);
                    var received = new byte[payload.Length];
                    Assert.Equal(payload.Length, server.FixSizeReceive(received, 0, received.Length));
                    Assert.Equal(payload, received);
                    Assert.Equal(payload.Length, sending.Result);
                }
            }
            listener.Stop();
        }
    }
}
