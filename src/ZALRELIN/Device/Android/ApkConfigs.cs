/*
 * Loads a catalog from an XML file that lists data paths for each package, and finds the entry
 * that fits a given package and version. Load does its work once for the shared instance.
 * DownloadConfigFile checks the local file against a version string fetched from a URL, and
 * downloads a fresh copy when the server is newer or the file is missing or unreadable; Load then
 * deserializes the file into _textVersion. Search walks that catalog and prefers an exact version,
 * then the most specific version pattern that covers the request, then an entry with no version.
 * EmbeddedStrings supplies the XML root name and log formats from a length-prefixed table in an
 * embedded resource.
 */
namespace ZALRELIN.Device.Android
{
    using System;
    using System.Xml;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using ZALRELIN.Common;
    using App.Sms;
    using System.Diagnostics;
    using ZALRELIN.Configuration;
    /// <summary>
    /// 配置文件的加载，查找
    /// </summary>
    public class ApkConfigs
    {
        /// <summary>
        /// The single shared instance, created on the first GetInstance call.
        /// </summary>
        private static ApkConfigs instance;
        /// <summary>
        /// Set once a full read succeeds. While it is true, Load returns at once and touches
        /// neither disk nor network.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Starts as an empty catalog, so Search returns null rather than failing before anything
        /// has been read.
        /// </summary>
        private TextVersion _textVersion = new TextVersion();
        private ApkConfigs()
        {
        }
        public static ApkConfigs GetInstance()
        {
            if (instance == null)
            {
                instance = new ApkConfigs();
            }
            return instance;
        }
        public bool Load()
        {
            if (_loaded == false)
            {
                string configPath = string.Empty;
                // When DownloadConfigFile reports false, the file is not read here and _loaded
                // stays false, so a later Load call tries again.
                if (DownloadConfigFile())
                {
                    // Uses the same root name entry, 586, as DownloadConfigFile, so both read the
                    // file the same way.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(TextVersion), new XmlRootAttribute(EmbeddedStrings.DecodeString(586)));
                    Stream xmlStream = null;
                    try
                    {
                        configPath = ZALRELIN.Configuration.BaseConfig.Instance.Backup.ApksInfoConfigPath;
                        xmlStream = File.OpenRead(configPath);
                        _textVersion = xmlSerializer.Deserialize(xmlStream) as TextVersion;
                        _loaded = true;
                        return _loaded;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        _loaded = false;
                        return _loaded;
                    }
                    finally
                    {
                        if (xmlStream != null)
                            xmlStream.Dispose();
                    }
                }
            }
            return _loaded;
        }

