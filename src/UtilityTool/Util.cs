namespace UtilityTool
{
    /// <summary>
    /// The entry, database, element and attribute names of the classic BlackBerry desktop backup
    /// (.bbb, a zip) that BackupFileManager reads. The Windows desktop software writes Manifest.xml,
    /// whose NessusOSDevice/Databases element lists each database by name with its uid and record
    /// count, and one IPD file for each database under Databases/. The Mac one writes
    /// BlackBerry_Backup.xml and all databases in one IPD file, Databases/Databases.ipd. The database
    /// names are the device's own, as the IPD name block holds them. The Windows manifest's date,
    /// device, owner and encryption elements and their attributes are named as the readers take them.
    /// </summary>
    internal static class Util
    {
        // Archive entries.
        public const string BACKUPINFO_FILE = "Manifest.xml";
        public const string BACKUPINFO_FILE_MAC = "BlackBerry_Backup.xml";
        public const string DEVICEINFO_FILE = "DeviceInfo.txt";
        public const string UCSIMPORTDATA_FILE = "Databases/Databases.ipd";
        public const string BACKUPITEM_PREFIX = "Databases/";

        // Databases: the classic call log, the phone history, text messages, the file store, contacts.
        public const string CALLLOG_PIM_ENTRY = "Phone Call Logs";
        public const string CALLLOG_EXCH_ENTRY = "Phone History";
        public const string MESSAGE_PIM_ENTRY = "SMS Messages";
        public const string MESSAGE_EXCH_ENTRY = "Content Store";
        public const string CONTACT_ITEM_INFO = "Address Book - All";

        // Backup information elements and attributes.
        public const string BACKUPINFO_DATE = "Date";
        public const string DEVICE_SOFT_VERSION = "Device";
        public const string BACKUPINFO_OWNERINFO = "Owner";
        public const string BACKUPINFO_CONTENT = "NessusOSDevice";
        public const string BACKUPINFO_BACKUP = "Encryption";
        public const string VERSION = "version";
        public const string TYPE = "type";
        public const string MODEL = "model";
        public const string DEVICE_MODEL = "module";
        public const string OWNER = "name";
        public const string EMAIL = "email";
        public const string SIZE = "size";
        public const string STATUS = "status";
        public const string ATTR_UID = "uid";
        public const string ATTR_DATACOUNT = "recordcount";
    }
}
