/*
 * Describes one APK version, taken either from a local file whose package is decoded for its
 * version name and code, or from a URL whose response text holds a version string. Loading is
 * lazy: the version and file properties call Load, which stops running once a load has succeeded,
 * and tries the file path before the URL. CompareVersion prefers integer version codes and
 * otherwise compares Version values, which is the only route for URL-sourced data because their
 * code is set to 0.
 */
namespace App.Sms
{
    using System;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Tasks.Download;
    using DORLAVIO.Localization;

    internal class PackageInfo
    {
        private string url;
        private string filePath;
        private bool fileExists;
        private bool isLoaded;
        private Version version;
        private int versionCode;

        /// <summary>
        /// Defaults keep the properties usable before any load: new Version() is 0.0 and the code
        /// stays 0.
        /// </summary>
        private PackageInfo()
        {
            this.url = string.Empty;
            this.filePath = string.Empty;
            this.version = new Version();
        }

        public static PackageInfo FromFile(string path)
        {
            PackageInfo info = new PackageInfo();
            info.filePath = path;
            return info;
        }

        public static PackageInfo FromUrl(string url)
        {
            PackageInfo info = new PackageInfo();
            info.url = url;
            return info;
        }

        private bool LoadFromFile(string filePath)
        {
            bool result = false;
            try
            {
                // fileExists is assigned even when decoding later fails, and stays false when the
                // path is empty.
                if (!string.IsNullOrEmpty(filePath) && (this.fileExists = File.Exists(filePath)))
                {
                    using (ApkDecoder decoder = new ApkDecoder(filePath))
                    {
                        if (decoder.DecodePackage())
                        {
                            // The Version constructor throws on a version name it cannot parse;
                            // the catch below then logs and the method returns false.
                            this.version = new Version(decoder.VersionName);
                            this.versionCode = decoder.VersionCode;
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(string.Format(EmbeddedStrings.DecodeString(10129), filePath), ex);
            }
            return result;
        }

        private string ParseValue(string text, string key)
        {
            // Strips four fixed substrings and lowercases the text, then scans comma-separated
            // key:value pairs for the lowercased key, skipping pairs that don't split into exactly
            // two parts. Example: if the cleaned text is "name:app,ver:2.1", key "VER" yields
            // "2.1", while a pair such as "a:b:c" is ignored. An unmatched key yields an empty
            // string.
            text = text.Replace(EmbeddedStrings.DecodeString(10178), string.Empty).Replace(EmbeddedStrings.DecodeString(10181), string.Empty).Replace(EmbeddedStrings.DecodeString(10184), string.Empty).Replace(EmbeddedStrings.DecodeString(10187), string.Empty);
            text = text.ToLower();
            string[] pairs = text.Split(new char[] { ',' });
            string value = string.Empty;
            foreach (string pair in pairs)
            {
                string[] parts = pair.Split(new char[] { ':' });
                if ((parts.Length == 2) && parts[0].Equals(key.ToLower()))
                {
                    value = parts[1];
                    break;
                }
            }
            return value;
        }

        private bool LoadFromUrl(string url)
        {
            bool result = false;
            string response = string.Empty;
            try
            {
                response = HttpHelper.Instance.Get(url, 10000);
                string versionText;
                // A response without the marker string is taken whole as the version text;
                // otherwise the version is picked out of its key:value pairs.
                if (response.IndexOf(EmbeddedStrings.DecodeString(4983)) < 0)
                {
                    versionText = response;
                }
                else
                {
                    versionText = ParseValue(response, EmbeddedStrings.DecodeString(10190));
                }
                if (!string.IsNullOrEmpty(versionText))
                {
                    this.version = new Version(versionText);
                    // Zero marks the code as unknown, which sends CompareVersion to the Version
                    // comparison.
                    this.versionCode = 0;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Loger.Write(string.Format(EmbeddedStrings.DecodeString(10211), response), ex);
            }
            return result;
        }

        public bool Load()
        {
            // Only success is cached; after a failure every property access retries, which for URL
            // sources means another HTTP request with a 10000 timeout.
            if (!this.isLoaded)
            {
                // A file path takes precedence over a URL; with neither set, Load returns false.
                if (!string.IsNullOrEmpty(this.filePath))
                {
                    this.isLoaded = this.LoadFromFile(this.filePath);
                }
                else if (!string.IsNullOrEmpty(this.url))
                {
                    this.isLoaded = this.LoadFromUrl(this.url);
                }
            }
            return this.isLoaded;
        }

        /// <summary>
        /// Leaves isLoaded untouched, so a later Load on an instance not yet loaded may overwrite
        /// these values.
        /// </summary>
        public void SetVersion(string versionText, int versionCode)
        {
            try
            {
                this.version = new Version(versionText);
                this.versionCode = versionCode;
            }
            catch (Exception ex)
            {
                Loger.Write(string.Format(EmbeddedStrings.DecodeString(10211), versionText), ex);
            }
        }

        /// <summary>
        /// Copies version state but keeps this instance's url and filePath, so a package can take
        /// on data decoded from a file that was moved to its path.
        /// </summary>
        public void CopyFrom(PackageInfo other)
        {
            this.fileExists = other.fileExists;
            this.isLoaded = other.isLoaded;
            this.version = other.version;
            this.versionCode = other.versionCode;
        }

        public bool FileExists
        {
            get
            {
                // Only file loading sets fileExists, so URL-sourced packages always report false
                // here.
                this.Load();
                return this.fileExists;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
        }

        public Version Version
        {
            get
            {
                this.Load();
                return this.version;
            }
        }

        public int CompareVersion(PackageInfo other)
        {
            this.Load();
            other.Load();
            // Codes decide only when both are positive. Example: codes 12 and 10 give a positive
            // result; if either side came from a URL (code 0), versions such as 2.1 and 2.0.5 are
            // compared instead, also giving a positive result.
            if ((this.versionCode > 0) && (other.versionCode > 0))
            {
                return this.versionCode.CompareTo(other.versionCode);
            }
            return this.version.CompareTo(other.version);
        }

        public string VersionText
        {
            get
            {
                this.Load();
                return this.version.ToString();
            }
        }

        public int VersionCode
        {
            get
            {
                this.Load();
                return this.versionCode;
            }
        }
    }
}
