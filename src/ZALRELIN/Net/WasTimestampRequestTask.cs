using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using ZALRELIN.Device;

namespace ZALRELIN.Net
{
    /// <summary>
    /// One named value of a web-service request.
    /// </summary>
    public class RequestParameter
    {
        public RequestParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// A file sent with a request; its value is the file's path.
    /// </summary>
    public class RequestFileParameter : RequestParameter
    {
        public RequestFileParameter(string name, string filePath)
            : base(name, filePath)
        {
        }
    }

    /// <summary>
    /// Sends one request to the web service, stamped with the time it is sent, and reads the JSON
    /// object it answers. A request with a file goes as multipart form data, any other POST as a
    /// URL-encoded form, a GET as a query string. The task fails on a network error or an HTTP
    /// error status; ResultObject holds the answer whenever it is a JSON object, also on failure.
    /// </summary>
    public class WasTimestampRequestTask : AsyncTask
    {
        private readonly string url;

        private readonly bool post;

        private readonly bool timestamp;

        private readonly RequestParameter[] parameters;

        public WasTimestampRequestTask(string url, bool post, bool timestamp, params RequestParameter[] parameters)
        {
            this.url = url;
            this.post = post;
            this.timestamp = timestamp;
            this.parameters = parameters ?? new RequestParameter[0];
        }

        public JObject ResultObject { get; private set; }

        protected override bool OnWork(object workUserState)
        {
            List<RequestParameter> values = new List<RequestParameter>(parameters);
            if (timestamp)
            {
                long seconds = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                values.Add(new RequestParameter("timestamp", seconds.ToString()));
            }
            HttpWebRequest request;
            if (post)
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                if (values.Exists(parameter => parameter is RequestFileParameter))
                {
                    WriteMultipart(request, values);
                }
                else
                {
                    byte[] form = Encoding.UTF8.GetBytes(FormEncode(values));
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = form.Length;
                    using (Stream body = request.GetRequestStream())
                    {
                        body.Write(form, 0, form.Length);
                    }
                }
            }
            else
            {
                string query = FormEncode(values);
                request = (HttpWebRequest)WebRequest.Create(query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query);
            }
            HttpWebResponse response;
            bool success = true;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                ErrorText = ex.Message;
                if (response == null)
                {
                    return false;
                }
                success = false;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                try
                {
                    ResultObject = JObject.Parse(text);
                }
                catch (Exception)
                {
                    ErrorText = text;
                    return false;
                }
            }
            return success;
        }

        private static string FormEncode(List<RequestParameter> values)
        {
            StringBuilder form = new StringBuilder();
            foreach (RequestParameter parameter in values)
            {
                if (form.Length > 0)
                {
                    form.Append('&');
                }
                form.Append(Uri.EscapeDataString(parameter.Name)).Append('=').Append(Uri.EscapeDataString(parameter.Value ?? string.Empty));
            }
            return form.ToString();
        }

        private static void WriteMultipart(HttpWebRequest request, List<RequestParameter> values)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (Stream body = request.GetRequestStream())
            {
                foreach (RequestParameter parameter in values)
                {
                    string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + parameter.Name + "\"";
                    if (parameter is RequestFileParameter)
                    {
                        head += "; filename=\"" + Path.GetFileName(parameter.Value) + "\"\r\nContent-Type: application/octet-stream";
                    }
                    byte[] headBytes = Encoding.UTF8.GetBytes(head + "\r\n\r\n");
                    body.Write(headBytes, 0, headBytes.Length);
                    if (parameter is RequestFileParameter)
                    {
                        using (FileStream file = File.OpenRead(parameter.Value))
                        {
                            file.CopyTo(body);
                        }
                    }
                    else
                    {
                        byte[] valueBytes = Encoding.UTF8.GetBytes(parameter.Value ?? string.Empty);
                        body.Write(valueBytes, 0, valueBytes.Length);
                    }
                    byte[] end = Encoding.UTF8.GetBytes("\r\n");
                    body.Write(end, 0, end.Length);
                }
                byte[] close = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                body.Write(close, 0, close.Length);
            }
        }
    }
}
