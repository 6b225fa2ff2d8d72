/*
 * Holds a plist dict as a string-keyed dictionary and moves it between XML, files, streams and
 * bytes. Reading goes through SetXmlNode, which pairs each key element with the element after it
 * and converts the value with NSPropertyList.NodeToObject. Writing goes through SaveToXml, which
 * sorts entries by key and emits key and value elements in turn. The static From methods load
 * through NSPropertyList and cast its ContentObject. Lookups walk slash-separated key paths
 * through nested dictionaries, and the typed overloads convert what they find or fall back to a
 * default.
 */
#region Using directives

using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace ZALRELIN.Serialization
{
    public class NSDictionary : Dictionary<string, object>
    {
        #region Constructors

        public NSDictionary() { }

        public NSDictionary(int capacity)
            : base(capacity)
        { }

        public NSDictionary(NSDictionary dictionary)
            : base(dictionary)
        { }

        /// <summary>
        /// A missing root, or a root not named plist, leaves the dictionary empty without error.
        /// </summary>
        public NSDictionary(XmlDocument doc)
        {
            XmlElement docNode = doc.DocumentElement;
            if (docNode != null)
            {
                if (docNode.Name == "plist")
                {
                    // The loop ends at the first element. A "dict" element is loaded and the loop
                    // breaks. Any other first element throws; comments and whitespace are skipped.
                    foreach (XmlNode node in docNode.ChildNodes)
                    {
                        XmlElement child = node as XmlElement;
                        if (child != null)
                        {
                            if (child.Name == "dict")
                            {
                                SetXmlNode(child);
                                break;
                            }
                            throw new InvalidDataException(node.Name);
                        }
                    }
                }
            }
        }

        public NSDictionary(XmlElement Node)
        {
            SetXmlNode(Node);
        }

        #endregion

        public override string ToString()
        {
            return new NSPropertyList(this).ToString();
        }

        /// <summary>
        /// The cast throws InvalidCastException when the plist's top-level content is not an
        /// NSDictionary, such as an array; every From method here behaves the same.
        /// </summary>
        public static NSDictionary FromFile(string fileName)
        {
            return (NSDictionary)NSPropertyList.FromFile(fileName).ContentObject;
        }

        public static NSDictionary FromStream(Stream stream)
        {
            return (NSDictionary)NSPropertyList.FromStream(stream).ContentObject;
        }

        public static NSDictionary FromFile(string fileName, NSPropertyListFormat format)
        {
            return (NSDictionary)NSPropertyList.FromFile(fileName, format).ContentObject;
        }

        public static NSDictionary FromStream(Stream stream, NSPropertyListFormat format)
        {
            return (NSDictionary)NSPropertyList.FromStream(stream, format).ContentObject;
        }

        public static NSDictionary FromData(byte[] data, int offset, int count, NSPropertyListFormat format)
        {
            return (NSDictionary)NSPropertyList.FromData(data, offset, count, format).ContentObject;
        }

        public static NSDictionary FromData(byte[] data, NSPropertyListFormat format)
        {
            return (NSDictionary)NSPropertyList.FromData(data, format).ContentObject;
        }

        public static NSDictionary FromXml(string xml)
        {
            return (NSDictionary)NSPropertyList.FromXml(xml).ContentObject;
        }

        public void Save(string fileName, NSPropertyListFormat format)
        {
            new NSPropertyList(this).Save(fileName, format);
        }

        public void Save(Stream stream, NSPropertyListFormat format)
        {
            new NSPropertyList(this).Save(stream, format);
        }

        public byte[] GetBytes(NSPropertyListFormat format)
        {
            return new NSPropertyList(this).GetBytes(format);
        }

        /// <summary>
        /// Only element children are counted, so indexes 0, 2, 4 must be key elements and 1, 3, 5
        /// their values. For
        /// &lt;key&gt;a&lt;/key&gt;&lt;string&gt;x&lt;/string&gt;&lt;integer/&gt;&lt;string&gt;y&lt;/string&gt;,
        /// a is added, the integer at index 2 clears key, and the string at index 3 throws
        /// ArgumentNullException.
        /// </summary>
        private void SetXmlNode(XmlElement docElement)
        {
            int index = 0;
            string key = string.Empty;
            foreach (XmlNode node in docElement.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    if (index % 2 == 0)
                    {
                        if (child.Name == "key")
                        {
                            // An empty key element gives an empty key, so the value after it
                            // throws just as it would after a non-key element.
                            key = child.InnerText;
                        }
                        else
                        {
                            key = string.Empty;
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(key))
                        {
                            object value = NSPropertyList.NodeToObject(child);
                            // A repeated key makes base.Add throw ArgumentException. A trailing
                            // key with no value element after it is dropped without error.
                            base.Add(key, value);
                        }
                        else
                        {
                            throw new ArgumentNullException("@Key");
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Orders entries by string.Compare on the key, which follows the current culture's rules,
        /// so saved key order can differ between cultures.
        /// </summary>
        internal class KeyComparer : Comparer<KeyValuePair<string, object>>
        {
            public override int Compare(KeyValuePair<string, object> x, KeyValuePair<string, object> y)
            {
                return string.Compare(x.Key, y.Key);
            }
        }
        /// <summary>
        /// Node must belong to a document, since its OwnerDocument creates the key elements.
        /// Sorting a copy leaves the dictionary untouched and makes the written order independent
        /// of insertion order.
        /// </summary>
        public void SaveToXml(XmlElement Node)
        {
            //按 key 排序
            KeyValuePair<string, object>[] items = CollectionHelper.ToArray<KeyValuePair<string, object>>((ICollection)this);
            Array.Sort(items, new KeyComparer());

            //在 plist 中，基础数据是交替出现的 key 和 object 值，即：
            // <dict>
            //  <key>Name</key>
            //  <string>Value</string>
            //  <key>Name</key>
            //  <string>Value</string>
            // </dict>
            foreach (KeyValuePair<string, object> item in items)
            {
                //Key
                XmlElement keyItem = Node.OwnerDocument.CreateElement("key");
                keyItem.InnerText = item.Key;
                Node.AppendChild(keyItem);

                //Value
                NSPropertyList.ObjectToNode(Node, item.Value);
            }
        }
        /// <summary>
        /// These overloads wrap the dictionary in a new NSPropertyList and delegate to it, as
        /// ToString, Save and GetBytes do.
        /// </summary>
        public void SaveToXml(XmlDocument doc)
        {
            new NSPropertyList(this).SaveToXml(doc);
        }
        public string SaveToXml(bool indent)
        {
            return new NSPropertyList(this).SaveToXml(indent);
        }
        public string SaveToXml()
        {
            return new NSPropertyList(this).SaveToXml();
        }
        public XmlDocument ToXml()
        {
            return new NSPropertyList(this).ToXml();
        }

        /// <summary>
        /// A string argument picks this overload, so a null value is stored as an empty string. A
        /// key already present still makes base.Add throw.
        /// </summary>
        public void Add(string key, string value)
        {
            base.Add(key, value != null ? value : string.Empty);
        }

        /// <summary>
        /// Returns null when the key is missing. A stored value that is not a string throws
        /// InvalidCastException rather than returning null.
        /// </summary>
        public string TryGetString(string key)
        {
            object obj;
            if (this.TryGetValue(key, out obj))
            {
                return (string)obj;
            }
            return null;
        }

        /// <summary>
        /// Same as the one-argument form, except a missing key yields defaultValue instead of null.
        /// </summary>
        public string TryGetString(string key, string defaultValue)
        {
            object obj;
            if (this.TryGetValue(key, out obj))
            {
                return (string)obj;
            }
            return defaultValue;
        }

        /// <summary>
        /// 根据 KeyPath（Key1/Key2/.../KeyN）查找对象
        /// </summary>
        /// <param name="keyPath">KeyPath</param>
        /// <param name="value">输出值</param>
        /// <returns>是否查找成功</returns>
        public bool TryFindValue(string keyPath, out object value)
        {
            if (keyPath == null)
            {
                throw new ArgumentNullException("keyPath");
            }
            // A path without a slash, such as name, is looked up directly as one key, while a/b
            // becomes keys a and b for the walk below. A leading, trailing or doubled slash yields
            // an empty key, which must itself exist.
            string[] keys = keyPath.Split('/');
            if (keys.Length <= 1)
            {
                return this.TryGetValue(keyPath, out value);
            }
            return TryFindValue(out value, keys);
        }

        /// <summary>
        /// Starts at this dictionary and descends one level per key. For keys a, b, c: if a holds a
        /// dictionary the walk goes on; if b holds a string the walk fails, while the same string
        /// under c, the last key, succeeds. A final value that is itself a dictionary is also
        /// returned. An empty key array returns false with value null.
        /// </summary>
        public bool TryFindValue(out object value, params string[] keys)
        {
            value = null;
            bool find = false;
            NSDictionary dictionary = this;
            for (int i = 0; i < keys.Length; i++)
            {
                string key = keys[i];
                find = dictionary.TryGetValue(key, out value);
                if (find)
                {
                    dictionary = value as NSDictionary;
                    if (dictionary == null)
                    {
                        // A non-dictionary counts as success only when the last key reached it.
                        // value keeps that object even when false is returned.
                        find = i >= keys.Length - 1;
                        break;
                    }
                }
                else
                {
                    return false;
                }
            }
            return find;
        }

        /// <summary>
        /// The typed overloads fall back to defValue only when the path is not found. A found value
        /// of another type makes the cast or Convert call throw. A found null comes back as null
        /// from the casts, and as Convert's default such as 0, false or an empty string from the
        /// conversions.
        /// </summary>
        public object TryGetValue(string keyPath, object defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return value;
            }
            return defValue;
        }

        public NSDictionary TryGetValue(string keyPath, NSDictionary defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return (NSDictionary)value;
            }
            return defValue;
        }

        public NSArray TryGetValue(string keyPath, NSArray defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return (NSArray)value;
            }
            return defValue;
        }

        public bool TryGetValue(string keyPath, bool defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                // Convert.ToBoolean also accepts numbers and the strings True and False, so a
                // stored integer 0 gives false and 1 gives true.
                return Convert.ToBoolean(value);
            }
            return defValue;
        }

        public int TryGetValue(string keyPath, int defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                // Convert.ToInt32 rounds a stored double to the nearest even integer at .5, so 2.5
                // gives 2. It throws OverflowException for a stored long above 2147483647.
                return Convert.ToInt32(value);
            }
            return defValue;
        }

        public string TryGetValue(string keyPath, string defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return Convert.ToString(value);
            }
            return defValue;
        }

        public long TryGetValue(string keyPath, long defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return Convert.ToInt64(value);
            }
            return defValue;
        }

        public double TryGetValue(string keyPath, double defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return Convert.ToDouble(value);
            }
            return defValue;
        }

        public DateTime TryGetValue(string keyPath, DateTime defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                // A stored string is parsed with the current culture, and a stored DateTime passes
                // through unchanged.
                return Convert.ToDateTime(value);
            }
            return defValue;
        }

        public byte[] TryGetValue(string keyPath, byte[] defValue)
        {
            object value;
            if (this.TryFindValue(keyPath, out value))
            {
                return (byte[])value;
            }
            return defValue;
        }

        /// <summary>
        /// 尝试设置 Key Value，如果不存在则会创建
        /// </summary>
        /// <param name="dic">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public static void TrySetValue(NSDictionary dic, string key, object value)
        {
            // Has the same effect as the indexer setter. It replaces an existing entry or adds a
            // new one, so a duplicate key does not throw.
            if (dic.ContainsKey(key))
            {
                dic[key] = value;
            }
            else
            {
                dic.Add(key, value);
            }
        }

        /// <summary>
        /// 尝试设置 Value（String），空值不会写入
        /// </summary>
        /// <param name="dic">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public static void TrySetNotNullString(NSDictionary dic, string key, string value)
        {
            // A null or empty value leaves any existing entry for the key unchanged rather than
            // clearing it.
            if (!string.IsNullOrEmpty(value))
            {
                TrySetValue(dic, key, value);
            }
        }

        /// <summary>
        /// 尝试设置 Value（String），空值会清空
        /// </summary>
        /// <param name="dic">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        public static void TrySetString(NSDictionary dic, string key, string value)
        {
            // Null is stored as an empty string, so after the call the key is present and reads
            // back as a string.
            if (!string.IsNullOrEmpty(value))
            {
                TrySetValue(dic, key, value);
            }
            else
            {
                TrySetValue(dic, key, string.Empty);
            }
        }

        /// <summary>
        /// 尝试返回 Value（String），如果值不存在或为空需要在加载时自动补齐为空
        /// </summary>
        /// <param name="dic">Dictionary</param>
        /// <param name="key">Key</param>
        public static string TryGetString(NSDictionary dic, string key)
        {
            // A null dictionary or a missing key gives an empty string. A stored null still comes
            // back as null, and a non-string value throws InvalidCastException.
            if (dic != null)
            {
                object value;
                if (dic.TryGetValue(key, out value))
                {
                    return (string)value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns -1 when the dictionary is null or the key is missing. Otherwise Convert.ToInt64
        /// converts the stored value, so a stored null gives 0 and a numeric string is parsed.
        /// </summary>
        public static long TryGetDateLong(NSDictionary dic, string key)
        {
            if (dic != null)
            {
                object obj;
                if (dic.TryGetValue(key, out obj))
                {
                    return Convert.ToInt64(obj);
                }
            }
            return -1;
        }
    }
}
