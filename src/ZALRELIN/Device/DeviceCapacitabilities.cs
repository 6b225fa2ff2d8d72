using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定操作能力的常量
    /// </summary>
    public enum DeviceCapacitabilities
    {
        /// <summary>
        /// 无操作能力。
        /// </summary>
        None = 0,
        /// <summary>
        /// 支持进程监控。
        /// </summary>
        ProcessManager = 1 << 0,
        /// <summary>
        /// 支持后台服务。
        /// </summary>
        Daemon = 1 << 1,
        /// <summary>
        /// 支持文件管理。
        /// </summary>
        FileManagable = 1 << 2,
        /// <summary>
        /// 支持应用管理。
        /// </summary>
        AppManagable = 1 << 3,
        /// <summary>
        /// 支持联系人管理。
        /// </summary>
        Contact = 1 << 4,
        /// <summary>
        /// 支持短信息管理。
        /// </summary>
        Sms = 1 << 5,
        /// <summary>
        /// 支持呼叫记录管理。
        /// </summary>
        CallLog = 1 << 6,
        /// <summary>
        /// 支持日历记录管理。
        /// </summary>
        Calendar = 1 << 7,
        /// <summary>
        /// 支持通讯闹钟的读取和写入。
        /// </summary>
        Alarm = 1 << 8,
        /// <summary>
        /// 支持浏览器收藏夹的读取和写入。
        /// </summary>
        BrowserMark = 1 << 9,
        /// <summary>
        /// 支持便签的读取和写入。
        /// </summary>
        Notes = 1 << 10,
        /// <summary>
        /// 支持电子邮件的读取和写入。
        /// </summary>
        Email = 1 << 11,
        /// <summary>
        /// 支持对图片操作。
        /// </summary>
        Photo = 1 << 12,
        /// <summary>
        /// 支持对音乐的读取和写入。
        /// </summary>
        Music = 1 << 13,
        /// <summary>
        /// 支持对视频的读取和写入。
        /// </summary>
        Video = 1 << 14,
        /// <summary>
        /// 支持对电话铃声的读取和写入。
        /// </summary>
        RingTone = 1 << 15,
        /// <summary>
        /// 支持录音的读取和写入。
        /// </summary>
        Recording = 1 << 16,
        /// <summary>
        /// 支持快照的读取和写入。
        /// </summary>
        Snapshot = 1 << 17,
        /// <summary>
        /// 支持对图片、视频、音频、铃声的读取和写入。
        /// </summary>
        Media = 1 << 18,
        /// <summary>
        /// 支持对存储器的读取和写入。
        /// </summary>
        Memory = 1 << 19,
        /// <summary>
        /// 支持SIM卡的读取和写入。
        /// </summary>
        Card = 1 << 20,
        /// <summary>
        /// 支持扩展卡的读取和写入。
        /// </summary>
        ExternalCard = 1 << 21,
        /// <summary>
        /// 支持更改资源名称。
        /// </summary>
        Rename = 1 << 22,
        /// <summary>
        /// 支持进入恢复/救援模式。
        /// </summary>
        RestoreMode = 1 << 23,
        /// <summary>
        /// 支持ROOT权限。
        /// </summary>
        Rootable = 1 << 24,
        /// <summary>
        /// 支持清除隐私数据。
        /// </summary>
        ClearPrivacy = 1 << 25,
        /// <summary>
        /// 支持数据统计。
        /// </summary>
        Statistics = 1 << 26,
        /// <summary>
        /// 支持通知应用是否在运行。
        /// </summary>
        IfNotifyAppRunning = 1 << 27,
        /// <summary>
        /// 支持读取设备设置。
        /// </summary>
        GetDeviceSettings = 1 << 28,
        /// <summary>
        /// 支持读取存储空间信息。
        /// </summary>
        StorageInfos = 1 << 29,
        SyncAfterConvert = 1 << 30,

        // The Android device (App.Sms) uses these.
        HwCapability = 1 << 31,
    }
}
