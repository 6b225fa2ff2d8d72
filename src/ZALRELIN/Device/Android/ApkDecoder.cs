/*
 * Reads an Android package from a zip stream and fills in its package name, version, minimum SDK,
 * localized labels and icons. DecodePackage is the quick path: it streams the binary manifest only
 * until the first manifest tag and takes three attributes from it. Decode first loads
 * resources.arsc into a ResTable and lets the manifest reader resolve attributes through the
 * table's first main package. It then renders the manifest as XML text and queries it with
 * XmlDocument. References of the form "@type/name" in the label, icon and version name are looked
 * up in that same table. ZipRODirectory rescans the archive from the start for every entry it
 * reads, and Dispose closes the stream only when this class opened it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Common.Apk.directory;
using ZALRELIN.Device.Android.Common.Apk.res;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Common.Apk.res.decoder;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// The class parse apk pack file.
    /// </summary>
    public class ApkDecoder : IDisposable
    {
        #region Constants

        private const Char EntityBlock = '@';

        private const String AndroidManifestXml = "AndroidManifest.xml";
        private const String ResourcesArsc = "resources.arsc";

        private const String TagManifest = "manifest";
        private const String TagPackage = "package";
        private const String AttributeVersionCode = "android:versionCode";
        private const String AttributeVersionName = "android:versionName";

        #endregion

        /// <summary>
        /// Set by DecodeAppNames from the default-configuration label or from a literal label;
        /// GetAppName falls back to it.
        /// </summary>
        private String defaultAppName;
        /// <summary>
        /// Bytes of the default-configuration icon; when this is null, the DefaultAppIcon getter
        /// picks an icon from AppIconList instead.
        /// </summary>
        private Byte[] defaultAppIcon;

        private Int64 packageSize;
        private Stream apkStream;
        /// <summary>
        /// True only when the path constructor opened the stream, so Dispose never closes a stream
        /// the caller passed in.
        /// </summary>
        private Boolean ownsStream;

        /// <summary>
        /// apk file path
        /// </summary>
        public String ApkFile { get; private set; }
        /// <summary>
        /// package name
        /// </summary>
        public String PackageName { get; private set; }
        /// <summary>
        /// version name
        /// </summary>
        public String VersionName { get; private set; }
        /// <summary>
        /// version code
        /// </summary>
        public Int32 VersionCode { get; private set; }
        /// <summary>
        /// application label name list
        /// </summary>
        public Dictionary<Locale, String> AppNameList { get; private set; }
        /// <summary>
        /// application icon resource list
        /// </summary>
        public Dictionary<String, Byte[]> AppIconList { get; private set; }

        #region GetAppName(String language, String country)
        /// <summary>
        /// 根据语言获取应用显示名
        /// </summary>
        /// <param name="language">语言</param>
        /// <param name="country">国家或地域(可选）</param>
        public String GetAppName(String language, String country)
        {
            // The language must match case-insensitively. An empty or null country accepts the
            // first key with that language in dictionary order; for example, "zh" with no country
            // returns whichever zh entry comes first. A key built from a literal label has an
            // empty language, so it is never matched here. Before Decode runs, or when nothing
            // matches, defaultAppName is returned, and it may be null.
            if (!String.IsNullOrEmpty(language) &&
                AppNameList != null && AppNameList.Count > 0)
            {
                foreach (Locale locale in AppNameList.Keys)
                {
                    if (!locale.Language.Equals(language, StringComparison.CurrentCultureIgnoreCase))
                        continue;
                    if (String.IsNullOrEmpty(country)
                        || locale.Country.Equals(country, StringComparison.CurrentCultureIgnoreCase))
                        return AppNameList[locale];
                }
            }
            return this.defaultAppName;
        }
        #endregion

        #region DefaultAppIcon
        /// <summary>
        /// 应用图标
        /// </summary>
        public Byte[] DefaultAppIcon
        {
            get
            {
                // An icon from the default configuration wins over any density-specific one.
                if (this.defaultAppIcon != null)
                    return defaultAppIcon;
                if (AppIconList != null && AppIconList.Count > 0)
                {
                    // Keys are the config strings built in DecodeAppIcons, so only a key exactly
                    // equal to one of these suffixes matches. The array order sets the preference:
                    // hdpi before mdpi, xhdpi and ldpi.
                    String[] wordList = new String[] { "-hdpi", "-mdpi", "-xhdpi", "-ldpi" };
                    foreach (String word in wordList)
                    {
                        if (AppIconList.ContainsKey(word))
                            return AppIconList[word];
                    }
                    // When no preferred density is present, the first icon in enumeration order is
                    // returned.
                    foreach (Byte[] res in AppIconList.Values)
                    {
                        return res;
                    }
                }
                return null;
            }
            private set
            {
                this.defaultAppIcon = value;
            }
        }
        #endregion

        /// <summary>
        /// 最低支持sdk版本
        /// </summary>
        public String MinSdkVersion { get; private set; }

        #region ApkDecoder(String apkFile)
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="apkFile">APK文件路径</param>
        public ApkDecoder(String apkFile)
        {
            this.ApkFile = apkFile;
            // FileShare.Read lets other readers open the file while this decoder holds it.
            this.apkStream = new FileStream(apkFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.ownsStream = true;
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="apkStream">包含APK文件的流</param>
        public ApkDecoder(Stream apkStream)
        {
            // ApkFile stays null and ownsStream stays false, so the caller remains responsible for
            // closing this stream.
            this.apkStream = apkStream;
        }
        /// <summary>
        /// On the finalizer path, Dispose(false) still closes an owned stream.
        /// </summary>
        ~ApkDecoder()
        {
            Dispose(false);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization keeps the finalizer from running Dispose a second time.
            GC.SuppressFinalize(this);
        }
        protected void Dispose(Boolean disposing)
        {
            if (this.apkStream == null)
                return;
            if (this.ownsStream)
                apkStream.Close();
        }
        #endregion

        /// <summary>
        /// Zero until Decode runs, which sets it to the stream length.
        /// </summary>
        public Int64 PackageSize
        {
            get { return this.packageSize; }
        }

        #region DecodePackage()
        /// <summary>
        /// 高速解析包名及版本
        /// </summary>
        public Boolean DecodePackage()
        {
            // Needs only AndroidManifest.xml, not resources.arsc, so any value given as a resource
            // reference comes back unresolved. Returns true once a manifest start tag is reached,
            // even if none of the three attributes is present.
            Boolean result = false;
            ZipRODirectory directory = new ZipRODirectory(this.apkStream);
            // ContainsFile catches read errors, so an unreadable archive gives false here rather
            // than an exception.
            if (!directory.ContainsFile(AndroidManifestXml))
                return false;
            using (Stream xmlStream = directory.GetFileInput(AndroidManifestXml))
            {
                XmlStreamReader reader = new XmlStreamReader(xmlStream);
                while (true)
                {
                    Int32 eventType = reader.Next();
                    if (eventType == XmlStreamReader.END_DOCUMENT)
                    {
                        break;
                    }
                    else if (eventType == XmlStreamReader.START_TAG)
                    {
                        Int32 ns = reader.GetNamespace();
                        String name = reader.GetName();
                        if (TagManifest.Equals(name))
                        {
                            result = true;
                            Int32 attrCount = reader.GetAttributeCount();
                            for (Int32 i = 0; i != attrCount; i++)
                            {
                                String attrName = reader.GetAttributeName(i);
                                String attrNamespace = reader.GetAttributeNamespace(i);
                                // Attributes are matched in the form "prefix:name", or the name
                                // alone when it has no prefix, so the version attributes match only
                                // when their namespace is bound to the prefix "android".
                                String prefix = reader.GetNamespacePrefix(attrNamespace);
                                String nameWithPrefix = prefix.Length == 0 ? attrName : String.Format("{0}:{1}", prefix, attrName);
                                if (AttributeVersionCode.Equals(nameWithPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    String value = reader.GetAttributeValue(i);
                                    Int32 versionCode;
                                    // A missing or non-numeric version code leaves VersionCode at
                                    // 0, because TryParse writes 0 on failure.
                                    Int32.TryParse(value, out versionCode);
                                    VersionCode = versionCode;
                                }
                                else if (AttributeVersionName.Equals(nameWithPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    String value = reader.GetAttributeValue(i);
                                    VersionName = value;
                                }
                                else if (TagPackage.Equals(nameWithPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    String value = reader.GetAttributeValue(i);
                                    PackageName = value;
                                }
                            }
                            // Only the first manifest tag is read; scanning stops without visiting
                            // the rest of the document.
                            break;
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        /// <summary>
        /// 解析APK
        /// </summary>
        /// <returns>成功返回true，失败返回false</returns>
        public Boolean Decode()
        {
            // Exceptions from any step are traced and swallowed, so callers see only the return
            // value, which is whatever result held when the failure occurred.
            Boolean result = false;
            try
            {
                ZipRODirectory directory = new ZipRODirectory(this.apkStream);
                // Length requires a seekable stream, and ZipRODirectory also sets Position on this
                // same stream.
                this.packageSize = this.apkStream.Length;
                ResTable resTable = null;
                Boolean hasResTable = false;
                // A failure to read or parse resources.arsc is logged, and decoding continues with
                // resTable left null.
                try
                {
                    using (Stream arscStream = directory.GetFileInput(ResourcesArsc))
                    {
                        // A using statement tolerates a null resource, so a missing resources.arsc
                        // entry just leaves hasResTable false.
                        if (hasResTable = (arscStream != null))
                        {
                            AndrolibResources res = new AndrolibResources();
                            resTable = res.GetResTable(arscStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }

                using (Stream xmlStream = directory.GetFileInput(AndroidManifestXml))
                {
                    if (xmlStream != null)
                    {
                        XmlStreamReader xmlReader = new XmlStreamReader(xmlStream);
                        // The decoder must be attached before ToXml renders the manifest, so that
                        // rendered attribute values can draw on the resource table.
                        if (resTable != null)
                        {
                            //set reference resource decoder
                            ResAttrDecoder resDecoder = new ResAttrDecoder();
                            List<ResPackage> resPkgList = resTable.listMainPackages();
                            if (resPkgList != null && resPkgList.Count > 0)
                            {
                                // This same first main package is later searched by
                                // DecodeVersionName, DecodeAppNames and DecodeAppIcons.
                                resDecoder.setCurrentPackage(resPkgList[0]);
                            }
                            xmlReader.setAttributeDecoder(resDecoder);
                        }
                        // Rendering the manifest as XML text lets GetApkInfoFromXml query it by
                        // element and attribute name.
                        String xmlText = xmlReader.ToXml();
                        String iconReference;
                        String labelReference;
                        // Sets VersionCode, VersionName, PackageName and MinSdkVersion as a side
                        // effect. The icon and label come back as raw attribute text for the
                        // reference lookups below.
                        result = this.GetApkInfoFromXml(xmlText, out iconReference, out labelReference);
                        if (result && hasResTable)
                        {
                            // Runs after GetApkInfoFromXml has filled VersionName, so a name given
                            // as "@string/x" is replaced by its resolved text.
                            this.DecodeVersionName(resTable, VersionName);
                            this.DecodeAppNames(resTable, labelReference);
                            this.DecodeAppIcons(resTable, iconReference, directory);
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("APK解析错误：{0}\r\n", this.ApkFile) + ex.Message);
                System.Diagnostics.Trace.Write(ex.StackTrace);
            }
            return result;
        }

        #region GetApkInfoFromXml(String xml,out String iconReference,out String labelReference)
        /// <summary>
        /// 从AndroidManifeast.xml中获取Apk基本信息
        /// </summary>
        private Boolean GetApkInfoFromXml(String xml, out String iconReference, out String labelReference)
        {
            // Returns true only when the document root is manifest and it has an application
            // child. The version, package and SDK properties are still set when the application
            // element is missing.
            try
            {
                XmlDocument manifestXml = new XmlDocument();
                manifestXml.LoadXml(xml);
                iconReference = String.Empty;
                labelReference = String.Empty;
                // SelectSingleNode on the document with a bare name matches only a manifest
                // element at the root.
                XmlNode manifestNode = manifestXml.SelectSingleNode(TagManifest);
                if (manifestNode != null)
                {
                    Int32 versionCode;
                    Int32.TryParse(this.GetAttributeValue(manifestNode, AttributeVersionCode), out versionCode);
                    this.VersionCode = versionCode;
                    this.VersionName = this.GetAttributeValue(manifestNode, AttributeVersionName);
                    this.PackageName = this.GetAttributeValue(manifestNode, TagPackage);
                    XmlNode usesSdkNode = manifestNode.SelectSingleNode("uses-sdk");
                    if (usesSdkNode != null)
                    {
                        // Attribute lookups use the qualified name, so they depend on the rendered
                        // XML using the "android" prefix.
                        MinSdkVersion = GetAttributeValue(usesSdkNode, "android:minSdkVersion");
                    }
                    XmlNode applicationNode = manifestNode.SelectSingleNode("application");

                    if (applicationNode != null)
                    {
                        iconReference = this.GetAttributeValue(applicationNode, "android:icon");
                        labelReference = this.GetAttributeValue(applicationNode, "android:label");
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                // The out parameters must be assigned on this path too, since LoadXml may throw
                // before the assignments above run.
                iconReference = String.Empty;
                labelReference = String.Empty;
                System.Diagnostics.Trace.WriteLine("Manifest :" + ex.Message);
            }
            return false;
        }
        #endregion

        #region Private Methods
        #region DecodeAppIcons
        private void DecodeAppIcons(ResTable resTable, String iconReference, ZipRODirectory directory)
        {
            // An empty or literal icon value yields a null AppIconList rather than an empty one.
            if (iconReference.Length == 0 || iconReference[0] != ApkDecoder.EntityBlock)
            {
                this.AppIconList = null;
                return;
            }
            String resType;
            String resName;
            // For example, "@mipmap/ic_launcher" becomes type "mipmap" and name "ic_launcher" once
            // the '@' is stripped.
            this.ParseReference(iconReference.Substring(1), out resType, out resName);
            // Only the first main package is searched, matching the package given to the attribute
            // decoder in Decode.
            ResPackage resPackage = resTable.listMainPackages()[0];
            ResType resourceType = resPackage.getType(resType);
            ResResSpec resourceSpec = resourceType.getResSpec(resName);
            Dictionary<ResConfigFlags, ResResource>.ValueCollection resourceValues = resourceSpec.listResources();
            // Holds one entry per resource configuration; Dictionary.Add throws if two
            // configurations render to the same string.
            this.AppIconList = new Dictionary<String, Byte[]>(resourceValues.Count);
            foreach (ResResource value in resourceValues)
            {
                ResConfig resConfig = value.getConfig();
                ResFileValue resFileValue = value.Value as ResFileValue;
                // The resource value carries the path of the image inside the archive, which is
                // then read as a separate zip entry.
                using (MemoryStream res = directory.GetFileInput(resFileValue.getPath()))
                {
                    if (res != null)
                    {
                        // A copy sized to the entry, which stays in use after the MemoryStream is disposed.
                        Byte[] buffer = res.ToArray();
                        // The default-configuration icon is also kept separately so that the
                        // DefaultAppIcon getter prefers it.
                        if (resConfig.isDefault())
                            this.DefaultAppIcon = buffer;
                        this.AppIconList.Add(resConfig.ToString(), buffer);
                    }
                }
            }
        }
        #endregion

        #region DecodeVersionName
        private void DecodeVersionName(ResTable resTable, String versionReference)
        {
            // A literal version name is left exactly as GetApkInfoFromXml stored it.
            if (versionReference.Length > 0)
            {
                if (versionReference[0] == ApkDecoder.EntityBlock)
                {
                    String resType;
                    String resName;
                    this.ParseReference(versionReference.Substring(1), out resType, out resName);
                    ResPackage resPackage = resTable.listMainPackages()[0];
                    ResType resourceType = resPackage.getType(resType);
                    ResResSpec resourceSpec = resourceType.getResSpec(resName);
                    Dictionary<ResConfigFlags, ResResource>.ValueCollection resourceValues = resourceSpec.listResources();
                    // Only the first configuration's value is used; values for other locales are
                    // ignored.
                    foreach (ResResource value in resourceValues)
                    {
                        ResStringValue stringValue = value.Value as ResStringValue;
                        VersionName = stringValue.ToString();
                        break;
                    }

                }
            }
        }
        #endregion

        private void DecodeAppNames(ResTable resTable, String labelReference)
        {
            // For an empty label, AppNameList becomes null and defaultAppName keeps its previous
            // value.
            if (labelReference.Length == 0)
            {
                this.AppNameList = null;
                return;
            }
            if (labelReference[0] != ApkDecoder.EntityBlock)
            {
                // A literal label is stored under a Locale with empty language and country, and it
                // also becomes the default name.
                this.defaultAppName = labelReference;
                this.AppNameList = new Dictionary<Locale, String>(1);
                this.AppNameList.Add(new Locale(null), labelReference);
                return;
            }
            String resType;
            String resName;
            this.ParseReference(labelReference.Substring(1), out resType, out resName);
            ResPackage resPackage = resTable.listMainPackages()[0];
            ResType resourceType = resPackage.getType(resType);
            ResResSpec resourceSpec = resourceType.getResSpec(resName);
            Dictionary<ResConfigFlags, ResResource>.ValueCollection resourceValues = resourceSpec.listResources();
            // Locale does not override Equals, so every new Locale is a distinct key and entries
            // never collide.
            this.AppNameList = new Dictionary<Locale, String>(resourceValues.Count);
            foreach (ResResource resResource in resourceValues)
            {
                ResConfig resConfig = resResource.getConfig();
                ResStringValue stringValue = resResource.Value as ResStringValue;
                // Configurations whose value is not a string resource are skipped.
                if (stringValue != null)
                {
                    String stringText = stringValue.ToString();
                    // The default configuration's text becomes the fallback that GetAppName
                    // returns.
                    if (resConfig.isDefault())
                        this.defaultAppName = stringText;
                    this.AppNameList.Add(new Locale(resConfig.getFlags()), stringText);
                }
            }
        }

        #region GetAttributeValue
        /// <summary>
        /// The indexer takes the qualified attribute name, such as "android:label". An absent
        /// attribute gives an empty string, which is why callers test Length rather than null.
        /// </summary>
        private String GetAttributeValue(XmlNode manifestNode, string attrName)
        {
            XmlAttribute attribute = manifestNode.Attributes[attrName];
            if (attribute != null)
            {
                return attribute.Value;
            }
            return String.Empty;
        }

        #endregion

        #region ParseReference
        private void ParseReference(String reference, out String resType, out String resName)
        {
            // For "string/app_name" the slash is at index 6, giving type "string" and name
            // "app_name". A missing slash, or one at index 0, throws NotSupportedException, which
            // Decode's handler catches.
            Int32 position = reference.IndexOf('/');
            if (position > 0)
            {
                resType = reference.Substring(0, position);
                resName = reference.Substring(position + 1);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// 本地化信息
        /// </summary>
        public class Locale
        {
            /// <summary>
            /// Null flags, used for a literal label, give an empty Language and Country. Otherwise
            /// both are copied from the character arrays in the flags.
            /// </summary>
            internal Locale(ResConfigFlags flags)
            {
                if (flags == null)
                {
                    String value = String.Empty;
                    Country = value;
                    Language = value;
                }
                else
                {
                    Language = new String(flags.language);
                    Country = new String(flags.country);
                }
            }

            public String Language { get; private set; }
            public String Country { get; private set; }
        }


    }
}
