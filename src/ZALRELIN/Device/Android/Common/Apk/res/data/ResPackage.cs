using System;
using System.Collections.Generic;
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// One package in the table: entries by id, configs by ResConfigFlags and types by name.
    /// </summary>
    public class ResPackage
    {
        private Dictionary<ResID, ResResSpec> entries = new Dictionary<ResID, ResResSpec>();
        private Dictionary<ResConfigFlags, ResConfig> configs = new Dictionary<ResConfigFlags, ResConfig>();
        private Dictionary<string, ResType> types = new Dictionary<string, ResType>();
        private ResTable table;
        private int id;
        private string name;
        private ResValueFactory valueFactory;
        public ResPackage(ResTable resTable, int packageId, string packageName)
        {
            table = resTable;
            id = packageId;
            name = packageName;
        }
        public bool hasResSpec(ResID resId)
        {
            return entries.ContainsKey(resId);
        }
        public ResResSpec getResSpec(ResID resId)
        {
            ResResSpec entry;
            if (entries.ContainsKey(resId))
            {
                entry = entries[resId];
            }
            else
            {
                entry = null;
            }
            return entry;
        }
        /// <summary>
        /// Returns one ResConfig per key. ResConfigFlags has no value equality, so only the same
        /// ResConfigFlags instance finds an existing ResConfig.
        /// </summary>
        public ResConfig getOrCreateConfig(ResConfigFlags flags)
        {
            ResConfig config;
            if (configs.ContainsKey(flags))
            {
                config = configs[flags];
            }
            else
            {
                config = new ResConfig(flags);
                configs.Add(flags, config);
            }
            return config;
        }
        public ResType getType(string typeName)
        {
            ResType type;
            if (!types.TryGetValue(typeName, out type))
            {
                throw new UndefinedResObject("No such type: " + typeName);
            }
            return type;
        }
        public ResTable getResTable()
        {
            return table;
        }
        public int getId()
        {
            return id;
        }
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// An entry whose full id is already present makes Add throw, and that is reported as AndrolibException.
        /// </summary>
        public void addResSpec(ResResSpec spec)
        {
            try
            {
                entries.Add(spec.getId(), spec);
            }
            catch (Exception)
            {
                throw new AndrolibException("duplicate entry: " + spec);
            }
        }
        /// <summary>
        /// A second type with the same name is reported as AndrolibException.
        /// </summary>
        public void addType(ResType type)
        {
            try
            {
                types.Add(type.Name, type);
            }
            catch (Exception)
            {
                throw new AndrolibException("duplicate type: " + type);
            }
        }
        /// <summary>
        /// Created on first call and reused afterwards.
        /// </summary>
        public ResValueFactory getValueFactory()
        {
            if (valueFactory == null)
            {
                valueFactory = new ResValueFactory(this);
            }
            return valueFactory;
        }
    }
}
