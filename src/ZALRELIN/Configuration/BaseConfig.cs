/*
 * Builds the program's settings from one INI file and splits them into typed sections: system,
 * logger, drivers, device names, converter, backup and working directory. A static constructor
 * first works out the executable folder, the resources folder and a per-user data folder, and
 * creates that data folder. Each section is a ConfigSection bound to one INI section name, and all
 * of them forward their reads and writes to the BaseConfig that created them. Most properties read
 * the file on every access and write on every set. A few section constructors read or derive
 * values once and keep them in fields. The first BaseConfig built becomes the shared Instance.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Diagnostics;

using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// 程序基本配置
    /// </summary>
    public class BaseConfig : IniConfig
    {
        #region Static Member
        /// <summary>
        /// Holds the first BaseConfig ever constructed. Instance returns it and later constructions
        /// do not replace it, so it stays null until one BaseConfig has been built.
        /// </summary>
        private static BaseConfig configDoc;

        /// <summary>
        /// Runs once, before the first use of any static member or the first construction. The
        /// readonly AppPath and AppResourcesPath are therefore set before any section constructor
        /// combines paths from them.
        /// </summary>
        static BaseConfig()
        {
            AppPath = Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath);
            AppResourcesPath = AppPath;

            // Outside Windows, resources sit in a Resources folder beside the executable's folder
            // rather than in it. For example, an executable in /A/B gives /A/Resources.
            if (!OSUtils.IsWindows) 
            {
                AppResourcesPath = Path.Combine(Path.GetDirectoryName(AppPath), "Resources");
            }

            // Per-user data root: the ApplicationData folder plus the application's company and
            // product names. It is created here so that later sections can combine paths under it
            // without checking it first.
            myAppDataPath = PathUtils.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Syromex.Forms.SimpleApplication.CompanyName, Syromex.Forms.SimpleApplication.ProductName);

            if (!Directory.Exists(myAppDataPath))
            {
                Directory.CreateDirectory(myAppDataPath);
            }
        }

        public static readonly string AppPath;
        /// <summary>
        /// Equal to AppPath on Windows. Elsewhere it is the sibling Resources folder chosen in the
        /// static constructor.
        /// </summary>
        public static readonly string AppResourcesPath;

        /// <summary>
        /// Static and protected rather than readonly, so nested sections read it directly, and so
        /// does MyAppDataPath. Any assignment elsewhere changes every path derived from it
        /// afterwards.
        /// </summary>
        protected static string myAppDataPath;//系统数据保存的路径
        public static string MyAppDataPath
        {
            get { return myAppDataPath; }
        }

        public const string ZipFileExtensionName = "zip";
        /// <summary>The extension of an uploaded log file, the zip of the data folder.</summary>
        public const string LogFileExtensionName = ZipFileExtensionName;
        
        /// <summary>
        /// Returns null until a BaseConfig has been constructed. After that it returns the first
        /// one built, even when more exist.
        /// </summary>
        public static BaseConfig Instance 
        { 
            get { return configDoc; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The base constructor runs first with the file name, so the INI file is in place before
        /// the sections below read from it. The logger and drivers sections read values in their
        /// constructors.
        /// </summary>
        public BaseConfig(string FileName, int productId, string productShortName, string productFullName)
            : base(FileName)
        {
            // Only the first instance registers itself. Instance is already set while the sections
            // below are being built, so code they reach can use BaseConfig.Instance.
            if (configDoc == null)
            {
                configDoc = this;
            }

            // Order matters. The backup section later reads Config.System, so system must be
            // assigned first. Every section keeps a reference back to this object.
            system = new SystemSection(this, productId, productShortName, productFullName);
            drivers = new DriversSection(this);
            deviceNames = new DeviceNamesSection(this);
            logSection = new LoggerSection(this);
            converter = new ConverterSection(this);
            backupSection = new BackupSection(this);
            working = new WorkingDirectorySection(this);
        }

        /// <summary>
        /// Uses product id 818 and empty names. DefaultEncryptKey then becomes just "818", because
        /// the empty short name contributes nothing.
        /// </summary>
        public BaseConfig(string FileName)
            : this(FileName, 818, string.Empty, string.Empty) { }
        #endregion

        /// <summary>
        /// 配置文件所在的目录
        /// </summary>
        public string ConfigDir
        {
            // The directory of the INI file. The working-directory section puts its cache folders
            // under it.
            get { return Path.GetDirectoryName(FileName); }
        }

        /// <summary>
        /// Builds a new wrapper on each call and does not cache it. Several wrappers for the same
        /// name all act on the same file through this object, so a write through one is seen by
        /// reads through the others.
        /// </summary>
        public ConfigSection GetSection(string sectName)
        {
            return new ConfigSection(this, sectName);
        }

        public SystemSection System
        {
            get { return system; }
        }

        public LoggerSection Logger
        {
            get { return logSection; }
        }

        public DriversSection Drivers
        {
            get { return drivers; }
        }

        public DeviceNamesSection DeviceNames
        {
            get { return deviceNames; }
        }

        public ConverterSection Converter
        {
            get { return converter; }
        }

        public BackupSection Backup
        {
            get { return backupSection; }
        }

        public WorkingDirectorySection WorkingDirectory
        {
            get { return working; }
        }

        #region  Config Section Class
        /// <summary>
        /// 提供对INI文件的特定段进行存取的方法
        /// </summary>
        public class ConfigSection
        {
            protected BaseConfig config;
            private string sect;

            /// <summary>
            /// Binds a section name to a config. Every method below passes that name as the first
            /// argument, so callers only give the key.
            /// </summary>
            public ConfigSection(BaseConfig config, string section)
            {
                this.config = config;
                this.sect = section;
            }

            /// <summary>
            /// All read methods return the given default when the key is absent. How malformed
            /// values are handled is decided by the base INI class.
            /// </summary>
            public string ReadValue(string key, string defaultValue)
            {
                return config.ReadValue(sect, key, defaultValue);
            }

            public bool ReadBool(string key, bool defaultValue)
            {
                return config.ReadBool(sect, key, defaultValue);
            }

            public int ReadInt(string key, int defaultValue)
            {
                return config.ReadInt(sect, key, defaultValue);
            }

            public DateTime ReadDateTime(string key, DateTime defaultValue)
            {
                return config.ReadDateTime(sect, key, defaultValue);
            }

            public float ReadFloat(string key, float defaultValue)
            {
                return config.ReadFloat(sect, key, defaultValue);
            }

            public void WriteBool(string key, bool value)
            {
                config.WriteBool(sect, key, value);
            }

            public void WriteDateTime(string key, DateTime value)
            {
                config.WriteDateTime(sect, key, value);
            }

            public void WriteFloat(string key, float value)
            {
                config.WriteFloat(sect, key, value);
            }

            public void WriteInt(string key, int value)
            {
                config.WriteInt(sect, key, value);
            }

            public void WriteValue(string key, string value)
            {
                config.WriteValue(sect, key, value);
            }

            public void DeleteSection()
            {
                config.DeleteSection(sect);
            }

            public void DeleteKey(string key)
            {
                config.DeleteKey(sect, key);
            }

            /// <summary>
            /// 获取下层Section的名称
            /// </summary>
            public string Section
            {
                get { return sect; }
            }

            public BaseConfig Config
            {
                get { return config; }
            }

        }
        #endregion //ConfigSection Class

        #region Sub Section
        /// <summary>
        /// 系统基本设置
        /// </summary>
        protected SystemSection system;
        /// <summary>
        /// Backed by the "System" INI section. The product id and names come from the BaseConfig
        /// constructor, and the id can be overridden in the file.
        /// </summary>
        public class SystemSection : ConfigSection
        {
            private const string PRODUCT_ID_KEY = "ProductId";
            private const string APP_EXE_NAME_KEY = "AppExeName";
            private const string DefaultSkinKey = "DefaultSkin";
            private const string DefaultLanguageKey = "DefaultLanguage";

            private const string CounterfeitingShowAgainKey = "CounterfeitingShowAgain";

            private const string RegKeyN = "RegKeyN";
            private const string RegKeyD = "RegKeyD";
            private const string RegGuidKey = "RegGuid";

            private int defaultProductId;
            private string productShortName;
            private string productFullName;
            private string defaultEncryptKey;

            /// <summary>
            /// A fixed value that is the same for every product, unlike DefaultEncryptKey, which
            /// depends on the constructor arguments.
            /// </summary>
            private string generalEncryptKey = "GENERAL_ENCRYPT_KEY_PLACEHOLDER";//固定密钥值

            public SystemSection(BaseConfig config, int defalutProductId, string productShortName, string productFullName)
                : base(config, "System")
            {
                this.defaultProductId = defalutProductId;
                this.productShortName = productShortName;
                this.productFullName = productFullName;
                // Concatenates the short name and the id. A short name "DD" with id 5 gives "DD5".
                this.defaultEncryptKey = productShortName + defalutProductId;
            }

            public int ProductId
            {
                // The default is DefaultProductId, which reads the same key with the constructor
                // value as its default. So a missing key yields the constructor id. Both setters
                // write the same key.
                get { return ReadInt(PRODUCT_ID_KEY, DefaultProductId); }
                set { WriteInt(PRODUCT_ID_KEY, value); }
            }

            /// <summary>
            /// 产品缩写，比如DriverDaemon 的缩写就是DD
            /// </summary>
            public string ProductShortName
            {
                get { return productShortName; }
            }

            public string ProductFullName
            {
                get { return productFullName; }
            }

            /// <summary>
            /// 通用加密密钥
            /// </summary>
            public string DefaultEncryptKey
            {
                get { return defaultEncryptKey;}
            }

            public string GeneralEncryptKey
            {
                get { return generalEncryptKey; }
            }

            public int DefaultProductId
            {
                get { return ReadInt(PRODUCT_ID_KEY, defaultProductId); }
                set { WriteInt(PRODUCT_ID_KEY, value); }
            }

            public string DefaultLanguage
            {
                // Fallbacks used when the key is absent: "en-US" for the language and "default"
                // for the skin.
                get { return ReadValue(DefaultLanguageKey, "en-US"); }
                set { WriteValue(DefaultLanguageKey, value); }
            }

            public string DefaultSkin
            {
                get { return ReadValue(DefaultSkinKey, "default"); }
                set { WriteValue(DefaultSkinKey, value); }
            }
        }

        protected LoggerSection logSection;
        /// <summary>
        /// Backed by the "Logger" INI section. Its constructor caches two flags and pushes the
        /// stored level to Loger, so the level applies as soon as BaseConfig is built.
        /// </summary>
        public class LoggerSection : ConfigSection
        {
            private bool useSessionLog;
            private bool useAdbLog;

            private const string TraceViewKey = "TraceView";
            private const string DebugViewKey = "DebugView";
            private const string SessionLogKey = "SessionLog";
            private const string AdbLogKey = "AdbLog";

            public LoggerSection(BaseConfig config)
                : base(config, "Logger")
            {
                // Read once here. Their getters keep returning these cached values, so a value
                // written through a setter is only seen by a LoggerSection constructed later.
                useSessionLog = ReadBool(SessionLogKey, false);
                useAdbLog = ReadBool(AdbLogKey, true);
                // Level reads "Level" from the file, so the logger starts at the stored level, or
                // at 17 when the key is absent.
                Loger.Level = Level;
            }
            public bool AutoFlush
            {
                // Reading only returns the stored flag. Only the setter pushes the value to Debug
                // and Trace before saving it.
                get { return ReadBool("AutoFlush", false); }
                set 
                { 
                    global::System.Diagnostics.Debug.AutoFlush = value;
                    global::System.Diagnostics.Trace.AutoFlush = value;
                    WriteBool("AutoFlush", value); 
                }
            }

            public bool TraceView
            {
                get { return ReadBool(TraceViewKey, false); }
                set { WriteBool(TraceViewKey, value); }
            }

            public bool DebugView
            {
                get { return ReadBool(DebugViewKey, true); }
                set { WriteBool(DebugViewKey, value); }
            }

            public bool SessionLog
            {
                // Returns the value cached at construction, not the file's current value.
                get { return useSessionLog; }
                set { WriteBool(SessionLogKey, value); }
            }

            public bool AdbLog
            {
                get { return useAdbLog; }
                set { WriteBool(AdbLogKey, value); }
            }

            public LogLevel Level
            {
                // The stored integer is cast straight to LogLevel without checking that it names a
                // member. The default is 17.
                get { return (LogLevel)ReadInt("Level", 17); }
                set 
                {
                    // The logger is updated first and the file second. A failed write still leaves
                    // the new level active for this run.
                    Loger.Level = value;
                    WriteInt("Level", (int)value); 
                }
            }
        }

        /// <summary>
        /// 设备驱动相关
        /// </summary>
        protected DriversSection drivers;
        /// <summary>
        /// Backed by the "Drivers" INI section. Most paths are derived once in the constructor from
        /// AppPath, AppResourcesPath and the per-user data folder. A few properties read the file
        /// on every access.
        /// </summary>
        public class DriversSection : ConfigSection
        {
            //diver data配置
            private const string DownloadPathKey = "DownloadPath";
            private const string PlatformFilterKey = "MobilePlatformFilter";
            private const string ShowUnknownDeviceKey = "ShowUnknownDevice";
            private const string HistoryTableAlteredKey = "HistoryTableAltered";
            private const string AutoUpdateDriverDBKey = "AutoUpdateDriverDb";
            private const string UseSelfDriverDbKey = "UseSelfDriverDb";
            private const string DaemonDownloadOKKey = "DaemonDownloadOK";

            private string driverDbSrcPath;
            private string driverDbPath;
            private string tempDriverDbPath;
            private string tempDaemonPath;
            private string adbPath;
            private string appDaemonPath;
            private string historyDbPath;//设备历史数据
            private string fastbootPath;
            private string localDaemonPath;
            private string localDaemonDir;//本地化DD安装程序扩展目录
            private string commonDaemonDir;//通用资源目录
            private string whiteListDbPath;
            private string userIgnoreListDbPath;

            public DriversSection(BaseConfig config)
                : base(config, "Drivers")
            {
                string appPath = AppPath;
                // On Windows the local daemon files sit directly in the resources folder, which is
                // the executable folder. Elsewhere they are in its Drivers subfolder.
                localDaemonDir = AppResourcesPath;

                if (!OSUtils.IsWindows)
                {
                    localDaemonDir = Path.Combine(AppResourcesPath, "Drivers");
                }

                driverDbSrcPath = Path.Combine(localDaemonDir, "driver.db");
                localDaemonPath = Path.Combine(localDaemonDir, "dsyromex.ini");

                // Both tools resolve to the same installer executable beside the program. Only the
                // file extension differs by platform.
                if (OSUtils.IsWindows)
                {
                    adbPath = Path.Combine(appPath, "DriverInstaller.exe");
                    fastbootPath = Path.Combine(appPath, "DriverInstaller.exe");
                }
                else
                {
                    adbPath = Path.Combine(appPath, "DriverInstaller");
                    fastbootPath = Path.Combine(appPath, "DriverInstaller");
                }

                // Root for downloaded driver data: the per-user data folder plus "Drivers". This
                // constructor does not create it. The temp and default database paths are the same
                // file, driver.db.
                string driverRootPath = DriversPath;
                commonDaemonDir = driverRootPath;
                tempDriverDbPath = Path.Combine(driverRootPath, "driver.db");
                tempDaemonPath = Path.Combine(driverRootPath, "TempDownload/Daemons/dsyromex.ini");
                appDaemonPath = Path.Combine(driverRootPath, "dsyromex.ini");
                driverDbPath = Path.Combine(driverRootPath, "driver.db");
                historyDbPath = Path.Combine(driverRootPath, "dataBase.db");

                // When UseSelfDriverDb is set in the file, DriverDbPath points at the bundled
                // database in the local daemon folder. The downloaded copy is not used. This is
                // decided once, at construction.
                if (UseSelfDriverDb)
                {
                    driverDbPath = driverDbSrcPath;
                }

                whiteListDbPath = Path.Combine(driverRootPath, "SEIgnore.db");
                //原本放在Resources里面的文件 问题: 无权限操作
                string myAppDataDir = Path.Combine(BaseConfig.myAppDataPath, "Resources");
                // The per-user Resources folder is created here, so UserIgnoreListDbPath always
                // has an existing parent folder once this section is built.
                if (!Directory.Exists(myAppDataDir))
                {
                    Directory.CreateDirectory(myAppDataDir);
                }
                userIgnoreListDbPath = Path.Combine(myAppDataDir, "SEIgnore.db");
            }

            //读取驱动的开始的步骤
            public int GetDriverStartStep(string driverId)
            {
                // The key is "Step:D" followed by the id, so driver id "42" uses "Step:D42". A
                // missing key returns step 0.
                return this.ReadInt(String.Format("Step:D{0}", driverId), 0);
            }
            // 设置驱动的开始步骤
            public void SetDriverStartStep(string driverId, int stepId)
            {
                this.WriteInt(String.Format("Step:D{0}", driverId), stepId);
            }

            public void DeleteDriverStartStep(string driverId)
            {
                // Builds the same key as the get and set methods above, so the stored step is
                // removed and later reads return 0 again.
                this.Config.DeleteKey(this.Section, String.Format("Step:D{0}", driverId));
            }

            public string DriversPath
            {
                // Computed on each call from MyAppDataPath and not created here.
                get { return Path.Combine(BaseConfig.MyAppDataPath, "Drivers"); }
            }

            public bool ShowUnknownDevice
            {
                get { return ReadBool(ShowUnknownDeviceKey, true); }
            }

            public bool AutoUpdateDriverDB
            {
                get { return ReadBool(AutoUpdateDriverDBKey, true); }
                set { WriteBool(AutoUpdateDriverDBKey, value); }
            }

            public string AppDaemonPath
            {
                get { return appDaemonPath; }
            }

            public string LocalDaemonPath
            {
                get { return localDaemonPath; }
            }

            public string LocalDaemonDir
            {
                get { return localDaemonDir; }
            }

            public string CommonDaemonDir
            {
                get { return commonDaemonDir; }
            }

            public bool UseSelfDriverDb
            {
                get { return ReadBool(UseSelfDriverDbKey, false); }
            }

            public string DeviceHistoryPath
            {
                get { return historyDbPath; }
            }

            public string DownloadPath
            {
                // When no DownloadPath key is stored, this falls back to DriversPath, evaluated at
                // the time of the read.
                get { return ReadValue(DownloadPathKey, DriversPath); }
                set { WriteValue(DownloadPathKey, value); }
            }

            public bool HistoryTableAltered
            {
                get { return ReadBool(HistoryTableAlteredKey, false); }
                set { WriteBool(HistoryTableAlteredKey, value); }
            }

            public string PassWord
            {
                get { return "PASSWORD_PLACEHOLDER"; }
            }

            /// <summary>
            /// The adb program: the setting ADBPath when it is set, else the one beside the program.
            /// </summary>
            public string ADBPath
            {
                get { return ReadValue("ADBPath", adbPath); }
            }

            public string FastbootPath
            {
                // Unlike ADBPath, this cannot be overridden from the file.
                get { return fastbootPath; }
            }

            public string OldDriverDbPath
            {
                get { return driverDbSrcPath; }
            }

            public string DriverDbPath
            {
                get { return driverDbPath; }
            }

            public string TempDriverDbPath
            {
                get { return tempDriverDbPath; }
            }

            public string TempDaemonPath
            {
                get { return tempDaemonPath; }
            }

            public string DaemonVersionNameURL
            {
                get { return "http://update.example/update/changelog/DeviceGeniusChangeLog"; }
            }

            public string DaemonDownloadURL
            {
                get { return "http://update.example/update/dgenius.exe"; }
            }

            public string DriverVersionURL
            {
                get { return "http://update.example/update/Device/driver.xml"; }
            }

            public string UploadNewDeviceInfoUrl
            {
                // A composite format string with placeholders {0} to {8}. Callers must pass nine
                // arguments to String.Format, in this order.
                get { return "http://stat.example/tracker.php?type=upload&retype=driver&devmod={0}&devid={1}&manuid={2}&manuname={3}&family={4}&desc={5}&vmlist={6}&system={7}&alias={8}"; }
            }
            public string DriversDBUrl
            {
                get { return "http://update.example/update/device/driver.db"; }
            }

            public string SendUnknownDeviceUrl
            {
                // A format string with placeholders {0} to {5}, so six arguments are needed.
                get { return "http://stat.example/tracker.php?type=update&exception=DriverNotFound&retype=driver&devmod={0}&devid={1}&manuid={2}&platform={3}&system={4}&backup={5}"; }
            }

            public string DriverInstallerPath
            {
                // Computed on each call. It gives the same file as the default adb and fastboot
                // paths set in the constructor.
                get
                {
                    string fileName;  
                    if (OSUtils.IsWindows)
                    {
                        fileName = "DriverInstaller.exe";
                    }
                    else
                    {
                        //mac快捷安装的程序
                        fileName = "DriverInstaller";
                    }

                    return Path.Combine(AppPath, fileName);
                }
            }

            public string AppleServicePath
            {
                get
                {
                    // The relative path differs by platform. It is combined under AppPath and a
                    // fixed install subfolder, and it is not read from the file.
                    string relativePath;
                    if (OSUtils.IsWindows)
                    {
                        relativePath = "Syromex Apple Mobile Device Service32.exe";
                    }
                    else
                    {
                        relativePath = "Contents/Mac/AppleMobileDeviceServiced";
                    }

                    return PathUtils.Combine(AppPath, "GeniusInstall", relativePath);
                }
            }
            public string UserIgnoreListDbPath
            {
                get { return this.userIgnoreListDbPath; }
            }

            public string UserIgnoreListDBPathTemp
            {
                // Both point at files in the bundled resources folder, not the per-user one. The
                // second returns driver.db.
                get { return Path.Combine(AppResourcesPath, "SEIgnore.db"); }
            }

            public string WhiteListDBPathTemp
            {
                get { return Path.Combine(AppResourcesPath, "driver.db"); }
            }

            public string WhiteListDbPath
            {
                get { return this.whiteListDbPath; }
            }

            //通用安装驱动：true为安装， false为禁用
            public bool GeneralDriver
            {
                get { return ReadBool("GeneralDriver", true); }
                set { WriteBool("GeneralDriver", value); }
            }

            //安装LibUSB驱动：true为默认安装，Apple Mobile驱动， false为不安装
            public bool LibUSBDriver
            {
                get { return ReadBool("LibUSBDriver", false); }
                set { WriteBool("LibUSBDriver", value); }
            }

            public bool TryLibADB
            {
                get { return ReadBool("TryLibADB", false); }
                set { WriteBool("TryLibADB", value); }
            }
            //安装Cloud驱动：true为安装， false为禁用
            public bool CloudDriver
            {
                get { return ReadBool("CloudDriver", true); }
                set { WriteBool("CloudDriver", value); }
            }

            //Android守护程序类型，APK或MGA
            public string AndroidDeamonType
            {
                // Upper-cased, so "mga" in the file compares equal to the default "MGA".
                get { return StringUtils.SafeToUpper(this.ReadValue("AndroidDaemonType", "MGA")); }
            }

            public bool InstallMGA
            {
                // The INI key is "InstallAndroidMGA", not the property name, so the file must use
                // that key.
                get { return ReadBool("InstallAndroidMGA", true); }
            }
        }

        /// <summary>
        /// 设备名称相关
        /// </summary>
        protected DeviceNamesSection deviceNames;
        /// <summary>
        /// Backed by the "DeviceNames" INI section. Each key is a device id and each value is the
        /// name stored for it.
        /// </summary>
        public class DeviceNamesSection : ConfigSection
        {
             private const string UnknownDevicesKey = "UnknownDevices";

            public DeviceNamesSection(BaseConfig config)
                : base(config, "DeviceNames")
            { }

            public string GetDeviceName(string deviceId)
            {
                // A device id with no stored name returns an empty string, not null.
                return ReadValue(deviceId, string.Empty);
            }

            public void SetDeviceName(string deviceId, string value)
            {
                WriteValue(deviceId, value);
            }
        }

        /// <summary>
        /// 媒体转换相关
        /// </summary>
        protected ConverterSection converter;
        /// <summary>
        /// Backed by the "Converter" INI section. Enum settings are kept as their names or integers
        /// and converted on every read.
        /// </summary>
        public class ConverterSection : ConfigSection
        {
            private const string DefaultVideoFormatKey = "DefaultVideoFormat";
            private const string DefaultAudioFormatKey = "DefaultAudioFormat";
            private const string ResolutionKey = "Resolution";
            private const string OutputDirKey = "OutputDir";
            private const string WriteLogKey = "WriteLog";
            private const string QualityKey = "VideoQuality";
            private const string AutoConvertKey = "AutoConvert";
            private const string MaxSimultaneousConvertsKey = "MaxSimultaneousConverts";
            public ConverterSection(BaseConfig config)
                : base(config, "Converter")
            { }

            public bool AutoConvert {
                get { return ReadBool(AutoConvertKey, true); }
                set { WriteBool(AutoConvertKey, value); }
            }

            public string DefaultVideoFormat
            {
                get { return ReadValue(DefaultVideoFormatKey, "MP4"); }
                set { WriteValue(DefaultVideoFormatKey, value); }
            }

            public string DefaultAudioFormat
            {
                get { return ReadValue(DefaultAudioFormatKey, "MP3"); }
                set { WriteValue(DefaultAudioFormatKey, value); }
            }

            public VideoQuality Quality
            {
                get 
                {
                    // Enum.Parse is case-sensitive here, so "normal" fails and falls back to
                    // Normal. Numeric text such as "7" is accepted as is, even when no member has
                    // that value.
                    string quality = ReadValue(QualityKey, "Normal");
                    try
                    {
                        return (VideoQuality)Enum.Parse(typeof(VideoQuality), quality);
                    }
                    catch
                    {
                        return VideoQuality.Normal;
                    }
                }
                set { WriteValue(QualityKey, value.ToString()); }
            }

            public VideoResolution Resolution
            {
                get 
                {
                    string resolution = ReadValue(ResolutionKey, "Auto");
                    try
                    {
                        return (VideoResolution)Enum.Parse(typeof(VideoResolution), resolution);
                    }
                    catch
                    {
                        return VideoResolution.Auto;
                    }
                }
                set { WriteValue(ResolutionKey, value.ToString()); }
            }

            public Size OutputResolution
            {
                get 
                {
                    // Auto and Keep give Size.Empty. HVGA gives 480x320 and WVGA gives 800x480.
                    // Any other value gives 320x240. An unparseable stored value reads as Auto, so
                    // it also gives Size.Empty.
                    switch (Resolution)
                    {
                        case VideoResolution.Auto:
                        case VideoResolution.Keep:
                            return Size.Empty;
                        case VideoResolution.HVGA:
                            return new Size(480, 320);
                        case VideoResolution.WVGA:
                            return new Size(800, 480);
                        default:
                            return new Size(320, 240);

                    }
                     
                }
            }

            public bool IsDefaultOutputDir
            {
                get
                {
                    // True when the key is missing or empty. This is the same test OutputDir uses
                    // before falling back to DefaultOutputDir.
                    string outputdir = ReadValue(OutputDirKey, string.Empty);
                    return string.IsNullOrEmpty(outputdir);
                }
            }

            public string DefaultOutputDir
            {
                get 
                {
                    // Under the per-user data folder. It is not created here.
                    return Path.Combine(myAppDataPath, "Converter");
                }
            }

            public string OutputDir
            {
                get 
                {
                    string outputdir = ReadValue(OutputDirKey, string.Empty);
                    if (!string.IsNullOrEmpty(outputdir))
                    {
                        return outputdir;
                    }
                    return DefaultOutputDir;
                }
                set { WriteValue(OutputDirKey, value); }
            }

            public bool WriteLog
            {
                get { return ReadBool(WriteLogKey, false); }
                set { WriteBool(WriteLogKey, value); }
            }

            public int MaxSimultaneousTasks
            {
                get 
                {
                    // Fastest uses one task per logical processor, so an 8-processor machine gives
                    // 8. One, and any stored value that matches neither case, gives 1.
                    switch (MaxSimultaneousConverts)
                    {
                        case MaxSimultaneousConverts.Fastest:
                            return Environment.ProcessorCount;
                        case MaxSimultaneousConverts.One:
                        default:
                            return 1;
                    }
                }
            }

            public MaxSimultaneousConverts MaxSimultaneousConverts
            {
                get
                {
                    // The stored integer is cast without a range check. The default 1 is the
                    // enum's underlying value, not a member name.
                    return (MaxSimultaneousConverts)ReadInt(MaxSimultaneousConvertsKey, 1);
                }
                set
                {
                    WriteInt(MaxSimultaneousConvertsKey, (int)value);
                }
            }
        }

        /// <summary>
        /// 备份相关
        /// </summary>
        protected BackupSection backupSection;
        /// <summary>
        /// Backed by the "BackUp" INI section. The directory getters below create folders as they
        /// are read, and the default directory can also move old backup files.
        /// </summary>
        public class BackupSection : ConfigSection
        {
            private const string MobileGoBackupPathKey = "MobileGoBackupPath";
            /// <summary>
            /// Per-instance flag. Once legacy files have been found and moved, later reads of
            /// DefaultDirectory skip the search.
            /// </summary>
            private bool haveMoved = false;
            private string lastBackupTimeKey = "LastBackupTime";
            private string encrytBakcFileKey = "EncryptBackupFile";
            private string lastRestoreTimeKey = "LastRestoreTime";
            private string backupDirectoriesKey = "BackupDirectories";//历史备份目录路径
            private string enableAppDataKey = "EnableAppData";
            private string recoveryFormPathKey = "IsRecoveryFormPath";          //是否使用OpenRecovery默认形式存储caf备份通用    Common  方便统一修改
            private string lastRestoreLocaleLanguageKey = "LastRestoreLocaleLanguageID";
            private string lastestDirectoryKey = "LastestDiretory";                                //上次选择的备份路径
            private string blackBerryBackupPathKey = "iCloudBackupPath";
            private string samsungDeleteDirectoryKey = "SamsungDeleteDirectory";
            private string samsungBackupDirectoryKey = "SamsungBackupDirectory";
            private string firstEnterBackupKey = "IsFirstEnterBackup";              //首次进备份模块
            private string iCloudLastestDirectoryKey = "iCloudLastestlDirectory";//上次选择的备份路径
            private string iCloudBackupDirectoriesKey = "iCloudBackupDirectories";//历史备份目录路径
            private string apksConfigPath = string.Empty;

            public BackupSection(BaseConfig config)
                : base(config, "BackUp")
            {
                // The apk info file is the per-user ApkConfig folder plus apkinfo.xml. The folder
                // is not created here.
                string appDataPath = this.ApksInfoConfig;
                apksConfigPath = Path.Combine(appDataPath, "apkinfo.xml");
            }

            /// <summary>
            /// 最新API中关于方法存储位置的参数值，Optional
            /// </summary>
            public bool IsOpenRecoveryDefaultPathForm
            {
                get { return this.ReadBool(recoveryFormPathKey, true); }
                set { this.WriteBool(recoveryFormPathKey, value); }
            }
            //上次选择语言ID
            public string LastRestoreLocaleLanguageID{
                get{return this.ReadValue(this.lastRestoreLocaleLanguageKey, "");}
                set{this.WriteValue(this.lastRestoreLocaleLanguageKey, value);}
            }
            /// <summary>
            /// 当时备份界面初始化时 判断是否第一次进入备份界面
            /// 如果第一次的话 将移动之前的备份数据到D盘渲染进备份界面
            /// 如果有历史备份历史 将之添加进 如果没有则会有一项出来需要自己添加历史备份信息了
            /// 要不然此期间的历史不会显示
            /// </summary>
            public bool IsFirstEnterBackup
            {
                get { return this.ReadBool(this.firstEnterBackupKey, true); }
                set { this.WriteBool(this.firstEnterBackupKey, value); }
            }
            //是否加密备份文件backup Encrypt   
            public bool  IsEncryptBackupFile
            {
                get{return this.ReadBool(this.encrytBakcFileKey, true);}
                set{this.WriteBool(this.encrytBakcFileKey, value);}
            }
            /// <summary>
            /// 上次备份时间
            /// </summary>
            public DateTime LastBackupTime
            {
                // A missing key returns DateTime.MinValue. Callers can compare against it to
                // detect that no backup has been recorded.
                get { return this.ReadDateTime(this.lastBackupTimeKey, DateTime.MinValue); }
                set { this.WriteDateTime(this.lastBackupTimeKey, value); }
            }
            /// <summary>
            /// 上次恢复时间
            /// </summary>
            public DateTime LastRestoreTime
            {
                get { return this.ReadDateTime(this.lastRestoreTimeKey, DateTime.MinValue); }
                set { this.WriteDateTime(this.lastRestoreTimeKey, value); }
            }
                        /// <summary>
            /// 默认路径下的备份恢复模块全路径 
            /// 记录最新备份位置
            /// </summary>
            public string DefaultDirectory
            {
                get
                {
                    // On Windows the backup root is Personal/Company/Product/Backup. When Personal
                    // is empty, it falls back to the per-user data folder's Backup.
                    string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    if (!OSUtils.IsWindows)
                    {
                        #region 移动9.3.3以前c/mac中旧目录文件到新建目录
                        // Outside Windows the root gains the company name first, so the new folder
                        // becomes Personal/C/C/P/Backup and the older folder is
                        // Personal/C/P/Backup. C and P stand for the company and product names.
                        rootPath = Path.Combine(rootPath, Syromex.Forms.SimpleApplication.CompanyName);
                        #endregion
                    }
                    string dir;
                    if (!string.IsNullOrEmpty(rootPath))
                    {
                        dir = PathUtils.Combine(rootPath, Syromex.Forms.SimpleApplication.CompanyName, Syromex.Forms.SimpleApplication.ProductName, "Backup");
                        // The move runs only outside Windows, and only until this instance has
                        // found old files. Until then, every read searches the older folder again.
                        if (!haveMoved && !OSUtils.IsWindows)
                        {
                            DirectoryInfo defaultDir = new DirectoryInfo(PathUtils.Combine(rootPath, Syromex.Forms.SimpleApplication.ProductName, "Backup"));
                            if (defaultDir.Exists)
                            {
                                // Only *.caf files directly in the older folder are moved.
                                // Subfolders and other files stay where they are.
                                FileInfo[] myfolders = defaultDir.GetFiles("*.caf");
                                if (myfolders.Length > 0)
                                {
                                    haveMoved = true;
                                    Directory.CreateDirectory(dir);
                                    foreach (var item in myfolders)
                                    {
                                        try
                                        {
                                            // The target folder is created before this loop. An
                                            // IOException deletes the old file instead of keeping
                                            // it. Other errors are logged and the file is left
                                            // where it was.
                                            item.MoveTo(Path.Combine(dir, item.Name));
                                        }
                                        catch (IOException)
                                        {
                                            item.Delete();
                                        }
                                        catch (Exception ex)
                                        {
                                            Loger.WriteLine("移动系统文件失败:", ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        dir = Path.Combine(BaseConfig.MyAppDataPath, "Backup");
                    }
                    // Every read ensures the directory exists, so reading this property can create
                    // folders on disk.
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    return dir;
                }
            }
            public string LastestDiretory
            {
                // The default argument is evaluated before the lookup. So DefaultDirectory runs,
                // with its folder creation and possible move, even when a value is stored.
                get { return ReadValue(this.lastestDirectoryKey, this.DefaultDirectory); }
                set { WriteValue(this.lastestDirectoryKey, value); }
            }

            public string iCloudDefaultDirectory
            {
                get
                {
                    string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string dir;
                    if (!string.IsNullOrEmpty(rootPath))
                    {
                        // Uses the system section's short name, so BaseConfig must build the
                        // system section before this is read. The constructor's order guarantees
                        // that.
                        dir = PathUtils.Combine(rootPath, Syromex.Forms.SimpleApplication.CompanyName, Config.System.ProductShortName, "iCloudBackup");
                    }
                    else
                    {
                        dir = Path.Combine(BaseConfig.MyAppDataPath, "iCloudBackup");
                    }
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    return dir;
                }
            }


            public string iCloudLastestDirectory
            {
                get { return ReadValue(this.iCloudLastestDirectoryKey, this.iCloudDefaultDirectory); }
                set { WriteValue(this.iCloudLastestDirectoryKey, value); }
            }
            
            public string[] iCloudBackupDirectories
            {
                get 
                {
                    string dirs = ReadValue(this.iCloudBackupDirectoriesKey, string.Empty);
                    if (string.IsNullOrEmpty(dirs))
                    {
                        return new string[] { this.iCloudDefaultDirectory };
                    }
                    // Split keeps empty entries here, so "a||b" gives three items: a, an empty
                    // string and b. BackupDirectories would give two.
                    return dirs.Split('|'); 
                }
                set {
                    // A null value is ignored and leaves the stored list unchanged. Items are
                    // joined with '|', so an item containing '|' reads back as several.
                    if (value != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        int j = 0;
                        foreach (var item in value)
                        {
                            sb.Append(item);
                            if (j < value.Length - 1)
                            {
                                sb.Append('|');
                            }
                            j++;
                        }
                        WriteValue(this.iCloudBackupDirectoriesKey, sb.ToString());
                    }
                }
            }

            public string BlackBerryBackupPath
            {   
                // Stored under the key "iCloudBackupPath", not under the property's name.
                get { return this.ReadValue(blackBerryBackupPathKey, string.Empty); }
                set { this.WriteValue(blackBerryBackupPathKey, value); }
            }
            ///<summary>
            ///记录手机管家最新备份文件目录
            ///</summary>
            public string[] MobileGoBackupPath
            {
                get
                {
                    string dir = this.ReadValue(MobileGoBackupPathKey, string.Empty);
                    // An absent or empty value gives an empty array, because Split drops empty
                    // entries and no default is used.
                    return dir.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                }
                set
                {
                    if (value != null)
                    {
                        ConvertToString(MobileGoBackupPathKey, value);
                    }
                }
            }

            ///<summary>
            ///记录三星备份文件目录
            ///</summary>
            public string[] SamsungBackupPath
            {
                get
                {
                    string dir = this.ReadValue(samsungBackupDirectoryKey, string.Empty);
                    return dir.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                }
                set
                {
                    if (value != null)
                    {
                        ConvertToString(samsungBackupDirectoryKey, value);
                    }
                }
            }
            ///<summary>
            ///记录三星删除目录
            ///</summary>
            public string[] NeedDeleteFilePaths
            {
                get
                {
                    string dir = this.ReadValue(samsungDeleteDirectoryKey, string.Empty);
                    return dir.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                }
                set
                {
                    if (value != null)
                    {
                        ConvertToString(samsungDeleteDirectoryKey, value);
                    }
                }
            }

            //获取历史备份目录
            public string[] BackupDirectories
            {
                get 
                {
                    // An empty stored list gives a single entry, DefaultDirectory, so writing an
                    // empty array reads back as that default. Otherwise, empty entries are
                    // dropped.
                    string dirs = ReadValue(this.backupDirectoriesKey, string.Empty);
                    if (string.IsNullOrEmpty(dirs))
                    {
                        return new string[] { this.DefaultDirectory };
                    }
                    return dirs.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries); 
                }
                set
                {
                    if (value != null)
                    {
                        ConvertToString(this.backupDirectoriesKey, value);
                    }
                }
            }
            
            public string ApksInfoConfigPath
            {
                get{return this.apksConfigPath;}
            }

            public string ApksInfoConfig
            {
                // Computed on each call under the per-user data folder. The constructor uses it to
                // build ApksInfoConfigPath.
                get { return Path.Combine(BaseConfig.MyAppDataPath, "ApkConfig"); }
            }

            public string ApksInfoVersionURL
            {
                get { return "http://update.example/update/device/appraw.xml"; }
            }

            public string ApksInfoURL
            {
                get { return "http://update.example/update/device/apkinfo.xml"; }
            }

            public bool EnableAppData
            {
                // Passing the section name to the config directly is the same as calling ReadBool
                // on this section. The setting is read-only here and defaults to false.
                get { return Config.ReadBool(this.Section, enableAppDataKey, false); }
            }

            /// <summary>
            /// Joins items with '|' and no trailing separator, so ["a","b","c"] is stored as
            /// "a|b|c" and an empty array as an empty string.
            /// </summary>
            private void ConvertToString(string key, string[] value)
            {
                StringBuilder sb = new StringBuilder();
                int j = 0;
                foreach (var item in value)
                {
                    sb.Append(item);
                    if (j < value.Length - 1)
                    {
                        sb.Append('|');
                    }
                    j++;
                }

                WriteValue(key, sb.ToString());
            }
        }

        /// <summary>
        /// 工作目录相关
        /// </summary>
        protected WorkingDirectorySection working;
        public class WorkingDirectorySection : ConfigSection
        {
            private readonly string transferCachePath;
            private readonly string ipodCachePath;
            private readonly string imageCachePath;
            private readonly string deviceImageCachePath;
            private readonly string defaultLastIOSBackupCacheFolder;
            /// <summary>
            /// All cache folders sit under the directory of the INI file. They are fixed at
            /// construction and not created here.
            /// </summary>
            public WorkingDirectorySection(BaseConfig config)
                : base(config, "WorkingDirectory")
            {
                transferCachePath = Path.Combine(config.ConfigDir, "transfer_cache");
                ipodCachePath = Path.Combine(config.ConfigDir, "ipod_cache");
                imageCachePath = Path.Combine(Config.ConfigDir, "imagecache");
                deviceImageCachePath = Path.Combine(config.ConfigDir, "ThumbCache");
                defaultLastIOSBackupCacheFolder = Path.Combine(config.ConfigDir, "IOSBackupCache");
            }

            /// <summary>
            /// 获得本地缓存文件名，building a local file cache name, if a
            /// file already exists locally, it's directly returnsed.
            /// </summary>
            /// <param name="thumbPath">完整的缓存目录</param>
            /// <param name="remotepath">远端文件名</param>
            public string GetCachedFileName(string thumbPath, string remotepath)
            {
                // The cache name is the remote file name without extension, cut to 140 characters,
                // then a dot, the unsigned hash of the full remote path, and the extension. A null
                // or empty remote path gives an empty string.
                if (!string.IsNullOrEmpty(remotepath))
                {
                    // strip off the extension and append remote path
                    // hascode.  path hascode + cut filename to max 140
                    // prevents too long windows paths which cause
                    // crashes
                    string filenameNoExt = Path.GetFileNameWithoutExtension(remotepath);
                    filenameNoExt = filenameNoExt.Substring(0, Math.Min(filenameNoExt.Length, 140));
                    string ext = Path.GetExtension(remotepath);
                    // The int hash is cast unchecked, so -1 becomes 4294967295. The name matches
                    // an earlier one only while string.GetHashCode gives the same value, which
                    // runtimes that randomize string hashing guarantee only within one process.
                    return Path.Combine(thumbPath, String.Format("{0}.{1}{2}", filenameNoExt, (uint)remotepath.GetHashCode(), ext));                        
                }
                return String.Empty;
            }

            public string GetCachedFileName(string thumbPath, string remotepath, object itemId)
            {
                if (!string.IsNullOrEmpty(remotepath))
                {
                    // strip off the extension and append remote path
                    // hascode.  path hascode + cut filename to max 140
                    // prevents too long windows paths which cause
                    // crashes
                    string filenameNoExt = Path.GetFileNameWithoutExtension(remotepath);
                    filenameNoExt = filenameNoExt.Substring(0, Math.Min(filenameNoExt.Length, 140));
                    string ext = Path.GetExtension(remotepath);
                    uint remoteCombinePath = (uint)remotepath.GetHashCode();
                    // XORing the item id's hash lets one remote path map to several cache files.
                    // For example, hashes 6 and 3 combine to 5. A null item id gives the same name
                    // as the two-argument overload.
                    if (itemId != null)
                    {
                        remoteCombinePath = remoteCombinePath ^ (uint)itemId.GetHashCode();
                    }
                    
                    return Path.Combine(thumbPath, string.Format("{0}.{1}{2}", filenameNoExt, remoteCombinePath.ToString(), ext));
                }
                return string.Empty;
            }
            
            #region iPod相关方法
            /// <summary>
            /// 得到缓存文件名如果目录不存在才创建目录，然后返回缓存的全地址
            /// </summary>
            public string GetCachedFileName(string thumbPath, string remotepath, bool autoCreateFolder)
            {
                // The folder is created whenever it is missing, before the remote path is checked,
                // so an empty remote path still creates it.
                DirectoryInfo dir = new DirectoryInfo(thumbPath);
                if (!dir.Exists)
                {
                    dir.Create();
                }
                return GetCachedFileName(thumbPath, remotepath);
            }

            /// <summary>
            /// 获得本地缓存文件名，building a local file cache name, if a file already exists locally, it's directly returnsed.
            /// </summary>
            /// <param name="thumbPath">完整的缓存目录</param>
            /// <param name="remotepath">远端文件名</param>
            public string GetCachedFileName(string thumbPath, string deviceSN, string remotepath, bool autoCreateFolder)
            {
                if (!string.IsNullOrEmpty(remotepath))
                {
                    if (!string.IsNullOrEmpty(deviceSN))
                    {
                        // Trim removes invalid file-name characters only at the ends of the
                        // serial. Invalid characters inside it stay. A serial made only of such
                        // characters adds no subfolder.
                        string sn = deviceSN.Trim(Path.GetInvalidFileNameChars());
                        if (!string.IsNullOrEmpty(sn))
                        {
                            thumbPath = Path.Combine(thumbPath, sn);
                        }
                    }
                    
                    // Runs only for a non-empty remote path, and after the serial subfolder has
                    // been added, so the folder created is the per-device one.
                    DirectoryInfo dir = new DirectoryInfo(thumbPath);
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }

                    return GetCachedFileName(thumbPath, remotepath);
                }
                return string.Empty;
            }

            /// <summary>
            /// 传输的缓存目录
            /// </summary>
            public string TransferCachePath
            {
                get { return transferCachePath; }
            }

            /// <summary>
            /// iOS设备的相关缓存目录
            /// </summary>
            public string iOSCachePath
            {
                get { return ipodCachePath; }
            }

            public string LastIOSBackupCacheFolder
            {
                get
                {
                    // Falls back to the IOSBackupCache folder under the INI file's directory when
                    // the key is absent.
                    return ReadValue("LastIOSBackupCacheFolder", this.defaultLastIOSBackupCacheFolder);
                }
                set
                {
                    WriteValue("LastIOSBackupCacheFolder", value);
                }
            }
            #endregion

            public string ImageCachePath
            {
                get { return imageCachePath; }
            }

            public string DeviceImageCachePath
            {
                get { return deviceImageCachePath; }
            }

            private string MyVideoFolder
            {
                get
                {
                    // On macOS the Movies folder under Personal is used. Elsewhere the MyVideos
                    // special folder is used.
                    if (OSUtils.IsMacOSX)
                    {
                        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Movies");
                    }
                    return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                }
            }

            /// <summary>
            /// IndexerName gives this indexer the member name MediaPath instead of Item, as seen
            /// through reflection and from other .NET languages.
            /// </summary>
            [System.Runtime.CompilerServices.IndexerName("MediaPath")]
            public string this[MediaType mediaType]
            {
                get
                {
                    // The key is the enum name plus "s", so Photo uses "Photos" and OnQueueVideo
                    // uses "OnQueueVideos".
                    string folder = ReadValue(string.Format("{0}s", mediaType.ToString()), string.Empty);
                    // Whitespace-only values count as unset and fall back to the user's pictures,
                    // music, video or personal folder for the media type.
                    if (StringUtils.IsNullOrWhiteSpace(folder))
                    {

                        switch (mediaType)
                        {
                            case MediaType.Photo:
                                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                                break;
                            case MediaType.Music:
                                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                                break;
                            case MediaType.Video:
                            case MediaType.OnQueueVideo:
                                folder = MyVideoFolder;
                                break;
                            default:
                                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                break;
                        }

                    }
                    return folder;
                }
                // Writes the value unchanged. Writing an empty or whitespace string makes later
                // reads return the default folder again.
                set { WriteValue(string.Format("{0}s", mediaType.ToString()), value); }
            }
        }
        #endregion
    }
}
