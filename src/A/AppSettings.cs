/*
 * Keeps application settings as typed sections over the storage inherited from BRC, and works out
 * the fixed directories and file paths the rest of the program uses. A static constructor fixes
 * the executable, shared and per-user data directories before any instance exists. The instance
 * constructor then builds one object per section. Each is a SettingsSection that remembers only
 * its owner and section name and forwards every read and write to the owner. Most properties read
 * a key with a default on each access, so little is cached beyond paths, key names and a few
 * values captured by section constructors. The first AppSettings built becomes Instance.
 */
namespace A {
    using System;
    using System.Drawing;
    using System.IO;
    using System.Text;
    using ZALRELIN;
    using ZALRELIN.Configuration;
    using ZALRELIN.Device;

    public class AppSettings : BRC {
        /// <summary>
        /// Set only by the first constructor call and never cleared, so later instances leave it
        /// pointing at the first one.
        /// </summary>
        private static AppSettings instance;
        public static readonly string ExecutableDirectory;
        public static readonly string SharedDirectory;
        /// <summary>
        /// Protected static so the nested section classes can read it directly; the static
        /// constructor has already created this folder on disk before any instance exists.
        /// </summary>
        protected static string userDataDirectory;
        protected GeneralSettings general;
        protected FileSettings files;
        protected UnknownDeviceSettings unknownDevices;
        protected LogSettings logging;
        protected ConversionSettings conversion;
        protected BackupSettings backup;
        protected MediaSettings media;

        /// <summary>
        /// Runs once before any member of AppSettings is used, so every section constructor can
        /// rely on these three directories. ExecutableDirectory is the folder part of LSK.I.
        /// SharedDirectory stays equal to it when QTK.BB is true. Otherwise it becomes a sibling
        /// folder: for an executable in X\bin it is X joined with the name from Strings.Get(60).
        /// </summary>
        static AppSettings() {
            ExecutableDirectory = Path.GetDirectoryName(LSK.I);
            SharedDirectory = ExecutableDirectory;
            if (!QTK.BB) {
                SharedDirectory = Path.Combine(Path.GetDirectoryName(ExecutableDirectory), Strings.Get(60));
            }
            // The per-user directory is built by YTK.I from the ApplicationData folder and the two
            // LSK values. It is created here so later code can combine paths beneath it without
            // checking.
            userDataDirectory = YTK.I(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LSK.AB, LSK.BB);
            if (!Directory.Exists(userDataDirectory)) {
                Directory.CreateDirectory(userDataDirectory);
            }
        }

        /// <summary>
        /// Order matters. General is built before Backup, whose DefaultTransferPath reads
        /// General.ProductName. LogSettings pushes its stored level to OUK.I as soon as it exists.
        /// Several section constructors read settings or ConfigDirectory through this instance,
        /// which works because base(configPath) has already run.
        /// </summary>
        public AppSettings(string configPath, int productId, string productName, string productDetail) : base(configPath) {
            if (AppSettings.instance == null) {
                AppSettings.instance = this;
            }
            general = new GeneralSettings(this, productId, productName, productDetail);
            files = new FileSettings(this);
            unknownDevices = new UnknownDeviceSettings(this);
            logging = new LogSettings(this);
            conversion = new ConversionSettings(this);
            backup = new BackupSettings(this);
            media = new MediaSettings(this);
        }

        /// <summary>
        /// Passes product id 818 with an empty product name and detail. Those empty values flow
        /// into ProductIdentifier and into the folder name built by DefaultTransferPath.
        /// </summary>
        public AppSettings(string configPath) : this(configPath, 818, string.Empty, string.Empty) {
        }

        public static string UserDataDirectory {
            get {
                return userDataDirectory;
            }
        }

        /// <summary>
        /// Null until the first AppSettings constructor has run.
        /// </summary>
        public static AppSettings Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Directory part of the base field a_; MediaSettings builds all of its fixed folders under
        /// this value.
        /// </summary>
        public string ConfigDirectory {
            get {
                return Path.GetDirectoryName(a_);
            }
        }

        /// <summary>
        /// Each call returns a new wrapper that holds only the owner and the name. Two wrappers for
        /// the same name therefore use the same stored values.
        /// </summary>
        public SettingsSection GetSection(string name) {
            return new SettingsSection(this, name);
        }

        public GeneralSettings General {
            get {
                return general;
            }
        }

        public LogSettings Logging {
            get {
                return logging;
            }
        }

        public FileSettings Files {
            get {
                return files;
            }
        }

        public UnknownDeviceSettings UnknownDevices {
            get {
                return unknownDevices;
            }
        }

        public ConversionSettings Conversion {
            get {
                return conversion;
            }
        }

        public BackupSettings Backup {
            get {
                return backup;
            }
        }

        public MediaSettings Media {
            get {
                return media;
            }
        }

        /// <summary>
        /// Binds a section name to the owner's storage calls; subclasses add typed properties whose
        /// keys come from Strings.Get. It keeps no values of its own, so every call goes straight
        /// to the owner.
        /// </summary>
        public class SettingsSection {
            protected AppSettings owner;
            private string section;

            public SettingsSection(AppSettings owner, string section) {
                this.owner = owner;
                this.section = section;
            }

            /// <summary>
            /// Each getter passes section, key and the caller's default to one owner method: Z for
            /// strings, AB for bools, BB for ints, EB for dates and DB for floats.
            /// </summary>
            public string GetString(string key, string defaultValue) {
                return owner.Z(section, key, defaultValue);
            }

            public bool GetBool(string key, bool defaultValue) {
                return owner.AB(section, key, defaultValue);
            }

            public int GetInt(string key, int defaultValue) {
                return owner.BB(section, key, defaultValue);
            }

            public DateTime GetDate(string key, DateTime defaultValue) {
                return owner.EB(section, key, defaultValue);
            }

            public float GetFloat(string key, float defaultValue) {
                return owner.DB(section, key, defaultValue);
            }

