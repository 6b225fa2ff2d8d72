/*
 * Extracts package metadata from an archive stream: the package name, the version code and name,
 * the minimum SDK version, and the application's labels and icons. Only the path constructor opens
 * the stream, and only in that case does disposal close it. I() is a quick pass over the root
 * manifest attributes. Z() records the stream length, reads resources.arsc when present, loads the
 * manifest text as XML, and then resolves '@type/name' references for the version name, label and
 * icon against the first element of resources.Z(). Results go into the properties and into
 * defaultAppName and appIcon, which the name lookup and the AppIcon getter read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
namespace ApkDecoder
{
    public class DW : IDisposable
    {
        /// <summary>
        /// Version-name, label and icon values that begin with this character are looked up in the
        /// resource table as "type/name". Other values are used as literal text.
        /// </summary>
        private const char ReferencePrefix = '@';
        private const string ManifestFile = "AndroidManifest.xml";
        private const string ResourcesFile = "resources.arsc";
        private const string ManifestElement = "manifest";
        private const string PackageAttribute = "package";
        private const string VersionCodeAttribute = "android:versionCode";
        private const string VersionNameAttribute = "android:versionName";
        /// <summary>
        /// These are compared with the value from parser.eg() in I(). The scan stops at 1 and
        /// inspects attributes only at 2.
        /// </summary>
        private const int EndDocument = 1;
        private const int StartTag = 2;
        /// <summary>
        /// Fallback returned by the name lookup when no locale matches. It is set from a literal
        /// label or from the entry whose config.dl() is true, and it is null until then.
        /// </summary>
        private string defaultAppName;
        private byte[] appIcon;
        private long fileSize;
        private Stream stream;
        /// <summary>
        /// True only when the path constructor opened the stream, so a stream supplied by the
        /// caller is never closed here.
        /// </summary>
        private bool ownsStream;
        public DW(string I)
        {
            ApkFile = I;
            stream = new FileStream(I, FileMode.Open, FileAccess.Read, FileShare.Read);
            ownsStream = true;
        }
        /// <summary>
        /// The caller keeps ownership, and ApkFile stays null. The stream must support seeking and
        /// Length, because every archive scan resets Position to 0 and Z() reads Length.
        /// </summary>
        public DW(Stream I)
        {
            stream = I;
        }
        ~DW()
        {
            I(false);
        }
        public void Dispose()
        {
            I(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Closes the stream only when this object opened it. The argument is not consulted, so
        /// Dispose and the finalizer act alike.
        /// </summary>
        protected void I(bool I)
        {
            if (stream != null && ownsStream)
            {
                stream.Close();
            }
        }
        public long FileSize
        {
            get
            {
                return fileSize;
            }
        }
        public string ApkFile { get; private set; }
        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public int VersionCode { get; private set; }
        public Dictionary<DW.CW, string> AppNameList { get; private set; }
        public Dictionary<string, byte[]> AppIconList { get; private set; }
        public string I(string I, string Z)
        {
            if (!string.IsNullOrEmpty(I))
            {
                if (AppNameList != null)
                {
                    if (AppNameList.Count > 0)
                    {
                        foreach (DW.CW key in AppNameList.Keys)
                        {
                            if (key.Language.Equals(I, StringComparison.CurrentCultureIgnoreCase))
                            {
                                if (string.IsNullOrEmpty(Z) || key.Country.Equals(Z, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    return AppNameList[key];
                                }
                            }
                        }
                    }
                }
            }
            return defaultAppName;
        }
        /// <summary>
        /// Picks the explicit appIcon first. Otherwise it takes the first of "-mdpi", "-ldpi",
        /// "-hdpi", "-xhdpi" present as an exact key, then whichever value enumerates first, and
        /// otherwise null.
        /// </summary>
        public byte[] AppIcon
        {
            get
            {
                if (appIcon != null)
                {
                    return appIcon;
                }
                if (AppIconList != null)
                {
                    if (AppIconList.Count > 0)
                    {
                        string[] preferred = new string[] { "-mdpi", "-ldpi", "-hdpi", "-xhdpi" };
                        foreach (string key in preferred)
                        {
                            if (AppIconList.ContainsKey(key))
                            {
                                return AppIconList[key];
                            }
                        }
                        foreach (byte[] icon in AppIconList.Values)
                        {
                            return icon;
                        }
                    }
                }
                return null;
            }
            private set
            {
                appIcon = value;
            }
        }
        /// <summary>
        /// Set only by Z(). It is null when there is no uses-sdk element, and empty when that
        /// element lacks android:minSdkVersion.
        /// </summary>
        public string MinSdkVersion { get; private set; }
        /// <summary>
        /// Reads only the root attributes and never the resource table. Returns false when the
        /// manifest entry is absent, and true once a start tag named "manifest" is met where
        /// parser.I() gives 1; the scan stops there. VersionName keeps the raw text here, which may
        /// be an unresolved '@' reference.
        /// </summary>
        public bool I()
        {
            EW archive = new EW(stream);
            bool exists = archive.I(ManifestFile);
            if (!exists)
            {
                return false;
            }
            bool found = false;
            using (Stream manifestStream = archive.dk(ManifestFile))
            {
                EX parser = new EX(manifestStream);
                while (true)
                {
                    int eventType = parser.eg();
                    if (eventType == EndDocument)
                    {
                        break;
                    }
                    if (eventType == StartTag)
                    {
                        int depth = parser.I();
                        if (depth == 1)
                        {
                            string elementName = parser.AB();
                            if (ManifestElement.Equals(elementName, StringComparison.OrdinalIgnoreCase))
                            {
                                found = true;
                                int count = parser.eh();
                                for (int index = 0; index != count; index++)
                                {
                                    string attributeNamespace = parser.ek(index);
                                    string attributeName = parser.CB(index);
                                    // The concatenation must equal a constant such as
                                    // "android:versionCode" ignoring case, so
                                    // parser.Z(attributeNamespace) has to supply the "android:"
                                    // part. "package" matches only when that part is empty.
                                    string fullName = string.Format("{0}{1}", parser.Z(attributeNamespace), attributeName);
                                    if (VersionCodeAttribute.Equals(fullName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string value = parser.DB(index);
                                        int code;
                                        // A failed parse leaves code at 0, so a value such as
                                        // "12a" sets VersionCode to 0 without throwing.
                                        int.TryParse(value, out code);
                                        VersionCode = code;
                                    }
                                    else if (VersionNameAttribute.Equals(fullName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string value = parser.DB(index);
                                        VersionName = value;
                                    }
                                    else if (PackageAttribute.Equals(fullName, StringComparison.OrdinalIgnoreCase))
                                    {
                                        string value = parser.DB(index);
                                        PackageName = value;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            return found;
        }
        /// <summary>
        /// Returns true only when the manifest exists and has an application element. Any exception
        /// goes to Trace and is swallowed. An exception from the resolve steps comes after result
        /// is already true, so those properties are left partly filled.
        /// </summary>
        public bool Z()
        {
            bool result = false;
            try
            {
                EW archive = new EW(stream);
                fileSize = stream.Length;
                PW resources = null;
                bool hasResources = false;
                // A failure reading resources.arsc is handed to OUK.I. Decoding then continues
                // with resources null, so no resolver is attached to the parser.
                try
                {
                    using (Stream resourceStream = archive.dk(ResourcesFile))
                    {
                        hasResources = resourceStream != null;
                        if (hasResources)
                        {
                            IW reader = new IW();
                            resources = reader.I(resourceStream);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OUK.I(ex);
                }
                using (Stream manifestStream = archive.dk(ManifestFile))
                {
                    if (manifestStream != null)
                    {
                        EX parser = new EX(manifestStream);
                        // Only the first element of resources.Z() is given to the resolver.
                        if (resources != null)
                        {
                            FX resolver = new FX();
                            List<MW> packages = resources.Z();
                            if (packages != null && packages.Count > 0)
                            {
                                resolver.Z(packages[0]);
                            }
                            parser.Z(resolver);
                        }
                        string xml = parser.ef();
                        string iconReference, labelReference;
                        // Stores the version, package and SDK values and returns the raw
                        // android:icon and android:label texts used by the steps below.
                        result = ParseManifest(xml, out iconReference, out labelReference);
                        if (result)
                        {
                            if (hasResources)
                            {
                                // Must follow ParseManifest, because it reads the VersionName that
                                // call stored.
                                ResolveVersionName(resources, VersionName);
                                ResolveAppName(resources, labelReference);
                                ResolveAppIcon(resources, iconReference, archive);
                            }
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
                Trace.WriteLine(string.Format("Failed to decode package file {0}: ", ApkFile) + ex.Message);
                Trace.Write(ex.StackTrace);
            }
            return result;
        }
        /// <summary>
        /// Setting XmlResolver to null stops any external DTD or entity from being fetched. Returns
        /// true only when a root "manifest" element has an "application" child, though version and
        /// package are stored even without that child. On an exception, both out values are empty
        /// and the result is false.
        /// </summary>
        private bool ParseManifest(string xml, out string iconReference, out string labelReference)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(xml);
                iconReference = string.Empty;
                labelReference = string.Empty;
                XmlNode manifest = document.SelectSingleNode(ManifestElement);
                if (manifest != null)
                {
                    int code;
                    // A missing attribute reads as "", which TryParse turns into 0.
                    int.TryParse(GetAttribute(manifest, VersionCodeAttribute), out code);
                    VersionCode = code;
                    VersionName = GetAttribute(manifest, VersionNameAttribute);
                    PackageName = GetAttribute(manifest, PackageAttribute);
                    XmlNode usesSdk = manifest.SelectSingleNode("uses-sdk");
                    if (usesSdk != null)
                    {
                        MinSdkVersion = GetAttribute(usesSdk, "android:minSdkVersion");
                    }
                    XmlNode application = manifest.SelectSingleNode("application");
                    if (application != null)
                    {
                        iconReference = GetAttribute(application, "android:icon");
                        labelReference = GetAttribute(application, "android:label");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                iconReference = string.Empty;
                labelReference = string.Empty;
                Trace.WriteLine("Failed to parse manifest: " + ex.Message);
            }
            return false;
        }
        private void ResolveVersionName(PW resources, string value)
        {
            if (value.Length > 0)
            {
                if (value[0] == ReferencePrefix)
                {
                    string typeName, entryName;
                    SplitReference(value.Substring(1), out typeName, out entryName);
                    MW package = resources.Z()[0];
                    QW type = package.I(typeName);
                    OW entry = type.I(entryName);
                    Dictionary<KW, NW>.ValueCollection items = entry.I();
                    foreach (NW item in items)
                    {
                        VW text = item.b_ as VW;
                        VersionName = text.ToString();
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// An empty label sets AppNameList to null. A literal label becomes defaultAppName and the
        /// only entry, keyed by a CW with empty language and country. A reference gives one entry
        /// per value whose item.b_ is a VW.
        /// </summary>
        private void ResolveAppName(PW resources, string value)
        {
            if (value.Length == 0)
            {
                AppNameList = null;
                return;
            }
            if (value[0] != ReferencePrefix)
            {
                defaultAppName = value;
                AppNameList = new Dictionary<DW.CW, string>(1);
                AppNameList.Add(new DW.CW(null), value);
                return;
            }
            string typeName, entryName;
            SplitReference(value.Substring(1), out typeName, out entryName);
            MW package = resources.Z()[0];
            QW type = package.I(typeName);
            OW entry = type.I(entryName);
            Dictionary<KW, NW>.ValueCollection items = entry.I();
            AppNameList = new Dictionary<DW.CW, string>(items.Count);
            foreach (NW item in items)
            {
                JW config = item.I();
                VW text = item.b_ as VW;
                if (text != null)
                {
                    string name = text.ToString();
                    if (config.dl())
                    {
                        defaultAppName = name;
                    }
                    // Each CW is a new instance compared by reference, so Add never meets an
                    // existing key, even when two configs share a locale.
                    AppNameList.Add(new DW.CW(config.I()), name);
                }
            }
        }
        /// <summary>
        /// A literal or empty value sets AppIconList to null. For a reference, each item.b_ is cast
        /// to RW, the archive entry named by file.AB() is read, and its bytes are stored under
        /// config.ToString(). Entries missing from the archive are skipped.
        /// </summary>
        private void ResolveAppIcon(PW resources, string value, EW archive)
        {
            if (value.Length == 0 || value[0] != ReferencePrefix)
            {
                AppIconList = null;
                return;
            }
            string typeName, entryName;
            SplitReference(value.Substring(1), out typeName, out entryName);
            MW package = resources.Z()[0];
            QW type = package.I(typeName);
            OW entry = type.I(entryName);
            Dictionary<KW, NW>.ValueCollection items = entry.I();
            AppIconList = new Dictionary<string, byte[]>(items.Count);
            foreach (NW item in items)
            {
                JW config = item.I();
                RW file = (RW)item.b_;
                // Each dk call rewinds the shared stream and rescans the archive from the start.
                using (MemoryStream data = archive.dk(file.AB()))
                {
                    if (data != null)
                    {
                        byte[] bytes = data.ToArray();
                        if (config.dl())
                        {
                            AppIcon = bytes;
                        }
                        AppIconList.Add(config.ToString(), bytes);
                    }
                }
            }
        }
        /// <summary>
        /// Matches the qualified name as written, such as "android:icon". Returns "", never null,
        /// when the attribute is absent.
        /// </summary>
        private string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null)
            {
                return attribute.Value;
            }
            return string.Empty;
        }
        /// <summary>
        /// Splits at the first '/': "drawable/icon" gives "drawable" and "icon", and "a/b/c" gives
        /// "a" and "b/c". No '/', or a '/' at the start, throws NotSupportedException.
        /// </summary>
        private void SplitReference(string reference, out string typeName, out string entryName)
        {
            int separator = reference.IndexOf('/');
            if (separator > 0)
            {
                typeName = reference.Substring(0, separator);
                entryName = reference.Substring(separator + 1);
            }
            else
            {
                throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Locale key for AppNameList, taken from a KW's r and s arrays, with both strings empty
        /// when the KW is null.
        /// </summary>
        public class CW
        {
            internal CW(KW I)
            {
                if (I == null)
                {
                    string empty = string.Empty;
                    Country = empty;
                    Language = empty;
                }
                else
                {
                    Language = new string(I.r);
                    Country = new string(I.s);
                }
            }
            public string Language { get; private set; }
            public string Country { get; private set; }
        }
    }
}
