/*
 * Copies one stream into another in chunks, reporting percentage progress and honouring
 * cancellation through an ISyncCallback. Copy resets the callback's result and error text, then
 * loops read, cancellation check, write, and flushes at the end. Any exception becomes a Failure
 * result with error text instead of propagating. Unless notifyCompletion is false, Copy then
 * reports 100%, completes the callback and raises the completed handler with the final result.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace App.Media
{
    class StreamCopier
    {
        /// <summary>
        /// 0x100000 is 1,048,576 bytes. Copy itself uses the bufferSize passed to the constructor.
        /// </summary>
        public const int BufferSize = 0x100000;
        private Stream source;
        private Stream destination;
        ISyncCallback callback;
        SyncCompletedHandler completed;
        int bufferSize;
        bool notifyCompletion = true;

        public StreamCopier(Stream source, Stream destination, ISyncCallback callback, SyncCompletedHandler completed, int bufferSize, bool notifyCompletion)
        {
            if (source == null)
            {
                throw new ArgumentNullException(StringTable.ReadString(69870));
            }
            if (destination == null)
            {
                throw new ArgumentNullException(StringTable.ReadString(69889));
            }
            if (callback == null)
            {
                throw new ArgumentNullException(StringTable.ReadString(69910));
            }
            if (bufferSize <= 0)
            {
                throw new ArgumentNullException(StringTable.ReadString(69931));
            }
            this.source = source;
            this.destination = destination;
            this.callback = callback;
            this.completed = completed;
            this.bufferSize = bufferSize;
            this.notifyCompletion = notifyCompletion;
        }

        /// <summary>
        /// Defaults notifyCompletion to true.
        /// </summary>
        public StreamCopier(Stream source, Stream destination, ISyncCallback callback, SyncCompletedHandler completed, int bufferSize):this(source, destination, callback, completed, bufferSize, true)
        {
        }

        public void Copy()
        {
            callback.Result = SyncResult.Success;
            callback.ErrorText = string.Empty;
            byte[] buffer = new byte[bufferSize];
            int read;
            int lastPercent = 0;
            long copied = 0;
            try
            {
                // Length is read once. A source that cannot report its length throws here, which
                // ends the copy as Failure.
                long length = source.Length;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    copied += read;
                    lock (callback.SyncRoot2)
                    {
                        // The check runs after a read but before the write, so on cancellation the
                        // chunk just read is never written. The flush still runs after the break.
                        if (callback.IsCancelled)
                        {
                            callback.Result = SyncResult.Cancelled;
                            break;
                        }
                    }
                    destination.Write(buffer, 0, read);
                    // With a length of 4 MiB and a 1 MiB buffer, percent goes 25, 50, 75, 100. Min
                    // caps it at 100 if more bytes arrive than Length promised, and progress is
                    // reported only when the value rises.
                    int percent = Math.Min((int)((((double)copied) / ((double)length)) * 100), 100);
                    if (percent > lastPercent)
                    {
                        callback.ReportProgress(percent);
                        lastPercent = percent;
                    }
                }
                destination.Flush();
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(69766), ex.Message), LogLevel.Error);
                callback.Result = SyncResult.Failure;
                callback.ErrorText = StringTable.ReadString(69817);
            }
            // Runs after success, cancellation or failure alike. With notifyCompletion false, the
            // caller must report progress and completion itself.
            if (notifyCompletion)
            {
                callback.ReportProgress(100);
                callback.NotifyComplete();
                if (completed != null)
                {
                    completed(this, new SyncCompletedEventArgs(null, callback.Result, 0, callback.ErrorText));
                }
            }
        }
    }
}
