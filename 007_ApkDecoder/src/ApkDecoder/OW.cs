using System;
using System.Collections.Generic;
namespace ApkDecoder
{
    /// <summary>
    /// One resource entry. Values are keyed by KW instance, one per configuration.
    /// </summary>
    public class OW
    {
        private Dictionary<KW, NW> values = new Dictionary<KW, NW>();
        private LW id;
        private string name;
        private MW package;
        private QW type;
        public OW(LW I, string Z, MW AB, QW BB)
        {
            id = I;
            name = Z;
            package = AB;
            type = BB;
        }
        public Dictionary<KW, NW>.ValueCollection I()
        {
            return values.Values;
        }
        public bool ds()
        {
            return values.ContainsKey(new KW());
        }
        /// <summary>
        /// Leaves out the package prefix when the given package is this entry's own.
        /// </summary>
        public string I(MW I, bool Z)
        {
            return this.I(du().Equals(I), Z);
        }
        /// <summary>
        /// The first flag drops the package and the second drops the type. Example: com.example,
        /// drawable, icon with (false,false) gives "com.example:drawable/icon", and (true,true)
        /// gives "icon".
        /// </summary>
        public string I(bool I, bool Z)
        {
            return string.Concat(
                (!I ? (du().a_ + ":") : string.Empty),
                (!Z ? (dv().c_ + "/") : string.Empty),
                name);
        }
        public LW dt()
        {
            return id;
        }
        public string Z
        {
            get
            {
                return name;
            }
        }
        public MW du()
        {
            return package;
        }
        public QW dv()
        {
            return type;
        }
        public void I(NW I)
        {
            this.I(I, false);
        }
        /// <summary>
        /// With the second argument true, a duplicate config keeps the first value silently;
        /// otherwise it throws FW. Since keys compare by reference, only the same KW instance
        /// counts as a duplicate.
        /// </summary>
        public void I(NW I, bool Z)
        {
            KW config = I.I().I();
            try
            {
                values.Add(config, I);
            }
            catch (Exception)
            {
                if (!Z)
                {
                    throw new FW(string.Format("{0}: duplicate config for {1}", this, config));
                }
            }
        }
        /// <summary>
        /// Formatted as "id:type/name", with the full numeric id.
        /// </summary>
        public override string ToString()
        {
            return string.Concat(new string[] {
                id.ToString(),
                ":",
                type.ToString(),
                "/",
                name
            });
        }
    }
}
