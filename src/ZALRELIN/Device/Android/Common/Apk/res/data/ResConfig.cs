using System;
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// Wraps one ResConfigFlags so ResPackage can hand out a single instance per configuration.
    /// </summary>
    public class ResConfig
    {
        private ResConfigFlags config;
        public ResConfig(ResConfigFlags flags)
        {
            config = flags;
        }
        public ResConfigFlags getFlags()
        {
            return config;
        }
        /// <summary>
        /// True only for an empty qualifier string. A config flagged by the ResConfigFlags range checks carries
        /// a ".default" suffix and is not counted as default.
        /// </summary>
        public bool isDefault()
        {
            return config.getQualifiers().Equals(string.Empty);
        }
        public override string ToString()
        {
            return config.ToString();
        }
    }
}