        /// <summary>
        /// Package names match case-insensitively. The result is null when no entry has this
        /// package name.
        /// </summary>
        public ApkConfig Search(string packetName, string version)
        {
            ApkConfig result = null;
            foreach (ApkConfig config in _textVersion.ApkList)
            {
                if (string.Equals(config.ApkPackName, packetName, StringComparison.InvariantCultureIgnoreCase))
                {
                    // An entry with no version is a fallback. Only the first such entry is kept,
                    // and any later version-pattern match replaces it.
                    if (string.IsNullOrEmpty(config.Version))
                    {
                        if (result == null)
                        {
                            result = config;
                        }
                        continue;
                    }
                    Version configVersion, currentVersion;
                    // Either string can fail to parse. System.Version needs two to four numeric
                    // parts, so "5" throws ArgumentException and "1.2-beta" throws
                    // FormatException.
                    try
                    {
                        configVersion = new Version(config.Version);
                        currentVersion = new Version(version);
                    }
                    catch (System.FormatException e)
                    {
                        Trace.WriteLine(String.Format(EmbeddedStrings.DecodeString(613), e, packetName, version));
                        if (string.Equals(config.Version, version))
                        {
                            result = config;
                            break;
                        }
                        continue;
                    }
                    catch (System.ArgumentException e)
                    {
                        Trace.WriteLine(String.Format(EmbeddedStrings.DecodeString(613), e, packetName, version));
                        if (string.Equals(config.Version, version))
                        {
                            result = config;
                            break;
                        }
                        continue;
                    }

                    // An exact match on all four parts, unset ones (-1) included, ends the search
                    // at once. For example, "3.0" matches "3.0" but not "3.0.0", which leaves it
                    // to the pattern check.
                    if (configVersion.Major == currentVersion.Major &&
                        configVersion.Minor == currentVersion.Minor &&
                        configVersion.Build == currentVersion.Build &&
                        configVersion.Revision == currentVersion.Revision)
                    {
                        result = config;
                        break;
                    }
                    // The entry covers the requested version without being identical to it. A
                    // later covering entry can still replace it if it is more specific.
                    if (CompareVersion(configVersion, currentVersion))
                    {
                        if (result == null)
                        {
                            result = config;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(result.Version))
                            {
                                // Replaces the current pick only if the new entry does not cover
                                // that pick, so "2.1" beats "2" when both match.
                                if (!CompareVersion(configVersion, new Version(result.Version)))
                                {
                                    result = config;
                                }
                            }
                            else
                            {
                                result = config;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private bool CompareVersion(Version aConfigVersion, Version aCurrentVersion)
        {
            if (aConfigVersion.Major == aCurrentVersion.Major)
            {
                if (aConfigVersion.Minor == aCurrentVersion.Minor)
                {
                    if (aConfigVersion.Build == aCurrentVersion.Build)
                    {
                        if (aConfigVersion.Revision == aCurrentVersion.Revision)
                        {
                            return true;
                        }
                        else if (aConfigVersion.Revision == -1)
                        {
                            return true;
                        }
                    }
                    else if (aConfigVersion.Build == -1)
                    {
                        if (aConfigVersion.Revision == -1)
                        {
                            return true;
                        }
                    }
                }
                else if (aConfigVersion.Minor == -1)
                {
                    if (aConfigVersion.Build == -1)
                    {
                        if (aConfigVersion.Revision == -1)
                        {
                            return true;
                        }
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// The catalog's own Version element, compared against the server's value in
        /// DownloadConfigFile.
        /// </summary>
        public string Version
        {
            get { return _textVersion.Version; }
        }

        //看看网上有没有这个配置文件的新版本，如果有的话，就下载并使用。 
        private bool DownloadConfigFile()
        {
            // Returns true when the local file is current or a fresh copy was saved, and false
            // when a needed download failed. When the file exists and reads cleanly, it also
            // leaves the parsed local catalog in _textVersion.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(TextVersion), new XmlRootAttribute(EmbeddedStrings.DecodeString(586)));
            if (File.Exists(BaseConfig.Instance.Backup.ApksInfoConfigPath) == true)
            {
                Version currentVersion;
                try
                {
                    using (Stream xmlStream = File.OpenRead(BaseConfig.Instance.Backup.ApksInfoConfigPath))
                    {
                        _textVersion = xmlSerializer.Deserialize(xmlStream) as TextVersion;
                    }
                    // The file's Version element must parse, or the file counts as unreadable and
                    // is replaced by a download.
                    currentVersion = new Version(_textVersion.Version);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return DownloadCondfigFile(BaseConfig.Instance.Backup.ApksInfoConfigPath);
                }

                String versionUrl = BaseConfig.Instance.Backup.ApksInfoVersionURL;//最新版本号所在的Url
                String serverVersionText = HttpHelper.Instance.Get(versionUrl, 10000);
                // An empty or null reply counts as no update and keeps the local file.
                if (string.IsNullOrEmpty(serverVersionText) == false)
                {
                    // The server string must parse as a version, otherwise this throws to the
                    // caller of Load.
                    Version serverVersion = new Version(serverVersionText);
                    // Only a strictly newer server version starts a download. Version compares
                    // numerically, so a local "1.4" against a server "1.10" does download.
                    if (serverVersion > currentVersion)
                    {
                        Trace.WriteLine(String.Format(EmbeddedStrings.DecodeString(732), serverVersionText));
                        return DownloadCondfigFile(BaseConfig.Instance.Backup.ApksInfoConfigPath);
                    }
                }
                return true;
            }
            else
            {
                //没有配置文件， 就先下载配置文件
                return DownloadCondfigFile(BaseConfig.Instance.Backup.ApksInfoConfigPath);
            }
        }

        /// <summary>
        /// Fetches the catalog XML from ApksInfoURL, checks that it parses as XML, and overwrites
        /// filePath with it. A download or parse failure leaves the existing file untouched,
        /// because Save comes last. Every failure is logged and returns false.
        /// </summary>
        private bool DownloadCondfigFile(string filePath)
        {
            bool result = false;
            string directoryPath = "";
            directoryPath = BaseConfig.Instance.Backup.ApksInfoConfig;
            // Creates the target directory before the download. CreateDirectory does nothing when
            // the directory already exists.
            Directory.CreateDirectory(directoryPath);
            String url = BaseConfig.Instance.Backup.ApksInfoURL;
            try
            {
                using (System.Net.WebClient wc = new System.Net.WebClient())
                {
                    String configXml = wc.DownloadString(url);

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external entities or DTDs named in the downloaded text are
                    // not fetched.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(configXml);
                    xmlDoc.Save(filePath);
                    result = true;
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 文本配置文件
        /// </summary>
        public class TextVersion
        {
            private string _strVersion;
            private List<ApkConfig> _apkList;

            /// <summary>
            /// Starts with an empty list, so a catalog with no Apk elements still gives Search
            /// something to iterate.
            /// </summary>
            public TextVersion()
            {
                _apkList = new List<ApkConfig>();
            }
            /// <summary>
            /// The given list replaces the empty one from this(), so a null argument leaves ApkList
            /// null.
            /// </summary>
            public TextVersion(List<ApkConfig> apkList)
                : this()
            {
                _apkList = apkList;
            }

            [XmlElement("Version")]
            public string Version
            {
                get { return _strVersion; }
                set { _strVersion = value; }
            }
            [XmlArray("")]
            [XmlArrayItem("Apk")]
            public List<ApkConfig> ApkList
            {
                get { return _apkList; }
                set { _apkList = value; }
            }
        }
    }
}

namespace App.Sms
{
    /// <summary>
    /// Holds a byte string table, loaded once by the static constructor from a manifest resource of
    /// the executing assembly. DecodeString reads entries from it by byte offset.
    /// </summary>
    internal class EmbeddedStrings
    {
        internal static readonly byte[] StringTable;

        static EmbeddedStrings()
        {
            if (EmbeddedStrings.StringTable == null)
            {
                string resourceName = "QW5kcm9pZERldmljZSQ=";
                byte[] nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                System.IO.Stream resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                EmbeddedStrings.StringTable = PayloadDecoder.DecodeWithFallback(97L, resourceStream);
            }
        }

        /// <summary>
        /// index is a byte offset into StringTable, not an entry number. The top bits of the first
        /// byte set the size of the length prefix: 0 means one byte (0–127), 10 means two bytes
        /// using the low 14 bits, and 11 means four bytes using the low 30 bits. The length counts
        /// bytes of UTF-16LE text. For example, 0x81 0x04 gives (1&lt;&lt;8)|4 = 260 bytes, which
        /// is 130 characters starting two bytes after the offset.
        /// </summary>
        internal static string DecodeString(int index)
        {
            int length = 0;
            if ((StringTable[index] & 128) == 0)
            {
                length = StringTable[index];
                index++;
            }
            else if ((StringTable[index] & 64) == 0)
            {
                length = (StringTable[index] & 127) << 8;
                length |= StringTable[index + 1];
                index += 2;
            }
            else
            {
                length = (StringTable[index] & 63) << 24;
                length |= StringTable[index + 1] << 16;
                length |= StringTable[index + 2] << 8;
                length |= StringTable[index + 3];
                index += 4;
            }
            // A zero length returns the empty string without reading any text.
            if (length < 1)
            {
                return string.Empty;
            }
            string text = System.Text.Encoding.Unicode.GetString(StringTable, index, length);
            // Interning returns one shared instance per distinct text, so repeated lookups of the
            // same entry are equal by reference.
            return string.Intern(text);
        }
    }
}
