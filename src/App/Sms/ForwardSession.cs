using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace App.Sms
{
    /// <summary>
    /// The raw data channel beside a device session: a TCP connection to the session's host on a forwarded
    /// port, carrying file bytes, thumbnails and MMS parts after an IQ has announced them.
    /// </summary>
    internal class ForwardSession : ProtocolAdapter
    {
        private TcpClient client;

        /// <summary>
        /// Takes the session's address with the local port to connect to and the phone's port behind it.
        /// </summary>
        public void SetSocketConnection(ProtocolAdapter adapter, int localPort, int remotePort)
        {
            SetEndPoint(adapter, localPort, remotePort);
        }

        /// <summary>
        /// Connects to the forwarded port, trying up to the given number of times, the given milliseconds
        /// apart.
        /// </summary>
        public bool Connect(int tries, int interval)
        {
            for (int i = 0; i < tries && !IsConnected; i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(interval);
                }
                TcpClient tcp = new TcpClient();
                try
                {
                    if (this.endPoint != null)
                    {
                        tcp.Connect(this.endPoint.Address, this.port);
                    }
                    else
                    {
                        tcp.Connect(this.host, this.port);
                    }
                    this.client = tcp;
                    this.connected = true;
                    OnConnected(EventArgs.Empty);
                }
                catch (SocketException e)
                {
                    tcp.Close();
                    OnPacketLog(e.Message, ZALRELIN.Device.Android.Protocols.PacketDirection.Error);
                }
            }
            return IsConnected;
        }

        /// <summary>
        /// Waits until the channel is connected, connecting it when it is not yet.
        /// </summary>
        public bool WaitForConnection()
        {
            return IsConnected || Connect(ConnectorConfig.RetryCount, 1000);
        }

        public TcpClient Client
        {
            get { return this.client; }
        }

        public Stream DataStream
        {
            get { return this.client.GetStream(); }
        }

        public void Disconnect()
        {
            TcpClient tcp = this.client;
            if (tcp != null)
            {
                this.client = null;
                this.connected = false;
                tcp.Close();
                OnDisconnected(EventArgs.Empty);
            }
        }

        public void Close()
        {
            bool wasConnected = this.client != null;
            Disconnect();
            if (wasConnected)
            {
                OnClosed(EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
            }
            base.Dispose(disposing);
        }
    }
}
