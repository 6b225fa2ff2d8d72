/*
 * Extension methods treat a COM IStream as a source to copy into a .NET Stream or a file, either
 * synchronously through InternalCopyTo or asynchronously by building an AsyncCopyStreamTask or its
 * file subclass. Public entry points check the buffer size and both ends and then delegate, while
 * the shorter overloads fill in DefaultBufferSize, a null completion handler and null state.
 * AsyncCopyStreamTask.OnWork measures the remaining source length, copies in chunks while
 * reporting integer percentage progress, and falls back to a growing estimate when the length
 * cannot be read. TotalLength and CopiedLength expose the counters that OnWork updates.
 */
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using System;

namespace ZALRELIN.Device.COMStream
{
    /// <summary>
    /// Com流扩展
    /// </summary>
    public static partial class COMStreamHelper
    {
        /// <summary>
        /// 默认缓冲区大小 80KB
        /// </summary>
        public const int DefaultBufferSize = 81920;
        /// <summary>
        /// 指示输入流是否可读
        /// </summary>
        /// <param name="This"></param>
        /// <returns></returns>
        public static bool CanRead(this IStream This)
        {
            // CanRead, CanWrite and CanSeek all reduce to a null test, so any non-null IStream
            // reports all three as true.
            return This != null;
        }
        /// <summary>
        /// 指示输入流是否可写
        /// </summary>
        /// <param name="This"></param>
        /// <returns></returns>
        public static bool CanWrite(this IStream This)
        {
            return This != null;
        }
        /// <summary>
        /// 指示输入流是否可搜索
        /// </summary>
        /// <param name="This"></param>
        /// <returns></returns>
        public static bool CanSeek(this IStream This)
        {
            return This != null;
        }
        /// <summary>
        /// 将整个输入流读到目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        public static void CopyTo(this IStream This, Stream destination)
        {
            // Uses the 81920-byte default buffer.
            This.CopyTo(destination, DefaultBufferSize);
        }
        /// <summary>
        /// 将整个输入流读到目标文件
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destinationPath"></param>
        /// <param name="bufferSize"></param>
        public static void CopyTo(this IStream This, string destinationPath, int bufferSize)
        {
            // File.Create creates or truncates the file, and the using block closes it even when
            // the copy throws.
            using (Stream destination = File.Create(destinationPath))
            {
                This.CopyTo(destination);
            }
        }

