namespace ZALRELIN.Device
{
    /// <summary>
    /// The names of device errors, given as the message of a mobile exception.
    /// </summary>
    public static class DeviceErrorCode
    {
        public const string InvalidOperation = "InvalidOperation";
    }
}
