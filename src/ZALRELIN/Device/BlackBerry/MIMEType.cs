namespace ZALRELIN.Device.BlackBerry
{
    /// <summary>
    /// The top-level types of a MIME type, as they stand at its start (image/jpeg, video/mp4 ...).
    /// </summary>
    internal static class MIMEType
    {
        internal const string IMAGE = "image";
        internal const string VIDEO = "video";
        internal const string AUDIO = "audio";
    }

    /// <summary>
    /// The part's message texts.
    /// </summary>
    internal static class AppStrings
    {
        internal const string DBSmsROOTPATHInvalied = "The root folder of the backup's messages is not valid.";
    }
}
