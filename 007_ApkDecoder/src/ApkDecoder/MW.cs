using System;
using System.Collections.Generic;
namespace ApkDecoder
{
    /// <summary>
    /// One package in the table: entries by id, configs by KW and types by name.
    /// </summary>
    public class MW
    {
        private Dictionary<LW, OW> entries = new Dictionary<LW, OW>();
        private Dictionary<KW, JW> configs = new Dictionary<KW, JW>();
        private Dictionary<string, QW> types = new Dictionary<string, QW>();
        private PW table;
        private int id;
        private string name;
        private XW specs;
        public MW(PW I, int Z, string AB)
        {
            table = I;
            id = Z;
            name = AB;
        }
        public bool I(LW I)
        {
            return entries.ContainsKey(I);
        }
        public OW dn(LW I)
        {
            OW entry;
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
        /// Returns one JW per key. KW has no value equality, so only the same KW instance finds an
        /// existing JW.
        /// </summary>
        public JW I(KW I)
        {
            JW config;
            if (configs.ContainsKey(I))
            {
                config = configs[I];
            }
            else
            {
                config = new JW(I);
                configs.Add(I, config);
            }
            return config;
        }
        public QW I(string I)
        {
            QW type = types[I];
            if (type == null)
            {
                throw new GW("No such type: " + I);
            }
            return type;
        }
        public PW I()
        {
            return table;
        }
        public int dp()
        {
            return id;
        }
        public string a_
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// An entry whose full id is already present makes Add throw, and that is reported as FW.
        /// </summary>
        public void I(OW I)
        {
            try
            {
                entries.Add(I.dt(), I);
            }
            catch (Exception)
            {
                throw new FW("duplicate entry: " + I);
            }
        }
        /// <summary>
        /// A second type with the same name is reported as FW.
        /// </summary>
        public void I(QW I)
        {
            try
            {
                types.Add(I.c_, I);
            }
            catch (Exception)
            {
                throw new FW("duplicate type: " + I);
            }
        }
        /// <summary>
        /// Created on first call and reused afterwards.
        /// </summary>
        public XW dq()
        {
            if (specs == null)
            {
                specs = new XW(this);
            }
            return specs;
        }
    }
}