            /// <summary>
            /// The typed setters go through overloads of owner.Z. Strings are written through
            /// owner.AB instead, the same name the bool getter uses with different argument types.
            /// </summary>
            public void SetValue(string key, bool value) {
                owner.Z(section, key, value);
            }

            public void SetValue(string key, DateTime value) {
                owner.Z(section, key, value);
            }

            public void SetValue(string key, float value) {
                owner.Z(section, key, value);
            }

            public void SetValue(string key, int value) {
                owner.Z(section, key, value);
            }

            public void SetString(string key, string value) {
                owner.AB(section, key, value);
            }

            /// <summary>
            /// Clear passes only the section name to owner.CB; Remove passes the section and one
            /// key. FileSettings.RemoveCounter calls the same two-argument form.
            /// </summary>
            public void Clear() {
                owner.CB(section);
            }

            public void Remove(string key) {
                owner.CB(section, key);
            }

            public string SectionName {
                get {
                    return section;
                }
            }

            public AppSettings Owner {
                get {
                    return owner;
                }
            }
        }

        /// <summary>
        /// Product identity is fixed at construction. Only the product id, skin and language are
        /// read from storage, and they are read on each access.
        /// </summary>
        public class GeneralSettings : SettingsSection {
            private int defaultProductId;
            private string productName;
            private string productDetail;
            private string productIdentifier;
            /// <summary>
            /// Looked up once per instance when the field initializer runs, which is before the
            /// constructor body.
            /// </summary>
            private string productCode = Strings.Get(174);
            private const string ProductIdKey = "ProductId";
            private const string AppExeNameKey = "AppExeName";
            private const string DefaultSkinKey = "DefaultSkin";
            private const string DefaultLanguageKey = "DefaultLanguage";
            private const string CounterfeitingShowAgainKey = "CounterfeitingShowAgain";
            private const string RegKeyNKey = "RegKeyN";
            private const string RegKeyDKey = "RegKeyD";
            private const string RegGuidKey = "RegGuid";

            /// <summary>
            /// The section name comes from Strings.Get(197). ProductIdentifier is computed once
            /// from the constructor arguments, not from the stored id, so changing ProductId later
            /// leaves it as it was.
            /// </summary>
            public GeneralSettings(AppSettings owner, int productId, string productName, string productDetail) : base(owner, Strings.Get(197)) {
                defaultProductId = productId;
                this.productName = productName;
                this.productDetail = productDetail;
                productIdentifier = YRC.I(productName, productId);
            }

            /// <summary>
            /// Both this property and StoredProductId pass the same key. ProductId's default is
            /// StoredProductId's result, whose own default is the constructor id, for example 818
            /// through the one-argument AppSettings constructor. Both setters write that same key.
            /// </summary>
            public int ProductId {
                get {
                    return GetInt(Strings.Get(79), StoredProductId);
                }
                set {
                    SetValue(Strings.Get(79), value);
                }
            }

            public string ProductName {
                get {
                    return productName;
                }
            }

            public string ProductDetail {
                get {
                    return productDetail;
                }
            }

            public string ProductIdentifier {
                get {
                    return productIdentifier;
                }
            }

            public string ProductCode {
                get {
                    return productCode;
                }
            }

            public int StoredProductId {
                get {
                    return GetInt(Strings.Get(79), defaultProductId);
                }
                set {
                    SetValue(Strings.Get(79), value);
                }
            }

            /// <summary>
            /// Skin and Language take their keys and defaults from Strings.Get on each access and
            /// store free text with no validation here.
            /// </summary>
            public string Skin {
                get {
                    return GetString(Strings.Get(98), Strings.Get(129));
                }
                set {
                    SetString(Strings.Get(98), value);
                }
            }

            public string Language {
                get {
                    return GetString(Strings.Get(136), Strings.Get(159));
                }
                set {
                    SetString(Strings.Get(136), value);
                }
            }
        }

        /// <summary>
        /// Applies logging choices to the running process as well as storing them. The LogLevel and
        /// AutoFlush setters act at once, while SessionLog and AdbLog are read only once, in the
        /// constructor.
        /// </summary>
        public class LogSettings : SettingsSection {
            private bool sessionLog;
            private bool adbLog;
            private const string TraceViewKey = "TraceView";
            private const string DebugViewKey = "DebugView";
            private const string SessionLogKey = "SessionLog";
            private const string AdbLogKey = "AdbLog";

            /// <summary>
            /// SessionLog is read with default false and AdbLog with default true. The last line
            /// pushes the stored level to OUK.I, so the running level matches storage from startup.
            /// </summary>
            public LogSettings(AppSettings owner) : base(owner, Strings.Get(312)) {
                sessionLog = GetBool(Strings.Get(267), false);
                adbLog = GetBool(Strings.Get(288), true);
                OUK.I = this.LogLevel;
            }

            /// <summary>
            /// The getter only reads storage; the setter also switches Debug and Trace auto-flush
            /// at once. The constructor does not apply the stored value to Debug or Trace.
            /// </summary>
            public bool AutoFlush {
                get {
                    return GetBool(Strings.Get(210), false);
                }
                set {
                    System.Diagnostics.Debug.AutoFlush = value;
                    System.Diagnostics.Trace.AutoFlush = value;
                    SetValue(Strings.Get(210), value);
                }
            }

            public bool DebugView {
                get {
                    return GetBool(Strings.Get(229), false);
                }
                set {
                    SetValue(Strings.Get(229), value);
                }
            }

            /// <summary>
            /// TraceView defaults to true and DebugView to false; both are plain stored flags with
            /// no side effects.
            /// </summary>
            public bool TraceView {
                get {
                    return GetBool(Strings.Get(248), true);
                }
                set {
                    SetValue(Strings.Get(248), value);
                }
            }

            /// <summary>
            /// Returns the value captured by the constructor. The setter writes storage but does
            /// not update the field, so a change shows here only after a new LogSettings is built.
            /// AdbLog behaves the same way.
            /// </summary>
            public bool SessionLog {
                get {
                    return sessionLog;
                }
                set {
                    SetValue(Strings.Get(267), value);
                }
            }

