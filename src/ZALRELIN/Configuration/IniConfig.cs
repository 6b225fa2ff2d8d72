using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ZALRELIN.Configuration
{
    /// <summary>
    /// Settings kept in an INI file: "[section]" lines, then "key=value" lines. Each write saves the file.
    /// </summary>
    public class IniConfig
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private readonly string fileName;
        private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
        private readonly object sync = new object();

        public IniConfig(string fileName)
        {
            this.fileName = fileName;
            if (File.Exists(fileName))
                Load();
        }

        public string FileName
        {
            get { return fileName; }
        }

        private void Load()
        {
            List<KeyValuePair<string, string>> current = null;
            foreach (string raw in File.ReadAllLines(fileName, Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;
                if (line[0] == '[' && line[line.Length - 1] == ']')
                {
                    current = GetSection(line.Substring(1, line.Length - 2).Trim(), true);
                    continue;
                }
                int equals = line.IndexOf('=');
                if (current != null && equals > 0)
                    Set(current, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
            }
        }

        private void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            StringBuilder sb = new StringBuilder();
            foreach (var section in sections)
            {
                sb.Append('[').Append(section.Key).Append(']').AppendLine();
                foreach (var pair in section.Value)
                    sb.Append(pair.Key).Append('=').Append(pair.Value).AppendLine();
                sb.AppendLine();
            }
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        private List<KeyValuePair<string, string>> GetSection(string name, bool create)
        {
            foreach (var section in sections)
                if (string.Equals(section.Key, name, StringComparison.OrdinalIgnoreCase))
                    return section.Value;
            if (!create)
                return null;
            var added = new List<KeyValuePair<string, string>>();
            sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, added));
            return added;
        }

        private static int IndexOf(List<KeyValuePair<string, string>> section, string key)
        {
            for (int i = 0; i < section.Count; i++)
                if (string.Equals(section[i].Key, key, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        private static void Set(List<KeyValuePair<string, string>> section, string key, string value)
        {
            int index = IndexOf(section, key);
            var pair = new KeyValuePair<string, string>(key, value);
            if (index < 0)
                section.Add(pair);
            else
                section[index] = pair;
        }

        public string ReadValue(string section, string key, string defaultValue)
        {
            lock (sync)
            {
                var values = GetSection(section, false);
                int index = values == null ? -1 : IndexOf(values, key);
                return index < 0 ? defaultValue : values[index].Value;
            }
        }

        public bool ReadBool(string section, string key, bool defaultValue)
        {
            string value = ReadValue(section, key, null);
            bool result;
            if (bool.TryParse(value, out result))
                return result;
            int number;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number != 0;
            return defaultValue;
        }

        public int ReadInt(string section, string key, int defaultValue)
        {
            int result;
            return int.TryParse(ReadValue(section, key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public float ReadFloat(string section, string key, float defaultValue)
        {
            float result;
            return float.TryParse(ReadValue(section, key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public DateTime ReadDateTime(string section, string key, DateTime defaultValue)
        {
            DateTime result;
            return DateTime.TryParse(ReadValue(section, key, null), CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : defaultValue;
        }

        public void WriteValue(string section, string key, string value)
        {
            lock (sync)
            {
                Set(GetSection(section, true), key, value ?? string.Empty);
                Save();
            }
        }

        public void WriteBool(string section, string key, bool value)
        {
            WriteValue(section, key, value.ToString());
        }

        public void WriteInt(string section, string key, int value)
        {
            WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteFloat(string section, string key, float value)
        {
            WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
        }

        public void WriteDateTime(string section, string key, DateTime value)
        {
            WriteValue(section, key, value.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
        }

        public void DeleteKey(string section, string key)
        {
            lock (sync)
            {
                var values = GetSection(section, false);
                int index = values == null ? -1 : IndexOf(values, key);
                if (index >= 0)
                {
                    values.RemoveAt(index);
                    Save();
                }
            }
        }

        public void DeleteSection(string section)
        {
            lock (sync)
            {
                int removed = sections.RemoveAll(s => string.Equals(s.Key, section, StringComparison.OrdinalIgnoreCase));
                if (removed > 0)
                    Save();
            }
        }
    }

    public enum VideoQuality
    {
        Normal,
        HighQuality,
        LowQuality,
    }

    public enum VideoResolution
    {
        Auto,
        Keep,
        HVGA,
        WVGA,
    }

    public enum MaxSimultaneousConverts
    {
        One,
        Fastest,
    }
}
