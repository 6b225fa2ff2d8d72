namespace ZALRELIN.Control
{
    /// <summary>
    /// The slot a device connect controller fills. The native window names the slots by
    /// MobileIdentifier, whose Source and Target have these numbers.
    /// </summary>
    public enum DeviceTypes
    {
        Source = 0,
        Destination = 1
    }
}