            public bool AdbLog {
                get {
                    return adbLog;
                }
                set {
                    SetValue(Strings.Get(288), value);
                }
            }

            /// <summary>
            /// Stored as an int and cast to NUK, with 17 as the default. The setter updates OUK.I
            /// before writing, so the running level and the stored level move together.
            /// </summary>
            public NUK LogLevel {
                get {
                    return (NUK)GetInt(Strings.Get(301), 17);
                }
                set {
                    OUK.I = value;
                    SetValue(Strings.Get(301), (int)value);
                }
            }
        }

        /// <summary>
        /// Resolves most fixed paths once at construction from the AppSettings directories, and
        /// from then on they are plain fields. Flags, counters and DownloadPath are read from
        /// storage on each access.
        /// </summary>
        public class FileSettings : SettingsSection {
            private string bundledDriverDbPath;
            private string driverDbPath;
            private string userDbPathA;
            private string userDbPathB;
            private string platformToolPath;
            private string catalogPath;
            private string userDbPathC;
            private string platformLibraryPath;
            private string bundledCatalogPath;
            private string installDataDirectory;
            private string userFilesDirectory;
            private const string IgnoreDbFileName = "SEIgnore.db";
            private string userToolsPath;
            private string ignoreListPath;
            private const string DownloadPathKey = "DownloadPath";
            private const string MobilePlatformFilterKey = "MobilePlatformFilter";
            private const string ShowUnknownDeviceKey = "ShowUnknownDevice";
            private const string HistoryTableAlteredKey = "HistoryTableAltered";
            private const string AutoUpdateDriverDbKey = "AutoUpdateDriverDb";
            private const string UseSelfDriverDbKey = "UseSelfDriverDb";
            private const string DaemonDownloadOkKey = "DaemonDownloadOK";

            /// <summary>
            /// The section name and the data subfolder name share Strings.Get(364). Install data
            /// lives in SharedDirectory itself when QTK.BB is true, or in that subfolder otherwise.
            /// </summary>
            public FileSettings(AppSettings owner) : base(owner, Strings.Get(364)) {
                string executableDirectory = AppSettings.ExecutableDirectory;
                installDataDirectory = AppSettings.SharedDirectory;
                if (!QTK.BB) {
                    installDataDirectory = Path.Combine(AppSettings.SharedDirectory, Strings.Get(364));
                }
                // The bundled copies sit in the install data directory. The user copies below
                // reuse the same file names, Strings.Get(1704) and Strings.Get(1741), under the
                // per-user data folder.
                bundledDriverDbPath = Path.Combine(installDataDirectory, Strings.Get(1704));
                bundledCatalogPath = Path.Combine(installDataDirectory, Strings.Get(1741));
                // QTK.BB picks one of two names for each of the platform tool and library paths;
                // both choices sit under the executable directory.
                if (QTK.BB) {
                    platformToolPath = Path.Combine(executableDirectory, Strings.Get(1776));
                    platformLibraryPath = Path.Combine(executableDirectory, Strings.Get(1791));
                } else {
                    platformToolPath = Path.Combine(executableDirectory, Strings.Get(1816));
                    platformLibraryPath = Path.Combine(executableDirectory, Strings.Get(1823));
                }
                // DataDirectory is only computed here, not created. The only folder this
                // constructor creates is the ignore-list folder below.
                string userDirectory = userFilesDirectory = this.DataDirectory;
                userDbPathA = Path.Combine(userDirectory, Strings.Get(1840));
                userDbPathB = Path.Combine(userDirectory, Strings.Get(1871));
                catalogPath = Path.Combine(userDirectory, Strings.Get(1741));
                driverDbPath = Path.Combine(userDirectory, Strings.Get(1704));
                userDbPathC = Path.Combine(userDirectory, Strings.Get(1908));
                // UseSelfDriverDb is read only at this point. A change in storage affects
                // DriverDbPath only for a FileSettings built later.
                if (UseSelfDriverDb) {
                    driverDbPath = bundledDriverDbPath;
                }
                userToolsPath = Path.Combine(userDirectory, Strings.Get(1515));
                // The ignore list sits directly under the per-user data directory, not under
                // DataDirectory.
                string ignoreDirectory = Path.Combine(AppSettings.userDataDirectory, Strings.Get(1933));
                if (!Directory.Exists(ignoreDirectory)) {
                    Directory.CreateDirectory(ignoreDirectory);
                }
                ignoreListPath = Path.Combine(ignoreDirectory, Strings.Get(1956));
            }

            /// <summary>
            /// Counter keys are built by formatting Strings.Get(325) with the name, so each name
            /// gets its own key in this section. 0 is the default passed.
            /// </summary>
            public int GetCounter(string name) {
                return GetInt(string.Format(Strings.Get(325), name), 0);
            }

            public void SetCounter(string name, int value) {
                base.SetValue(string.Format(Strings.Get(325), name), value);
            }

            public void RemoveCounter(string name) {
                Owner.CB(SectionName, string.Format(Strings.Get(325), name));
            }

            /// <summary>
            /// Recomputed on every access. It is also the DownloadPath default, so an unset
            /// download path follows UserDataDirectory.
            /// </summary>
            public string DataDirectory {
                get {
                    return Path.Combine(AppSettings.UserDataDirectory, Strings.Get(364));
                }
            }

            /// <summary>
            /// Read-only here with true as the default, like OptionFlag4 and OptionFlag5 below.
            /// </summary>
            public bool ShowUnknownDevice {
                get {
                    return GetBool(Strings.Get(379), true);
                }
            }

            public bool AutoUpdateDriverDb {
                get {
                    return GetBool(Strings.Get(414), true);
                }
                set {
                    SetValue(Strings.Get(414), value);
                }
            }

            public string CatalogPath {
                get {
                    return catalogPath;
                }
            }

            public string BundledCatalogPath {
                get {
                    return bundledCatalogPath;
                }
            }

            public string InstallDataDirectory {
                get {
                    return installDataDirectory;
                }
            }

