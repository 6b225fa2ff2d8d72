/*
 * Classifies a Stream by where its data comes from, and lets callers attach or detach progress
 * handlers without knowing the concrete stream type. Streams that implement IProgressStream report
 * their own StreamKind and raise ProgressChanged. Each helper tests for that interface and acts
 * only when it is present. Memory, file and unmanaged-memory streams count as Local without the
 * interface. A null or plain stream yields Unknown or is ignored.
 */
using System.IO;
using System.ComponentModel;

namespace A
{
    /// <summary>
    /// stream类型
    /// </summary>
    public enum StreamKind
    {
        Unknown,
        Remote,
        Device,
        Local,
    }

    /// <summary>
    /// 带进度的stream接口
    /// </summary>
    public interface IProgressStream
    {
        /// <summary>
        /// stream类型
        /// </summary>
        StreamKind Kind { get; }

        /// <summary>
        /// 进度更新变更接口
        /// </summary>
        event ProgressChangedEventHandler ProgressChanged;
    }


    /// <summary>
    /// stream相关的静态方法
    /// </summary>
    [VSK]
    public static class StreamUtil
    {
        /// <summary>
        /// 根据stream获取底层类型
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [VSK]
        public static StreamKind GetStreamKind(Stream value)
        {
            if (value != null)
            {
                //内存、文件、非托管类型
                if (value is MemoryStream || value is FileStream || value is UnmanagedMemoryStream)
                {
                    return StreamKind.Local;
                }
                IProgressStream progressStream = value as IProgressStream;
                if (progressStream != null)
                {
                    return progressStream.Kind;
                }
            }
            return StreamKind.Unknown;
        }

        /// <summary>
        /// 添加stream进度更新
        /// </summary>
        /// <param name="value"></param>
        /// <param name="changedHandler"></param>
        [VSK]
        public static void AddProgressChanged(Stream value, ProgressChangedEventHandler changedHandler)
        {
            if (value != null)
            {
                IProgressStream progressStream = value as IProgressStream;
                if (progressStream != null)
                {
                    // A stream without the interface drops the handler silently, with no error and
                    // no progress events; pass the same handler to RemoveProgressChanged to detach
                    // it.
                    progressStream.ProgressChanged += changedHandler;
                }
            }
        }

        /// <summary>
        /// 删除stream进度更新
        /// </summary>
        /// <param name="value"></param>
        /// <param name="changedHandler"></param>
        [VSK]
        public static void RemoveProgressChanged(Stream value, ProgressChangedEventHandler changedHandler)
        {
            if (value != null)
            {
                IProgressStream progressStream = value as IProgressStream;
                if (progressStream != null)
                {
                    progressStream.ProgressChanged -= changedHandler;
                }
            }
        }
    }
}
