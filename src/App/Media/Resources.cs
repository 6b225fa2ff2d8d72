namespace App.Media
{
    /// <summary>
    /// App.Media's messages and names.
    /// </summary>
    internal static class Resources
    {
        /// <summary>The name of the folder that holds the camera's videos.</summary>
        internal const string CameraFolder = "Camera";

        internal static class English
        {
            internal const string wmmd_invalid_file_path = "The file path has no extension.";
        }
    }

    internal static class CommonLoc
    {
        internal const string ParameterNull = "The parameter is null: ";
    }

    internal static class Local
    {
        internal static class Strings
        {
            internal const string ERR_UNABLE_TO_WRITE_THUMBNAIL = "Unable to write the thumbnail.";
        }
    }
}