            public string UserFilesDirectory {
                get {
                    return userFilesDirectory;
                }
            }

            /// <summary>
            /// Has no setter. The constructor reads it once to choose DriverDbPath.
            /// </summary>
            public bool UseSelfDriverDb {
                get {
                    return GetBool(Strings.Get(451), false);
                }
            }

            public string UserDbPathC {
                get {
                    return userDbPathC;
                }
            }

            /// <summary>
            /// A stored path takes precedence; otherwise the result is DataDirectory, which this
            /// property does not create.
            /// </summary>
            public string DownloadPath {
                get {
                    return GetString(Strings.Get(482), DataDirectory);
                }
                set {
                    SetString(Strings.Get(482), value);
                }
            }

            public bool HistoryTableAltered {
                get {
                    return GetBool(Strings.Get(507), false);
                }
                set {
                    SetValue(Strings.Get(507), value);
                }
            }

            /// <summary>
            /// ServiceHost and the ServiceUrl properties return fixed strings from the table and
            /// never consult storage.
            /// </summary>
            public string ServiceHost {
                get {
                    return Strings.Get(546);
                }
            }

            public string PlatformToolPath {
                get {
                    return platformToolPath;
                }
            }

            public string PlatformLibraryPath {
                get {
                    return platformLibraryPath;
                }
            }

            public string BundledDriverDbPath {
                get {
                    return bundledDriverDbPath;
                }
            }

            public string DriverDbPath {
                get {
                    return driverDbPath;
                }
            }

            public string UserDbPathA {
                get {
                    return userDbPathA;
                }
            }

            public string UserDbPathB {
                get {
                    return userDbPathB;
                }
            }

            public string ServiceUrl1 {
                get {
                    return Strings.Get(557);
                }
            }

            public string ServiceUrl2 {
                get {
                    return Strings.Get(689);
                }
            }

            public string ServiceUrl3 {
                get {
                    return Strings.Get(816);
                }
            }

            public string ServiceUrl4 {
                get {
                    return Strings.Get(931);
                }
            }

            public string ServiceUrl5 {
                get {
                    return Strings.Get(1050);
                }
            }

            public string ServiceUrl6 {
                get {
                    return Strings.Get(1200);
                }
            }

            /// <summary>
            /// Recomputed on each access from QTK.BB and the executable directory.
            /// </summary>
            public string PlatformToolFile {
                get {
                    string fileName;
                    if (QTK.BB) {
                        fileName = Strings.Get(1313);
                    } else {
                        fileName = Strings.Get(1348);
                    }
                    return Path.Combine(AppSettings.ExecutableDirectory, fileName);
                }
            }

            /// <summary>
            /// Passes the executable directory, Strings.Get(1457) and the chosen file name to
            /// YTK.I.
            /// </summary>
            public string PlatformDriverFile {
                get {
                    string fileName;
                    if (QTK.BB) {
                        fileName = Strings.Get(1375);
                    } else {
                        fileName = Strings.Get(1420);
                    }
                    return YTK.I(AppSettings.ExecutableDirectory, Strings.Get(1457), fileName);
                }
            }

            public string IgnoreListPath {
                get {
                    return ignoreListPath;
                }
            }

            public string InstallResourcePath {
                get {
                    return Path.Combine(AppSettings.SharedDirectory, Strings.Get(1482));
                }
            }

            public string InstallToolsPath {
                get {
                    return Path.Combine(AppSettings.SharedDirectory, Strings.Get(1515));
                }
            }

            public string UserToolsPath {
                get {
                    return userToolsPath;
                }
            }

            public bool DaemonDownloadOk {
                get {
                    return GetBool(Strings.Get(1548), true);
                }
                set {
                    SetValue(Strings.Get(1548), value);
                }
            }

            /// <summary>
            /// Plain stored flags: OptionFlag1 and OptionFlag2 default to false, and OptionFlag3 to
            /// true.
            /// </summary>
            public bool OptionFlag1 {
                get {
                    return GetBool(Strings.Get(1575), false);
                }
                set {
                    SetValue(Strings.Get(1575), value);
                }
            }

            public bool OptionFlag2 {
                get {
                    return GetBool(Strings.Get(1600), false);
                }
                set {
                    SetValue(Strings.Get(1600), value);
                }
            }

            public bool OptionFlag3 {
                get {
                    return GetBool(Strings.Get(1619), true);
                }
                set {
                    SetValue(Strings.Get(1619), value);
                }
            }

            /// <summary>
            /// The stored value, with default Strings.Get(1669), goes through SUK.I before it is
            /// returned. There is no setter.
            /// </summary>
            public string MobilePlatformFilter {
                get {
                    return SUK.I(GetString(Strings.Get(1642), Strings.Get(1669)));
                }
            }

            public bool OptionFlag4 {
                get {
                    return GetBool(Strings.Get(1676), true);
                }
            }

            public bool OptionFlag5 {
                get {
                    return GetBool(Strings.Get(1683), true);
                }
            }
        }

        /// <summary>
        /// The caller supplies the keys, so this section works as a free-form map from device key
        /// to string, with an empty string as the read default.
        /// </summary>
        public class UnknownDeviceSettings : SettingsSection {
            private const string SectionKey = "UnknownDevices";

            public UnknownDeviceSettings(AppSettings owner) : base(owner, Strings.Get(1979)) {
            }

            public string GetDevice(string key) {
                return base.GetString(key, string.Empty);
            }

            public void SetDevice(string key, string value) {
                SetString(key, value);
            }
        }

        /// <summary>
        /// Conversion options. Enums are stored by name and parsed back on read, falling back to a
        /// fixed member when parsing throws.
        /// </summary>
        public class ConversionSettings : SettingsSection {
            private const string DefaultVideoFormatKey = "DefaultVideoFormat";
            private const string DefaultAudioFormatKey = "DefaultAudioFormat";
            private const string ResolutionKey = "Resolution";
            private const string OutputDirKey = "OutputDir";
            private const string WriteLogKey = "WriteLog";
            private const string VideoQualityKey = "VideoQuality";
            private const string AutoConvertKey = "AutoConvert";
            private const string MaxSimultaneousConvertsKey = "MaxSimultaneousConverts";

