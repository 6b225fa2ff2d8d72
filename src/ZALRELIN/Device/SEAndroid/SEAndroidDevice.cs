/*
 * Attaches wipe support to an Android device by registering itself as the connection's IWipeDevice
 * service, plus a factory callback that supplies the IWipeManager on demand; Dispose unregisters
 * both. The wipe manager is created on first request and cached until the device is replaced.
 */
using System;
using ZALRELIN.Device.Android;
using ZALRELIN.Device;
using System.ComponentModel.Design;
using Support;

namespace ZALRELIN.Device.SEAndroid
{
    public class SEAndroidDevice : IDisposable, IWipeDevice
    {
        private AndroidDevice _device;

        private WipeManager _wipeManager;

        public SEAndroidDevice(IMobileDevice device)
        {
            // The cast throws InvalidCastException for any device that is not an AndroidDevice.
            _device = (AndroidDevice)device;
            device.Connection.AddService(typeof(IWipeDevice), this);
            device.Connection.AddService(typeof(IWipeManager), _CreateService);

        }

        ~SEAndroidDevice()
        {
            //关键是下面这句话
            Dispose(false);
        }

        /// <summary>
        /// Unregisters both services from the current device's connection; SuppressFinalize then
        /// skips the finalizer, which would only call the empty Dispose(false).
        /// </summary>
        public void Dispose()
        {
            _device.Connection.RemoveService(typeof(IWipeDevice));
            _device.Connection.RemoveService(typeof(IWipeManager));
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Called by the connection's service container. It answers IWipeManager with the cached
        /// manager, IScanManager with ScanManager (which is null), and null for every other type.
        /// </summary>
        private object _CreateService(IServiceContainer container, Type serviceType)
        {
            if (serviceType == typeof(IWipeManager))
            {
                return this.WipeManager;
            }
            else if (serviceType == typeof(IScanManager))
            {
                return this.ScanManager;
            }
            return null;
        }

        #region IWipeDevice 成员

        public IMobileDevice Device
        {
            get { return this._device; }
            set
            {
                if (value != this._device)
                {
                    _device = (AndroidDevice)value;
                    // Clearing the cache makes the next WipeManager access build a manager bound
                    // to the new device.
                    _wipeManager = null;
                    _device.Connection.AddService(typeof(IWipeDevice), this);
                    _device.Connection.AddService(typeof(IWipeManager), _CreateService);
                }
            }
        }
        public IDeviceInfo DeviceInfo
        {
            get { return _device.DeviceInfo; }
        }
        public IDeviceConnection Connection
        {
            get { return _device.Connection; }
        }

        public IWipeManager WipeManager
        {
            get
            {
                if (_wipeManager == null)
                {
                    _wipeManager = new WipeManager(_device);
                }
                return _wipeManager;
            }
        }

        public IScanManager ScanManager
        {
            get { return null; }
        }
        #endregion
    }
}
