/*
 * Presents an iOS device that is read from a local backup as device information. The constructor
 * stores the backup context and OS version. Load runs a task whose work reads the backup's
 * manifest fields once, fills the info dictionary and raises Loaded. Manifest identity fields are
 * read only when partial loading is requested, and getModel turns a product type string such as
 * "iPhone6,1" into a model name. Capabilities are fixed: sync methods report Load only, battery
 * notifications are dropped and OSPlatform always reads as iOS. A generic base class at the end of
 * the file hands out dummy tasks for data items.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesBackup;

namespace App.Contacts
{
    /// <summary>
    ///  直接以备份方式获取数据，不能直接向手机写入文件数据
    /// </summary>
    class BackupDeviceInfo : DeviceInfoField, IDeviceInfo, IMobileReadSync
    {
        /// <summary>
        /// Backup source whose BackupInfo.MainFest supplies the identity fields read in
        /// loadBaseInfo.
        /// </summary>
        BackupMobileDevice Context;

        /// <summary>
        /// Filled once by loadBaseInfo and exposed read-only through DeviceInfoDict.
        /// </summary>
        protected DeviceInfoDictionary InfoDictionary = new DeviceInfoDictionary();

        /// <summary>
        /// 是否获取部分信息
        /// </summary>
        private bool IsPartly = true;

        /// <summary>
        /// OSVersionCode here goes through the Version-typed property below, which keeps only
        /// major.minor in the base string; for example, 9.3.2 is stored as "9.3".
        /// </summary>
        public BackupDeviceInfo(BackupMobileDevice ctx, bool IsPartly)
        {
            this.Context = ctx;
            Model = string.Empty;
            Manufacturer = string.Empty;

            OSVersionCode = ctx.ProductVersion;

            // Decides whether loadBaseInfo copies IMEI, serial number, OS version and model from
            // the backup manifest.
            this.IsPartly = IsPartly;
        }

        /// <summary>
        /// Empty: nothing from baseInfo is used, and all values come from the backup context
        /// instead.
        /// </summary>
        public void LoadBaseInfo(IDeviceBaseInfo baseInfo)
        {
        }

        /// <summary>
        /// 每次连接充电电量
        /// </summary>
        public BatteryStatus BatteryStatus { get; private set; }

        public bool IsAvailable
        {
            // Fixed at true, with no check of the backup context.
            get { return true; }
        }

        /// <summary>
        /// 双字母语言，如zh-CN
        /// </summary>
        public string TwoLetterRegionName { get; set; }

        public IDeviceInfoDictionary DeviceInfoDict
        {
            get { return InfoDictionary; }
        }

        /// <summary>
        /// 主要信息连接时间
        /// </summary>
        public DateTime CurrentTime
        {
            // Evaluated on every read, so it gives the current clock rather than a stored
            // connection time.
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Starts the task right away; the result of Start is not checked, and the task is returned
        /// either way.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            AsyncTask r = CreateLoadTask(callback, userState);

            bool started = r.Start();
            return r;
        }
        /// <summary>
        /// 创建获取设备信息的任务
        /// </summary>
        public AsyncTask CreateLoadTask(SyncCompletedHandler callback, object userState)
        {
            // LoadWork is the work delegate; the second argument is passed as null.
            AsyncTask iRet = new AsyncTask(this.LoadWork, null, callback, userState);
            return iRet;
        }

        /// <summary>
        /// Runs on the task: loads the info, then raises Loaded with arguments from
        /// GetCompletedEventArgs(true), and always reports success.
        /// </summary>
        private bool LoadWork(AsyncTask work, object userState)
        {
            loadBaseInfo();

            OnSyncLoaded(work.GetCompletedEventArgs(true));
            return true;
        }

        /// <summary>
        /// 先得到设备连接基本信息
        /// </summary>
        private void loadBaseInfo()
        {

            // After the first call SyncState is Opened, so later loads neither read the manifest
            // again nor add dictionary entries a second time.
            if (SyncState != ZALRELIN.Device.SyncState.Opened)
            {
                if (this.IsPartly)
                {
                    IMEI = Context.BackupInfo.MainFest.IMEI;
                    DisplayName = Context.BackupInfo.MainFest.DisplayName;
                    OSVersion = Context.BackupInfo.MainFest.Lockdown.ProductVersion.ToString();
                    SerialNumber = Context.BackupInfo.MainFest.Lockdown.SerialNumber;

                    string model;
                    // Only the out value is kept and getModel's return value is discarded; for
                    // example, "iPhone6,1" sets Model to "iPhone 6s".
                    getModel(Context.BackupInfo.MainFest.Lockdown.ProductType, out model);
                    Model = model;
                }
                
                // Assigned after the manifest block, so DisplayName ends as "iPhone" whether or
                // not IsPartly is set.
                DisplayName = "iPhone";
                // This class's OSPlatform setter ignores the value, so reading OSPlatform still
                // gives iOS.
                OSPlatform = App.Embedded.PlatformKind.Unknown;

                Manufacturer = "Apple";

                // Entries take the field values as they stand now; Id, CustomName and Alias are
                // not assigned in this class, and without IsPartly neither are IMEI, SerialNumber
                // and OSVersion.
                InfoDictionary.Add("Id", Id);
                InfoDictionary.Add("DisplayName", DisplayName);
                InfoDictionary.Add("CustomName", CustomName);
                InfoDictionary.Add("Alias", Alias);
                InfoDictionary.Add("Manufacturer", Manufacturer);
                InfoDictionary.Add("SerialNumber", SerialNumber);
                InfoDictionary.Add("OSVersion", OSVersion);
                InfoDictionary.Add("IMEI", IMEI);   
            }

            // Set on both paths, which keeps later calls from repeating the load.
            SyncState = ZALRELIN.Device.SyncState.Opened;
        }

        /// <summary>
        /// Splits productType at its first digit into a prefix and a "major,minor" pair, then maps
        /// the pair to a name. It returns the full name and puts the shorter model name into
        /// modelStr.
        /// </summary>
        private string getModel(string productType, out string modelStr)
        {
            modelStr = string.Empty;

            // The loop stops before the last character, so "Foo3" is returned unchanged with
            // modelStr empty. A null productType throws NullReferenceException on Length.
            for (int loopCount = 0; loopCount < productType.Length - 1; loopCount++)
            {
                char a = productType[loopCount];
                if (char.IsNumber(a))
                {
                    // A digit at index 0 gives an empty prefix.
                    string typeFirst = productType.Substring(0, loopCount);

                    string typeStr = string.Empty;
                    // For "iPhone6,1" the remainder "6,1" splits into "6" and "1".
                    string[] typeSecond = productType.Substring(loopCount).Split(',');
                    int typeSecondFirst = 0;
                    int typeSecondLatter = 0;

                    string iosFormat = "{0} {1}";

                    // Without a comma no mapping happens and typeStr stays empty; for example,
                    // "AB12" yields "AB " with a trailing space.
                    if (typeSecond.Length >= 2)
                    {
                        // A part that fails to parse stays 0, which reaches the default cases or
                        // matches nothing.
                        int.TryParse(typeSecond[0], out typeSecondFirst);
                        int.TryParse(typeSecond[1], out typeSecondLatter);
                        // Prefixes not listed here leave typeStr empty, so the output is the
                        // prefix plus a space.
                        switch (typeFirst)
                        {
                            //iphone
                            case "iPhone":

                                switch (typeSecondFirst)
                                {
                                    case 1:

                                        switch (typeSecondLatter)
                                        {
                                            case 1:
                                                typeStr = "2G";
                                                break;
                                            case 2:
                                                typeStr = "3G";
                                                break;
                                        }
                                        break;
                                    case 2:
                                        typeStr = "3GS";
                                        break;
                                    case 3:
                                        switch (typeSecondLatter)
                                        {
                                            case 2:
                                                typeStr = StringDecoder.DecodeString(9233);
                                                break;
                                            case 3:
                                                typeStr = StringDecoder.DecodeString(9252);
                                                break;
                                            default:
                                                typeStr = "4";
                                                break;
                                        }
                                        // The out model is "iPhone 4" whatever typeStr became.
                                        modelStr = "4";
                                        break;
                                    case 4:
                                        typeStr = StringDecoder.DecodeString(9265);
                                        break;
                                    case 5:
                                        switch (typeSecondLatter)
                                        {
                                            case 3:
                                                typeStr = StringDecoder.DecodeString(9273);
                                                modelStr = StringDecoder.DecodeString(9290);
                                                break;
                                            case 4:
                                                typeStr = StringDecoder.DecodeString(9290);
                                                break;
                                            default:
                                                typeStr = "6";
                                                break;
                                        }

                                        break;
                                    case 6:
                                        if (typeSecondLatter == 2)
                                        {
                                            typeStr = "6s";
                                        }
                                        else if (typeSecondLatter == 1)
                                        {
                                            // For "iPhone6,1" the return value is "iPhone 6s plus"
                                            // and the out value is "iPhone 6s".
                                            typeStr = "6s plus";
                                            modelStr = "6s";
                                        }
                                        else
                                        {
                                            typeStr = "6s";
                                        }
                                        break;
                                    default:
                                        // The prefix is prepended again, so "iPhone7,2" yields
                                        // "iPhone iPhone7"; the minor number is ignored.
                                        typeStr = string.Format("iPhone{0}", typeSecondFirst);
                                        break;
                                }

                                break;
                            //ipad
                            case "iPad":
                                // Only the major number is used, so "iPad2,5" yields "iPad Ipad2".
                                typeStr = string.Format("Ipad{0}", typeSecondFirst);
                                break;
                            //ipod
                            case "iPod":
                                switch (typeSecondFirst)
                                {
                                    case 1:
                                        // An empty typeStr makes the result "iPod " with a
                                        // trailing space.
                                        typeStr = string.Empty;
                                        break;
                                    case 2:
                                        switch (typeSecondLatter)
                                        {
                                            case 1:
                                                typeStr = "2(ddy)";
                                                modelStr = "Second Gen";
                                                break;
                                            case 2:
                                                typeStr = "2(ddy)";
                                                modelStr = "Second Gen";
                                                break;
                                            case 3:
                                                typeStr = "2(chowder/bigmonster)";
                                                modelStr = "Second Gen";
                                                break;
                                            case 5:
                                                typeStr = "2(absinthe)";
                                                break;
                                        }
                                        break;
                                    case 3:
                                        if (typeSecondLatter == 4)
                                        {
                                            typeStr = "4";
                                        }
                                        else
                                        {
                                            // Replaces the format string, and the new one then
                                            // shapes both the return value and the out value.
                                            iosFormat = StringDecoder.DecodeString(9399);
                                            typeStr = StringDecoder.DecodeString(9414);
                                        }
                                        break;
                                    case 4:
                                        iosFormat = "{0} {1}";
                                        if (typeSecondLatter == 4)
                                        {
                                            typeStr = StringDecoder.DecodeString(9428);
                                            modelStr = StringDecoder.DecodeString(9428);
                                        }
                                        else
                                        {
                                            typeStr = StringDecoder.DecodeString(9421);
                                        }
                                        break;
                                    default:
                                        typeStr = string.Format("iPhone{0}", typeSecondFirst);
                                        break;
                                }
                                break;
                        }
                    }

                    // A model name set in a case above takes priority for the out value; otherwise
                    // the out value uses typeStr, just like the return value.
                    if (string.IsNullOrEmpty(modelStr))
                    {
                        modelStr = string.Format(iosFormat, typeFirst, typeStr);
                    }
                    else
                    {
                        modelStr = string.Format(iosFormat, typeFirst, modelStr);
                    }

                    // Returns at the first digit found, so the loop never goes past it.
                    return string.Format(iosFormat, typeFirst, typeStr);
                }
            }

            // Reached only when no digit appears before the last character.
            return productType;
        }

        private void OnSyncLoaded(SyncCompletedEventArgs e)
        {
            // Copying the handler to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            SyncCompletedHandler handler = this.Loaded;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        private void OnBaseInfoChanged(EventArgs e)
        {
            EventHandler handler = this.Changed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 编辑状态
        /// </summary>
        public SyncState SyncState { get; private set; }

        /// <summary>
        /// 同步的协议版本
        /// </summary>
        public int SyncVersion { get; private set; }

        /// <summary>
        /// Hides the base property: the getter always returns iOS and the setter discards its
        /// value.
        /// </summary>
        public App.Embedded.PlatformKind OSPlatform
        {
            get { return App.Embedded.PlatformKind.iOS; }
            set { }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Only loading is offered, which matches PutFile in BackupFileManager returning no
            // task.
            get { return MobileSyncMethods.Load; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Photo; }
        }


        public event SyncCompletedHandler Loaded;

        public event EventHandler Changed;

        /// <summary>
        /// add and remove ignore the handler, so subscribers are never stored or called.
        /// </summary>
        public event BatteryNotifyEventHandler BatteryNotification
        {
            add {  }
            remove {  }
        }

        /// <summary>
        /// Hides the base string property. The getter parses the stored string on each read, so
        /// "9.3" becomes Version 9.3, and new Version throws if that string is null or malformed.
        /// </summary>
        public Version OSVersionCode
        {
            get { return new Version(base.OSVersionCode); }
            set { base.OSVersionCode = value.ToString(2); }
        }
    }

    /// <summary>
    /// Generic data item base whose T must be a class that is ICloneable and has a parameterless
    /// constructor.
    /// </summary>
    internal abstract class DummyDataItemBase<T> : ZALRELIN.Device.DataItem<T> where T : class, ICloneable, new()
    {
        public IAsyncTask GetDummyTask(SyncItemCompletedHandler handler, object userState)
        {
            // Returns a new DummyAsyncTask on each call, built with false and carrying the
            // caller's handler and userState.
            return new DummyAsyncTask(false, handler, userState);
        }
    }
}