            public ConversionSettings(AppSettings owner) : base(owner, Strings.Get(2291)) {
            }

            public bool AutoConvert {
                get {
                    return GetBool(Strings.Get(2002), true);
                }
                set {
                    SetValue(Strings.Get(2002), value);
                }
            }

            /// <summary>
            /// Format names are free text with defaults from Strings.Get(2062) and
            /// Strings.Get(2106). Nothing here checks them against a list.
            /// </summary>
            public string DefaultVideoFormat {
                get {
                    return GetString(Strings.Get(2025), Strings.Get(2062));
                }
                set {
                    SetString(Strings.Get(2025), value);
                }
            }

            public string DefaultAudioFormat {
                get {
                    return GetString(Strings.Get(2069), Strings.Get(2106));
                }
                set {
                    SetString(Strings.Get(2069), value);
                }
            }

            /// <summary>
            /// Enum.Parse is case-sensitive here and throws on an unknown or null name, which the
            /// catch turns into Normal. A numeric string such as "7" parses without throwing even
            /// if no member has that value.
            /// </summary>
            public VideoQuality Quality {
                get {
                    string stored = GetString(Strings.Get(2113), Strings.Get(2138));
                    try {
                        return (VideoQuality)Enum.Parse(typeof(VideoQuality), stored);
                    } catch {
                        return VideoQuality.Normal;
                    }
                }
                set {
                    SetString(Strings.Get(2113), value.ToString());
                }
            }

            /// <summary>
            /// Falls back to Auto when parsing throws. As with Quality, a numeric string can yield
            /// a value with no named member.
            /// </summary>
            public VideoResolution Resolution {
                get {
                    string stored = GetString(Strings.Get(2151), Strings.Get(2172));
                    try {
                        return (VideoResolution)Enum.Parse(typeof(VideoResolution), stored);
                    } catch {
                        return VideoResolution.Auto;
                    }
                }
                set {
                    SetString(Strings.Get(2151), value.ToString());
                }
            }

            /// <summary>
            /// Auto and Keep give Size.Empty (0 x 0), HVGA gives 480 x 320 and WVGA gives 800 x
            /// 480. Every other value, including a parsed number with no named member, gives 320 x
            /// 240.
            /// </summary>
            public Size ResolutionSize {
                get {
                    switch (Resolution) {
                        case VideoResolution.Auto:
                        case VideoResolution.Keep: {
                            return Size.Empty;
                        }

                        case VideoResolution.HVGA: {
                            return new Size(480, 320);
                        }

                        case VideoResolution.WVGA: {
                            return new Size(800, 480);
                        }

                        default: {
                            return new Size(320, 240);
                        }
                    }
                }
            }

            /// <summary>
            /// True when the stored output directory is null or empty, which is exactly when
            /// OutputDir returns DefaultOutputDir.
            /// </summary>
            public bool UsesDefaultOutputDir {
                get {
                    return string.IsNullOrEmpty(GetString(Strings.Get(2181), string.Empty));
                }
            }

            /// <summary>
            /// Sits under the per-user data directory and is not created here.
            /// </summary>
            public string DefaultOutputDir {
                get {
                    string path = Path.Combine(AppSettings.userDataDirectory, Strings.Get(2200));
                    return path;
                }
            }

            /// <summary>
            /// Setting an empty string makes this property fall back to DefaultOutputDir again.
            /// </summary>
            public string OutputDir {
                get {
                    string path = GetString(Strings.Get(2181), string.Empty);
                    if (!string.IsNullOrEmpty(path)) {
                        return path;
                    }
                    return DefaultOutputDir;
                }
                set {
                    SetString(Strings.Get(2181), value);
                }
            }

            public bool WriteLog {
                get {
                    return GetBool(Strings.Get(2227), false);
                }
                set {
                    SetValue(Strings.Get(2227), value);
                }
            }

            /// <summary>
            /// Only the QRC.Z mode scales with the machine: on an 8-core machine it gives 8. Every
            /// other mode gives 1.
            /// </summary>
            public int MaxSimultaneousConverts {
                get {
                    QRC mode = SimultaneousConvertMode;
                    switch (mode) {
                        case QRC.Z: {
                            return Environment.ProcessorCount;
                        }

                        default: {
                            return 1;
                        }
                    }
                }
            }

            /// <summary>
            /// Stored as an int and cast to QRC with 1 as the default. The cast accepts any int
            /// without a range check.
            /// </summary>
            public QRC SimultaneousConvertMode {
                get {
                    return (QRC)GetInt(Strings.Get(2244), 1);
                }
                set {
                    SetValue(Strings.Get(2244), (int)value);
                }
            }
        }

        /// <summary>
        /// Holds backup and transfer locations, recent-file lists and times. Key names are looked
        /// up from Strings.Get once per instance, and list values are stored as one joined string.
        /// </summary>
        public class BackupSettings : SettingsSection {
            private const string MobileGoBackupPathKey = "MobileGoBackupPath";
            private bool movedLegacyBackups;
            private string lastBackupTimeKey = Strings.Get(2763);
            private string backupAllKey = Strings.Get(2792);
            private string lastRestoreTimeKey = Strings.Get(2831);
            private string backupFoldersKey = Strings.Get(2862);
            private string legacyModeKey = Strings.Get(2897);
            private string autoBackupKey = Strings.Get(2924);
            private string backupModeKey = Strings.Get(2985);
            private string backupPathKey = Strings.Get(3040);
            private string lastDeviceKey = Strings.Get(3075);
            private string recentTransferFilesKey = Strings.Get(3116);
            private string recentRestoreFilesKey = Strings.Get(3155);
            private string backupReminderKey = Strings.Get(3190);
            private string transferPathKey = Strings.Get(3227);
            private string transferPathsKey = Strings.Get(3280);
            private string backupDataFile = string.Empty;

