/*
 * Binds one value to the configuration it applies under and to its owning ResResSpec. The fields
 * are set only by the constructor, and ResResSpec reads getConfig().getFlags() to key it.
 */
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    public class ResResource
    {
        private ResConfig config;
        private ResResSpec entry;
        private ResValue value;
        public ResResource(ResConfig resConfig, ResResSpec resSpec, ResValue resValue)
        {
            config = resConfig;
            entry = resSpec;
            value = resValue;
        }
        public ResConfig getConfig()
        {
            return config;
        }
        public ResResSpec getResSpec()
        {
            return entry;
        }
        public ResValue Value
        {
            get
            {
                return value;
            }
        }
    }
}
