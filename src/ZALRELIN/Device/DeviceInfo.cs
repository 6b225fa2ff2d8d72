using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Drawing;

using App.Embedded;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备基本信息
    /// </summary>
    public class DeviceInfo : IDeviceInfo, IMobileReadSync
    {
        /// <summary>
        /// 底层基本信息
        /// </summary>
        protected IDeviceBaseInfo baseInfo;

        /// <summary>
        /// 手机ID
        /// </summary>
        string id;

        /// <summary>
        /// 平台类型
        /// </summary>
        PlatformKind osPlatform;

        /// <summary>
        /// 操作系统版本
        /// </summary>
        string osversion = string.Empty;

        /// <summary>
        /// 操作系统版本号
        /// </summary>
        Version osverCode = new Version();

        string friendlyName;

        /// <summary>
        /// 屏宽尺寸
        /// </summary>
        Size screensize;

        /// <summary>
        /// 扩展属性集合
        /// </summary>
        protected DeviceInfoDictionary myDict = new DeviceInfoDictionary();

        /// <summary>
        /// 构造基本设备信息的对象
        /// </summary>
        public DeviceInfo(IDeviceBaseInfo baseInfo)
        {
            // baseInfo may be null. Every later use of it is guarded for that.
            this.baseInfo = baseInfo;

            // Runs before LoadBaseInfo so subclass setup is in place first. Being a virtual call
            // from the constructor, it runs before any subclass constructor body.
            InternalInitialize();

            if (baseInfo != null)
            {
                // The id is cached so Id still has a value if baseInfo is later left out of the
                // lookup.
                id = baseInfo.Id;
                LoadBaseInfo(baseInfo);
            }
        }

        /// <summary>
        /// Hook for subclasses, called once from the constructor before the base info is copied in.
        /// </summary>
        protected virtual void InternalInitialize()
        {
        }

        /// <summary>
        /// 加载基基本信息
        /// </summary>
        /// <param name="baseInfo">基本信息对象</param>
        public virtual void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
            // Only non-empty values overwrite, so a later partial load never blanks a known field.
            if (!string.IsNullOrEmpty(baseInfo.Manufacturer))
                Manufacturer = baseInfo.Manufacturer;
            if (!string.IsNullOrEmpty(baseInfo.Brand))
                Brand = baseInfo.Brand;
            if (!string.IsNullOrEmpty(baseInfo.Model))
                Model = baseInfo.Model;
            if (baseInfo.OSPlatform != PlatformKind.Unknown)
                OSPlatform = baseInfo.OSPlatform;
            // Alias and SerialNumber are filled only when still empty, so values already present
            // win over the base info.
            if (string.IsNullOrEmpty(this.Alias))
                Alias = baseInfo.Alias;
            if (string.IsNullOrEmpty(this.SerialNumber))
            {
                if (!string.IsNullOrEmpty(baseInfo.PSN))
                    SerialNumber = baseInfo.PSN;
            }
            if (!string.IsNullOrEmpty(baseInfo.FriendlyName))
                friendlyName = baseInfo.FriendlyName;

            // Strips a leading brand, then a leading manufacturer, ignoring case. For example,
            // brand "HTC" and model "htc One X" give "One X".
            string model = Model;
            if (!string.IsNullOrEmpty(model))
            {
                string brand = Brand;
                if (!string.IsNullOrEmpty(brand))
                {
                    // The setters above already wrote the unstripped model to baseInfo. The
                    // stripped value replaces it at the end.
                    if (model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                    {
                        model = model.Substring(brand.Length).Trim();
                    }
                }

                string manufacturer = Manufacturer;
                if (!string.IsNullOrEmpty(manufacturer))
                {
                    if (model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                    {
                        model = model.Substring(manufacturer.Length).Trim();
                    }
                }
                Model = model;
            }
        }

        /// <summary>
        /// 开始异步加载信息
        /// </summary>
        /// <remarks>
        /// 使用完成异步操作
        /// </remarks>
        /// <param name="callback">异步操作完成回调</param>
        /// <param name="userState">异步操作指定用户数据</param>
        /// <returns>异步操作接口</returns>
        public virtual IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        /// <summary>
        /// The delegate is copied to a local so a handler removed on another thread between the
        /// null check and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnLoaded(SyncCompletedEventArgs e)
        {
            SyncCompletedHandler eh = Loaded;
            if (eh != null)
                eh(this, e);
        }

        protected virtual void OnChanged(EventArgs e)
        {
            EventHandler eh = Changed;
            if (eh != null)
                eh(this, e);
        }

        protected virtual void OnBatteryNotification(BatteryNotifyEventArgs e)
        {
            BatteryNotifyEventHandler eh = BatteryNotification;
            if (eh != null)
                eh(this, e);
        }

        #region IDeviceInfo Members

        /// <summary>
        /// 获取设备信息字典对象
        /// </summary>
        public IDeviceInfoDictionary DeviceInfoDict
        {
            get { return myDict; }
        }

        /// <summary>
        /// 手机序列号
        /// </summary>
        public virtual string SerialNumber
        {
            get
            {
                return GetDictString(DeviceInfoKey.PSN, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.PSN] = value;
            }
        }

        /// <summary>
        /// 手机Id
        /// </summary>
        public string Id
        {
            get
            {
                // A live baseInfo always takes precedence over the id cached at construction.
                return baseInfo != null ? baseInfo.Id : id;
            }
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public virtual string DisplayName
        {
            // Order of precedence is the custom name, then baseInfo.DisplayName, then a name built
            // from the model.
            get
            {
                string display = CustomName;
                if (!string.IsNullOrEmpty(display))
                    return display;

                if (baseInfo != null)
                    return baseInfo.DisplayName;

                string model = Model;
                string brand = Brand;
                string manufacturer = Manufacturer;
                string alias = Alias;
                // The prefix is stripped case-sensitively here, and the brand takes precedence
                // over the manufacturer. For example, manufacturer "Acme" and model "Acme X1" give
                // "Acme X1" again below.
                if (!string.IsNullOrEmpty(model))
                {
                    if (!string.IsNullOrEmpty(brand) && model.StartsWith(brand))
                    {
                        model = model.Substring(brand.Length).Trim();
                    }
                    else if (!string.IsNullOrEmpty(manufacturer))
                    {
                        if (model.StartsWith(manufacturer))
                        {
                            model = model.Substring(manufacturer.Length).Trim();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(model))
                {
                    if (!string.IsNullOrEmpty(manufacturer) && !model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                    {
                        display = manufacturer + " " + model;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(brand))
                        {
                            if (!model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                            {
                                display = brand + " " + model;
                            }
                            else
                            {
                                display = model;
                            }
                        }
                        else
                        {
                            display = model;
                        }
                    }
                }

                // The alias is added in parentheses unless the model already begins with it. If
                // the model is empty, the result is just " (alias)".
                if (!string.IsNullOrEmpty(alias))
                {
                    if (model == null || !model.StartsWith(alias))
                        display += " (" + alias + ")";
                }

                return display;
            }
        }

        /// <summary>
        /// Names are looked up by IMEI first, then by Id, then fall back to the name reported by
        /// the device.
        /// </summary>
        internal string OldCustomName
        {
            get
            {
                string name = string.Empty;
                if (!string.IsNullOrEmpty(this.IMEI))
                    name = BaseConfig.Instance.DeviceNames.GetDeviceName(IMEI);
                if(!string.IsNullOrEmpty(this.Id) && string.IsNullOrEmpty(name))
                    name = BaseConfig.Instance.DeviceNames.GetDeviceName(Id);
                if (string.IsNullOrEmpty(name))
                    name = friendlyName;
                return name;
            }
            set
            {
                // Compared through the virtual CustomName, so an override affects whether anything
                // is written and whether Changed fires.
                if (value != this.CustomName)
                {
                    if (!string.IsNullOrEmpty(this.Id))
                        BaseConfig.Instance.DeviceNames.SetDeviceName(Id, value);
                    // The IMEI key is written only when it differs from Id, so the same entry is
                    // never stored twice.
                    if (this.Id != this.IMEI && !string.IsNullOrEmpty(this.IMEI))
                        BaseConfig.Instance.DeviceNames.SetDeviceName(IMEI, value);

                    if (baseInfo != null)
                        baseInfo.FriendlyName = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 使用自定义设备名称
        /// </summary>
        public virtual string CustomName
        {
            get
            {
                return OldCustomName;
            }
            set
            {
                OldCustomName = value;
            }
        }

        /// <summary>
        /// 制造商
        /// </summary>
        public string Manufacturer
        {
            get
            {
                return GetDictString(DeviceInfoKey.Manufacturer, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Manufacturer] = value;
                if (baseInfo != null)
                    baseInfo.Manufacturer = value;
            }
        }

        /// <summary>
        /// 品牌
        /// </summary>
        public string Brand
        {
            get
            {
                return GetDictString(DeviceInfoKey.Brand, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Brand] = value;
                if (baseInfo != null)
                    baseInfo.Brand = value;
            }
        }

        /// <summary>
        /// 型号
        /// </summary>
        public string Model
        {
            get
            {
                return GetDictString(DeviceInfoKey.Model, string.Empty);
            }
            set
            {
                string model = value;
                // 过滤型号中的厂商和品牌
                if (osPlatform == PlatformKind.Windows)
                {
                    string brand = Brand;
                    string manu = Manufacturer;
                    if (!string.IsNullOrEmpty(model))
                    {
                        if (model.StartsWith(brand))
                            model = model.Substring(brand.Length).Trim();
                        else if (model.StartsWith(manu))
                            model = model.Substring(manu.Length).Trim();
                    }
                }

                // The filtered model is kept both in the dictionary and in baseInfo, so both
                // sources agree.
                myDict[DeviceInfoKey.Model] = model;
                if (baseInfo != null)
                    baseInfo.Model = model;
            }
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Alias
        {
            get
            {
                return GetDictString(DeviceInfoKey.Alias, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Alias] = value;
            }
        }

        /// <summary>
        /// 运营商
        /// </summary>
        public string Carrier
        {
            get
            {
                return GetDictString(DeviceInfoKey.Carrier, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Carrier] = value;
            }
        }

        /// <summary>
        /// 手机号码
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return GetDictString(DeviceInfoKey.PhoneNumber, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.PhoneNumber] = value;
            }
        }

        /// <summary>
        /// IMEI
        /// </summary>
        public string IMEI
        {
            get
            {
                return GetDictString(DeviceInfoKey.IMEI, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.IMEI] = value;
            }
        }

        /// <summary>
        /// IMSI
        /// </summary>
        public string IMSI
        {
            get
            {
                return GetDictString(DeviceInfoKey.IMSI, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.IMSI] = value;
            }
        }

        /// <summary>
        /// WiFi静态地址
        /// </summary>
        public string WiFiAddress
        {
            get
            {
                return GetDictString(DeviceInfoKey.WiFiAddress, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.WiFiAddress] = value;
            }
        }

        /// <summary>
        /// 平台类型
        /// </summary>
        public PlatformKind OSPlatform
        {
            get
            {
                return osPlatform;
            }
            set
            {
                osPlatform = value;
            }
        }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public string OSVersion
        {
            get
            {
                return osversion;
            }
            set
            {
                osversion = value;
                // The version is stored in the field for the getter and in the dictionary for
                // enumeration. OSVersionCode is stored only in its field.
                myDict[DeviceInfoKey.OSVersion] = value;
            }
        }

        /// <summary>
        /// 操作系统版本号
        /// </summary>
        public Version OSVersionCode
        {
            get
            {
                return osverCode;
            }
            protected set
            {
                osverCode = value;
            }
        }

        /// <summary>
        /// 固件版本
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                return GetDictString(DeviceInfoKey.FirmwareVersion, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.FirmwareVersion] = value;
            }
        }

        /// <summary>
        /// 屏幕尺寸
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                return screensize;
            }
            set
            {
                screensize = value;
                // Invariant culture keeps the format fixed, for example "480X800", whatever the UI
                // culture is.
                myDict[DeviceInfoKey.ScreenSize] = string.Format(NumberFormatInfo.InvariantInfo, "{0}X{1}", value.Width, value.Height);
            }
        }

        /// <summary>
        /// 引导
        /// </summary>
        public string Bootloader
        {
            get
            {
                return GetDictString(DeviceInfoKey.Bootloader, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Bootloader] = value;
            }
        }

        /// <summary>
        /// 基带
        /// </summary>
        public string Baseband
        {
            get
            {
                return GetDictString(DeviceInfoKey.Baseband, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Baseband] = value;
            }
        }

        /// <summary>
        /// 电池电量
        /// </summary>
        public string BatteryLevel
        {
            get
            {
                return GetDictString(DeviceInfoKey.BatteryLevel, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.BatteryLevel] = value;
            }
        }

        /// <summary>
        /// 电池状态
        /// </summary>
        public BatteryStatus BatteryStatus
        {
            get
            {
                // The value is missing until set, which maps to status 0. The setter stores the
                // enum boxed, so it must unbox to int here.
                return (BatteryStatus)GetDictInt(DeviceInfoKey.BatteryStatus, 0);
            }
            set
            {
                myDict[DeviceInfoKey.BatteryStatus] = value;
            }
        }

        /// <summary>
        /// 语言
        /// </summary>
        public string Language
        {
            get
            {
                return GetDictString(DeviceInfoKey.Language, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Language] = value;
            }
        }

        /// <summary>
        /// 时区
        /// </summary>
        public string TimeZone
        {
            get
            {
                return GetDictString(DeviceInfoKey.TimeZone, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.TimeZone] = value;
            }
        }

        /// <summary>
        /// Kept only in a field and never placed in the dictionary, so it does not appear when
        /// enumerating DeviceInfoDict.
        /// </summary>
        bool root;
        /// <summary>
        /// 是否已获取Root
        /// </summary>
        public bool HasRoot
        {
            get
            {
                return root;
            }
            set
            {
                root = value;
            }
        }

        public string Country
        {
            get
            {
                return GetDictString(DeviceInfoKey.Country, string.Empty);
            }
            set
            {
                myDict[DeviceInfoKey.Country] = value;
            }
        }
        

        #endregion

        #region IDeviceInfoDictionary Members

        /// <summary>
        /// 查找指定属性
        /// </summary>
        /// <param name="key">属性键名</param>
        /// <param name="value">属性值</param>
        /// <returns>如果查找到指定属性则返回true</returns>
        public bool TryGetValue(string key, out object value)
        {
            return myDict.TryGetValue(key, out value);
        }

        #endregion

        /// <summary>
        /// 获取字符串属性值
        /// </summary>
        /// <param name="key">属性名</param>
        /// <param name="def">默认值</param>
        /// <returns>如果不存在属性则返回默认值</returns>
        public string GetDictString(string key, string def)
        {
            // The stored value must be a string or null. Any other boxed type throws
            // InvalidCastException.
            object val;
            if(!myDict.TryGetValue(key, out val))
                val = def;

            return (string)val;
        }

        /// <summary>
        /// 获取布尔属性值
        /// </summary>
        /// <param name="key">属性名</param>
        /// <param name="def">默认值</param>
        /// <returns>如果不存在属性则返回默认值</returns>
        public bool GetDictBool(string key, bool def)
        {
            // As with the other getters, the stored value must be boxed as exactly bool, or the
            // cast throws.
            object val;
            if (!myDict.TryGetValue(key, out val))
                val = def;

            return (bool)val;
        }

        /// <summary>
        /// 获取整数属性值
        /// </summary>
        /// <param name="key">属性名</param>
        /// <param name="def">默认值</param>
        /// <returns>如果不存在属性则返回默认值</returns>
        public int GetDictInt(string key, int def)
        {
            object val;
            if (!myDict.TryGetValue(key, out val))
                val = def;

            return (int)val;
        }

        SyncState syncState;

        public SyncState SyncState
        {
            get { return syncState; }
            set { syncState = value; }
        }


        int syncVersion;

        public int SyncVersion
        {
            get { return syncVersion; }
            set { syncVersion = value; }
        }

        #region IMobileItemSync Members

        /// <summary>
        /// This item only supports reading from the device and is never written back.
        /// </summary>
        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public event SyncCompletedHandler Loaded;

        public event EventHandler Changed;

        #endregion
        #region Battery Notification

        public event BatteryNotifyEventHandler BatteryNotification;
        #endregion
    }

    /// <summary>
    /// <see cref="IDeviceInfo"/> 属性集合类
    /// </summary>
    public class DeviceInfoDictionary : Dictionary<string, object>, IDeviceInfoDictionary
    {
        /// <summary>
        /// 构造默认属性集合对象
        /// </summary>
        public DeviceInfoDictionary() : base()
        {
        }

        public DeviceInfoDictionary(Dictionary<string, object> dict)
            : base(dict)
        {
        }

        #region IDeviceInfoDictionary Members

        ICollection IDeviceInfoDictionary.Keys
        {
            get { return Keys; }
        }

        ICollection IDeviceInfoDictionary.Values
        {
            get { return Values; }
        }

        bool IDeviceInfoDictionary.ContainsKey(string key)
        {
            return ContainsKey(key);
        }

        bool IDeviceInfoDictionary.ContainsValue(object val)
        {
            return ContainsValue(val);
        }

        bool IDeviceInfoDictionary.TryGetValue(string key, out object val)
        {
            return TryGetValue(key, out val);
        }

        object IDeviceInfoDictionary.this[string propName]
        {
            get { return this[propName]; }
        }

        #endregion

        /// <summary>
        /// 获取属性字典枚举器
        /// </summary>
        /// <returns>属性字典枚举器</returns>
        public IDictionaryEnumerator GetEnumerator()
        {
            // Dictionary's struct enumerator implements IDictionaryEnumerator, so the cast holds.
            // Boxing it means this method hides the generic base GetEnumerator.
            return (IDictionaryEnumerator)base.GetEnumerator();
        }
    }
}
