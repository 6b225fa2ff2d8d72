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
        private ResValueFactory specs;
        public ResPackage(ResTable I, int Z, string AB)
        {
            table = I;
            id = Z;
            name = AB;
        }
        public bool hasResSpec(ResID I)
        {
            return entries.ContainsKey(I);
        }
        public ResResSpec getResSpec(ResID I)
        {
            ResResSpec entry;
            if (entries.ContainsKey(I))
            {
                entry = entries[I];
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
        public ResConfig getOrCreateConfig(ResConfigFlags I)
        {
            ResConfig config;
            if (configs.ContainsKey(I))
            {
                config = configs[I];
            }
            else
            {
                config = new ResConfig(I);
                configs.Add(I, config);
            }
            return config;
        }
        public ResType getType(string I)
        {
            ResType type = types[I];
            if (type == null)
            {
                throw new UndefinedResObject("No such type: " + I);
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
        public void addResSpec(ResResSpec I)
        {
            try
            {
                entries.Add(I.getId(), I);
            }
            catch (Exception)
            {
                throw new AndrolibException("duplicate entry: " + I);
            }
        }
        /// <summary>
        /// A second type with the same name is reported as AndrolibException.
        /// </summary>
        public void addType(ResType I)
        {
            try
            {
                types.Add(I.Name, I);
            }
            catch (Exception)
            {
                throw new AndrolibException("duplicate type: " + I);
            }
        }
        /// <summary>
        /// Created on first call and reused afterwards.
        /// </summary>
        public ResValueFactory getValueFactory()
        {
            if (specs == null)
            {
                specs = new ResValueFactory(this);
            }
            return specs;
        }
    }
}
