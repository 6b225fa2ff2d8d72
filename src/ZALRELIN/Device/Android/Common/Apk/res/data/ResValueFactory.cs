using System;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// Makes the value of one resource entry from its Res_value type, data and string.
    /// </summary>
    public class ResValueFactory
    {
        /// <summary>Res_value.TYPE_STRING</summary>
        public const Int32 TYPE_STRING = 0x03;

        private ResPackage package;

        public ResValueFactory(ResPackage package)
        {
            this.package = package;
        }

        /// <summary>
        /// A string under "res/" names a file in the archive; any other string is text. Other
        /// types (references, numbers, colours) and bags carry no value that the decoder reads.
        /// </summary>
        public ResValue factory(Int32 type, Int32 data, String rawValue)
        {
            if (type == TYPE_STRING && rawValue != null)
            {
                if (rawValue.StartsWith("res/", StringComparison.Ordinal))
                    return new ResFileValue(rawValue);
                return new ResStringValue(rawValue);
            }
            return new ResValue();
        }
    }
}
