/*
 * Runs one TCP session with a device agent, over which each direction carries a single long-lived
 * XML document. Outgoing packets are queued and written by a send thread. A receive thread parses
 * the incoming stream and cuts each child of the root into its own element. A process thread
 * routes each element to the task waiting on its id, to the dispatcher and to the ReceiveNode
 * event. The session counts as synced only after the device's root element arrives, and
 * ConnectMassTransfer and WaitForSync are the usual way to reach that state. Stop closes the
 * socket, stops the threads and cancels pending tasks; AutoResetEvents coordinate all three
 * threads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// Owns the socket and three background threads. thSend drains sendQueue and sends status
    /// packets when idle. thRecv parses the stream and fills recvQueue. thProcess empties recvQueue
    /// and feeds taskQueue's response channels.
    /// </summary>
    internal class DeviceSession : ProtocolAdapter
    {
        private const String PORT = "port";
        /// <summary>
        /// 客户端对象
        /// </summary>
        private TcpClient client = null;
        /// <summary>
        /// Send timeout in milliseconds.
        /// </summary>
        private int sendTimeout;
        /// <summary>
        /// 发送线程
        /// </summary>
        private Thread thSend = null;
        /// <summary>
        /// 接收线程
        /// </summary>
        private Thread thRecv = null;
        /// <summary>
        /// 处理线程
        /// </summary>
        private Thread thProcess = null;

        /// <summary>
        /// Wakes the send thread. It is set by Send when a task is queued, by BeginLongtimePolling,
        /// and by Stop and Dispose. Without a signal, the send thread's wait times out after the
        /// remaining status interval.
        /// </summary>
        private AutoResetEvent evtAvailable;
        /// <summary>
        /// Set after each packet the send thread writes, and by Stop and Dispose. WaitForSent
        /// blocks on it, and being auto-reset, one set releases only one waiter.
        /// </summary>
        private AutoResetEvent evtStatus;
        /// <summary>
        /// Set by the receive thread at the root's start and end tags, by the process thread after
        /// an id-carrying reply, and by Start and Stop. The send thread waits up to 20 s on it
        /// before each write and sets it again right after.
        /// </summary>
        private AutoResetEvent evtParsed;
        /// <summary>
        /// Set by PostNode each time an element is queued; the process thread blocks on it between
        /// batches.
        /// </summary>
        private AutoResetEvent evtProcessed;
        /// <summary>
        /// Released when the session becomes synced (OnCompleted), by SignalTransferCompletion and
        /// by a completing Stop. WaitForSync blocks on it, so a release does not by itself mean
        /// isSynced is true.
        /// </summary>
        private AutoResetEvent evtSynced;

        /// <summary>
        /// Tasks waiting to be written. The send thread is the only consumer, while any thread may
        /// enqueue or remove.
        /// </summary>
        private PacketQueue sendQueue;

        /// <summary>
        /// Maps packet id to the channel that delivers replies for it. Every access locks SyncRoot.
        /// </summary>
        private TaskTable taskQueue;
        /// <summary>
        /// Complete elements cut from the stream, queued by the receive thread in arrival order for
        /// the process thread.
        /// </summary>
        private XmlNodeQueue recvQueue;

        /// <summary>
        /// Holds Start's result, and stays true until Stop runs. Stop raises OnStop only while it
        /// is true, so OnStop fires once per started connection.
        /// </summary>
        private bool isConnectStarted;

        /// <summary>
        /// Environment.TickCount at the last node read from the stream, whitespace included;
        /// IsResponding compares against it.
        /// </summary>
        private int lastReceivedTick;

        /// <summary>
        /// Milliseconds between status packets while the send queue is idle and the session is
        /// synced.
        /// </summary>
        private int statusInterval = 30000;

        private PacketDispatcher packetDispatcher = new PacketDispatcher();

        /// <summary>
        /// True once the device accepted the session's root, until the session stops.
        /// </summary>
        private bool isSynced;

        /// <summary>
        /// The counter of packet ids, restarted with each session.
        /// </summary>
        private int idCounter;

        /// <summary>
        /// Interlocked makes the id unique even when called from several threads. After the counter
        /// is zeroed in ConnectMassTransfer, the first id handed out is "1", then "2", always
        /// formatted with invariant digits.
        /// </summary>
        internal string GetNextId()
        {
            return Interlocked.Increment(ref this.idCounter).ToString(CultureInfo.InvariantCulture);
        }

        public bool IsEstablished
        {
            get { return this.isSynced; }
        }

        /// <summary>
        /// When set, files go through the agent's data channel even where adb push and pull could carry them.
        /// </summary>
        public bool AvoidAdb { get; set; }

        /// <summary>
        /// Wakes the send thread, which sends a status packet at once and then every StatusInterval while
        /// the session lasts.
        /// </summary>
        public void BeginLongtimePolling()
        {
            // If tasks are queued when the send thread wakes, it writes them instead. A status
            // packet goes out only when the queue is empty and isSynced is true.
            this.evtAvailable.Set();
        }

        /// <summary>
        /// All events start unsignalled. No socket or thread exists until Start runs.
        /// </summary>
        public DeviceSession()
        {
            this.taskQueue = new TaskTable();
            this.recvQueue = new XmlNodeQueue();
            this.sendQueue = new PacketQueue();
            this.evtAvailable = new AutoResetEvent(false);
            this.evtStatus = new AutoResetEvent(false);
            this.evtSynced = new AutoResetEvent(false);
            this.evtParsed = new AutoResetEvent(false);
            this.evtProcessed = new AutoResetEvent(false);
        }
        /// <summary>
        /// Clears both queues and signals the events the threads block on, so none stays parked,
        /// then runs a full Stop before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.sendQueue.Clear();

                this.recvQueue.Clear();

                if (this.evtAvailable != null)
                    this.evtAvailable.Set();

                if (this.evtStatus != null)
                    this.evtStatus.Set();

                if (this.evtParsed != null)
                    this.evtParsed.Set();

                if (this.evtStatus != null)
                    this.evtStatus.Set();

                this.Stop();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// 连接时发起海量传输
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public bool ConnectMassTransfer(DeviceConnectionMode mode, int connectionId)
        {
            // Builds the opening line with invariant formatting from a format string, the root
            // name, the mode's name, the connection id and the product name. The private overload
            // then sends it and waits until it has been written.
            string productName = Syromex.Forms.SimpleApplication.ProductName;
            string cmdline = string.Format(NumberFormatInfo.InvariantInfo, EmbeddedStrings.DecodeString(6939), EmbeddedStrings.DecodeString(7036), mode.ToString(), connectionId, productName);
            return this.ConnectMassTransfer(cmdline, true);
        }
        /// <summary>
        /// Sends a different opening line built around the same root name. ReadNodes uses this to
        /// reconnect after the device reported a process id.
        /// </summary>
        private bool ConnectSync(bool syncMessages)
        {
            return this.ConnectMassTransfer(String.Format(EmbeddedStrings.DecodeString(7051), EmbeddedStrings.DecodeString(7036)), syncMessages);
        }
        
        /// <summary>
        /// Releases a thread blocked in WaitForSync without changing isSynced, so that call returns
        /// whatever state the session is in.
        /// </summary>
        public void SignalTransferCompletion()
        {
            if (this.evtSynced != null)
                this.evtSynced.Set();
        }
        /// <summary>
        /// Returns true at once for a connected, synced session. Otherwise it drops the sync flag
        /// and stale tasks, connects if needed, queues the opening packet and, when syncMessages is
        /// set, waits until it is written. The result is isSynced at return, which is normally
        /// still false because the device's answer is read later by the receive thread; callers
        /// follow up with WaitForSync. A failed Start, a failed send or an exception all yield
        /// false.
        /// </summary>
        private bool ConnectMassTransfer(string packet, bool syncMessages)
        {
            if (this.IsConnected)
            {
                if (this.isSynced)
                    return true;
            }

            try
            {
                this.isSynced = false;

                this.taskQueue.Clear();

                if (this.Start())
                {
                    // Clears any stale release before the opening packet goes out, so WaitForSync
                    // waits for this session's answer.
                    this.evtSynced.Reset();

                    if (!this.SendPacket(packet, syncMessages))
                        return false;

                    // Restarts packet ids for the new session, so the next request written is
                    // numbered "1".
                    this.idCounter = 0;
                }
            }
            catch
            {
                return this.isSynced;
            }
            return this.isSynced;
        }

        /// <summary>
        /// Acts only on a synced session; see the private overload.
        /// </summary>
        public void ResetSendRecv()
        {
            this.ResetSendRecv(false);
        }

        /// <summary>
        /// Drops the sync flag, discards unsent tasks and writes the closing line for the root,
        /// waiting until it is written. With unconditional set, as ReadNodes does before
        /// reconnecting, this happens even when not synced and without the 100 ms pause that
        /// follows on the ordinary path.
        /// </summary>
        private void ResetSendRecv(bool unconditional)
        {
            if (this.IsConnected)
            {
                bool wasSynced = this.isSynced;
                if (wasSynced || unconditional)
                {
                    this.isSynced = false;

                    this.sendQueue.Clear();

                    string packet = String.Format(EmbeddedStrings.DecodeString(7062), EmbeddedStrings.DecodeString(7036));
                    this.SendPacket(packet, true);

                    if (wasSynced && !unconditional)
                        Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Waits up to timeout ms only while connected and not yet synced, then reports isSynced.
        /// An unconnected session returns false at once. A release from Stop or
        /// SignalTransferCompletion also ends the wait early, so the return value, not the wait,
        /// tells whether sync happened.
        /// </summary>
        public bool WaitForSync(int timeout)
        {
            if (this.IsConnected)
            {
                if (!this.isSynced && this.evtSynced != null)
                    this.evtSynced.WaitOne(timeout, false);
            }
            return this.isSynced;
        }

        /// <summary>
        /// Releases WaitForSync before the base raises its event, so a thread blocked in
        /// WaitForSync resumes as soon as the device's root arrives.
        /// </summary>
        protected override void OnCompleted(System.EventArgs e)
        {
            this.evtSynced.Set();
            base.OnCompleted(e);
        }

        /// <summary>
        /// Tears the session down in a fixed order. complete=false is the reconnect path taken from
        /// the receive thread: the receive thread is neither joined, since it is the caller, nor is
        /// the process thread touched, and OnStop is not raised. Each join is skipped when Stop
        /// runs on that thread, since joining oneself would never return. Each join is capped at
        /// 200000 ms.
        /// </summary>
        private void Stop(bool complete, EventArgs e)
        {
            if (this.IsConnected || this.isConnectStarted)
            {
                this.isSynced = false;

                this.sendQueue.Clear();

                if (complete && this.evtSynced != null)
                    this.evtSynced.Set();

                this.evtParsed.Set();

                TcpClient client = this.client;
                if (client != null)
                {
                    try
                    {
                        // Closes the underlying socket with a timeout for queued data before the
                        // joins below, so the threads' reads and writes end and their loops can
                        // see the session is down.
                        if (client.Connected)
                            client.Client.Close(1000);
                    }
                    catch (Exception x)
                    {
                        Trace.WriteLine(x.Message);
                    }
                }

                this.evtStatus.Set();

                Thread thread = this.thSend;
                if (thread != null)
                {
                    this.thSend = null;
                    // The field is cleared before the wake so the send thread, once woken, finds
                    // the session disconnected and leaves its loop.
                    this.evtAvailable.Set();
                    if (thread.IsAlive && Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
                        thread.Join(200000);
                }

                thread = this.thRecv;
                if (thread != null)
                {
                    this.thRecv = null;
                    if (complete)
                    {
                        if (thread.IsAlive && Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
                            thread.Join(200000);
                    }
                }

                thread = this.thProcess;
                if (thread != null)
                {
                    if (complete)
                    {
                        this.thProcess = null;
                        // Dropping queued elements and waking the thread lets its inner loop end
                        // without handling stale packets.
                        this.recvQueue.Clear();
                        this.evtProcessed.Set();
                        if (thread.IsAlive && Thread.CurrentThread.ManagedThreadId != thread.ManagedThreadId)
                            thread.Join(200000);
                    }
                }

                if (client != null)
                {
                    this.client = null;
                    // Nulling the field is what turns IsConnected false for every loop and caller.
                    client.Close();
                }

                if (this.isConnectStarted)
                {
                    this.isConnectStarted = false;
                    if (complete)
                        this.OnStop(e);
                }
            }
        }

        public void Stop()
        {
            // Full stop: releases sync waiters, joins all three threads and raises OnStop.
            this.Stop(true, EventArgs.Empty);
        }

        /// <summary>
        /// 开始发送
        /// </summary>
        public bool Start()
        {
            // Reconnects only when there is no client or it is disconnected. An endpoint takes
            // precedence over host and port. If neither is set, the new client never connects and
            // is closed. A connect failure raises OnError and runs Stop before the connected check
            // below fails.
            if (this.client == null || !this.client.Connected)
            {
                TcpClient client = new TcpClient();
                client.SendTimeout = this.SendTimeout;

                try
                {
                    if (this.endPoint != null)
                    {
                        client.Connect(this.endPoint);
                    }
                    else if (!string.IsNullOrEmpty(this.host) && this.Port != 0)
                    {
                        client.Connect(this.host, this.Port);
                    }
                }
                catch (Exception e)
                {
                    this.OnError(new ErrorEventArgs(e));
                    this.Stop();
                }

                if (client.Connected)
                {
                    this.client = client;

                    // The process and receive threads are created only when their fields are null.
                    // After a Stop(false) the process thread's field is still set, so that thread
                    // is reused rather than duplicated.
                    if (this.thProcess == null)
                    {
                        this.thProcess = new Thread(this.StartProcess);
                        this.thProcess.IsBackground = true;
                        this.thProcess.Start();
                        this.evtProcessed.Reset();
                    }

                    if (this.thRecv == null)
                    {
                        this.thRecv = new Thread(this.StartRecv);
                        this.thRecv.IsBackground = true;
                        this.thRecv.Start();
                    }

                    // Opens the write gate so the first packet is not held for 20 s. The resets
                    // drop wake-ups and write signals left from an earlier connection.
                    this.evtParsed.Set();
                    this.evtAvailable.Reset();
                    this.evtStatus.Reset();

                    // A fresh send thread is started on every successful connect, because Stop
                    // nulls thSend whatever the mode.
                    this.thSend = new Thread(this.StartSend);
                    this.thSend.IsBackground = true;
                    this.thSend.Start();
                }
                else client.Close();
            }

            // Returns true only if a client is connected now, whether made here or left from
            // before.
            this.isConnectStarted = this.IsConnected;

            return this.isConnectStarted;
        }

        /// <summary>
        /// Pending tasks get their failure reply before the base raises its stop notification.
        /// </summary>
        protected override void OnStop(System.EventArgs e)
        {
            this.CancelAllTasks();
            base.OnStop(e);
        }

        /// <summary>
        /// Each pending channel's handler receives a null node on this thread, under the table
        /// lock; the IQ and message tasks turn null into an error reply and complete. The table is
        /// then emptied without disposing the channels.
        /// </summary>
        private void CancelAllTasks()
        {
            lock (this.taskQueue.SyncRoot)
            {
                foreach (KeyValuePair<string, ResponseChannel> pair in this.taskQueue)
                {
                    pair.Value.OnResponse(this, null);
                }
                this.taskQueue.Clear();
            }
        }

        /// <summary>
        /// Called by a task's Send on the send thread before the packet is written, so a fast reply
        /// already finds its channel. Dictionary.Add throws if the id is already registered.
        /// </summary>
        internal void PostTask(string id, IPacketResponseHandler handler)
        {
            lock (this.taskQueue.SyncRoot)
            {
                this.taskQueue.Add(id, new ResponseChannel(this, id, handler));
            }
        }

        /// <summary>
        /// Removes the channel and disposes it, which wakes its worker and disposes the handler. An
        /// unknown id does nothing.
        /// </summary>
        internal void UnregisterTask(string id)
        {
            lock (this.taskQueue.SyncRoot)
            {
                if (this.taskQueue.ContainsKey(id))
                {
                    ResponseChannel channel = this.taskQueue[id];
                    this.taskQueue.Remove(id);
                    channel.Dispose();
                }
            }
        }

        /// <summary>
        /// Same as UnregisterTask but never blocks. It returns false when another thread holds the
        /// table lock or the id is absent, leaving the channel in place.
        /// </summary>
        internal bool TryUnregisterTask(string id)
        {
            bool removed = false;
            if (Monitor.TryEnter(this.taskQueue.SyncRoot))
            {
                try
                {
                    if (this.taskQueue.ContainsKey(id))
                    {
                        ResponseChannel channel = this.taskQueue[id];
                        this.taskQueue.Remove(id);
                        channel.Dispose();
                        removed = true;
                    }
                }
                finally
                {
                    Monitor.Exit(this.taskQueue.SyncRoot);
                }
            }
            return removed;
        }

        /// <summary>
        /// Runs on the process thread for each reply carrying an id. Under the lock it finds the
        /// matching channel and also sweeps every channel whose handler reports cancelled, copying
        /// the values first because removing from a Dictionary while enumerating it throws. The
        /// node is posted after the lock is released. If the id has no channel, the node only
        /// reaches the dispatcher and ReceiveNode.
        /// </summary>
        private void OnComplete(string id, XmlElement node)
        {
            ResponseChannel channel = null;
            lock (this.taskQueue.SyncRoot)
            {
                this.taskQueue.TryGetValue(id, out channel);

                ResponseChannel[] channels = new ResponseChannel[this.taskQueue.Count];
                this.taskQueue.Values.CopyTo(channels, 0);

                for (int j = 0; j < channels.Length; ++j)
                {
                    ResponseChannel pending = channels[j];
                    if (pending.IsCancelled)
                    {
                        this.taskQueue.Remove(pending.Id);
                    }
                }
            }
            if (channel != null)
                channel.Post(node);
        }

        /// <summary>
        /// Copies each attribute by its qualified name. This leaves the reader on the last
        /// attribute, which is fine because the next Read moves on to the element's following node.
        /// </summary>
        private void CopyAttributes(XmlNode node, XmlTextReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                XmlAttribute destAttribute = node.OwnerDocument.CreateAttribute(reader.Name);
                destAttribute.Value = reader.Value;
                node.Attributes.Append(destAttribute);
                
            }
        }

        /// <summary>
        /// Rebuilds one complete element, starting at the reader's current element, into a new
        /// detached XmlDocument. It posts the element once depth returns to zero, leaving the
        /// reader on its end tag. For example, &lt;a&gt;&lt;b/&gt;x&lt;/a&gt; gives depth 1 at
        /// &lt;a&gt;; &lt;b/&gt; and the text are appended under a; &lt;/a&gt; brings depth to 0
        /// and posts a. An empty top-level &lt;a/&gt; is posted at once. Processing instructions
        /// and entity references are not copied. If the connection drops mid-element, nothing is
        /// posted.
        /// </summary>
        private void ReadCompleteNode(XmlTextReader reader)
        {
            XmlDocument doc = new XmlDocument();
            // No resolver, so the document never loads external resources.
            doc.XmlResolver = null;
            XmlNode currentParent = doc;
            try
            {
                int uDepth = 0;
                while (this.IsConnected)
                {
                    XmlNodeType type = reader.NodeType;
                    switch (type)
                    {
                        case XmlNodeType.Element:
                            // Read before CopyAttributes, because IsEmptyElement is only
                            // meaningful while the reader sits on the element itself, not on an
                            // attribute.
                            bool isEmptyNode = reader.IsEmptyElement;
                            XmlElement node = doc.CreateElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
                            currentParent.AppendChild(node);

                            if (reader.AttributeCount > 0)
                            {
                                CopyAttributes(node, reader);
                            }
                            if (isEmptyNode)
                            {
                                if (uDepth == 0)
                                {
                                    PostNode(node);
                                    return;
                                }
                            }
                            else
                            {
                                currentParent = node;
                                uDepth++;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            uDepth--;
                            if (uDepth == 0)
                            {
                                PostNode((XmlElement)currentParent);
                                return;
                            }
                            currentParent = currentParent.ParentNode;
                            break;
                        case XmlNodeType.Text:
                            // Any NUL character in text is turned into a space before the text
                            // node is created.
                            string nodeText = reader.Value.Replace('\0', ' ');
                            XmlText textNode = doc.CreateTextNode(nodeText);
                            currentParent.AppendChild(textNode);
                            break;
                        case XmlNodeType.CDATA:
                            XmlCDataSection cdataNode = doc.CreateCDataSection(reader.Value);
                            currentParent.AppendChild(cdataNode);
                            break;
                        case XmlNodeType.Comment:
                            XmlComment comment = doc.CreateComment(reader.Value);
                            currentParent.AppendChild(comment);
                            break;
                        case XmlNodeType.Whitespace:
                            XmlWhitespace whitespace = doc.CreateWhitespace(reader.Value);
                            currentParent.AppendChild(whitespace);
                            break;
                        case XmlNodeType.SignificantWhitespace:
                            XmlSignificantWhitespace significantWhitespace = doc.CreateSignificantWhitespace(reader.Value);
                            currentParent.AppendChild(significantWhitespace);
                            break;
                    }
                    if (!this.IsConnected || !reader.Read())
                        break;
                }
            }
            catch (Exception)
            {
                // Traces the partial element and rethrows, so ReadNodes raises the error and stops
                // the session.
                Trace.Write(doc.OuterXml);
                throw;
            }
        }

        /// <summary>
        /// Handles the stream's top level. nDepth is 0 before the root and 1 inside it; every
        /// element inside the root is handed whole to ReadCompleteNode. A first element with any
        /// other name stops the session. A root with a process-id attribute that parses as an int
        /// starts a reconnect. Otherwise the session becomes synced. The root's end tag ends the
        /// session, and any exception is reported and stops it.
        /// </summary>
        private void ReadNodes(XmlTextReader reader)
        {
            int nDepth = 0;
            int processId = 0;
            try
            {
                while (this.IsConnected && reader.Read())
                {
                    // Updated for every node, whitespace between packets included, so IsResponding
                    // reflects any traffic.
                    this.lastReceivedTick = Environment.TickCount;
                    XmlNodeType type = reader.NodeType;
                    if (type == XmlNodeType.Element)
                    {
                        if (nDepth > 0)
                        {
                            ReadCompleteNode(reader);
                            continue;
                        }
                        if (this.evtParsed != null)
                            this.evtParsed.Set();

                        nDepth++;

                        if (string.Compare(reader.Name, EmbeddedStrings.DecodeString(7036)) == 0)
                        {
                            if (reader.AttributeCount > 0)
                            {
                                while (reader.MoveToNextAttribute())
                                {
                                    if (string.Compare(reader.Name, EmbeddedStrings.DecodeString(7075)) == 0)
                                    {
                                        // int.TryParse leaves processId at 0 when it fails, and
                                        // the attribute scan then goes on.
                                        if (int.TryParse(reader.Value, out processId))
                                        {
                                            LogPacket(string.Format(NumberFormatInfo.InvariantInfo, EmbeddedStrings.DecodeString(7084), EmbeddedStrings.DecodeString(7036), processId),
                                                PacketDirection.Recv);
                                            // Reconnect path: send the closing line, stop without
                                            // joining this thread, re-arm the sync wait and, if
                                            // OnProcessIdReceived agrees, open a new connection
                                            // with ConnectSync. That call runs on this thread, and
                                            // Start creates a new receive thread because thRecv
                                            // was nulled. This thread then returns and ends.
                                            this.ResetSendRecv(true);
                                            this.Stop(false, EventArgs.Empty);
                                            this.evtSynced.Reset();
                                            if (this.OnProcessIdReceived(processId))
                                                this.ConnectSync(true);
                                            return;
                                        }
                                    }
                                }

                                if (processId != 0)
                                    continue;
                            }

                            LogPacket(string.Format(EmbeddedStrings.DecodeString(7051), reader.Name), PacketDirection.Recv);

                            // The flag is set before OnCompleted releases WaitForSync, so a
                            // released waiter sees true.
                            this.isSynced = true;
                            this.OnCompleted(EventArgs.Empty);
                        }
                        else
                        {
                            this.Stop();
                            return;
                        }
                    }
                    else if (type == XmlNodeType.EndElement)
                    {
                        if (this.evtParsed != null)
                            this.evtParsed.Set();

                        nDepth--;
                        LogPacket(string.Format(EmbeddedStrings.DecodeString(7062), reader.Name), PacketDirection.Recv);

                        this.isSynced = false;

                        this.Stop();

                        this.OnClosed(EventArgs.Empty);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorEventArgs e = new ErrorEventArgs(ex);
                this.OnError(e);
                this.Stop(true, e);
            }
        }

        #region 处理线程

        /// <summary>
        /// 接收端处理线程
        /// </summary>
        private void StartRecv()
        {
            // The whole network stream is parsed as one XML document with no resolver. If the
            // stream cannot be opened or read, OnError is raised and the session fully stops.
            try
            {
                NetworkStream ns = this.client.GetStream();
                XmlTextReader reader = new XmlTextReader(ns);
                reader.XmlResolver = null;
                this.ReadNodes(reader);
                reader.Close();
            }
            catch (Exception ex)
            {
                ErrorEventArgs e = new ErrorEventArgs(ex);
                this.OnError(e);
                this.Stop(true, e);
            }
        }

        /// <summary>
        /// Runs for one connection. Each pass waits for a wake-up or for the rest of the status
        /// interval, then writes every queued task or, if none and synced, one status packet. A
        /// failed task or status write raises OnError, stops the session and ends the thread.
        /// </summary>
        private void StartSend()
        {
            if (this.client != null)
            {
                try
                {
                    NetworkStream ns = this.client.GetStream();
                    StreamWriter writer = new StreamWriter(ns, Encoding.UTF8);
                    Stopwatch watch = Stopwatch.StartNew();
                    TimeSpan last = watch.Elapsed;

                    while (this.IsConnected)
                    {
                        TimeSpan now = watch.Elapsed;
                        // Only the length of the previous pass is subtracted. With the 30000 ms
                        // interval, a wake-up 12000 ms into a wait makes the next wait 30000 -
                        // 12000 = 18000 ms. Max clamps to 0 when a pass ran longer than the
                        // interval.
                        int elapsed = (int)(now - last).TotalMilliseconds;
                        last = now;

                        this.evtAvailable.WaitOne(Math.Max(0, this.statusInterval - elapsed), false);

                        if (!this.IsConnected)
                            break;

                        if (this.sendQueue.Count > 0)
                        {
                            while (this.sendQueue.Count > 0)
                            {
                                PacketTask task = this.sendQueue.Dequeue();
                                try
                                {
                                    // Holds the write up to 20 s for the gate, then re-arms it at
                                    // once, so one signal lets this and later writes through.
                                    this.evtParsed.WaitOne(20000, false);
                                    this.evtParsed.Set();
                                    task.Send(this, writer);
                                    writer.Flush();
                                    // Each write releases one WaitForSent caller.
                                    this.evtStatus.Set();

                                    if (!this.IsConnected)
                                        break;
                                }
                                catch (Exception x)
                                {
                                    this.OnError(new ErrorEventArgs(x));
                                    Stop();
                                    writer.Close();
                                    return;
                                }
                            }
                        }
                        else if (this.isSynced)
                        {
                            // A false result means SendStatus already stopped the session, so the
                            // loop ends.
                            if (!this.SendStatus(writer))
                                break;
                        }
                    }
                    writer.Close();
                }
                catch (Exception x)
                {
                    ErrorEventArgs e = new ErrorEventArgs(x);
                    this.OnError(e);
                    this.Stop(true, e);
                }
            }
        }

        /// <summary>
        /// Writes a fixed string from EmbeddedStrings and raises Status. The packet is not queued,
        /// registered or logged. On failure it raises OnError, fully stops and returns false.
        /// </summary>
        private bool SendStatus(StreamWriter writer)
        {
            bool succeed = false;
            try
            {
                string xml = EmbeddedStrings.DecodeString(7117);

                writer.Write(xml);
                writer.Flush();
                OnStatus(EventArgs.Empty);
                succeed = true;
            }
            catch (Exception x)
            {
                ErrorEventArgs e = new ErrorEventArgs(x);
                OnError(e);
                this.Stop(true, e);
            }

            return succeed;
        }

        /// <summary>
        /// Raised on the send thread after each status packet.
        /// </summary>
        protected void OnStatus(EventArgs e)
        {
            EventHandler handler = this.Status;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Process thread. It drains received packets in order. A packet with an id goes to its
        /// waiting task, every packet goes through the dispatcher, and then ReceiveNode is raised.
        /// When a SynchronizingObject is set, the event is marshalled through its BeginInvoke. Otherwise it runs on
        /// this thread. An exception from one packet is traced and does not stop the loop.
        /// </summary>
        private void StartProcess()
        {
            // A single signal may stand for several PostNode calls, so each wake-up drains the
            // queue completely.
            while (this.IsConnected && this.evtProcessed.WaitOne())  // block until signaled
            {
                while (this.IsConnected && this.recvQueue.Count > 0)
                {
                    try
                    {
                        XmlElement node = this.recvQueue.Dequeue();

                        // Only elements whose id attribute is non-empty are routed to a waiting
                        // task. Every element, with or without an id, still goes to the dispatcher
                        // and to ReceiveNode.
                        string nodeId = node.GetAttribute(EmbeddedStrings.DecodeString(6593));
                        if (!string.IsNullOrEmpty(nodeId))
                        {
                            this.OnComplete(nodeId, node);

                            if (this.evtParsed != null)
                                this.evtParsed.Set();
                        }

                        // Dispatch the message to appropriate subscribers
                        this.packetDispatcher.Dispatch(node);

                        ReceiveNodeHandler handler = this.ReceiveNode;
                        if (handler != null)
                        {
                            if (this.synchronizingObject != null)
                                this.synchronizingObject.BeginInvoke(handler, new object[] { this, node });
                            else
                                handler(this, node);
                        }
                    }
                    catch (Exception x)
                    {
                        // The exception is traced and the loop moves on to the next element.
                        Trace.WriteLine(EmbeddedStrings.DecodeString(7239) + x.Message);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Blocks without a timeout until the send thread marks the task written or the session
        /// drops. Each evtStatus signal releases one waiter, which rechecks its own task and waits
        /// again if it is still unsent.
        /// </summary>
        public bool WaitForSent(PacketTask task)
        {
            if (this.IsConnected)
            {
                while (this.IsConnected && !task.IsSent && this.evtStatus.WaitOne())
                {
                    if (task.IsSent)
                        return true;
                }
            }
            return task.IsSent;
        }

        /// <summary>
        /// Wraps raw text in a StringTask. With wait set, it returns only once the text is written,
        /// or false if the session dropped first. It returns false at once when not connected.
        /// </summary>
        protected bool SendPacket(string packet, bool wait)
        {
            if (this.IsConnected)
            {
                StringTask task = new StringTask(packet);
                bool succeed = this.Send(task);
                if (wait)
                {
                    if (succeed)
                        succeed = this.WaitForSent(task);
                }
                return succeed;
            }
            return false;
        }

        /// <summary>
        /// True means queued, not written. The send thread writes the task in FIFO order after the
        /// wake-up.
        /// </summary>
        public bool Send(PacketTask task)
        {
            if (this.IsConnected)
            {
                this.sendQueue.Enqueue(task);
                this.evtAvailable.Set();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the task by reference. It returns false once the send thread has already
        /// dequeued it.
        /// </summary>
        public bool CancelSend(PacketTask task)
        {
            return this.sendQueue.Remove(task);
        }

        /// <summary>
        /// Fire-and-forget: the packet gets an id when written but is not registered, so a reply
        /// reaches only the dispatcher and ReceiveNode.
        /// </summary>
        public bool PostPacket(Packet packet)
        {
            if (this.IsConnected)
            {
                XmlPacketTask task = new XmlPacketTask(packet);
                return this.Send(task);
            }
            return false;
        }

        /// <summary>
        /// Wraps the query text in an IQQuery and defers to the overload taking an IQQuery.
        /// </summary>
        public IIQAsyncResult SendAsync(IQPacketType packetType, string packetNode, IQResponseEventHandler handler, object userState)
        {
            return SendAsync(packetType, new IQQuery(packetNode), handler, userState);
        }

        public IIQAsyncResult SendAsync(IQPacketType packetType, IQQuery packetQuery, IQResponseEventHandler handler,object userState)
        {
            IQPacket packet = new IQPacket(packetType, packetQuery);
            return SendAsync(packet, handler, userState);
        }

        public IIQAsyncResult SendAsync(IQPacketType packetType, IQQuery packetQuery, SyncCompletedHandler callback, object userState)
        {
            IQPacket packet = new IQPacket(packetType, packetQuery);
            return SendAsync(packet, callback, userState);
        }

        /// <summary>
        /// When the session is down, the task gets a null reply at once, which it turns into an
        /// error reply and completion before the task is returned. The caller therefore always
        /// receives a task that will complete.
        /// </summary>
        public IIQAsyncResult SendAsync(IQPacket packet, IQResponseEventHandler handler, object userState)
        {
            var task = new IQPacketTask(packet, handler, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        public IIQAsyncResult SendAsync(IQPacketType packetType, IQQuery packetQuery, IQResponseEventHandler handler,
            SyncCompletedHandler callback, object userState)
        {
            return SendAsync(new IQPacket(packetType, packetQuery), handler, callback, userState);
        }

        /// <summary>
        /// Same as the other SendAsync overloads, with both a per-reply handler and a completion
        /// callback.
        /// </summary>
        public IIQAsyncResult SendAsync(IQPacket packet, IQResponseEventHandler handler, SyncCompletedHandler callback, object userState)
        {
            var task = new IQPacketTask(packet, handler, callback, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        /// <summary>
        /// Adds a page handler that IQPacketTask calls once for each page of a paged reply.
        /// </summary>
        public IIQAsyncResult SendAsync(IQPacket packet, IQResponseEventHandler handler, SyncPageReadHandler handlerPage,
            SyncCompletedHandler callback, object userState)
        {
            var task = new IQPacketTask(packet, handler, handlerPage, callback, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        public IIQAsyncResult SendAsync(IQPacket packet, SyncCompletedHandler callback, object userState)
        {
            var task = new IQPacketTask(packet, callback, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        /// <summary>
        /// Message variant; a down session likewise completes the task with an error reply before
        /// it is returned.
        /// </summary>
        public IMsgAsyncResult SendMessageAsync(MsgPacket packet, MsgResponseEventHandler handler, object userState)
        {
            var task = new MsgPacketTask(packet, handler, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        public IMsgAsyncResult SendMessageAsync(MsgPacket packet, SyncCompletedHandler callback, object userState)
        {
            var task = new MsgPacketTask(packet, callback, userState);

            bool succeed = Send(task);

            if (!succeed)
                task.OnResponse(this, null);

            return task;
        }

        /// <summary>
        /// Runs on the receive thread for each complete element. With the session log on, or when
        /// the element's type attribute equals one specific value, the full XML is logged.
        /// Otherwise a summary is logged, built from the element name, two attributes and the first
        /// child's name and one attribute. The element is then queued and the process thread woken.
        /// </summary>
        protected virtual void PostNode(XmlElement node)
        {
            if (BaseConfig.Instance.Logger.SessionLog)
            {
                LogPacket(node.OuterXml, PacketDirection.Recv);
            }
            else if (node.GetAttribute(EmbeddedStrings.DecodeString(6488)) == EmbeddedStrings.DecodeString(6502))
            {
                LogPacket(node.OuterXml, PacketDirection.Recv);
            }
            else
            {
                StringBuilder s = new StringBuilder();

                string name = node.Name;
                s.AppendFormat(EmbeddedStrings.DecodeString(7150), name, node.GetAttribute(EmbeddedStrings.DecodeString(6488)), node.GetAttribute(EmbeddedStrings.DecodeString(6593)));
                XmlElement firstElem = node.FirstChild as XmlElement;
                if (firstElem != null)
                {
                    s.AppendFormat(EmbeddedStrings.DecodeString(7203), firstElem.Name, firstElem.GetAttribute(EmbeddedStrings.DecodeString(7234)));
                }
                s.AppendFormat(EmbeddedStrings.DecodeString(7062), name);
                LogPacket(s.ToString(), PacketDirection.Recv);
            }

            this.recvQueue.Enqueue(node);
            // Inform the processing thread
            this.evtProcessed.Set();
        }

        /// <summary>
        /// True when a node was read within the last 5000 ms; for example, a read at tick 100000
        /// checked at 103000 gives 3000, so true.
        /// </summary>
        public bool IsResponding
        {
            get
            {
                int tick = Environment.TickCount;
                return tick - this.lastReceivedTick < 5000;
            }
        }

        /// <summary>
        /// TcpClient.Connected reflects the socket's state as of its last operation, so a peer that
        /// silently went away shows up only after a read or write fails.
        /// </summary>
        public bool IsConnected
        {
            get { return this.client != null && this.client.Connected; }
        }

        /// <summary>
        /// Applied both to the live client and to each client Start creates later.
        /// </summary>
        public int SendTimeout
        {
            get { return this.sendTimeout; }
            set
            {
                this.sendTimeout = value;
                if (this.client != null)
                    this.client.SendTimeout = value;
            }
        }

        /// <summary>
        /// Read at each pass of the send loop, so a change takes effect with the next wait.
        /// </summary>
        public int StatusInterval
        {
            get { return this.statusInterval; }
            set { this.statusInterval = value; }
        }

        public PacketDispatcher PacketDispatcher
        {
            get { return this.packetDispatcher; }
        }

        /// <summary>
        /// Called when the receive thread has read a new packet off the stream.
        /// </summary>
        public event ReceiveNodeHandler ReceiveNode;

        /// <summary>
        /// Raised on the send thread after each status packet is written.
        /// </summary>
        public event EventHandler Status;

        /// <summary>
        /// Delivers replies for one id in order on a thread-pool worker. The first Post creates the
        /// signal and starts the worker; later posts only set the signal. The worker ends after a
        /// final reply, or after 180000 ms with no new node. Nulling the signal at its end means
        /// the next Post starts a fresh worker.
        /// </summary>
        private class ResponseChannel
        {
            private DeviceSession session;
            private string id;
            private IPacketResponseHandler handler;
            private Queue nodes;
            private AutoResetEvent signal;

            public ResponseChannel(DeviceSession session, string id, IPacketResponseHandler handler)
            {
                this.session = session;
                this.id = id;
                this.handler = handler;
                this.nodes = Queue.Synchronized(new Queue());
            }

            /// <summary>
            /// Wakes and releases the worker's signal first, then disposes the handler.
            /// </summary>
            public void Dispose()
            {
                this.CloseSignal();
                this.handler.Dispose();
            }

            /// <summary>
            /// Set before Close, so a worker blocked on the handle wakes. Nulling it under the lock
            /// keeps Post from setting a closed handle.
            /// </summary>
            private void CloseSignal()
            {
                lock (this)
                {
                    EventWaitHandle signal = this.signal;
                    if (signal != null)
                    {
                        signal.Set();
                        signal.Close();
                        this.signal = null;
                    }
                }
            }

            /// <summary>
            /// Enqueues before taking the lock, so either a running worker finds the node or a new
            /// worker starts and drains it.
            /// </summary>
            public void Post(XmlElement node)
            {
                this.nodes.Enqueue(node);
                lock (this)
                {
                    EventWaitHandle signal = this.signal;
                    if (signal != null)
                    {
                        signal.Set();
                    }
                    else
                    {
                        this.signal = new AutoResetEvent(false);
                        ThreadPool.QueueUserWorkItem(this.ProcessNodes, null);
                    }
                }
            }

            /// <summary>
            /// Handles nodes one by one until the handler returns true, meaning the reply is final,
            /// as for the last page. Then the channel leaves the table and is disposed. After a
            /// non-final node with nothing else queued, it waits up to 180 s; if nothing arrives,
            /// the empty queue ends the loop. Exceptions are traced, and the signal is closed in
            /// every case.
            /// </summary>
            private void ProcessNodes(object state)
            {
                WaitHandle signal = this.signal;
                try
                {
                    while (this.nodes.Count > 0)
                    {
                        XmlElement node = (XmlElement)this.nodes.Dequeue();
                        if (this.handler.OnResponse(this, node))
                        {
                            lock (this.session.taskQueue.SyncRoot)
                            {
                                this.session.taskQueue.Remove(this.id);
                            }
                            this.Dispose();
                            break;
                        }
                        if (this.nodes.Count == 0)
                            signal.WaitOne(180000, false);
                    }
                }
                catch (Exception x)
                {
                    Trace.WriteLine(x.Message);
                }
                finally
                {
                    this.CloseSignal();
                }
            }

            /// <summary>
            /// Calls the handler directly on the caller's thread, bypassing the worker;
            /// CancelAllTasks uses this to fail pending tasks with a null node.
            /// </summary>
            public bool OnResponse(object sender, XmlElement node)
            {
                return this.handler.OnResponse(this, node);
            }

            public bool IsCancelled
            {
                get { return this.handler.IsCancelled; }
            }

            public string Id
            {
                get { return this.id; }
            }
        }

        /// <summary>
        /// A Dictionary whose ICollection.SyncRoot serves as the one lock for every table access in
        /// the session.
        /// </summary>
        private class TaskTable : Dictionary<string, ResponseChannel>
        {
            public TaskTable()
            {
            }

            public object SyncRoot
            {
                get { return ((ICollection)this).SyncRoot; }
            }
        }

        /// <summary>
        /// A Queue of elements where each operation locks the queue's own SyncRoot. Dequeue and
        /// Peek on an empty queue throw as Queue does, so callers check Count first.
        /// </summary>
        public class XmlNodeQueue : ICollection
        {
            private Queue queue;
            private object syncRoot;

            public XmlNodeQueue()
            {
                this.queue = new Queue();
                this.syncRoot = this.queue.SyncRoot;
            }

            public void Clear()
            {
                lock (this.syncRoot)
                {
                    this.queue.Clear();
                }
            }

            public object Clone()
            {
                lock (this.syncRoot)
                {
                    return this.queue.Clone();
                }
            }

            /// <summary>
            /// Rebuilds the queue without any reference-equal entry, keeping the others' order; it
            /// returns whether at least one was dropped.
            /// </summary>
            public bool Remove(XmlElement item)
            {
                bool found = false;
                lock (this.syncRoot)
                {
                    Queue rest = new Queue();
                    while (this.queue.Count > 0)
                    {
                        object current = this.queue.Dequeue();
                        if (current != (object)item)
                            rest.Enqueue(current);
                        else
                            found = true;
                    }
                    this.queue = rest;
                }
                return found;
            }

            public bool Contains(XmlElement item)
            {
                lock (this.syncRoot)
                {
                    return this.queue.Contains(item);
                }
            }

            public XmlElement Dequeue()
            {
                lock (this.syncRoot)
                {
                    return (XmlElement)this.queue.Dequeue();
                }
            }

            public void Enqueue(XmlElement item)
            {
                lock (this.syncRoot)
                {
                    this.queue.Enqueue(item);
                }
            }

            public XmlElement Peek()
            {
                lock (this.syncRoot)
                {
                    return (XmlElement)this.queue.Peek();
                }
            }

            public void CopyTo(Array array, int index)
            {
                lock (this.syncRoot)
                {
                    this.queue.CopyTo(array, index);
                }
            }

            /// <summary>
            /// The lock covers only creating the enumerator, so iterating it while another thread
            /// changes the queue fails as Queue enumerators do.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                lock (this.syncRoot)
                {
                    return this.queue.GetEnumerator();
                }
            }

            public int Count
            {
                get
                {
                    lock (this.syncRoot)
                    {
                        return this.queue.Count;
                    }
                }
            }

            public bool IsSynchronized
            {
                get { return true; }
            }

            public object SyncRoot
            {
                get { return this.syncRoot; }
            }
        }

        /// <summary>
        /// Same locked-queue design as XmlNodeQueue, holding tasks for the send thread; Remove is
        /// what CancelSend uses.
        /// </summary>
        public class PacketQueue : ICollection
        {
            private Queue queue;
            private object syncRoot;

            public PacketQueue()
            {
                this.queue = new Queue();
                this.syncRoot = this.queue.SyncRoot;
            }

            public void Clear()
            {
                lock (this.syncRoot)
                {
                    this.queue.Clear();
                }
            }

            public object Clone()
            {
                lock (this.syncRoot)
                {
                    return this.queue.Clone();
                }
            }

            public bool Remove(PacketTask item)
            {
                bool found = false;
                lock (this.syncRoot)
                {
                    Queue rest = new Queue();
                    while (this.queue.Count > 0)
                    {
                        object current = this.queue.Dequeue();
                        if (current != (object)item)
                            rest.Enqueue(current);
                        else
                            found = true;
                    }
                    this.queue = rest;
                }
                return found;
            }

            public bool Contains(PacketTask item)
            {
                lock (this.syncRoot)
                {
                    return this.queue.Contains(item);
                }
            }

            public PacketTask Dequeue()
            {
                lock (this.syncRoot)
                {
                    return (PacketTask)this.queue.Dequeue();
                }
            }

            public void Enqueue(PacketTask item)
            {
                lock (this.syncRoot)
                {
                    this.queue.Enqueue(item);
                }
            }

            public PacketTask Peek()
            {
                lock (this.syncRoot)
                {
                    return (PacketTask)this.queue.Peek();
                }
            }

            public void CopyTo(Array array, int index)
            {
                lock (this.syncRoot)
                {
                    this.queue.CopyTo(array, index);
                }
            }

            public IEnumerator GetEnumerator()
            {
                lock (this.syncRoot)
                {
                    return this.queue.GetEnumerator();
                }
            }

            public int Count
            {
                get
                {
                    lock (this.syncRoot)
                    {
                        return this.queue.Count;
                    }
                }
            }

            public bool IsSynchronized
            {
                get { return true; }
            }

            public object SyncRoot
            {
                get { return this.syncRoot; }
            }
        }

        /// <summary>
        /// Called when the packet queue dequeued the task.
        /// Executes/sends the packet associated with the PacketTask object.
        /// </summary>
        public abstract class PacketTask : BaseAsyncTask
        {
            /// <summary>
            /// Set once by OnPacketSent after the bytes are written and flushed; never cleared.
            /// </summary>
            private bool isSent = false;

            /// <summary>
            /// Called on the send thread with the shared writer. Implementations must call
            /// OnPacketSent, or WaitForSent keeps waiting.
            /// </summary>
            internal protected abstract void Send(DeviceSession session, StreamWriter writer);

            protected PacketTask()
            {
            }

            /// <summary>
            /// Handles the completion of attempted send packet. 
            /// </summary>
            protected void OnPacketSent()
            {
                this.isSent = true;
            }
            /// <summary>
            /// Gets a value indicating whether this packet successfully sent or
            /// failed sending.
            /// </summary>
            /// <value></value>
            public bool IsSent
            {
                get { return this.isSent; }
            }
        }

        /// <summary>
        /// Writes raw text followed by the writer's newline. It is marked sent before being logged,
        /// so a logging failure still counts as written but ends the send thread.
        /// </summary>
        public class StringTask : PacketTask
        {
            string query;

            public StringTask(string query)
            {
                this.query = query;
            }

            protected internal override void Send(DeviceSession session, StreamWriter writer)
            {
                writer.WriteLine(query);
                writer.Flush();

                OnPacketSent();

                session.LogPacket(query, PacketDirection.Send);
            }
        }
        /// <summary>
        /// Serialises a Packet into a new document whose root is NodeName, filled by packet.Save,
        /// and writes its OuterXml without a trailing newline. An id is assigned only when the
        /// packet has none.
        /// </summary>
        public class XmlPacketTask : PacketTask
        {
            protected Packet packet;

            public XmlPacketTask(Packet packet)
            {
                this.packet = packet;
            }

            protected internal override void Send(DeviceSession session, StreamWriter writer)
            {
                // Set the packet wide unique ID before sending.
                if (string.IsNullOrEmpty(this.packet.Id))
                    this.packet.Id = session.GetNextId();

                // Send the packet
                XmlDocument packetDoc = new XmlDocument();
                packetDoc.XmlResolver = null;
                packetDoc.AppendChild(packetDoc.CreateElement(packet.NodeName));
                packet.Save(packetDoc.DocumentElement);
                string packetDocXml = packetDoc.OuterXml;
                writer.Write(packetDocXml);
                writer.Flush();

                // Log the packet
                if (BaseConfig.Instance.Logger.SessionLog)
                {
                    session.LogPacket(packetDocXml, PacketDirection.Send);
                }
                else
                {
                    // Without the session log, only a summary is logged, built the same way as for
                    // received elements in PostNode.
                    XmlElement eventNode = packetDoc.DocumentElement;
                    StringBuilder s = new StringBuilder();
                    string eventName = eventNode.Name;
                    s.AppendFormat(EmbeddedStrings.DecodeString(7150), eventName, eventNode.GetAttribute(EmbeddedStrings.DecodeString(6488)), eventNode.GetAttribute(EmbeddedStrings.DecodeString(6593)));
                    XmlElement firstElem = eventNode.FirstChild as XmlElement;
                    if (firstElem != null)
                    {
                        s.AppendFormat(EmbeddedStrings.DecodeString(7203), firstElem.Name, firstElem.GetAttribute(EmbeddedStrings.DecodeString(7234)));
                    }
                    s.AppendFormat(EmbeddedStrings.DecodeString(7062), eventName);
                    session.LogPacket(s.ToString(), PacketDirection.Send);
                }

                OnPacketSent();
            }
        }
        /// <summary>
        /// A request that expects replies matched by id. Progress goes 5 when the send starts, 10
        /// once written, then 10 to 100 across pages, and 100 on a successful final reply.
        /// </summary>
        public class IQPacketTask : XmlPacketTask, IPacketResponseHandler, IIQAsyncResult
        {
            internal DeviceSession session;
            string id;
            IQResponseEventHandler handler;
            SyncPageReadHandler syncPageReadHandler;
            IQResponseEventArgs rsp;

            public IQPacketTask(IQPacket packet, IQResponseEventHandler handler, SyncPageReadHandler handlerPage, SyncCompletedHandler callback, object userState)
                : base(packet)
            {
                this.handler = handler;
                this.syncPageReadHandler = handlerPage;

                // The callback is attached to Completed, which RaiseCompleted reaches via the base
                // OnCompleted.
                this.Completed += callback;

                this.userState = userState;
            }

            public IQPacketTask(IQPacket packet, IQResponseEventHandler handler, SyncCompletedHandler callback, object userState)
                : this(packet, handler, null, callback, userState)
            {
            }

            public IQPacketTask(IQPacket packet, SyncCompletedHandler callback, object userState)
                : base(packet)
            {
                this.Completed += callback;

                this.userState = userState;
            }

            /// <summary>
            /// Takes only a reply handler, with no completion callback.
            /// </summary>
            public IQPacketTask(Packet packet, IQResponseEventHandler handler, object userState)
                : base(packet)
            {
                this.handler = handler;

                this.userState = userState;
            }

            // 当消息已发送
            protected internal override void Send(DeviceSession session, StreamWriter writer)
            {
                // The session is remembered so Cancel can reach it. The id is assigned once and
                // reused if the task is sent again. Setting packet.Id here stops base.Send from
                // drawing a second id, and registration happens before the write so no reply can
                // arrive unmatched.
                this.session = session;
                OnProgress(5);
                // Set an unique ID to enable response reading.
                if (string.IsNullOrEmpty(this.id))
                {
                    this.id = session.GetNextId();
                    packet.Id = this.id;
                }
                session.PostTask(this.id, this);

                // Send the packet
                base.Send(session, writer);

                OnProgress(10);
            }

            /// <summary>
            /// Cancelling an incomplete task removes it from the send queue and, if the table lock
            /// is free, from the task table. It then reports a cancelled reply and completes. session
            /// is null until the task has been sent, and then only the callbacks run.
            /// </summary>
            public override void Cancel()
            {
                 if (!this.IsCancelled)
                {
                    if (!this.IsCompleted)
                    {
                        base.Cancel();

                        DeviceSession session = this.session;

                        if (session != null && this.id != null)
                        {
                            session.CancelSend(this);
                            session.TryUnregisterTask(this.id);
                        }

                        // The cancelled reply reaches the handler and completion callbacks before
                        // Complete.
                        OnResponse(new IQResponseEventArgs(IQResponseType.cancelled, this.userState));

                        Complete();

                        this.session = null;
                    }
                }
            }

            /// <summary>
            /// Progress jumps to 100 only for a successful reply; error and cancelled replies keep
            /// their last percent.
            /// </summary>
            void OnResponse(IQResponseEventArgs e)
            {
                if (LastPercent < 100 && e.State == IQResponseType.response)
                    OnProgress(100);

                IQResponseEventHandler h = this.handler;
                if (h != null)
                    h(this, e);

                RaiseCompleted(e.ToSyncCompletedEventArgs(this.UserState));
            }

            /// <summary>
            /// Left empty so base code calling OnCompleted does nothing. Completed subscribers are
            /// reached only through RaiseCompleted, which calls the base directly.
            /// </summary>
            protected override void OnCompleted(SyncCompletedEventArgs e)
            {
            }

            protected void RaiseCompleted(SyncCompletedEventArgs e)
            {
                base.OnCompleted(e);
            }

            /// <summary>
            /// Maps page progress into 10..100 with integer math: 50% gives 10 + 4500/100 = 55, and
            /// 33% gives 10 + 2970/100 = 39. Page items come from the rsp field set by the caller.
            /// Completion is raised only with the last page.
            /// </summary>
            void OnReadPageResponse(IQResponseEventArgs e, IQResponse r)
            {
                OnProgress(10 + r.ProgressPercentage * 90 / 100);
                
                IQResponseEventHandler h = this.handler;
                if (this.handler != null)
                    h(this, e);

                SyncPageReadHandler ph = this.syncPageReadHandler;
                if (ph != null)
                {
                    ph(this, new SyncPageReadEventArgs(r.PageIndex, r.PageCount, r.PageSize, r.Total, rsp.PageItems));
                }

                if (r.IsLastPage)
                    RaiseCompleted(e.ToSyncCompletedEventArgs(this.UserState));
            }


            /// <summary>
            /// Called when response to this task is received or an error occurred
            /// while attempting to receive a response to this task.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="node"></param>
            public bool OnResponse(object sender, XmlElement node)
            {
                // Returning false tells the channel more pages follow; true means final, and the
                // task is completed first. A null node, sent when the session stops or the send
                // fails, becomes an error reply. An exception is traced, and the task still
                // completes and returns true.
                try
                {
                    if (node != null)
                    {
                        rsp = new IQResponseEventArgs(node, this.userState);
                        IsSuccess = (rsp.State == IQResponseType.response);

                        if (!IsSuccess)
                        {
                            ErrorCode = rsp.ErrorCode;
                            ErrorText = rsp.ErrorText;
                        }

                        IQResponse packetResponse = rsp.ResponsePacket.Response;
                        if (packetResponse != null && packetResponse.IsPaging)
                        {
                            this.OnReadPageResponse(rsp, packetResponse);
                            if (!packetResponse.IsLastPage)
                                return false;
                        }
                        else
                            this.OnResponse(rsp);
                    }
                    else
                    {
                        rsp = new IQResponseEventArgs(IQResponseType.error, this.userState);
                        IsSuccess = (rsp.State == IQResponseType.response);

                        this.OnResponse(rsp);
                    }
                }
                catch (Exception x)
                {
                    Trace.WriteLine(x.Message);
                }

                Complete();
                return true;
                
            }

            public string Id { get { return id; } }

            /// <summary>
            /// Before any reply, this creates and keeps an error reply, so later reads see the same
            /// object.
            /// </summary>
            public IQResponseEventArgs Response
            {
                get
                {
                    return rsp ?? (rsp = new IQResponseEventArgs(IQResponseType.error, this.userState));
                }
            }

            public IQResponseType State
            {
                get
                {
                    return (rsp == null) ? IQResponseType.error : rsp.State;
                }
            }

            public int Percent
            {
                get
                {
                    return this.LastPercent;
                }
            }

            public IQPacket Packet
            {
                get { return (IQPacket)packet; }
            }

            /// <summary>
            /// Exposes cancellation to the OnComplete sweep, which removes cancelled channels from
            /// the table.
            /// </summary>
            bool IPacketResponseHandler.IsCancelled
            {
                get { return this.IsCancelled; }
            }
        }

        /// <summary>
        /// A message request answered by a single reply. Progress is 25 when the send starts, 50
        /// once written, 75 when the reply arrives, then 100. Success means the reply's state is
        /// notify.
        /// </summary>
        public class MsgPacketTask : XmlPacketTask, IPacketResponseHandler, IMsgAsyncResult
        {
            internal DeviceSession session;
            string id;
            MsgResponseEventHandler handler;
            MsgResponseEventArgs rsp;

            public MsgPacketTask(MsgPacket packet, SyncCompletedHandler callback, object userState)
                : base(packet)
            {
                this.Completed += callback;

                this.userState = userState;
            }

            public MsgPacketTask(MsgPacket packet, MsgResponseEventHandler handler, object userState)
                : base(packet)
            {
                this.handler = handler;
                this.userState = userState;
            }

            // 当消息发出时做的事
            protected internal override void Send(DeviceSession session, StreamWriter writer)
            {
                // As in IQPacketTask, the id is fixed once and the channel is registered before
                // the write.
                this.session = session;
                OnProgress(25);
                // Set an unique ID to enable response reading.
                if (string.IsNullOrEmpty(this.id))
                {
                    this.id = session.GetNextId();
                    packet.Id = this.id;
                 }
                session.PostTask(this.id, this);

                // Send the packet
                base.Send(session, writer);

                OnProgress(50);
            }

            /// <summary>
            /// Runs only while not completed. It drops the task from the queue and table when it
            /// was already sent, reports cancelled, completes and forgets the session.
            /// </summary>
            public override void Cancel()
            {
                if (!this.IsCompleted)
                {
                    base.Cancel();

                    DeviceSession session = this.session;

                    if (session != null && this.id != null)
                    {
                        session.CancelSend(this);
                        session.TryUnregisterTask(this.id);
                    }

                    OnResponse(new MsgResponseEventArgs(MsgResponseType.cancelled, this.userState));

                    Complete();

                    this.session = null;
                }
            }

            /// <summary>
            /// The handler's sender is the session, which is null for a task cancelled before it
            /// was sent.
            /// </summary>
            void OnResponse(MsgResponseEventArgs e)
            {
                MsgResponseEventHandler h = this.handler;
                if (h != null)
                    h(this.session, e);
            }

            /// <summary>
            /// Called when response to this task is received or an error occurred
            /// while attempting to receive a response to this task.
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="node"></param>
            public bool OnResponse(object sender, XmlElement node)
            {
                // Any reply, or a null node, is final: the task completes and the method returns
                // true, so the channel is removed after one reply.
                try
                {
                    OnProgress(75);

                    if (node != null)
                        rsp = new MsgResponseEventArgs(node, this.userState);
                    else
                        rsp = new MsgResponseEventArgs(MsgResponseType.error, this.userState);

                    IsSuccess = (rsp.State == MsgResponseType.notify);

                    OnProgress(100);

                    OnResponse(rsp);
                }
                catch (Exception x)
                {
                    Trace.WriteLine(x.Message);
                }

                Complete();
                return true;
            }

            public string Id { get { return id; } }

            public MsgResponseEventArgs Response
            {
                get
                {
                    // Before any reply, this creates and keeps an error reply.
                    return rsp ?? (rsp = new MsgResponseEventArgs(MsgResponseType.error, this.UserState));
                }
            }

            public MsgResponseType State
            {
                get
                {
                    return (rsp == null) ? MsgResponseType.error : rsp.State;
                }
            }

            public MsgPacket Packet
            {
                get { return (MsgPacket)packet; }
            }

            bool IPacketResponseHandler.IsCancelled
            {
                get { return this.IsCancelled; }
            }
        }
    }

}
