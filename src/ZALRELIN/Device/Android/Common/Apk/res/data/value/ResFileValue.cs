using System;

namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// A value that names a file in the archive, such as "res/drawable-hdpi/icon.png".
    /// </summary>
    public class ResFileValue : ResValue
    {
        private String path;

        public ResFileValue(String path)
        {
            this.path = path;
        }

        public String getPath()
        {
            return path;
        }
    }
}
