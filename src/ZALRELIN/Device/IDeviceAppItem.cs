/*
 * Declares an installed app as file media keyed by int id. It covers naming and version details,
 * icon bytes, storage and memory sizes, system and boot flags, app data folders and a permission
 * map. Put installs from a stream source to a chosen install medium.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IDeviceAppItem : IFileMedia, IDataItem, IIntIdKeyDataItem, IMobileItemSync, IBaseMedia
    {
        /// <summary>
        /// 安装应用。
        /// </summary>
        /// <param name="sourceStream">安装程序文件的来源。</param>
        /// <param name="appInstallMedia">存储应用的位置。</param>
        /// <param name="options">安装选项。</param>
        /// <param name="completed">安装的回调方法。</param>
        /// <param name="userState">给回调方法传入的用户参数。</param>
        /// <returns>返回一个异步操作的状态</returns>
        IAsyncTask Put(IStreamSource sourceStream, AppInstallMedia appInstallMedia, AppInstallOptions options, 
            SyncCompletedHandler completed, object userState);

        string PackageName { get; }
        string DisplayName { get; }
        byte[] IconData { get; }
        string DataPath { get; }
        string Version { get; }
        int VersionCode { get; }
        /// <summary>
        /// CacheSize, DataSize and Memory are longs, so they can hold values beyond the int range.
        /// </summary>
        long CacheSize { get; }
        long DataSize { get; }
        long Memory { get; }
        bool IsSystem { get; }
        bool IsBoot { get; }

        IAppdataDirectoryList Appdatas { get; }
        AppAttributes AppAttributes { get; }

        /// <summary>
        /// Permissions maps string keys to string values and is get-only on this interface.
        /// </summary>
        System.Collections.Generic.IDictionary<string, string> Permissions { get; }

        /// <summary>
        /// 无线安装完成后通知。
        /// </summary>
        event EventHandler WiFiInstallCompleted;
        /// <summary>
        /// 无线卸载完成后通知。
        /// </summary>
        event EventHandler WiFiUnInstallCompleted;
    }
}
