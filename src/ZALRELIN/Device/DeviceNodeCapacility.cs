namespace ZALRELIN.Device
{
    /// <summary>
    /// Each value is a single bit and can be combined. The hex forms in the summaries equal the
    /// decimals, e.g. 0x2000 = 8192.
    /// </summary>
    [System.FlagsAttribute]
    public enum DeviceNodeCapacility
    {
        ///<summary>
        ///Device has no capabilities.
        ///</summary>
        None=0,
        ///<summary>
        ///DriverLoaded = &H2&
        ///</summary>
        DriverLoaded=2,
        ///<summary>
        ///NeedRestart = &H100&
        ///</summary>
        NeedRestart=256,
        ///<summary>
        ///HasProblem = &H400&
        ///</summary>
        HasProblem=1024,
        ///<summary>
        ///Disableable = &H2000&
        ///</summary>
        Disableable=8192,
        ///<summary>
        ///Removable = &H4000&
        ///</summary>
        Removable=16384,
        ///<summary>
        ///WillBeRemoved = &H40000
        ///</summary>
        WillBeRemoved=262144
    }
}
