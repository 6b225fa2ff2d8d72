/*
 * Application settings kept in an INI-backed BaseConfig, split into sections for system options,
 * phone transfer history and restore times. The constructor builds each section on the same config
 * and stores the extended system section in the base field, which the System property casts back.
 * The first instance is recorded in the static AppConfig. Properties read and write keys on
 * demand, each with a default for a missing key.
 */
using System;
using App.Embedded;

namespace ZALRELIN.Configuration.MT
{
    public class ZalrelinConfig : BaseConfig
    {
        /// <summary>
        /// Hides the base SystemSection type; callers reach it through the System property once the
        /// constructor has stored an instance.
        /// </summary>
        new public class SystemSection : BaseConfig.SystemSection
        {
            const string CloseOption = "CloseOption";
            const string CloseAsk = "CloseAsk";
            const string CloseOptionSaved = "CloseOptionSaved";

            /// <summary>
            /// A missing key means asking on close; FormCloseOption defaults to 1.
            /// </summary>
            public bool IsFormCloseAsk
            {
                get { return ((IniConfig)Config).ReadBool(Section, CloseAsk, true); }
                set { ((IniConfig)Config).WriteBool(Section, CloseAsk, value); }
            }

            public int FormCloseOption
            {
                get { return this.ReadInt(CloseOption, 1); }
                set { this.WriteInt(CloseOption, value); }              
            }

            const string KeyGivenFamilyNameStyle = "GivenFamilyNameStyle";

            const string firstStartTime = "FirstStartTime";
            const string lastStartTime = "LastStartTime";
            const string runTimeCount = "RunTimeCount";
            const string SmartCopyToiTunesShowed = "SmartCopyToiTunesShowed";

            const string FirstStart = "FirstLaunch";
            const string MaskShown = "MaskShown";

            /// <summary>
            /// Captured once when the section is built, so it stays fixed for the run while the
            /// first and last start times come from the file.
            /// </summary>
            DateTime currentStartTime = DateTime.Now;
            public SystemSection(ZalrelinConfig config, int defaultProductId, string productShortName, string productFullName) 
                : base(config, defaultProductId, productShortName, productFullName) 
            { 
            }

            const string KeylimitDeviceInfo = "deviceinfodata";
            public string limitDeviceInfo
            {
                get
                {
                    return this.ReadValue(KeylimitDeviceInfo, string.Empty);
                }
                set
                {
                    this.WriteValue(KeylimitDeviceInfo, value);
                }

            }
            const string KeyBusinesslimitDeviceEmail = "BusinesslimitDeviceEmail";
            public string BusinesslimitDeviceEmail
            {
                get
                {
                    return this.ReadValue(KeyBusinesslimitDeviceEmail, string.Empty);
                }
                set
                {
                    this.WriteValue(KeyBusinesslimitDeviceEmail, value);
                }
            }
            const string KeyBusinesslimitDeviceNum = "BusinesslimitDeviceNum";
            public string BusinesslimitDeviceNum
            {
                get
                {
                    return this.ReadValue(KeyBusinesslimitDeviceNum, string.Empty);
                }
                set
                {
                    this.WriteValue(KeyBusinesslimitDeviceNum, value);
                }
            }

            public bool IsMaskShown { 
                get { return this.ReadBool(MaskShown, false); }
                set { this.WriteBool(MaskShown, value); }
            } 

            public bool IsSmartCopyToiTunesShowed
            {
                get { return ((IniConfig)Config).ReadBool(Section, SmartCopyToiTunesShowed, false); }
                set { ((IniConfig)Config).WriteBool(Section, SmartCopyToiTunesShowed, value); }
            }

            public bool IsFirstStart
            {
                get { return ((IniConfig)Config).ReadBool(Section, FirstStart, true); }
                set { ((IniConfig)Config).WriteBool(Section, FirstStart, value); }
            }

            public DateTime FirstStartTime
            {
                get { return ((IniConfig)Config).ReadDateTime(Section, firstStartTime, DateTime.MinValue); }
                set
                {
                    // Written only while IsFirstStart is still true, in the fixed yyyy-MM-dd
                    // HH:mm:ss form, so the recorded first start stays put once that flag is
                    // cleared.
                    if (this.IsFirstStart)
                    {
                        ((IniConfig)Config).WriteValue(Section, firstStartTime, value.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }

            public DateTime LastStartTime
            {
                get { return ((IniConfig)Config).ReadDateTime(Section, lastStartTime, DateTime.Now); }
                set
                {
                    ((IniConfig)Config).WriteDateTime(Section, lastStartTime, value);
                }
            }

            public DateTime CurrentStartTime
            {
                get { return currentStartTime; }
            }

            /// <summary>
            /// Counts whole days between this run's start and the stored first start. If the first
            /// start was never written, the DateTime.MinValue default makes this the number of days
            /// since year 1.
            /// </summary>
            public int RunDays { get { return (CurrentStartTime - FirstStartTime).Days; } }

            public int RunTimeCount
            {
                get { return ((IniConfig)Config).ReadInt(Section, runTimeCount, 1); }
                set { ((IniConfig)Config).WriteInt(Section, runTimeCount, value); }
            }
        }
        /// <summary>
        /// Keeps the time of the last phone transfer and which device pairs have been transferred,
        /// keyed by the two PSN values.
        /// </summary>
        public class PhoneTransferSection : BaseConfig.ConfigSection
        {
            string LastPhoneTransferTimekey = "LastPhoneTransferTime";
            public PhoneTransferSection(ZalrelinConfig config)
                : base(config, "PhoneTransfer")
            { 
            }
            public DateTime LastPhoneTransferTime
            {
                get { return this.ReadDateTime(LastPhoneTransferTimekey, DateTime.Now); }
                // Stored as yyyy-MM-dd HH:mm:ss text and read back with ReadDateTime; a missing
                // key reads as the current time.
                set { this.WriteValue(LastPhoneTransferTimekey,value.ToString("yyyy-MM-dd HH:mm:ss")); }
            }
            public void SaveTransferedHistory(string phone1PSN, string phone2PSN)
            {
                // The key joins the two values with an underscore in the order given, so "A" and
                // "B" write A_B = true.
                this.WriteBool(phone1PSN + "_" + phone2PSN, true);
            }
            public bool IsPhoneTransfered(string phone1PSN, string phone2PSN) {
                // Both orders are checked, so after saving ("A","B") a query for ("B","A") also
                // returns true.
                return this.ReadBool(phone1PSN + "_" + phone2PSN, false)||
                    this.ReadBool(phone2PSN + "_" + phone1PSN, false);
            }
        }
        public class RestoreiTunesSection : BaseConfig.ConfigSection
        {
            const string RestoreiTunesDate = "RestoreiTunesDate";
            const string RestoreiTunesMusicDate = "RestoreiTunesMusicDate";
            public RestoreiTunesSection(ZalrelinConfig config)
                : base(config, "RestoreiTunes")
            {
            }
            public DateTime RestoreiTunesTime
            {
                // Missing dates read as 1971-01-01 00:00:00, which is earlier than any real
                // restore time.
                get { return ((IniConfig)Config).ReadDateTime(Section, RestoreiTunesDate, new DateTime(1971,1,1,0,0,0)); }
                set { ((IniConfig)Config).WriteDateTime(Section, RestoreiTunesDate, DateTime.Now); }
            }
            public DateTime RestoreiTunesMusicTime
            {
                get { return ((IniConfig)Config).ReadDateTime(Section, RestoreiTunesMusicDate, new DateTime(1971, 1, 1, 0, 0, 0)); }
                set { ((IniConfig)Config).WriteDateTime(Section, RestoreiTunesMusicDate, DateTime.Now); }
            }
        }
        /// <summary>
        /// Points at the first ZalrelinConfig constructed; later instances do not replace it.
        /// </summary>
        public static ZalrelinConfig AppConfig = null;

        public ZalrelinConfig(string fileName, PlatformKind defaultPlatform,
                int productId, string productShortName, string productFullName)
            : base(fileName, productId, productShortName, productFullName)
        {
            if (AppConfig == null)
            {
                AppConfig = this;
            }
            // Replaces the base system section with the extended one. System casts this field, so
            // it must hold a SystemSection.
            this.system = new SystemSection(this, productId, productShortName, productFullName);
            phoneTransfer = new PhoneTransferSection(this);
            restoreiTunes = new RestoreiTunesSection(this);
        }

        /// <summary>
        /// Uses fixed defaults for the platform, product id and names.
        /// </summary>
        public ZalrelinConfig(string fileName) : this(fileName, PlatformKind.MainPlatforms, 818, string.Empty, string.Empty)
        {

        }

        new public SystemSection System
        {
            get { return (SystemSection)this.system; }
        }

        PhoneTransferSection phoneTransfer = null;
        RestoreiTunesSection restoreiTunes = null;
        public RestoreiTunesSection RestoreiTunes 
        {
            get { return restoreiTunes; }
        }
 
        public PhoneTransferSection PhoneTransfer
        {
            get { return phoneTransfer; }
        }
    }
}
