namespace ZALRELIN.Device.Interop
{
    /// <summary>
    /// Unknown is first, so it is the default (0) of an uninitialized value.
    /// </summary>
    public enum ServiceStartType
    {
        Unknown,
        Automatic_DelayedStart,
        Automatic,
        Manual,
        Disabled,
        /// <summary>
        /// The service is not installed.
        /// </summary>
        Unavailable
    }
}