            /// <summary>
            /// BackupDataFile is fixed here under BackupDataDirectory; neither the file nor the
            /// folder is created.
            /// </summary>
            public BackupSettings(AppSettings owner) : base(owner, Strings.Get(2336)) {
                string dataDirectory = BackupDataDirectory;
                backupDataFile = Path.Combine(dataDirectory, Strings.Get(3321));
            }

            public bool AutoBackup {
                get {
                    return GetBool(autoBackupKey, true);
                }
                set {
                    base.SetValue(autoBackupKey, value);
                }
            }

            /// <summary>
            /// Stored as free text with Strings.Get(2310) as the default.
            /// </summary>
            public string BackupMode {
                get {
                    return base.GetString(backupModeKey, Strings.Get(2310));
                }
                set {
                    SetString(backupModeKey, value);
                }
            }

            public bool BackupReminder {
                get {
                    return GetBool(backupReminderKey, true);
                }
                set {
                    base.SetValue(backupReminderKey, value);
                }
            }

            public bool BackupAll {
                get {
                    return GetBool(backupAllKey, true);
                }
                set {
                    base.SetValue(backupAllKey, value);
                }
            }

            /// <summary>
            /// DateTime.MinValue is the default passed for both LastBackupTime and LastRestoreTime.
            /// </summary>
            public DateTime LastBackupTime {
                get {
                    return GetDate(lastBackupTimeKey, DateTime.MinValue);
                }
                set {
                    base.SetValue(lastBackupTimeKey, value);
                }
            }

            public DateTime LastRestoreTime {
                get {
                    return GetDate(lastRestoreTimeKey, DateTime.MinValue);
                }
                set {
                    base.SetValue(lastRestoreTimeKey, value);
                }
            }

            /// <summary>
            /// Computes the default backup folder and has side effects on every call: it may move
            /// legacy backup files, and it always ensures the resulting directory exists.
            /// </summary>
            public string DefaultBackupPath {
                get {
                    string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // When QTK.BB is false, the base becomes a subfolder of Documents and legacy
                    // migration is considered. When it is true, neither happens.
                    if (!QTK.BB) {
                        documents = Path.Combine(documents, Strings.Get(2317));
                    }
                    string path;
                    // An empty base path falls back to a folder under the per-user data directory,
                    // named by the same Strings.Get(2336) used as the section name.
                    if (!string.IsNullOrEmpty(documents)) {
                        path = YTK.Z(documents, LSK.AB, LSK.BB, Strings.Get(2336));
                        // The flag is set only when legacy files are found. A folder with no
                        // matching files is therefore checked again on each call, while a
                        // migration that found files runs only once per BackupSettings instance.
                        if (!movedLegacyBackups && !QTK.BB) {
                            DirectoryInfo legacyDirectory = new DirectoryInfo(YTK.I(documents, LSK.BB, Strings.Get(2336)));
                            if (legacyDirectory.Exists) {
                                FileInfo[] legacyFiles = legacyDirectory.GetFiles(Strings.Get(2349));
                                if (DSC.I(legacyFiles) > 0) {
                                    movedLegacyBackups = true;
                                    Directory.CreateDirectory(path);
                                    FileInfo[] candidates = legacyFiles;
                                    for (int index = 0; index < DSC.I(candidates); index++) {
                                        FileInfo file = candidates[index];
                                        // A move that throws IOException, for example because a
                                        // file of that name already exists in the new folder,
                                        // deletes the legacy copy. Any other failure is passed to
                                        // OUK.I with Strings.Get(2360) and leaves the file in
                                        // place.
                                        try {
                                            file.MoveTo(Path.Combine(path, file.Name));
                                        } catch (IOException) {
                                            file.Delete();
                                        } catch (Exception ex) {
                                            OUK.I(Strings.Get(2360), ex);
                                        }
                                    }
                                }
                            }
                        }
                    } else {
                        path = Path.Combine(AppSettings.UserDataDirectory, Strings.Get(2336));
                    }
                    if (!Directory.Exists(path)) {
                        Directory.CreateDirectory(path);
                    }
                    return path;
                }
            }

            /// <summary>
            /// The default argument is evaluated before the lookup. So even when a path is stored,
            /// this read runs DefaultBackupPath with its directory creation and migration.
            /// </summary>
            public string BackupPath {
                get {
                    return base.GetString(backupPathKey, DefaultBackupPath);
                }
                set {
                    SetString(backupPathKey, value);
                }
            }

            /// <summary>
            /// The folder name includes General.ProductName, so the result depends on the product
            /// name given to AppSettings. The directory is created if it is missing.
            /// </summary>
            public string DefaultTransferPath {
                get {
                    string documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    string path;
                    if (!string.IsNullOrEmpty(documents)) {
                        path = YTK.Z(documents, LSK.AB, base.Owner.General.ProductName, Strings.Get(2421));
                    } else {
                        path = Path.Combine(AppSettings.UserDataDirectory, Strings.Get(2421));
                    }
                    if (!Directory.Exists(path)) {
                        Directory.CreateDirectory(path);
                    }
                    return path;
                }
            }

            /// <summary>
            /// As with BackupPath, DefaultTransferPath runs and creates its folder even when a
            /// stored value exists.
            /// </summary>
            public string TransferPath {
                get {
                    return base.GetString(transferPathKey, DefaultTransferPath);
                }
                set {
                    SetString(transferPathKey, value);
                }
            }

            /// <summary>
            /// An empty stored value yields the array from URC.I(1) with DefaultTransferPath in its
            /// first slot. Otherwise the text is split on '|' without dropping empty entries, so
            /// "a||b" gives three items, the middle one empty.
            /// </summary>
            public string[] TransferPaths {
                get {
                    string stored = base.GetString(transferPathsKey, string.Empty);
                    if (string.IsNullOrEmpty(stored)) {
                        string[] defaults = URC.I(1);
                        defaults[0] = DefaultTransferPath;
                        return defaults;
                    }
                    string text = stored;
                    char[] separators = CSC.I(1);
                    separators[0] = '|';
                    return text.Split(separators);
                }
                // A null value is ignored. Each item is appended, followed by '|' while its
                // position is below BSC.I(value) - 1. An item that itself contains '|' comes back
                // as several items on read.
                set {
                    if (value != null) {
                        StringBuilder builder = new StringBuilder();
                        int position = 0;
                        string[] items = value;
                        for (int index = 0; index < BSC.I(items); index++) {
                            string item = items[index];
                            builder.Append(item);
                            if (position < ((BSC.I(value) - 1))) {
                                builder.Append('|');
                            }
                            position++;
                        }
                        SetString(transferPathsKey, builder.ToString());
                    }
                }
            }

