using System.Drawing;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 文件管理器接口
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// 文件系统路径格式化。
        /// </summary>
        IDevicePath Path { get; }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="deviceFile"></param>
        /// <param name="sourceStream"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        IAsyncTask PutFile(string deviceFile, IStreamSource sourceStream, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="deviceFile"></param>
        /// <param name="destStream"></param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        IAsyncTask GetFile(string deviceFile, IStreamStorage destStream, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 打开设备上的文件流
        /// </summary>
        /// <param name="deviceFile">文件的绝对路径</param>
        /// <param name="mode">访问方式</param>
        /// <param name="options">文件选项</param>
        /// <returns>文件流</returns>
        Stream Open(string deviceFile, FileStreamAccess mode, FileOptions options);

        /// <summary>
        /// 删除指定文件或者文件夹
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>是否成功</returns>
        bool Delete(string path);

        /// <summary>
        /// 重命名文件
        /// </summary>
        /// <param name="ExistingFileName">存在的文件名称</param>
        /// <param name="newFileName">新的文件名称</param>
        /// <returns>是否成功</returns>
        bool Rename(string ExistingFileName, string newFileName);

        /// <summary>
        /// 复制、移动文件
        /// </summary>
        /// <param name="srcFileName">现在的文件位置</param>
        /// <param name="destFileName">新的文件位置</param>
        /// <param name="copy">true = 复制；false = 移动</param>
        /// <returns>返回移动是否成功</returns>
        IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 文件大小
        /// </summary>
        /// <param name="path"></param>
        /// <returns>指定文件的大小</returns>
        long FileSize(string path);

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="path"></param>
        ///	<returns>如果创建成功，返回true</returns>
        bool CreateDirectory(string path);

        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recursive">删除内部包含的文件夹或文件</param>
        /// <returns>如果删除操作成功，返回true</returns>
        bool DeleteDirectory(string path, bool recursive);

        /// <summary>
        /// 确定文件或者目录是否存在。
        /// </summary>
        /// <param name="path">文件或者目录的绝对路径</param>
        /// <returns>如果文件或者目录存在，返回true</returns>
        bool Exists(string path);

        /// <summary>
        /// 取得文件信息
        /// </summary>
        /// <param name="path">文件或者目录的绝对路径</param>
        /// <returns>文件信息</returns>
        IDeviceFileInfo GetFileInfo(string path);

        /// <summary>
        /// 取得文件HASH值
        /// </summary>
        /// <param name="path">文件的绝对路径</param>
        /// <returns>HASH值</returns>
        string GetFileMd5(string path);

        /// <summary>
        /// 取得目录下所有的指定文件的信息
        /// </summary>
        /// <param name="path">目录的绝对路径</param>
        /// <returns>文件信息迭代器</returns>
        IDeviceFileInfo[] GetFiles(string path);

        /// <summary>
        /// 取得目录下所有的子目录信息
        /// </summary>
        /// <param name="path">目录的绝对路径</param>
        /// <returns>子目录信息的迭代器</returns>
        IDeviceFileInfo[] GetDirectories(string path);

        /// <summary>
        /// 取得目录下所有的子目录和文件信息
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns></returns>
        IDeviceFileInfo[] GetFileAndDirectories(string path);

        /// <summary>
        /// 判断此路径是否是一个目录
        /// </summary>
        /// <param name="path">绝对路径</param>
        /// <returns></returns>
        bool IsDirectory(string path);

        /// <summary>
        /// 取得指定文件或目录的缩略图
        /// </summary>
        /// <param name="storage">保持位置接口</param>
        /// <param name="deviceFile">文件的绝对路径</param>
        /// <param name="resolution">缩略图的大小</param>
        /// <param name="completed">取得缩略图完成时的回调方法</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask GetThumbnail(IStreamStorage storage, string deviceFile, Size resolution, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 搜索关键字匹配的文件。
        /// </summary>
        /// <param name="path">搜索起点所在目录。</param>
        /// <param name="key">（可选）搜索关键词。</param>
        /// <param name="callback">搜索完成时的回调方法。</param>
        /// <param name="pageCompleted">一页搜索完成的回调方法。</param>
        /// <param name="userState">回调参数。</param>
        /// <returns>立即返回操作状态</returns>
        IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState);
    }
}
