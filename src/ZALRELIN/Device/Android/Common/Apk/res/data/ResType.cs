using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// One resource type of a package ("string", "drawable" ...) with its entries by name.
    /// </summary>
    public class ResType
    {
        private Dictionary<String, ResResSpec> specs = new Dictionary<String, ResResSpec>();

        public ResType(String name)
        {
            Name = name;
        }

        public String Name { get; private set; }

        public ResResSpec getResSpec(String name)
        {
            ResResSpec spec;
            if (!specs.TryGetValue(name, out spec))
                throw new UndefinedResObject(String.Format("resource spec: {0}/{1}", Name, name));
            return spec;
        }

        /// <summary>
        /// The first entry of a name is kept.
        /// </summary>
        public void addResSpec(ResResSpec spec)
        {
            if (!specs.ContainsKey(spec.Name))
                specs.Add(spec.Name, spec);
        }

        public override String ToString()
        {
            return Name;
        }
    }
}
