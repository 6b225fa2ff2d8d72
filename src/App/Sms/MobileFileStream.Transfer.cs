using System;
using System.IO;
using ZALRELIN.Device;

namespace App.Sms
{
    /// <summary>
    /// The transfer half of the stream: each request is a StateBlock written on the data channel (the block's
    /// number, what is asked, how many bytes and from where), and the agent answers with a StateBlock whose count
    /// is the number of bytes it sends or takes, negative when it refuses.
    /// </summary>
    partial class MobileFileStream
    {
        /// <summary>
        /// Asks for count bytes from the current position; the answer is how many bytes follow on the channel.
        /// </summary>
        private long RequestRead(long count)
        {
            return Request(StateKind.Read, count);
        }

        /// <summary>
        /// Announces count bytes written at the current position; true when the agent takes them.
        /// </summary>
        private bool RequestWrite(long count)
        {
            return Request(StateKind.Write, count) >= 0;
        }

        /// <summary>
        /// Tells the agent that the transfer is over; a channel that is already gone needs no notice.
        /// </summary>
        private void ReleaseTransfer()
        {
            if (this.session != null && this.session.IsConnected)
            {
                try
                {
                    Send(new StateBlock(this.blockIndex++, StateKind.Close, 0, this.position));
                }
                catch (IOException)
                {
                }
            }
        }

        private long Request(StateKind kind, long count)
        {
            Send(new StateBlock(this.blockIndex++, kind, count, this.position));
            return Receive().count;
        }

        private unsafe void Send(StateBlock block)
        {
            byte[] data = new byte[StateBlock.Size];
            for (int i = 0; i < StateBlock.Size; i++)
            {
                data[i] = block.rawBlock[i];
            }
            Stream stream = this.session.DataStream;
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }

        private unsafe StateBlock Receive()
        {
            byte[] data = new byte[StateBlock.Size];
            Stream stream = this.session.DataStream;
            int read = 0;
            while (read < data.Length)
            {
                int n = stream.Read(data, read, data.Length - read);
                if (n <= 0)
                {
                    throw new MobileIOException("The data channel closed during a transfer request.");
                }
                read += n;
            }
            StateBlock block = new StateBlock();
            for (int i = 0; i < StateBlock.Size; i++)
            {
                block.rawBlock[i] = data[i];
            }
            return block;
        }
    }

    /// <summary>
    /// The agent refused to open a file stream, with its error code when it gave one.
    /// </summary>
    internal class AndroidFileStreamException : MobileIOException
    {
        public AndroidFileStreamException(string message)
            : base(message)
        {
        }

        public AndroidFileStreamException(string message, int errorCode)
            : base(message, errorCode)
        {
        }
    }
}
