namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// An adb task addressed to one phone, whose serial follows the phone's when adb lists it under a new one.
    /// </summary>
    public interface IADBTransportTask
    {
        string DeviceSn { get; set; }
    }
}