        /// <summary>
        /// 将此输入流中的字节使用指定的字节数缓冲区大小写到另一个输出流，并将错误标准指定给目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        /// <param name="bufferSize">缓冲区大小</param>
        public static void CopyTo(this IStream This, Stream destination, int bufferSize)
        {
            // Checks run in a set order: buffer size, null destination, closed ends, then
            // unsupported direction.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Positive number required.");

            if (destination == null)
                throw new ArgumentNullException("destination");

            // Because CanRead and CanWrite are both null tests, a null source fails here with
            // ObjectDisposedException.
            if (!This.CanRead())
            {
                if (!This.CanWrite())
                    throw new ObjectDisposedException("source", "Stream closed.");
            }
            // A disposed .NET stream reports both CanRead and CanWrite as false and throws here; a
            // read-only destination passes this check and fails at the CanWrite test below with
            // NotSupportedException.
            if (!destination.CanRead)
            {
                if (!destination.CanWrite)
                    throw new ObjectDisposedException("destination", "Stream closed.");
            }
            if (!This.CanRead())
                throw new NotSupportedException("Unreadable Stream.");

            if (!destination.CanWrite)
                throw new NotSupportedException("Unwritable Stream.");

            InternalCopyTo(This, destination, bufferSize);
        }
        /// <summary>
        /// Allocates one buffer of bufferSize bytes and reuses it for every chunk.
        /// </summary>
        static void InternalCopyTo(this IStream This, Stream destination, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int n;
            // The loop ends when Read returns zero or less. Only the n bytes returned are written,
            // so a final read of 100 bytes into an 81920-byte buffer writes 100 bytes.
            while ((n = This.Read(buffer, 0, bufferSize)) > 0)
            {
                destination.Write(buffer, 0, n);
            }
        }
        /// <summary>
        /// 异步将整个输入流读到目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination)
        {
            // Builds the task with the default buffer size and no completion handler or user
            // state.
            return This.CopyToAsync(destination, DefaultBufferSize);
        }
        /// <summary>
        /// 异步将整个输入流读到目标文件
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destinationPath"></param>
        /// <param name="bufferSize"></param>
        public static AsyncTask CopyToAsync(this IStream This, string destinationPath, int bufferSize)
        {

            // Passes a null completion handler and null user state.
            return This.CopyToAsync(destinationPath, bufferSize, null, null);
        }
        /// <summary>
        /// 异步将整个输入流读到目标文件
        /// </summary>
        /// <param name="destinationPath"></param>
        /// <param name="bufferSize"></param>
        public static AsyncTask CopyToAsync(this IStream This, string destinationPath, int bufferSize, IAsyncTaskCompletedEventHandler complted, object userState)
        {
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Positive number required.");

            // Only null is rejected here; the directory and the file are created later in
            // AsyncCopyStreamToFile.OnWork, so path errors appear when the work runs.
            if (destinationPath == null)
                throw new ArgumentNullException("destination");


            if (!This.CanRead())
            {
                if (!This.CanWrite())
                    throw new ObjectDisposedException("source", "Stream closed.");
            }

            if (!This.CanRead())
                throw new NotSupportedException("Unreadable Stream.");

            // The returned task is only constructed here; this method calls nothing else on it.
            AsyncCopyStreamToFile asyncTask = new AsyncCopyStreamToFile(This, destinationPath, bufferSize, complted, userState);

            return asyncTask;
        }
        /// <summary>
        /// 异步将此输入流中的字节使用指定的字节数缓冲区大小写到另一个输出流，并将错误标准指定给目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        /// <param name="complted">完成时掉哟个</param>
        /// <param name="userState">自消义状态</param>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, IAsyncTaskCompletedEventHandler complted, object userState)
        {
            // Keeps the caller's handler and state but uses the default buffer size.
            return This.CopyToAsync(destination, DefaultBufferSize, complted, userState);
        }
        /// <summary>
        /// 异步将此输入流中的字节使用指定的字节数缓冲区大小写到另一个输出流，并将错误标准指定给目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        /// <param name="bufferSize">缓冲区大小</param>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, int bufferSize)
        {
            // Delegates with no completion handler or user state.
            return This.CopyToAsync(destination, DefaultBufferSize, null, null);
        }

        /// <summary>
        /// 异步将此输入流中的字节使用指定的字节数缓冲区大小写到另一个输出流，并将错误标准指定给目标输出流。
        /// </summary>
        /// <param name="This">输入流</param>
        /// <param name="destination">目标输出流</param>
        /// <param name="bufferSize">缓冲区大小</param>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, int bufferSize, IAsyncTaskCompletedEventHandler complted, object userState)
        {
            // Runs the same argument checks as the synchronous CopyTo, so bad input throws at once
            // instead of inside the task.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Positive number required.");

            if (destination == null)
                throw new ArgumentNullException("destination");

            if (!This.CanRead())
            {
                if (!This.CanWrite())
                    throw new ObjectDisposedException("source", "Stream closed.");
            }
            if (!destination.CanRead)
            {
                if (!destination.CanWrite)
                    throw new ObjectDisposedException("destination", "Stream closed.");
            }
            if (!This.CanRead())
                throw new NotSupportedException("Unreadable Stream.");

            if (!destination.CanWrite)
                throw new NotSupportedException("Unwritable Stream.");

            // The task keeps references to both streams; the destination passed in is not closed
            // by the task.
            AsyncCopyStreamTask asyncTask = new AsyncCopyStreamTask(This, destination, bufferSize, complted, userState);

            return asyncTask;
        }
    }

    /// <summary>
    /// 异步复制输入流到输出流
    /// </summary>
    public class AsyncCopyStreamTask : AsyncTask
    {
        /// <summary>
        /// 源流
        /// </summary>
        protected IStream source;
        /// <summary>
        /// 目标流
        /// </summary>
        protected Stream destination;
        /// <summary>
        /// OnWork can shrink this value to fit a short source, and the smaller value stays for any
        /// later run.
        /// </summary>
        int bufferSize;

