using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Manages the helper service on the phone; its operations run asynchronously with a completion
    /// handler and userState.
    /// </summary>
    public interface IDaemonManager : IMobileReadSync
    {
        /// <summary>
        /// 服务进程名
        /// </summary>
        string PackageName { get; }

        /// <summary>
        /// 守护进程的程序版本
        /// </summary>
        string Version { get; }

        /// <summary>
        /// 是否安装了服务进程
        /// </summary>
        bool Exists { get; }

        /// <summary>
        /// 服务的工作进程是否被root权限启动，只有被授权的进程才能有操作文件的权限
        /// </summary>
        bool HasRootPower { get; }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask Start(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask Stop(SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 安装服务
        /// </summary>
        /// <param name="source">服务的apk文件</param>
        /// <param name="options">安装选项</param>
        /// <param name="completed">安装进度回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask Install(IStreamSource source, AppInstallOptions options, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 卸载服务
        /// </summary>
        /// <param name="options">卸载选项</param>
        /// <param name="completed">卸载进度回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask UnInstall(AppUninstallOptions options, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 检查更新服务进程
        /// </summary>
        /// <param name="completed">检查更新完成时调用的回调方法</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask CheckUpdateDaemon(SyncCompletedHandler completed, object userState);
    }
}
