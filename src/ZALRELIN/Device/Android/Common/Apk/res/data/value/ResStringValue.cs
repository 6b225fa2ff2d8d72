using System;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// A text value; ToString gives the text.
    /// </summary>
    public class ResStringValue : ResValue
    {
        private String value;

        public ResStringValue(String value)
        {
            this.value = value;
        }

        public override String ToString()
        {
            return value;
        }
    }
}
