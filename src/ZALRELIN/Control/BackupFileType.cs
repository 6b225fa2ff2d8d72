namespace ZALRELIN.Control
{
    /// <summary>
    /// Where a restore reads from: the program's own backup archive, a BlackBerry backup, an iTunes
    /// backup, the iTunes music library, iCloud or OneDrive.
    /// </summary>
    public enum BackupFileType
    {
        SyroMex,
        BlackBerry,
        iTunesBackup,
        iTunesMusic,
        iCloud,
        oneDrive
    }
}
