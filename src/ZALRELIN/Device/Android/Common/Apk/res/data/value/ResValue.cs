namespace ZALRELIN.Device.Android.Common.Apk.res.data.value
{
    /// <summary>
    /// The value of one resource entry under one configuration.
    /// </summary>
    public class ResValue
    {
    }
}
