/*
 * Keeps a device session reachable through a forwarded host port, and opens two extra channels
 * that the device binds at the service port plus one and plus two. TryPull forwards the host port
 * to the device service port and points the session at it. It then waits for the session to sync
 * and stores the device id that every adb call uses. The Create*Forward properties ask the device
 * over that session to bind a port and record the port it reports. When adb is supported they
 * forward a host port to that device port, then register a new ForwardSession. The port fields and
 * the session list are shared state: ClearOpenForwards and Refresh empty the list, and
 * ReleaseResources reads the ports to remove adb forwards.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// forwards ports between the host and a device session
    /// </summary>
    internal class AdbPortForwarder : IDisposable
    {
        /// <summary>
        /// Supplies the first forward, the connection mode and the IsSupportADB check that decides
        /// between adb forwarding and using device ports directly.
        /// </summary>
        private IAndroidDeviceConnection m_connection;
        private DeviceSession m_session;
        /// <summary>
        /// Host end of the main forward; 0 until TryPull starts it at the service port and Forward
        /// settles it by ref.
        /// </summary>
        private int m_localPort;
        /// <summary>
        /// Device service port; the secondary channel is requested at this value plus 1 and the
        /// primary at plus 2.
        /// </summary>
        private int m_devicePort;
        /// <summary>
        /// Host port for the secondary channel; equals the device port when adb is not supported.
        /// </summary>
        private int m_secondaryLocalPort;
        /// <summary>
        /// Device id passed to each AdbHelper call; null when connected through ForwardDefault.
        /// </summary>
        private string m_deviceId;

        /// <summary>
        /// Device port bound for the secondary channel, 0 when none; a nonzero value that differs
        /// from the requested port makes the next request unbind and rebind.
        /// </summary>
        int m_secondaryRemotePort;

        /// <summary>
        /// Sessions handed out by the create properties, kept so ClearOpenForwards can disconnect
        /// them together.
        /// </summary>
        List<ForwardSession> _establishedEndPoints;

        /// <summary>
        /// Device port bound for the primary channel; once nonzero, EstablishConnection reuses it
        /// instead of binding again.
        /// </summary>
        int m_primaryRemotePort;
        int m_primaryLocalPort;

        /// <summary>
        /// Static and filled in on first use by the ?? assignments, so all instances attach the
        /// same handler objects.
        /// </summary>
        static PacketLogHandler _sessionLogger;
        static PacketLogHandler _primaryForwardLogger;
        static PacketLogHandler _secondaryForwardLogger;

        /// <summary>
        /// Passed to each bind and unbind request sent over the session.
        /// </summary>
        internal bool retryOnFailure = true;

        /// <summary>
        /// Set once the agent answered a connect: whether the agent's features may be offered.
        /// </summary>
        internal bool allowAgentSupported;

        internal readonly ChannelNotifier force_fail_notifier;

        /// <summary>
        /// What the connect does when the agent's protocol check fails.
        /// </summary>
        internal class ChannelNotifier
        {
            private AdbPortForwarder owner;

            public ChannelNotifier(AdbPortForwarder owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// On Windows XP the device info is read even when the agent's protocol check fails.
            /// </summary>
            public bool IsXPDevice
            {
                get { return ZALRELIN.Common.OSUtils.IsWindows && !ZALRELIN.Common.OSUtils.IsVistaOrUp; }
            }

            /// <summary>
            /// Resets the session's channel after a failed read.
            /// </summary>
            public void daemon_CheckOutChannel()
            {
                this.owner.ResetProtocol();
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public AdbPortForwarder(IAndroidDeviceConnection connection)
        {
            m_connection = connection;

            // Example: with a service port of 5000, the secondary channel requests device port
            // 5001 and the primary requests 5002.
            m_devicePort = ConnectorConfig.ServicePort;

            m_session = new DeviceSession();

            m_session.PacketLog += _sessionLogger ?? (_sessionLogger = new PacketLogHandler(PacketTrace.WritePacket));

            // Connected and Disconnected only write trace messages; Error drops the secondary
            // binding; PortReplaced re-forwards the new port.
            m_session.Connected += new EventHandler(OnSessionConnected);
            m_session.Disconnected += new EventHandler(OnSessionDisconnected);
            m_session.Error += new System.IO.ErrorEventHandler(OnSessionError);
            m_session.PortReplaced += new ReplacePortHandler(OnPortReplaced);

            force_fail_notifier = new ChannelNotifier(this);
            _establishedEndPoints = new List<ForwardSession>();
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~AdbPortForwarder()
        {
            ReleaseResources(false);
        }

        /// <summary>
        /// dispose interface
        /// </summary>
        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called with true from Dispose, which also disconnects forward sessions and disposes the
        /// session; the finalizer passes false, so those objects are left alone and only adb
        /// forwards are removed.
        /// </summary>
        protected void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                ClearOpenForwards();

                m_session.Dispose();
            }

            if (m_connection.IsSupportADB)
            {
                //unforward
                try
                {
                    // A port of 0 was never forwarded, so it is skipped.
                    if (m_localPort != 0)
                    {
                        AdbHelper.UnForward(null, m_localPort, m_deviceId);
                    }
                    if (m_secondaryLocalPort != 0)
                    {
                        AdbHelper.UnForward(null, m_secondaryLocalPort, m_deviceId);
                    }

                    // The primary channel is tracked by its device port, but the host port is what
                    // adb unforwards.
                    if (m_primaryRemotePort != 0)
                    {
                        AdbHelper.UnForward(null, m_primaryLocalPort, m_deviceId);
                    }
                }
                catch (ObjectDisposedException e)
                {

                }
                catch (System.IO.IOException e)
                {

                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(EmbeddedStrings.DecodeString(7609) + e.Message);
                }
            }
        }

        /// <summary>
        /// forward the local port to the device and connect the session
        /// </summary>
        private bool TryPull(IAsyncTaskExecution task, string address, DeviceConnectionMode mode, string host)
        {
            bool res = true;

            // When the session is already established and connected, nothing is changed and true
            // is returned.
            if ((!Protocol.IsEstablished) || (!m_session.IsConnected))
            {
                m_deviceId = host;

                // m_localPort survives across calls, so a reconnect starts from the host port
                // settled earlier.
                if (m_localPort == 0) m_localPort = ConnectorConfig.ServicePort;
                res = false;
                // Forward takes the host port by ref, and the session endpoint uses whatever port
                // it leaves there.
                if (m_connection.Forward(task, ref m_localPort, m_devicePort))
                {
                    Protocol.SetEndPoint(address, m_localPort);
                    res = Protocol.ConnectMassTransfer(mode, 0);

                    // Success is decided by the session syncing within 20 seconds.
                    res = m_session.WaitForSync(20000);
                }
            }

            // Any failure, including a failed Forward, stops the session.
            if (!res)
            {
                Protocol.Stop();
            }

            return res;
        }

        public void ResetProtocol()
        {
            m_session.ResetSendRecv();
        }

        public void ClearOpenForwards()
        {
            // ToArray gives a copy, so the loop is unaffected if the list changes while sessions
            // disconnect.
            foreach (ForwardSession session in _establishedEndPoints.ToArray())
            {
                session.Disconnect();
            }
            _establishedEndPoints.Clear();
        }

        /// <summary>
        /// Removes one session from tracking without disconnecting it.
        /// </summary>
        public void RemoveForward(ForwardSession session)
        {
            _establishedEndPoints.Remove(session);
        }

        public bool ForwardDefault(IAsyncTaskExecution task, string address)
        {
            // Wi-Fi mode with no device id, so later adb calls receive null.
            return TryPull(task, address, DeviceConnectionMode.Wifi, null);
        }

        public bool ForwardWithId(IAsyncTaskExecution task, string host)
        {
            // USB mode at a fixed address; the host argument becomes the device id.
            return TryPull(task, EmbeddedStrings.DecodeString(7562), DeviceConnectionMode.Usb, host);
        }

        public void Refresh()
        {
            // Drops all forward sessions, then resumes long polling on an established session or
            // stops it.
            ClearOpenForwards();

            if (m_session.IsEstablished)
            {
                m_session.BeginLongtimePolling();
            }
            else
            {
                m_session.Stop();
            }
        }

        public DeviceSession Protocol
        {
            get { return m_session; }
        }

        public int LocalPort
        {
            get { return m_localPort; }
        }

        /// <summary>
        /// Each read creates and registers a new ForwardSession. Example: device 5000 and host 5000
        /// request device port 5002 and host port 5002 on the first bind.
        /// </summary>
        public ForwardSession CreatePrimaryForward
        {
            get
            {
                ForwardSession forward = new ForwardSession();
                forward.PacketLog += _primaryForwardLogger ?? (_primaryForwardLogger = new PacketLogHandler(PacketTrace.WritePacket));
                forward.PortReplaced += new ReplacePortHandler(OnPortReplaced);

                int remotePort = m_devicePort + 2;
                int localPort = m_localPort + 2;
                EstablishConnection(m_session, localPort, remotePort);
                // Uses the stored ports rather than the computed ones, since the device and adb
                // may settle on others; they stay 0 if binding failed.
                forward.SetSocketConnection(m_session, m_primaryLocalPort, m_primaryRemotePort);
                _establishedEndPoints.Add(forward);
                return forward;
            }
        }

        public ForwardSession CreateSecondaryForward
        {
            get
            {
                // Same steps as the primary property, but binding goes through
                // EstablishConnectionContinuous, which can rebind on each read.
                ForwardSession forward = new ForwardSession();
                forward.PacketLog += _secondaryForwardLogger ?? (_secondaryForwardLogger = new PacketLogHandler(PacketTrace.WritePacket));
                forward.PortReplaced += new ReplacePortHandler(OnPortReplaced);

                int remotePort = m_devicePort + 1;
                int localPort = m_localPort + 1;
                EstablishConnectionContinuous(m_session, localPort, remotePort);
                forward.SetSocketConnection(m_session, m_secondaryLocalPort, m_secondaryRemotePort);
                _establishedEndPoints.Add(forward);
                return forward;
            }
        }

        bool EstablishConnection(DeviceSession session, int localPort, int remotePort)
        {
            // Binding happens only while no primary port is bound; the device may answer another
            // port than the requested one, and the existing binding is reused either way.
            if (m_primaryRemotePort == 0)
            {
                m_primaryRemotePort = 0;
                IIQAsyncResult task = FileRequests.BindMms(session, remotePort, retryOnFailure,
                                                           new IQResponseEventHandler(PrimaryBindPortHandler));
                // Waits up to 30 seconds; PrimaryBindPortHandler may set the port the device
                // reported meanwhile.
                bool succeeded = task.WaitDone(30000);

                if (succeeded)
                {
                    // Falls back to the requested port when the device reported none.
                    if (m_primaryRemotePort == 0)
                    {
                        m_primaryRemotePort = remotePort;
                    }

                    // With adb a host port is forwarded to the device port; without it the device
                    // port is used as the local port directly.
                    if (m_connection.IsSupportADB)
                    {
                        AdbHelper.Forward(null, ref localPort, m_primaryRemotePort, m_deviceId);
                        m_primaryLocalPort = localPort;
                    }
                    else
                    {
                        m_primaryLocalPort = m_primaryRemotePort;
                    }
                }
            }
            return (m_primaryRemotePort != 0);
        }

        private void PrimaryBindPortHandler(object sender, IQResponseEventArgs e)
        {
            // Only a response state is read, and a reported port of 0 is ignored.
            if (e.State == IQResponseType.response)
            {
                BindPortResponse response = e.GetResponse<BindPortResponse>();
                int port = response.port;
                if (port != 0)
                {
                    m_primaryRemotePort = port;
                }
            }
        }

        /// <summary>
        /// Example with remotePort 5001: when the field is 0, it binds; when it is 5001, nothing
        /// happens; when it is 6001 from an earlier reply, it unbinds that port and binds again.
        /// </summary>
        bool EstablishConnectionContinuous(DeviceSession session, int localPort, int remotePort)
        {
            if (m_secondaryRemotePort != remotePort)
            {
                if (m_secondaryRemotePort != 0)
                {
                    CleanupViaConnection(session);
                }
                m_secondaryRemotePort = 0;

                IIQAsyncResult task;
                task = FileRequests.BindPort(session, remotePort, retryOnFailure,
                                             new IQResponseEventHandler(SecondaryBindPortHandler));
                // Waits up to 30 seconds for SecondaryBindPortHandler, which may record the
                // device's port.
                bool succeeded = task.WaitDone(30000);

                if (succeeded)
                {
                    if (m_secondaryRemotePort == 0)
                    {
                        m_secondaryRemotePort = remotePort;
                    }
                    if (m_connection.IsSupportADB)
                    {
                        AdbHelper.Forward(null, ref localPort, m_secondaryRemotePort, m_deviceId);
                        m_secondaryLocalPort = localPort;
                    }
                    else
                    {
                        m_secondaryLocalPort = m_secondaryRemotePort;
                    }
                }
            }
            return !(m_secondaryRemotePort == 0);
        }

        void SecondaryBindPortHandler(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                BindPortResponse response = e.GetResponse<BindPortResponse>();
                int port = response.port;
                if (port != 0)
                {
                    m_secondaryRemotePort = port;
                }
            }
        }

        /// <summary>
        /// Unbinds only while a port is bound and the session is connected, cancelling after 20
        /// seconds; returns true only when it sent that unbind.
        /// </summary>
        bool CleanupViaConnection(DeviceSession session)
        {
            bool res = false;
            if (m_secondaryRemotePort != 0)
            {
                if (session.IsConnected)
                {
                    IAsyncTask task = FileRequests.UnbindPort(session, m_secondaryRemotePort, retryOnFailure,
                                                              null);
                    if (!task.WaitDone(20000))
                    {
                        task.Cancel();
                    }

                    if (m_connection.IsSupportADB)
                    {
                        AdbHelper.UnForward(null, m_secondaryLocalPort, m_deviceId);
                    }

                    m_secondaryRemotePort = 0;
                    res = true;
                }
            }
            // Cleared even when disconnected, so the next secondary request binds again.
            m_secondaryRemotePort = 0;
            return res;
        }

        private void OnSessionConnected(object sender, EventArgs e)
        {
            PacketTrace.WriteMessage(EmbeddedStrings.DecodeString(7644));
        }

        void OnSessionDisconnected(object sender, EventArgs e)
        {
            PacketTrace.WriteMessage(EmbeddedStrings.DecodeString(7697));
        }

        void OnSessionError(object sender, EventArgs e)
        {
            // A session error drops the secondary binding and its adb forward.
            CleanupViaConnection(m_session);
        }

        void OnPortReplaced(object sender, int port)
        {
            // Without adb support the replaced port needs no forward, so nothing is done.
            if (m_connection.IsSupportADB)
            {
                AdbHelper.Forward(null, port, m_deviceId);
            }
        }

        public DeviceConnectionMode ConnectionMode
        {
            // Mode comes from the connection through its IDeviceConnection interface.
            get { return ((IDeviceConnection)m_connection).Mode; }
        }
    }
}
