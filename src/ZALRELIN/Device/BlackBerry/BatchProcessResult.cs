namespace ZALRELIN.Device.BlackBerry
{
    /// <summary>
    /// The results of a BB10 backup decrypt, handed to its task's ErrorCode. SUCCESS is 0; a
    /// refused sign-in's own codes (1 network, 3 account or password) are handed on unchanged, so
    /// no member takes them, and the two that BBDecryptErrorCode compares keep its numbers.
    /// </summary>
    public enum BatchProcessResult
    {
        SUCCESS = 0,
        FAILED = -1,
        PASSWDNEEDED = 4,
        CANCELED = 5,
        UNZIP_FAILED = 6,
        BACKUP_RUNNING = 7,
        INSUFFICIENT_DISK_SPACE = 35,
        SECRET_ERROR = 333,
        MEDIASECRET_ERROR = 334
    }
}