        /// <summary>
        /// 异步复制输入流到输出流
        /// </summary>
        /// <param name="source">输入流</param>
        /// <param name="destination">输出流</param>
        /// <param name="bufferSize">缓冲区大小</param>
        public AsyncCopyStreamTask(IStream source, Stream destination, int bufferSize)
            : this(source, destination, bufferSize, null, null)
        {
        }
        /// <summary>
        /// 异步复制输入流到输出流
        /// </summary>
        /// <param name="source">输入流</param>
        /// <param name="destination">输出流</param>
        /// <param name="bufferSize">缓冲区大小</param>
        /// <param name="complted">完成时执行的方法</param>
        /// <param name="userState">用户自定义值</param>
        public AsyncCopyStreamTask(IStream source, Stream destination, int bufferSize, IAsyncTaskCompletedEventHandler complted, object userState)
            : base((SyncCompletedHandler)null, userState)
        {
            this.source = source;
            this.destination = destination;
            this.bufferSize = bufferSize;
            // The handler is attached to AsyncCompleted; a null handler leaves the event
            // unchanged.
            this.AsyncCompleted += complted;
        }
        /// <summary>
        /// Set during OnWork to the bytes expected: the remaining source length, or a 20971520-byte
        /// (20 × 1024 × 1024) estimate that grows when the length is unknown.
        /// </summary>
        long totalLength;
        /// <summary>
        /// Running count of bytes written to the destination, reset to zero at the start of each
        /// OnWork.
        /// </summary>
        long copiedLength;
        /// <summary>
        /// 异步复制源流到目标流
        /// </summary>
        /// <param name="workUserState">用户自定义参数</param>
        /// <returns>复制是否完整</returns>
        protected override bool OnWork(object workUserState)
        {
            // Becomes true only when reading the source length throws, which switches the loop
            // into estimate mode.
            bool IsEstimates = false;

            totalLength = 20971520L;

            try
            {
                // For a non-null source this branch is always taken, so the count is Length minus
                // Position: the bytes left from the current position.
                if (source.CanSeek())
                {
                    totalLength = source.Length() - source.Position();
                }
                else
                {
                    totalLength = source.Length();
                }
            }
            catch (Exception ex)
            {
                // The 20971520-byte default stays in place as the estimate, and the failure is
                // logged rather than rethrown.
                IsEstimates = true;
                ZALRELIN.Common.Loger.Write("获取文件长度失败", ex);
            }

            copiedLength = 0;

            // A zero-length source skips copying, and the method returns true because 0 equals 0.
            if (totalLength > 0L)
            {
                int n = 0, lastProgress = 0;
                // Shrinks the buffer to the expected size, but never below 4096 bytes: an expected
                // 1000 bytes gives 4096, and 50000 gives 50000.
                if (bufferSize > totalLength)
                    bufferSize = (int)Math.Max(4096L, totalLength);
                byte[] buffer = new byte[bufferSize];

                // Cancellation is checked before each read, so a cancel stops the copy after at
                // most one more chunk.
                while (!IsCancelled && (n = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, n);
                    copiedLength += n;
                    // Integer percentage: 40960 bytes copied of 81920 gives 50.
                    int newProgress = (int)((copiedLength * 100) / totalLength);
                    // In estimate mode, reaching 90% adds another 20971520 bytes to the estimate.
                    // Example: 18874368 copied of 20971520 is 90%, so the total becomes 41943040
                    // and progress is recomputed as 45.
                    if (IsEstimates && newProgress >= 90)
                    {
                        totalLength += 20971520L;
                        newProgress = (int)((copiedLength * 100) / totalLength);
                    }
                    // Progress is only reported when it rises, so the drop after an estimate grows
                    // is never reported and listeners never see it go backwards.
                    if (newProgress > lastProgress)
                    {
                        if (!IsCancelled)
                        {
                            OnProgress(newProgress, source);
                        }
                        lastProgress = newProgress;
                    }
                    // Estimate mode reads until the source is exhausted. Exact mode stops once the
                    // expected byte count is reached, even if the source holds more.
                    if (IsEstimates) continue;
                    if (copiedLength >= totalLength) break;
                }

                if (IsEstimates)//预估还是要以实际值为准
                {
                    if (!IsCancelled)
                    {
                        if (IsSuccess)
                        {
                            // Replaces the estimate with the real count, so the return value is
                            // true and TotalLength reports the true size.
                            totalLength = copiedLength;
                            if (lastProgress < 100)
                            {
                                lastProgress = 100;
                                OnProgress(lastProgress, source);
                            }
                        }
                    }
                }
            }

            // In exact mode a source that ends early, or a cancel before the end, yields false.
            return copiedLength == totalLength;
        }
        /// <summary>
        /// 源总大小
        /// </summary>
        public long TotalLength
        {
            get { return totalLength; }
        }
        /// <summary>
        /// 已复制大小
        /// </summary>
        public long CopiedLength
        {
            get { return copiedLength; }
        }
    }
}