            /// <summary>
            /// Empty string is the default passed.
            /// </summary>
            public string LastDevice {
                get {
                    return base.GetString(lastDeviceKey, string.Empty);
                }
                set {
                    SetString(lastDeviceKey, value);
                }
            }

            /// <summary>
            /// The recent-file getters split on the separator string from Strings.Get(2471) and
            /// drop empty entries, so an empty stored string gives an empty array. The setters
            /// write through SetList, and a null value leaves storage untouched.
            /// </summary>
            public string[] RecentBackupFiles {
                get {
                    // This key comes from Strings.Get(2434) on each access, unlike the other
                    // lists, whose keys are held in fields.
                    string stored = base.GetString(Strings.Get(2434), string.Empty);
                    string text = stored;
                    string[] separators = URC.I(1);
                    separators[0] = Strings.Get(2471);
                    return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                }
                set {
                    if (value != null) {
                        SetList(Strings.Get(2434), value);
                    }
                }
            }

            public string[] RecentRestoreFiles {
                get {
                    string stored = base.GetString(recentRestoreFilesKey, string.Empty);
                    string text = stored;
                    string[] separators = URC.I(1);
                    separators[0] = Strings.Get(2471);
                    return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                }
                set {
                    if (value != null) {
                        SetList(recentRestoreFilesKey, value);
                    }
                }
            }

            public string[] RecentTransferFiles {
                get {
                    string stored = base.GetString(recentTransferFilesKey, string.Empty);
                    string text = stored;
                    string[] separators = URC.I(1);
                    separators[0] = Strings.Get(2471);
                    return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                }
                set {
                    if (value != null) {
                        SetList(recentTransferFilesKey, value);
                    }
                }
            }

            /// <summary>
            /// An empty stored value puts DefaultBackupPath in the first slot, which also runs that
            /// property's directory creation and migration.
            /// </summary>
            public string[] BackupFolders {
                get {
                    string stored = base.GetString(backupFoldersKey, string.Empty);
                    if (string.IsNullOrEmpty(stored)) {
                        string[] defaults = URC.I(1);
                        defaults[0] = DefaultBackupPath;
                        return defaults;
                    }
                    string text = stored;
                    string[] separators = URC.I(1);
                    separators[0] = Strings.Get(2471);
                    return text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                }
                set {
                    if (value != null) {
                        SetList(backupFoldersKey, value);
                    }
                }
            }

            public string BackupDataFile {
                get {
                    return backupDataFile;
                }
            }

            /// <summary>
            /// Recomputed on each access under the per-user data directory; it is not created here.
            /// </summary>
            public string BackupDataDirectory {
                get {
                    return Path.Combine(AppSettings.UserDataDirectory, Strings.Get(2474));
                }
            }

            public string ServiceAddress1 {
                get {
                    return Strings.Get(2487);
                }
            }

            public string ServiceAddress2 {
                get {
                    return Strings.Get(2631);
                }
            }

            /// <summary>
            /// Read through Owner.AB directly, the same call GetBool makes, with false as the
            /// default. There is no setter.
            /// </summary>
            public bool LegacyMode {
                get {
                    return base.Owner.AB(base.SectionName, legacyModeKey, false);
                }
            }

            /// <summary>
            /// Shared join for the list setters: each item is appended, then '|' if its position is
            /// below BSC.I(values) - 1. The joined text is then stored under key through SetString.
            /// </summary>
            private void SetList(string key, string[] values) {
                StringBuilder builder = new StringBuilder();
                int position = 0;
                string[] items = values;
                for (int index = 0; index < BSC.I(items); index++) {
                    string item = items[index];
                    builder.Append(item);
                    if (position < ((BSC.I(values) - 1))) {
                        builder.Append('|');
                    }
                    position++;
                }
                SetString(key, builder.ToString());
            }
        }

        /// <summary>
        /// Per-media-type folders, plus helpers that turn a source file name into a target path
        /// made of a shortened name, a hash and the original extension.
        /// </summary>
        public class MediaSettings : SettingsSection {
            private readonly string artworkDirectory;
            private readonly string thumbnailDirectory;
            private readonly string previewDirectory;
            private readonly string tempDirectory;
            private readonly string defaultExportDirectory;
            private const string ExportImagePathKey = "ExportImagePath";

            /// <summary>
            /// All five fixed folders hang off ConfigDirectory and are computed once; none of them
            /// is created here.
            /// </summary>
            public MediaSettings(AppSettings owner) : base(owner, Strings.Get(3477)) {
                artworkDirectory = Path.Combine(owner.ConfigDirectory, Strings.Get(3510));
                thumbnailDirectory = Path.Combine(owner.ConfigDirectory, Strings.Get(3537));
                previewDirectory = Path.Combine(Owner.ConfigDirectory, Strings.Get(3552));
                tempDirectory = Path.Combine(owner.ConfigDirectory, Strings.Get(3573));
                defaultExportDirectory = Path.Combine(owner.ConfigDirectory, Strings.Get(3606));
            }

