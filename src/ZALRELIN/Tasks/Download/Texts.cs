namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// The download's fixed texts: HTTP names, log lines and name patterns.
    /// </summary>
    internal static class Texts
    {
        internal const string HttpMethodGet = "GET";
        internal const string HttpTextHtml = "text/html";
        internal const string DefaultBrowserUTE = "Mozilla/5.0";
        internal const string defaultEncoding = "gbk";
        internal const string ContentDispositionName = "Content-Disposition: ";
        internal const string ContentDispositionFormatter = "Content-Disposition ({0}): ";
        internal const string DownloadErrorInfo = "Download failed.";
        // {0} name, {1} index, {2} extension with its dot: "photo(1).jpg".
        internal const string DownloadReFileNameFormatter = "{0}({1}){2}";
    }
}
