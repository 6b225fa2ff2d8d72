using System.IO;
using System.Net;

namespace App.Sms
{
    /// <summary>
    /// Reads a short text (a version number, a configuration file) from a web address.
    /// </summary>
    internal class HttpHelper
    {
        public static readonly HttpHelper Instance = new HttpHelper();

        /// <summary>
        /// The page's text; a WebException when the address does not answer within the timeout (ms).
        /// </summary>
        public string Get(string url, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