            /// <summary>
            /// The key is Strings.Get(3450) formatted with the enum name. When SUK.I reports true
            /// for the stored value, a per-type default replaces it: Audio uses My Music, Image
            /// uses My Pictures, Playlist and Video use GetDefaultVideoFolder, and anything else
            /// uses Documents. The default is returned but not stored.
            /// </summary>
            public string this[MediaType type] {
                get {
                    string path = this.GetString(string.Format(Strings.Get(3450), type.ToString()), string.Empty);
                    if (SUK.I(path)) {
                        switch (type) {
                            case MediaType.Audio: {
                                path = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                                break;
                            }

                            case MediaType.Image: {
                                path = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                                break;
                            }

                            case MediaType.Playlist:
                            case MediaType.Video: {
                                path = this.GetDefaultVideoFolder();
                                break;
                            }

                            default: {
                                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                break;
                            }
                        }
                    }
                    return path;
                }
                set {
                    SetString(string.Format(Strings.Get(3450), type.ToString()), value);
                }
            }

            /// <summary>
            /// When QTK.GB is true, a Strings.Get(3346) subfolder of Documents is used instead of
            /// the Videos folder.
            /// </summary>
            private string GetDefaultVideoFolder() {
                if (QTK.GB) {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Strings.Get(3346));
                }
                return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            }

            /// <summary>
            /// Formats Strings.Get(3359) with three parts and joins it to directory: the base name
            /// cut to at most 140 characters, the unsigned hash of the full original name, and the
            /// extension. For a 200-character base name only the first 140 are kept. The hash
            /// usually separates two names that share those 140. A null or empty name gives an
            /// empty string.
            /// </summary>
            public string GetFilePath(string directory, string fileName) {
                if (!string.IsNullOrEmpty(fileName)) {
                    string name = Path.GetFileNameWithoutExtension(fileName);
                    name = name.Substring(0, Math.Min(name.Length, 140));
                    string extension = Path.GetExtension(fileName);
                    return Path.Combine(directory, string.Format(Strings.Get(3359), name, ((uint)fileName.GetHashCode()).ToString(), extension));
                }
                return string.Empty;
            }

            /// <summary>
            /// Same layout, but a non-null tag's hash is XORed into the name hash, so one file
            /// stored for two tags usually gets two paths. With a null tag the result matches the
            /// two-argument overload.
            /// </summary>
            public string GetFilePath(string directory, string fileName, object tag) {
                if (!string.IsNullOrEmpty(fileName)) {
                    string name = Path.GetFileNameWithoutExtension(fileName);
                    name = name.Substring(0, Math.Min(name.Length, 140));
                    string extension = Path.GetExtension(fileName);
                    uint hash = (uint)fileName.GetHashCode();
                    if (tag != null) {
                        hash ^= (uint)tag.GetHashCode();
                    }
                    return Path.Combine(directory, string.Format(Strings.Get(3359), name, hash.ToString(), extension));
                }
                return string.Empty;
            }

            /// <summary>
            /// Creates directory, including any missing parents, before building the path. This
            /// happens even when fileName is empty and the returned path is empty.
            /// </summary>
            public string PrepareFilePath(string directory, string fileName, bool create) {
                DirectoryInfo target = new DirectoryInfo(directory);
                if (!target.Exists) {
                    target.Create();
                }
                return this.GetFilePath(directory, fileName);
            }

            /// <summary>
            /// Unlike the three-argument overload, an empty fileName returns early and creates
            /// nothing. A non-empty subDirectory becomes a single cleaned child folder.
            /// </summary>
            public string PrepareFilePath(string directory, string subDirectory, string fileName, bool create) {
                if (!string.IsNullOrEmpty(fileName)) {
                    string folder;
                    if (!string.IsNullOrEmpty(subDirectory)) {
                        // Invalid file name characters are removed, so "?Album?" becomes
                        // "Album". If nothing is left, the file goes straight into directory.
                        folder = string.Concat(subDirectory.Trim(Path.GetInvalidFileNameChars()).Split(Path.GetInvalidFileNameChars()));
                        if (!string.IsNullOrEmpty(folder)) {
                            directory = Path.Combine(directory, folder);
                        }
                    }
                    DirectoryInfo target = new DirectoryInfo(directory);
                    if (!target.Exists) {
                        target.Create();
                    }
                    return this.GetFilePath(directory, fileName);
                }
                return string.Empty;
            }

            /// <summary>
            /// Same as the previous overload, except that the final name also mixes in the hash of
            /// tag.
            /// </summary>
            public string PrepareFilePath(string directory, string subDirectory, string fileName, object tag, bool create) {
                if (!string.IsNullOrEmpty(fileName)) {
                    string folder;
                    if (!string.IsNullOrEmpty(subDirectory)) {
                        folder = string.Concat(subDirectory.Trim(Path.GetInvalidFileNameChars()).Split(Path.GetInvalidFileNameChars()));
                        if (!string.IsNullOrEmpty(folder)) {
                            directory = Path.Combine(directory, folder);
                        }
                    }
                    DirectoryInfo target = new DirectoryInfo(directory);
                    if (!target.Exists) {
                        target.Create();
                    }
                    return this.GetFilePath(directory, fileName, tag);
                }
                return string.Empty;
            }

            public string ArtworkDirectory {
                get {
                    return artworkDirectory;
                }
            }

            public string ThumbnailDirectory {
                get {
                    return thumbnailDirectory;
                }
            }

            public string DefaultExportDirectory {
                get {
                    return defaultExportDirectory;
                }
            }

            /// <summary>
            /// Falls back to DefaultExportDirectory, which was fixed at construction under
            /// ConfigDirectory.
            /// </summary>
            public string ExportDirectory {
                get {
                    return GetString(Strings.Get(3380), defaultExportDirectory);
                }
                set {
                    SetString(Strings.Get(3380), value);
                }
            }

            public string PreviewDirectory {
                get {
                    return previewDirectory;
                }
            }

            public string TempDirectory {
                get {
                    return tempDirectory;
                }
            }

            /// <summary>
            /// Calls Owner.Z and Owner.AB directly, the same calls GetString and SetString make,
            /// with My Pictures as the default.
            /// </summary>
            public string ExportImagePath {
                get {
                    return Owner.Z(base.SectionName, Strings.Get(3419), Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                }
                set {
                    Owner.AB(base.SectionName, Strings.Get(3419), value);
                }
            }
        }
    }
}
