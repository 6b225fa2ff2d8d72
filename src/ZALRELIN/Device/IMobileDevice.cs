using System;
using System.Drawing;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 手机设备的模型接口
    /// </summary>
    public interface IMobileDevice : IDisposable
    {
        /// <summary>
        /// 设备通讯连接
        /// </summary>
        IDeviceConnection Connection { get; }

        /// <summary>
        /// 功能支持的能力
        /// </summary>
        DeviceCapacitabilities Capacitabilities { get; }

        /// <summary>
        /// 设备信息
        /// </summary>
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// WiFi 设备的服务程序管理
        /// </summary>
        IDaemonManager DaemonManager { get; }

        /// <summary>
        /// 获取设备的屏幕外观
        /// </summary>
        /// <returns>返回屏幕外观</returns>
        Bitmap GetScreenshot();

        /// <summary>
        /// 设备设置
        /// </summary>
        IDeviceSettings Settings { get; }

        /// <summary>
        /// 设备统计信息
        /// </summary>
        IDataStatistics Statistics { get; }

        /// <summary>
        /// 若版本不支持分区，恒为true。若版本支持分区，则判断是否存在此位置
        /// </summary>
        bool IsStorageExists { get; }

        /// <summary>
        /// 存储空间信息
        /// </summary>
        IStorageSpaceInfos StorageInfos { get; }

        /// <summary>
        /// 文件管理器
        /// </summary>
        IFileManager FileManager { get; }

        /// <summary>
        /// 联系人管理器
        /// </summary>
        IContactManager ContactManager { get; }

        /// <summary>
        /// 短信管理器
        /// </summary>
        ISmsManager SmsManager { get; }

        /// <summary>
        /// 图片管理器
        /// </summary>
        IPhotoManager PhotoManager { get; }

        /// <summary>
        /// 音乐管理器
        /// </summary>
        IMusicManager MusicManager { get; }

        /// <summary>
        /// 视频管理器
        /// </summary>
        IVideoManager VideoManager { get; }

        /// <summary>
        /// 应用管理器
        /// </summary>
        IAppManager AppManager { get; }

        /// <summary>
        /// 媒体管理器
        /// </summary>
        IMediaLibManager MediaManager { get; }

        /// <summary>
        /// 通话管理器
        /// </summary>
        ICallManager CallManager { get; }

        /// <summary>
        /// 日历管理器
        /// </summary>
        ICalendarManager CalendarManager { get; }
    }
}
