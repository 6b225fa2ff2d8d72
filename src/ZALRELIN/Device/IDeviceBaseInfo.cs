using System;
using System.ComponentModel;

using ZALRELIN.Device.Interop;
using ZALRELIN.Device;
using App.Embedded;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供设备基础信息对象。
    /// </summary>
    public interface IDeviceBaseInfo
    {
        #region 属性

        #region 厂商制订的信息

        ///<summary>
        ///获取设备唯一标识。
        ///</summary>
        string Id { get; }

        ///<summary>
        ///获取设备序列号。
        ///</summary>
        string PSN { get; }

        ///<summary>
        ///获取或设置设备别名或友好名称。
        ///</summary>
        string FriendlyName { get; set; }

        ///<summary>
        ///获取显示名。
        ///</summary>
        string DisplayName { get; }

        ///<summary>
        ///获取系统名称。
        ///</summary>
        string Alias { get; }

        ///<summary>
        ///获取或设置设备厂商。
        ///</summary>
        string Brand { get; set; }
        #endregion

        #region 操作系统制订的信息

        ///<summary>
        ///获取操作系统平台。
        ///</summary>
        PlatformKind OSPlatform { get; }

        /// <summary>
        /// May be null. USBDeviceBaseInfo treats null or major 0 as not yet known and fills it from
        /// the firmware version.
        /// </summary>
        Version OSVersion { get; }

        #endregion

        #region 计算机制订的信息

        ///<summary>
        ///获取及设置设备厂商。
        ///</summary>
        string Manufacturer { get; set; }

        ///<summary>
        ///获取或设置设备型号。
        ///</summary>
        string Model { get; set; }

        string Address { get; set; }
        #endregion

        #region 设备基础信息

        ///<summary>
        ///获取或设置小图标文件。
        ///</summary>
        string SmallIcon { get; set; }

        ///<summary>
        ///获取或设置大图标文件。
        ///</summary>
        string LargeIcon { get; set; }
        ///<summary>
        ///缓存大图标。
        ///</summary>
        string CachedLargeIcon { get; }

        string[] AlternateImages { get; }

        ///<summary>
        ///获取是否为未知设备。
        ///</summary>
        bool IsUnknown { get; }

        /// <summary>
        /// When true, USBDeviceBaseInfo never overwrites Manufacturer from node or portable-device
        /// names.
        /// </summary>
        bool ManufacturerDetected { get; }
        /// <summary>
        /// When true, node product strings do not replace Model, but a portable-device model still
        /// does.
        /// </summary>
        bool ModelDetected { get; }
        ///<summary>
        ///获取设备工作模式。
        ///</summary>
        DeviceWorkingMode WorkingMode { get; set; }
		#endregion

		#endregion

		#region 事件

		event EventHandler Changed;

        #endregion

        #region 方法

        /// <summary>
        /// 异步加载大图。
        /// </summary>
        /// <param name="completed">异步任务完成后回调方法。</param>
        /// <param name="userState">外部传递的信息。</param>
        IAsyncTask LoadLargeImage(SyncCompletedHandler completed, object userState);
		#endregion
	}
}
