/*
 * Provides service start and stop calls that forward to DriverInstaller, and reads a service's
 * start mode from the local-machine registry key built from the service name. A missing key, a
 * missing value or any failure while reading gives ServiceStartType.Unknown.
 */
using System;
using System.ServiceProcess;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// 服务助手
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="serviceName">要启动的服务名称</param>
        /// <param name="stateChanged">装更改</param>
        /// <returns></returns>
        public static IAsyncTask StartService(string serviceName, out bool stateChanged)
        {
            // May return null when the service cannot be queried or started; stateChanged reports
            // whether a start or continue was attempted.
            return DeviceSupport.DriverInstaller.EnsureServiceRunning(serviceName, out stateChanged);
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="serviceName">要停止的服务名称</param>
        /// <param name="stateChanged">装更改</param>
        /// <returns></returns>
        public static IAsyncTask StopService(string serviceName, out bool stateChanged)
        {
            // May return null in the same way; stateChanged reports whether a stop was requested.
            return DeviceSupport.DriverInstaller.EnsureServiceStopped(serviceName, out stateChanged);
        }

        /// <summary>
        /// 获取服务的启动方式
        /// </summary>
        /// <param name="This"></param>
        /// <returns></returns>
        public static ServiceStartType GetStartType(this ServiceController This)
        {
            // The extension overload uses only ServiceName, so it reads the registry and ignores
            // the controller's cached state.
            return GetStartType(This.ServiceName);
        }

        /// <summary>
        /// 获取服务的启动方式
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static ServiceStartType GetStartType(string serviceName)
        {
            try
            {
                //need to query the registry
                using (var serviceKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(DeviceSupport.EncodedStrings.ReadPackedString(3566), serviceName)))
                {
                    // A service with no such key gives a null key and falls through to Unknown.
                    if (serviceKey != null)
                    {
                        var serviceStart = serviceKey.GetValue(DeviceSupport.EncodedStrings.ReadPackedString(3641));
                        if (serviceStart != null)
                        {
                            // The boxed registry value is unboxed straight into the enum; a value
                            // of a different boxed type throws, and the catch returns Unknown
                            // after logging.
                            return (ServiceStartType)serviceStart;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a denied registry open, is logged and leads to Unknown
                // rather than an exception.
                Loger.Write(DeviceSupport.EncodedStrings.ReadPackedString(3652), ex);
            }
            return ServiceStartType.Unknown;
        }
    }
}
