/*
 * Copies one stream into another as an AsyncTask and reports progress as whole percentages. OnWork
 * first works out how many bytes are left to copy. If reading the length throws, it starts from a
 * 20 MB guess and raises that guess as the copy goes on. It then sizes the buffer, runs a
 * read/write loop that checks IsCancelled before each read, and flushes the destination unless the
 * task was cancelled. The totals it keeps are exposed through TotalLength and CopiedLength, which
 * change only while OnWork runs.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace System.IO
{
    /// <summary>
    /// 异步复制流任务
    /// </summary>
    public class AsyncCopyStreamTask : AsyncTask
    {
        /// <summary>
        /// 源流
        /// </summary>
        protected Stream source;
        /// <summary>
        /// 目标流
        /// </summary>
        protected Stream destination;
        /// <summary>
        /// OnWork overwrites this value when it clamps the buffer size, so after a run it holds the
        /// adjusted size rather than the constructor argument.
        /// </summary>
        private int bufferSize;//流大小缓存（由于效率 64KB 最好）
        private long totalLength;
        private long copiedLength;

        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="source">要拷贝的流</param>
        /// <param name="destination">要拷贝到的流</param>
        /// <param name="bufferSize">缓存大小</param>
        public AsyncCopyStreamTask(Stream source, Stream destination, int bufferSize)
            : this(source, destination, bufferSize, null, null)
        {

        }

        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="source">要拷贝的流</param>
        /// <param name="destination">要拷贝到的流</param>
        /// <param name="bufferSize">缓存大小</param>
        public AsyncCopyStreamTask(Stream source, Stream destination, int bufferSize, SyncCompletedHandler complted, object userState)
            : base(complted, userState)
        {
            this.source = source;
            this.destination = destination;
            this.bufferSize = bufferSize;
        }

        /// <summary>
        /// 执行工作
        /// </summary>
        /// <param name="workUserState"></param>
        /// <returns></returns>
        protected override bool OnWork(object workUserState)
        {
            // This flag is set only by the catch below, and it switches on the growing-estimate
            // progress logic and the final length correction.
            bool isUnkonwLenth = false;//未知流长度
            //从源流获取待复制的长度
            totalLength = 20 * 1024 * 1024;//20MB
            try
            {
                if (source.CanSeek)
                {
                    // Only the bytes from the current position onward are counted; for example,
                    // Length 1000 at Position 200 gives 800.
                    totalLength = source.Length - source.Position;
                }
                else
                {
                    totalLength = source.Length;
                }
            }
            catch (Exception ex)
            {
                //某些流不支持seek,如果发生异常使用初始值totalLength=20M
                isUnkonwLenth = true;
                Loger.Write("AsyncCopyStreamTask OnWork 获取待复制长度错误，可能流对象不支持seek ：", ex);
            }

            copiedLength = 0;
            if (totalLength > 0)//有执行的必要性
            {
                int read;
                int lastPercent = 0;
                // Example: with 1000 bytes to copy and a requested 81920, the buffer shrinks to
                // 4096; a request of 512 against a large source is raised to 1024.
                if (bufferSize > totalLength)
                {
                    bufferSize = Math.Max(4096, (int)totalLength);
                }
                else if (bufferSize <= 1024)//最小1KB
                {
                    bufferSize = 1024;
                }
                byte[] buffer = new byte[bufferSize];
                while (!IsCancelled && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, read);

                    copiedLength += read;
                    // Example: 40960 of 81920 bytes copied gives 50; the multiply happens on long
                    // values, so large streams do not overflow before the divide.
                    int percent = (int)(copiedLength * 100 / totalLength);
                    // Example: 18 MB copied of a 20 MB guess is 90%, so the guess becomes 40 MB
                    // and percent drops to 45; nothing is reported until percent climbs past the
                    // earlier peak in lastPercent.
                    if (isUnkonwLenth && percent >= 90)
                    {//如果是未知流长度了，每当到达了90%进度时，多加20M
                        totalLength += (20 * 1024 * 1024);//20MB
                        percent = (int)(copiedLength * 100 / totalLength);//修改当前百分比
                    }
                    // Progress is raised only when the percentage grows, so each whole value is
                    // reported at most once and never goes backwards.
                    if (percent > lastPercent)
                    {//修改大于lastPercent的改变
                        if (!IsCancelled)
                        {
                            OnProgress(percent, source);//异步任务进度
                        }
                        lastPercent = percent;
                    }

                }
                if (isUnkonwLenth)
                {//复制完成后修改长度为已复制的长度
                    if (!IsCancelled)
                    {
                        if (IsSuccess)
                        {//成功的情况下，如果<100才会回调
                            // With an unknown length the guess is replaced by the real count, so
                            // the return check below holds and a final 100% is reported if it was
                            // not reached.
                            totalLength = copiedLength;

                            if (lastPercent < 100)
                            {//完成了任务
                                lastPercent = 100;
                                OnProgress(lastPercent, source);//异步任务进度
                            }
                        }

                    }
                }



                if (!IsCancelled)
                {
                    // A cancelled copy is left unflushed.
                    destination.Flush();
                }
            }



            // Returns true when every counted byte was copied; an empty source gives 0 == 0 and
            // true without any read, and a cancelled copy of known length gives false.
            return copiedLength == totalLength;
        }

        /// <summary>
        /// 获取一个值 复制长度
        /// </summary>
        /// <value>总共要复制长度.</value>
        public long TotalLength
        {
            get { return totalLength; }
        }

        /// <summary>
        /// 获取一个值 已复制长度
        /// </summary>
        /// <value>已复制长度.</value>
        public long CopiedLength
        {
            get { return copiedLength; }
        }
    }
}
