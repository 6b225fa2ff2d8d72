namespace ZALRELIN.Device.BlackBerry
{
    /// <summary>
    /// The layout a BB10 backup's data is read in, chosen from the backup's OS version.
    /// </summary>
    public enum VersionKind
    {
        Unknow = -1,
        V10_2_0,
        V10_2_1,
        V10_3_0,
        V10_3_1
    }
}
