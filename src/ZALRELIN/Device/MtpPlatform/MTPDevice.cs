/*
 * Wraps a platform device handle and its ID, and forwards every device operation to the static
 * MethodAdape helpers. Identity strings, the root and storage objects, and the space figures are
 * fetched on first read and then cached in fields. Each setter overwrites its cache, so
 * MtpDeviceManager can fill in values it already has. A cache counts as unread while it is null,
 * empty or zero. The list of child objects is guarded by a lock on the instance. CloseDevice
 * releases the platform handle and drops the object caches.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.MtpPlatform
{
    public class MtpDevice
    {
        private object _platformDevice;//平台相关的设备对象
        private string _strDeviceID;//设备ID
        private string _serialNumber;
        private string _model;
        private string _firmwareVer;
        private string _manufacturer;
        private string _friendlyName;
        
        private MtpObject _rootMtpObject;//最根的Object对象
        private MtpObject _storageMtpObject;//第一个储存器的Object对象

        /// <summary>
        /// Zero means not read yet: TotalSpace and AvaiableSpace query the device for as long as
        /// their field holds zero.
        /// </summary>
        private ulong _totalSpace;
        private ulong _availableSpace;

        private List<MtpObject> _lstItems;//设备下的所有MtpObject对象,Index;

        /// <summary>
        /// Only the handle and ID are set here; everything else is fetched lazily on first read.
        /// </summary>
        public MtpDevice(Object platformDevice,string deviceID)
        {
            _platformDevice = platformDevice;
            _strDeviceID = deviceID;
            _rootMtpObject = null;
            _lstItems = new List<MtpObject>();
        }

        public object Device
        {
            get { return _platformDevice; }
            set { _platformDevice = value; }
        }

        public string DeviceID
        {
            get { return _strDeviceID; }
        }

        public string SerialNumber
        {
            get 
            {
                // An empty string counts as unset, so a device that reports an empty serial number
                // is queried again on every read; the other identity properties follow the same
                // rule.
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    _serialNumber = MethodAdape.DeviceSerialNumber(this);
                }
                return _serialNumber; 
            }
            set { _serialNumber = value; }
        }

        public string Model
        {
            get 
            {
                if (string.IsNullOrEmpty(_model))
                {
                    _model = MethodAdape.DeviceModel(this);
                }
                return _model; 
            }
            set { _model = value; }
        }

        public string FirmwareVer
        {
            get 
            {
                if (string.IsNullOrEmpty(_firmwareVer ))
                {
                    _firmwareVer  = MethodAdape.DeviceFirmwareVer(this);
                }
                return _firmwareVer; 
            }
            set { _firmwareVer = value; }
        }

        public string Manufacturer
        {
            get 
            {
                if (string.IsNullOrEmpty(_manufacturer ))
                {
                    _manufacturer  = MethodAdape.DeviceManufacturer(this);
                }
                return _manufacturer; 
            }
            set { _manufacturer = value; }
        }

        public string FriendlyName
        {
            get 
            {
                if (string.IsNullOrEmpty(_friendlyName))
                {
                    _friendlyName = MethodAdape.DeviceFriendlyName(this);
                }
                return _friendlyName; 
            }
            set { _friendlyName = value; }
        }

        public MtpObject RootMtpObject
        {
            get 
            {
                if (_rootMtpObject == null)
                {
                    _rootMtpObject = MethodAdape.GetRootMtpObject(this);
                }
                return _rootMtpObject;
            }
        }

        public MtpObject StorageMtpObject
        {
            get
            {
                if (_storageMtpObject == null)
                {
                    // Going through RootMtpObject fetches the root first if needed, because the
                    // storage object is derived from the root rather than from the device
                    // directly.
                    _storageMtpObject = MethodAdape.GetStorageMtpObject(this.RootMtpObject);
                }
                return _storageMtpObject;
            }
        }

        /// <summary>
        /// 创建新的Mtp文件夹对象，根据全路径
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public MtpObject CreateMtpFolder(string fullPath)
        {
            return MethodAdape.CreateMtpFolder(this, fullPath);
        }

        /// <summary>
        /// 是否被锁定
        /// </summary>
        public bool IsLockScreen
        {
            get
            {
                // Not cached, so each read queries the device for the current lock state.
                return MethodAdape.IsLockScreen(this);
            }
        }
        
        /// <summary>
        /// 根据文件夹路径获取Mtp对象
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public MtpObject GetMtpObjByPath(string fullPath)
        {
            return MethodAdape.GetMtpObjByPath(this, fullPath);
        }

        public ulong TotalSpace
        {
            get 
            {
                // A device that reports zero total space is queried again on every read.
                if (_totalSpace == 0)
                {
                    _totalSpace = MethodAdape.GetStorageToTalSpace(this);
                }
                return _totalSpace; 
            }
        }

        public ulong AvaiableSpace
        {
            get 
            {
                if (_availableSpace == 0)
                {
                    _availableSpace = MethodAdape.GetStorageAvaiableSpace(this);
                }
                return _availableSpace; 
            }
            set 
            {
                _availableSpace = value;
                // Because the field is unsigned, this check only catches zero. Storing 1 instead
                // keeps the getter from treating the value as unread. Example: setting 0 stores 1,
                // and AvaiableSpace then returns 1 without querying the device.
                if (_availableSpace <= 0)
                {
                    _availableSpace = 1;
                }
            }
        }

        /// <summary>
        /// 获取设备下的所有MtpObject对象，列表为空时从设备读取
        /// </summary>
        /// <returns></returns>
        public List<MtpObject> GetAllChildren()
        {
            // Locks on the device instance, the same lock AddChild takes, so a fill and an add
            // cannot interleave.
            lock (this)
            {
                // Only an empty list triggers a device read; once anything is cached, including
                // items added through AddChild, the device is not read again.
                if (_lstItems.Count <= 0)
                {
                    _lstItems = MethodAdape.GetAllMtpObjectChildren(this);
                }
                // Returns the cached list itself rather than a copy, so every caller shares it and
                // later AddChild items appear in it.
                return _lstItems;
            }
        }

        /// <summary>
        /// 添加一个MtpObject对象到列表中
        /// </summary>
        /// <param name="newItem"></param>
        public void AddChild(MtpObject newItem)
        {
            lock (this)
            {
                // If an item is added before the first GetAllChildren call, the count is no longer
                // zero, so the device list is never read until CloseDevice clears it.
                _lstItems.Add(newItem);
            }
        }

        public void CloseDevice()
        {
            // The platform close runs while Device still holds the handle; the handle is dropped
            // only afterwards.
            MethodAdape.CloseDevice(this);
            _platformDevice = null;
            _rootMtpObject = null;
            // Identity strings and space values are not reset here and stay cached after closing.
            _storageMtpObject = null;
            // Clearing makes the next GetAllChildren read from the device again.
            _lstItems.Clear();
        }
    }
}
