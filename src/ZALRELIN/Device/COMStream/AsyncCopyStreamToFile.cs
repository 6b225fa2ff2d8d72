/*
 * Copy task whose destination is a file opened only when the work runs. OnWork creates the parent
 * directory if it is missing, creates or truncates the file, stores it in the inherited
 * destination field, and then runs the base copy loop. The using block closes the file whether the
 * copy returns or throws.
 */
using System.Runtime.InteropServices.ComTypes;
using System.IO;

namespace ZALRELIN.Device.COMStream
{
    /// <summary>
    /// 异步复制输入流到指定文件
    /// </summary>
    public class AsyncCopyStreamToFile : AsyncCopyStreamTask
    {
        string destPath;

        /// <summary>
        /// 异步复制输入流到指定文件
        /// </summary>
        /// <param name="source">输入流</param>
        /// <param name="destPath">输出文件</param>
        /// <param name="bufferSize">缓冲区大小</param>
        /// <param name="complted">完成时执行的方法</param>
        /// <param name="userState">用户自定义值</param>
        public AsyncCopyStreamToFile(IStream source, string destPath, int bufferSize, IAsyncTaskCompletedEventHandler complted, object userState)
            : base(source, null, bufferSize, complted, userState)
        {
            this.destPath = destPath;
        }
        /// <summary>
        /// 复制流到文文件
        /// </summary>
        /// <param name="workUserState"></param>
        /// <returns></returns>
        protected override bool OnWork(object workUserState)
        {
            FileInfo info = new FileInfo(destPath);
            // FileInfo.Create fails when the directory does not exist, so the directory is created
            // first.
            if (!info.Directory.Exists) info.Directory.Create();
            using (this.destination = info.Create())
            {
                return base.OnWork(workUserState);
            }
        }
    }
}
