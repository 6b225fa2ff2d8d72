/*
 * Holds one device's identity and descriptive fields and raises Changed whenever a property setter
 * stores a different value. Callers group several edits between BeginUpdate and EndUpdate so that
 * at most one Changed fires, after the outermost EndUpdate. Assign merges another device's values
 * into this one without overwriting most values already present, then strips brand and
 * manufacturer prefixes from the model. DisplayName builds a readable name from those fields plus
 * a working-mode suffix. LoadLargeImage downloads a large device image on a per-instance task
 * scheduler, trying alternate URLs, then LargeIcon, then a URL built from the model, and reports
 * the local cached file path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using App.Embedded;
using ZALRELIN.Configuration;
using ZALRELIN.Tasks.Download;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 设备基本信息类
    /// </summary>
    public class DeviceBaseInfo : IDeviceBaseInfo, IMobileAssignable, IDisposable
    {
        #region 静态成员
        /// <summary>
        /// DisplayName looks up the manufacturer here after lowercasing and trimming it, and a hit
        /// replaces the manufacturer text in both prefix stripping and the prefix it adds. The
        /// dictionary uses the default case-sensitive comparer.
        /// </summary>
        private static Dictionary<string, string> _manufacturerMap = new Dictionary<string, string>()
        {
            {"闪迪", "SanDisk"},
            {"三星", "Samsung"},
            {"摩托罗拉", "Motorola"},
            {"谷歌", "Google"},
            {"红米", "Redmi"}
        };
        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化实例
        /// </summary>
        /// <param name="id">设备ID</param>
        /// <param name="psn">产品序列号</param>
        /// <param name="alias">设备昵称</param>
        /// <param name="manufacturer">制造商名</param>
        /// <param name="brand">厂牌名</param>
        /// <param name="model">型号</param>
        /// <param name="osplatform">操作系统平台</param>
        /// <param name="smallIcon">小图标</param>
        /// <param name="largeIcon">大图标</param>
        /// <param name="isUnknown">未知设备标志</param>
        public DeviceBaseInfo(string id, string psn, string alias, string manufacturer, string brand
            , string model, PlatformKind osplatform, string smallIcon, string largeIcon, bool isUnknown)
        {
            // These fields are written directly, bypassing the setters, so they raise no Changed
            // and leave _modelDetected false.
            _id = id;
            _psn = psn;
            // _originalPSN keeps the PSN given at construction; the PSN setter fills it later only
            // when this value was null or empty.
            _originalPSN = psn;
            _alias = alias;
            _manufacturer = manufacturer;
            _brand = brand;

            // Only leading and trailing underscores, hyphens and spaces are removed, e.g.
            // "-SM-G900_ " becomes "SM-G900"; the Model setter applies the same trim.
            if (model != null) model = model.Trim(new char[] { '_', '-', ' ' });
            _model = model;

            // Unlike the fields above, these go through the property setters and so call
            // OnChanged.
            OSPlatform = osplatform;
            SmallIcon = smallIcon;
            LargeIcon = largeIcon;
            IsUnknown = isUnknown;
            _workingMode = DeviceWorkingMode.Normal;
            // The OS version starts as an empty Version (0.0) rather than null.
            _osVersion = new Version();

            // Refresh is virtual and empty here; calling it from the constructor means a derived
            // override runs before the derived constructor body.
            Refresh();
        }
        #endregion

        #region 析构函数及IDispose
        /// <summary>
        /// 释放资源
        /// </summary>
        ~DeviceBaseInfo()
        {
            Dispose(true);
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization stops the finalizer from running Dispose a second time
            // after an explicit call.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 重写该方法释放这个类中的非托管母资源
        /// </summary>
        /// <param name="disposing">是否包含释放托管者资源</param>
        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 开始更新
        /// </summary>
        public void BeginUpdate()
        {
            // Calls nest by counting; while the count is above zero OnChanged only records the
            // change, so every BeginUpdate needs exactly one matching EndUpdate.
            _updateLockCount++;
        }

        /// <summary>
        /// 结束更新
        /// </summary>
        public void EndUpdate()
        {
            // Only the outermost EndUpdate can raise Changed, and only if something changed in the
            // batch. Example: BeginUpdate, BeginUpdate, set Model, EndUpdate (count 1, nothing
            // raised), EndUpdate (count 0, _isChanged true, one Changed raised).
            _updateLockCount--;
            if (_updateLockCount == 0)
            {
                if (_isChanged) OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public virtual void Refresh()
        {
        }

        /// <summary>
        /// 初始化友好名称
        /// </summary>
        protected virtual void InitNames()
        {
        }

        /// <summary>
        /// 返回表示当前 Object 的 String。
        /// </summary>
        public override string ToString()
        {
            // Returns the computed DisplayName, so it follows FriendlyName, model, brand, alias
            // and working mode.
            return DisplayName;
        }

        /// <summary>
        /// 确定指定的对象是否等于当前的对象。
        /// </summary>
        public override bool Equals(object obj)
        {
            // Any IDeviceBaseInfo counts as equal when the Ids match ordinally ignoring case, e.g.
            // "abc" and "ABC"; two null Ids also compare equal.
            IDeviceBaseInfo deviceInfo = obj as IDeviceBaseInfo;
            if (deviceInfo != null)
            {
                return string.Equals(deviceInfo.Id, this._id, StringComparison.OrdinalIgnoreCase);
            }

            // Objects that are not devices fall back to object's reference equality.
            return base.Equals(obj);
        }

        /// <summary>
        /// 用作特定类型的哈希函数。
        /// </summary>
        public override int GetHashCode()
        {
            // A null or empty Id hashes to 0; otherwise the case-insensitive hash keeps "abc" and
            // "ABC" in the same bucket as Equals requires.
            if (!string.IsNullOrEmpty(this._id))
            {
                // This hash ignores case, matching Equals.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this._id);
            }

            return 0;
        }

        /// <summary>
        /// 将一个设备的信息复制端当前设备中
        /// </summary>
        /// <param name="source">复制端设备对象</param>
        public virtual void Assign(object source)
        {
            // Sources that are not IDeviceBaseInfo are ignored without any change.
            IDeviceBaseInfo deviceInfo = source as IDeviceBaseInfo;
            if (deviceInfo != null)
            {
                // Batching turns the many setter calls below into at most one Changed, raised by
                // the EndUpdate in finally even if a step throws.
                this.BeginUpdate();
                try
                {
                    // Id is filled only when empty and written to the field, so it raises no
                    // change of its own.
                    if (string.IsNullOrEmpty(this.Id))
                    {
                        this._id = deviceInfo.Id;
                    }

                    // Manufacturer, Brand, Model, icons and PSN follow the same rule: copy only
                    // when the source has a value and this object has none.
                    if (!string.IsNullOrEmpty(deviceInfo.Manufacturer))
                    {
                        if (string.IsNullOrEmpty(Manufacturer))
                        {
                            Manufacturer = deviceInfo.Manufacturer;
                        }
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.Brand))
                    {
                        if (string.IsNullOrEmpty(Brand))
                        {
                            Brand = deviceInfo.Brand;
                        }
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.Model))
                    {
                        if (string.IsNullOrEmpty(Model))
                        {
                            Model = deviceInfo.Model;
                        }
                    }

                    // OSPlatform is overwritten whenever the source's platform is known, even if
                    // this object already has one.
                    if (deviceInfo.OSPlatform != PlatformKind.Unknown)
                    {
                        this.OSPlatform = deviceInfo.OSPlatform;
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.SmallIcon))
                    {
                        if (string.IsNullOrEmpty(this._smallIcon))
                        {
                            SmallIcon = deviceInfo.SmallIcon;
                        }
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.LargeIcon))
                    {
                        if (string.IsNullOrEmpty(this._largeIcon))
                        {
                            LargeIcon = deviceInfo.LargeIcon;
                        }
                    }

                    // Alias is taken from the source whenever this one is empty, even if the
                    // source's alias is also empty.
                    if (string.IsNullOrEmpty(this.Alias))
                    {
                        if (string.IsNullOrEmpty(this._alias))
                        {
                            this.Alias = deviceInfo.Alias;
                        }
                    }

                    if (!string.IsNullOrEmpty(deviceInfo.PSN))
                    {
                        if (string.IsNullOrEmpty(this._psn))
                        {
                            this.PSN = deviceInfo.PSN;
                        }
                    }

                    // IsUnknown is always copied from the source; its setter raises no Changed.
                    this.IsUnknown = deviceInfo.IsUnknown;

                    // After merging, a brand prefix and then a manufacturer prefix are cut from
                    // the model, ignoring case under the current culture. Example: Brand
                    // "Samsung", Model "SAMSUNG SM-G900" leaves " SM-G900", and the Model setter
                    // trims it to "SM-G900".
                    string model = this.Model;
                    if (!string.IsNullOrWhiteSpace(model))
                    {
                        model = model.Trim();
                        string brand = this.Brand;
                        if (!string.IsNullOrEmpty(brand))
                        {
                            if (model.StartsWith(brand, StringComparison.CurrentCultureIgnoreCase))
                            {
                                model = model.Substring(brand.Length);
                            }
                        }

                        // This check runs on the already brand-stripped text, so both prefixes can
                        // be removed when brand and manufacturer differ.
                        string manufacturer = this.Manufacturer;
                        if (!string.IsNullOrEmpty(manufacturer))
                        {
                            if (model.StartsWith(manufacturer, StringComparison.CurrentCultureIgnoreCase))
                            {
                                model = model.Substring(manufacturer.Length);
                            }
                        }

                        // Setting Model marks _modelDetected and may clear a model-derived large
                        // icon.
                        this.Model = model;
                    }
                }
                finally
                {
                    this.EndUpdate();
                }
            }
        }

        /// <summary>
        /// 下载显示用的大图片
        /// </summary>
        /// <param name="completed">下载完成的回调函数</param>
        /// <param name="userState">用于跟踪调用的用户自定义对象</param>
        public IAsyncTask LoadLargeImage(SyncCompletedHandler completed, object userState)
        {
            // The task runs LoadLargeImageCallback with no work state; completed and userState are
            // handed to the task unchanged.
            AsyncTask task = new AsyncTask(new AsyncTaskWorkCallback(LoadLargeImageCallback), null
                , completed, userState);

            // The task is registered with this instance's scheduler before it is started and is
            // returned to the caller for tracking.
            bool ret = _lifeTaskScheduler.Add(task);

            ret = task.Start();

            return task;
        }

        /// <summary>
        /// Tries the alternate images when any exist, otherwise LargeIcon, then a URL derived from
        /// the model; on success the local cached file path becomes the task Result.
        /// </summary>
        bool LoadLargeImageCallback(AsyncTask threadTask, object userState)
        {
            string cachedFilePath;
            bool ret = false;

            // When alternates exist, LargeIcon and the model-based URL are not tried at all.
            if (_alternageImages != null && _alternageImages.Length > 0)
            {
                ret = DownloadImageFile(threadTask, out cachedFilePath);
            }
            else
            {
                ret = DownloadImageFile(threadTask, _largeIcon, out cachedFilePath);
                if (!ret)
                {
                    string deviceModel = this.Model;
                    // The fallback needs both _modelDetected (the Model setter stored a new value
                    // after construction) and ModelDetected (model not empty and not one of the
                    // placeholder resource strings).
                    if (_modelDetected)
                    {
                        if (!string.IsNullOrEmpty(deviceModel))
                        {
                            if (this.ModelDetected)
                            {
                                Uri driversDbUri = new Uri(BaseConfig.Instance.Drivers.DriversDBUrl);
                                // Only the scheme and host of the configured drivers URL are kept
                                // and hyphens are removed from the model, so model "SM-G900"
                                // yields the path /d3/pic_device_2/SMG900_big.png on that host.
                                string imageUri = string.Format("{0}://{1}/d3/pic_device_2/{2}_big.png", driversDbUri.Scheme, driversDbUri.Host, deviceModel.Replace("-", string.Empty));
                                ret = DownloadImageFile(threadTask, imageUri, out cachedFilePath);
                                if (ret)
                                {
                                    // The working URL is stored as LargeIcon; setting
                                    // _largeIconFailed after the setter, which resets it, makes
                                    // the next Model change clear this derived icon.
                                    LargeIcon = imageUri;
                                    _largeIconFailed = true;
                                }
                            }
                        }
                    }
                }
            }

            if (ret)
            {
                // Result is set only on success, so a failed task leaves it untouched.
                threadTask.Result = cachedFilePath;
            }

            return ret;
        }

        /// <summary>
        /// Tries each alternate URL in array order and stops at the first success; on failure the
        /// path is left empty, and an empty array returns false.
        /// </summary>
        bool DownloadImageFile(AsyncTask threadTask, out string cachedFilePath)
        {
            bool ret = false;
            cachedFilePath = string.Empty;

            foreach (var uri in _alternageImages)
            {
                ret = DownloadImageFile(threadTask, uri, out cachedFilePath);
                if (ret) break;
            }

            return ret;
        }

        /// <summary>
        /// A null or empty URI fails without any download attempt.
        /// </summary>
        bool DownloadImageFile(AsyncTask threadTask, string uri, out string cachedFilePath)
        {
            bool ret = false;
            cachedFilePath = string.Empty;

            if (!string.IsNullOrEmpty(uri))
            {
                // Files go to the configured device image cache directory; the download runs
                // through the calling AsyncTask, and DestFileName is read only after it succeeds.
                IDownloadFileTask dl = DownloadImageFileTask.Get(BaseConfig.Instance.WorkingDirectory.DeviceImageCachePath, uri, DownloadFileExistBehavior.UsedExistedFile, null);
                ret = threadTask.ExecuteTask(dl);
                if (ret)
                {
                    cachedFilePath = dl.DestFileName;
                }
            }

            return ret;
        }
        #endregion

        #region 继承自 IDeviceBaseInfo 的属性
        /// <summary>
        /// 设备通讯ID
        /// </summary>
        public string Id
        {
            get { return _id; }
            set
            {
                // As in the other string setters, the comparison is ordinal, and Changed is raised
                // only when the value actually differs.
                if (value != _id)
                {
                    _id = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 产品序列号描述(以ASCII码为值的16进制字符串)
        /// </summary>
        public virtual string PSN
        {
            get { return _psn; }
            set
            {
                if (value != _psn)
                {
                    _psn = value;
                    // The first value set while the original is null or empty becomes OriginalPSN;
                    // later changes leave it alone.
                    if (string.IsNullOrEmpty(_originalPSN))
                    {
                        _originalPSN = value;
                    }

                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 初始PSN值
        /// </summary>
        public string OriginalPSN
        {
            get { return _originalPSN; }
        }

        /// <summary>
        /// 设备昵称
        /// </summary>
        public string FriendlyName
        {
            get { return _friendlyName; }
            set
            {
                if (value != _friendlyName)
                {
                    _friendlyName = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 显示名
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // A non-blank FriendlyName is returned as is, without any working-mode suffix.
                string ret = this.FriendlyName;
                if (StringUtils.IsNullOrWhiteSpace(ret))
                {
                    string deivceModel = this.Model;
                    string deviceMaker = this.Brand;
                    string deviceManufacturer = this.Manufacturer;
                    string cnv = null;
                    if (deviceManufacturer != null)
                    {
                        // Lookup uses the lowercased, trimmed manufacturer; a hit replaces the
                        // text used below.
                        if (_manufacturerMap.TryGetValue(StringUtils.SafeToLower(deviceManufacturer).Trim(), out cnv))
                        {
                            deviceManufacturer = cnv;
                        }
                    }

                    string deviceAlias = this.Alias;

                    if (!string.IsNullOrEmpty(deivceModel))
                    {
                        deivceModel = deivceModel.Trim();   //移除前后空白字符，有些器件添加了不可见的空格在前面

                        // This stripping is case-sensitive and the brand wins; the manufacturer is
                        // tried only when the brand is empty or is not a prefix.
                        if (!string.IsNullOrEmpty(deviceMaker) && deivceModel.StartsWith(deviceMaker))
                        {
                            deivceModel = deivceModel.Substring(deviceMaker.Length);
                        }
                        else if (!string.IsNullOrEmpty(deviceManufacturer))
                        {
                            if (deivceModel.StartsWith(deviceManufacturer))
                            {
                                deivceModel = deivceModel.Substring(deviceManufacturer.Length);
                            }
                        }
                    }

                    // Adds the manufacturer, or else the brand, as a prefix unless the model
                    // already starts with it ignoring case. Example: manufacturer "Samsung", model
                    // "Galaxy S5" gives "Samsung-Galaxy S5".
                    if (!string.IsNullOrEmpty(deivceModel))
                    {
                        if (!string.IsNullOrEmpty(deviceManufacturer) && !deivceModel.StartsWith(deviceManufacturer, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ret = deviceManufacturer + "-" + deivceModel;
                        }
                        else if (!string.IsNullOrEmpty(deviceMaker) && !deivceModel.StartsWith(deviceMaker, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ret = deviceMaker + "-" + deivceModel;
                        }
                        else
                        {
                            ret = deivceModel;
                        }
                    }

                    // The alias is appended in parentheses unless the stripped model starts with
                    // it (case-sensitive), e.g. "Samsung-Galaxy S5(Tom)"; with no model the result
                    // is just "(Tom)".
                    if (!string.IsNullOrEmpty(deviceAlias))
                    {
                        if (deivceModel == null || !deivceModel.StartsWith(deviceAlias))
                        {
                            ret = ret + "(" + deviceAlias + ")";
                        }
                    }

                    // If nothing was built, a generic resource string is used, so ret is non-null
                    // for the suffix check below.
                    if (string.IsNullOrEmpty(ret))
                    {
                        ret = ResourceStrings.GetString(71);
                    }

                    // Only Recovery, DFU and Bootloader add a resource-string suffix; other modes
                    // leave it empty.
                    string workingMode = string.Empty;
                    switch (this.WorkingMode)
                    {
                        case DeviceWorkingMode.Recovery:
                            {
                                workingMode = ResourceStrings.GetString(100);
                                break;
                            }

                        case DeviceWorkingMode.DFU:
                            {
                                workingMode = ResourceStrings.GetString(131);
                                break;
                            }

                        case DeviceWorkingMode.Bootloader:
                            {
                                workingMode = ResourceStrings.GetString(152);
                                break;
                            }

                        default:
                            break;
                    }

                    // EndsWith with an empty suffix is always true, so normal mode adds nothing;
                    // the check also prevents doubling a suffix the name already ends with.
                    if (!ret.EndsWith(workingMode, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ret += workingMode;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Alias
        {
            get { return _alias; }
            set
            {
                if (value != _alias)
                {
                    _alias = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 厂牌名
        /// </summary>
        public string Brand
        {
            get { return _brand; }
            set
            {
                if (value != _brand)
                {
                    _brand = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 制造商名
        /// </summary>
        public string Manufacturer
        {
            get { return _manufacturer; }
            set
            {
                if (value != _manufacturer)
                {
                    _manufacturer = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 型号
        /// </summary>
        public string Model
        {
            get { return _model; }
            set
            {
                // The value is trimmed before comparing, so "SM-G900_" over "SM-G900" counts as no
                // change.
                if (value != null) value = value.Trim(new char[] { '_', '-', ' ' });

                if (value != _model)
                {
                    // _modelDetected marks that the model was set after construction;
                    // LoadLargeImageCallback requires it before building a model-based image URL.
                    this._modelDetected = true;
                    _model = value;
                    // A model-derived icon no longer matches the new model, so it is cleared by a
                    // field write with no separate event.
                    if (this._largeIconFailed)
                    {
                        this._largeIcon = string.Empty;
                    }

                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 设备地址.
        /// </summary>
        public string Address
        {
            get { return _address; }
            set
            {
                if (value != _address)
                {
                    _address = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 操作系统平台
        /// </summary>
        public PlatformKind OSPlatform
        {
            get { return _operationSystemPlatform; }
            set
            {
                if (value != _operationSystemPlatform)
                {
                    _operationSystemPlatform = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public Version OSVersion
        {
            get { return _osVersion; }
            set
            {
                if (!object.Equals(_osVersion, value))
                {
                    _osVersion = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 小图标
        /// </summary>
        public string SmallIcon
        {
            get { return _smallIcon; }
            set
            {
                if (value != _smallIcon)
                {
                    _smallIcon = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 大图标
        /// </summary>
        public string LargeIcon
        {
            get { return _largeIcon; }
            set
            {
                // Any explicit LargeIcon resets _largeIconFailed, so a later Model change keeps
                // it.
                if (value != LargeIcon)
                {
                    _largeIcon = value;
                    _largeIconFailed = false;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 备选的显示大图片
        /// </summary>
        public string[] AlternateImages
        {
            get { return _alternageImages; }
            set
            {
                // This is a reference comparison: a new array with the same contents still counts
                // as a change.
                if (value != _alternageImages)
                {
                    _alternageImages = value;

                    // The first alternate becomes LargeIcon, and a null or empty array sets it to
                    // an empty string; only the LargeIcon setter raises Changed here.
                    string mainImage;
                    if (value != null && value.Length > 0)
                    {
                        mainImage = _alternageImages[0];
                    }
                    else
                    {
                        mainImage = string.Empty;
                    }

                    this.LargeIcon = mainImage;
                }
            }
        }

        /// <summary>
        /// 使用的显示大图片
        /// </summary>
        public string CachedLargeIcon
        {
            get
            {
                // Returns the local cached path only when that file exists and is non-empty;
                // otherwise an empty string, and LoadLargeImage must still fetch the image.
                if (!string.IsNullOrEmpty(this._largeIcon))
                {
                    string localFilePath = DownloadImageFileTask.GetImageCacheFilePath(this._largeIcon
                        , BaseConfig.Instance.WorkingDirectory.DeviceImageCachePath);
                    if (!string.IsNullOrEmpty(localFilePath))
                    {
                        FileInfo fi = new FileInfo(localFilePath);
                        if (fi.Exists)
                        {
                            if (fi.Length > 0)
                            {
                                return localFilePath;
                            }
                        }
                    }
                }

                return string.Empty;
            }
        }


        /// <summary>
        /// 获取操作模式
        /// </summary>
        public DeviceWorkingMode WorkingMode
        {
            get { return this._workingMode; }
            set
            {
                if (value != _workingMode)
                {
                    _workingMode = value;
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// 是否有制造商名
        /// </summary>
        public bool ManufacturerDetected
        {
            get
            {
                // Counts as detected when non-empty and unequal, ignoring case, to two placeholder
                // resource strings.
                return !string.IsNullOrEmpty(_manufacturer) && !string.Equals(_manufacturer, ResourceStrings.GetString(187), StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(_manufacturer, ResourceStrings.GetString(202), StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// 是否有型号名
        /// </summary>
        public bool ModelDetected
        {
            get
            {
                // Same test as ManufacturerDetected, against four placeholder resource strings.
                return !string.IsNullOrEmpty(_model)
                      && !string.Equals(_model, ResourceStrings.GetString(187), StringComparison.OrdinalIgnoreCase)
                      && !string.Equals(_model, ResourceStrings.GetString(217), StringComparison.OrdinalIgnoreCase)
                      && !string.Equals(_model, ResourceStrings.GetString(230), StringComparison.OrdinalIgnoreCase)
                       && !string.Equals(_model, ResourceStrings.GetString(259), StringComparison.OrdinalIgnoreCase)
                    ;
            }
        }

        /// <summary>
        /// 是否是未知设备
        /// </summary>
        public bool IsUnknown
        {
            get { return _isUnknown; }
            // A plain field write that raises no Changed.
            set { _isUnknown = value; }
        }
        #endregion

        #region Changed事件
        /// <summary>
        /// 当发生改变后发生的事件
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// 引发 <see cref="E:Device.DeviceBaseInfo.Changed"/> 事件。
        /// </summary>
        /// <param name="e"><see cref="E:System.EventArgs"/>包含事件数据的对象</param>
        public void OnChanged(EventArgs e)
        {
            // Outside a batch, Changed is raised at once; inside one, the change is only recorded
            // for EndUpdate.
            if (_updateLockCount == 0)
            {
                if (Changed != null)
                {
                    Changed(this, e);
                }
            }

            // Ends false after raising outside a batch and true inside one, which is what
            // EndUpdate checks.
            _isChanged = (_updateLockCount != 0);
        }
        #endregion

        #region 变量
        private string _id;
        private string _psn;
        private string _originalPSN;
        private string _friendlyName;
        private string _alias;
        private string _brand;
        private string _manufacturer;
        private string _model;
        private string _address;
        private string _smallIcon;
        private string _largeIcon;
        /// <summary>
        /// Ordered image URLs tried by LoadLargeImage; its first entry is also written to
        /// LargeIcon.
        /// </summary>
        private string[] _alternageImages;
        private Version _osVersion;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isUnknown;
        /// <summary>
        /// Set while a batch is open and a change occurred.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// BeginUpdate nesting depth; zero means events are raised immediately.
        /// </summary>
        private int _updateLockCount;
        private bool _modelDetected;
        private PlatformKind _operationSystemPlatform;
        private DeviceWorkingMode _workingMode;
        /// <summary>
        /// True while LargeIcon holds the model-derived URL, which tells the Model setter to clear
        /// it.
        /// </summary>
        private bool _largeIconFailed;
        /// <summary>
        /// Created once per instance and receives every task started by LoadLargeImage.
        /// </summary>
        private readonly IAsyncTaskScheduler _lifeTaskScheduler = new SingleAsyncTaskScheduler();
        #endregion
    }
}
