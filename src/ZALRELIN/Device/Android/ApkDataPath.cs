/*
 * Defines the XML-serializable entries of the app data catalog. Each ApkConfig names a package, an
 * optional version pattern, and the device paths, each with a storage medium, where that app keeps
 * data. The element names in the attributes must match the catalog file, because ApkConfigs
 * deserializes it straight into these types.
 */
namespace ZALRELIN.Device.Android
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    public class ApkConfig
    {
        private string apkPackName;
        private string version;
        private List<ApkDataPath> appDataPathList;
        public ApkConfig()
        {
            // Starts with an empty list, so a new entry has no paths rather than a null list.
            appDataPathList = new List<ApkDataPath>();
        }
        public ApkConfig(string packageName, string version)
            : this()
        {
            apkPackName = packageName;
            this.version = version;
        }
        [XmlElement("ApkPackName")]
        public string ApkPackName
        {
            get { return apkPackName; }
            set { apkPackName = value; }
        }
        /// <summary>
        /// ApkConfigs.Search reads this as a version pattern. When it is empty or missing, the
        /// entry becomes the package's fallback.
        /// </summary>
        [XmlElement("Version")]
        public string Version
        {
            get { return version; }
            set { version = value; }
        }
        [XmlArray("Paths")]
        [XmlArrayItem("Path")]
        public List<ApkDataPath> AppDataPathList
        {
            get { return appDataPathList; }
            set { appDataPathList = value; }
        }
    }

    public class ApkDataPath
    {
        private string path;
        private StoreMedium storeMedium;
        /// <summary>
        /// XmlSerializer creates objects through a public parameterless constructor, so this one is
        /// required for loading the catalog.
        /// </summary>
        public ApkDataPath()
        {

        }
        public ApkDataPath(string path, StoreMedium kind)
        {
            this.path = path;
            this.storeMedium = kind;
        }
        [XmlElement("DevicePath")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }
        /// <summary>
        /// Serialized as the StoreMedium member name, so the Kind element's text must name one of
        /// those members.
        /// </summary>
        [XmlElement("Kind")]
        public StoreMedium Kind
        {
            get { return storeMedium; }
            set { storeMedium = value; }
        }
    }
}
