// Stand-in for the iPod's drive-level device query: the description XML (the device's
// SysInfoExtended) that the player returns to a SCSI inquiry sent through its mounted drive. The
// drive and its device are a host this machine lacks, so no description is read: Get answers with
// an empty text, as a drive that does not answer the inquiry does.
namespace App.Media
{
    internal static class DeviceXml
    {
        /// <summary>The device description read through the drive; empty when none answers.</summary>
        internal static string Get(string drive)
        {
            return string.Empty;
        }
    }
}
