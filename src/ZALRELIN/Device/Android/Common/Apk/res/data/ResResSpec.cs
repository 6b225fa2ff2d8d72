/*
 * Represents one named resource within a package and type, collecting its values per
 * configuration. addResource files each ResResource under the ResConfigFlags returned by
 * getConfig().getFlags(). listResources exposes those values, and getFullName and ToString build
 * readable names.
 */
using System;
using System.Collections.Generic;
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// One resource entry. Values are keyed by ResConfigFlags instance, one per configuration.
    /// </summary>
    public class ResResSpec
    {
        private Dictionary<ResConfigFlags, ResResource> values = new Dictionary<ResConfigFlags, ResResource>();
        private ResID id;
        private string name;
        private ResPackage package;
        private ResType type;
        public ResResSpec(ResID resId, string specName, ResPackage resPackage, ResType resType)
        {
            id = resId;
            name = specName;
            package = resPackage;
            type = resType;
        }
        public Dictionary<ResConfigFlags, ResResource>.ValueCollection listResources()
        {
            return values.Values;
        }
        public bool hasDefaultResource()
        {
            return values.ContainsKey(new ResConfigFlags());
        }
        /// <summary>
        /// Drops the package prefix when getPackage().Equals(relativeTo) is true.
        /// </summary>
        public string getFullName(ResPackage relativeTo, bool excludeType)
        {
            return this.getFullName(getPackage().Equals(relativeTo), excludeType);
        }
        /// <summary>
        /// Example: package "android", type "string" and name "ok" give "android:string/ok"; with
        /// both flags true the result is just "ok".
        /// </summary>
        public string getFullName(bool excludePackage, bool excludeType)
        {
            return string.Concat(
                (!excludePackage ? (getPackage().Name + ":") : string.Empty),
                (!excludeType ? (getType().Name + "/") : string.Empty),
                name);
        }
        public ResID getId()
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
        public ResPackage getPackage()
        {
            return package;
        }
        public ResType getType()
        {
            return type;
        }
        /// <summary>
        /// Uses ignoreDuplicates false, so a repeated config throws AndrolibException.
        /// </summary>
        public void addResource(ResResource resource)
        {
            this.addResource(resource, false);
        }
        /// <summary>
        /// With the second argument true, a duplicate config keeps the first value silently;
        /// otherwise it throws AndrolibException. Since keys compare by reference, only the same ResConfigFlags instance
        /// counts as a duplicate.
        /// </summary>
        public void addResource(ResResource resource, bool ignoreDuplicates)
        {
            ResConfigFlags config = resource.getConfig().getFlags();
            try
            {
                // Dictionary.Add throws on an existing key, and the catch below turns that into
                // the duplicate handling.
                values.Add(config, resource);
            }
            catch (Exception)
            {
                if (!ignoreDuplicates)
                {
                    throw new AndrolibException(string.Format("{0}: duplicate config for {1}", this, config));
                }
            }
        }
        /// <summary>
        /// Joins the decimal id from ResID.ToString, the type's text and the name, as in
        /// "2130837505:drawable/icon".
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
