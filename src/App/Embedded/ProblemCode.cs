/*
 * Named device problem codes; every value here also appears in DeviceNodeStatus, which adds OK and
 * Unknown.
 */
namespace App.Embedded
{
    internal enum ProblemCode
    {
        NotConfigured = 1,
        NeedRestart = 14,
        ReInstall = 18,
        WillBeRemoved = 21,
        Disabled = 22,
        DeviceNotThere = 24,
        FailedInstall = 28,
        DriverFailedPriorUnload = 38,
        DriverFailedLoad = 39,
        HeldForEject = 47,
        FailedStart = 10,
        WaitingOnDependency = 51,
        UnsignedDriver = 52
    }

}
