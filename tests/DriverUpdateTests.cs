using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZALRELIN.Net;

namespace MobileTrans.Tests
{
    /// <summary>
    /// The driver service's request task, which the driver-list query, the check and the upload
    /// send through (their addresses and parameter names are hidden strings, so the tasks
    /// themselves stop before it), against a driver service on this machine.
    /// </summary>
    public class DriverUpdateTests
    {
        /// <summary>
        /// A one-request driver service: it hands the request's body to the test and answers
        /// with the given status and JSON.
        /// </summary>
        private sealed class DriverService : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Thread thread;
            public readonly string Url;
            public string ContentType;
            public byte[] Body;

            public DriverService(int status, string answer)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/drivers/";
                listener.Prefixes.Add(Url);
                listener.Start();
                thread = new Thread(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    ContentType = context.Request.ContentType;
                    using (MemoryStream body = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(body);
                        Body = body.ToArray();
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                thread.Start();
            }

            public void Dispose()
            {
                thread.Join(10000);
                listener.Close();
            }
        }

        [Fact]
        public void QueryPostsItsParametersAndReadsTheDriverList()
        {
            using (DriverService service = new DriverService(200, "{\"list\":[{\"id\":\"a\",\"drivers\":[{\"id\":\"d1\"}]}]}"))
            {
                WasTimestampRequestTask task = new WasTimestampRequestTask(service.Url, true, true,
                    new RequestParameter("hwid", "USB\\VID_04E8#PID_6860"), new RequestParameter("os", "61"));

                Assert.True(task.Run());

                Dictionary<string, string> form = new Dictionary<string, string>();
                foreach (string pair in Encoding.UTF8.GetString(service.Body).Split('&'))
                {
                    string[] nameValue = pair.Split('=');
                    form[Uri.UnescapeDataString(nameValue[0])] = Uri.UnescapeDataString(nameValue[1]);
                }
                Assert.Equal("USB\\VID_04E8#PID_6860", form["hwid"]);
                Assert.Equal("61", form["os"]);
                Assert.True(long.Parse(form["timestamp"]) > 0);
                Assert.Equal("d1", (string)task.ResultObject.SelectToken("list[0].drivers[0].id"));
            }
        }

        [Fact]
        public void UploadSendsTheFileAndKeepsTheRefusalOfTheService()
        {
            string zip = Path.GetTempFileName();
            File.WriteAllText(zip, "exported driver");
            try
            {
                using (DriverService service = new DriverService(403, "{\"error\":\"refused\"}"))
                {
                    WasTimestampRequestTask task = new WasTimestampRequestTask(service.Url, true, true,
                        new RequestParameter("hash", "0123"), new RequestFileParameter("file", zip));

                    Assert.False(task.Run());

                    string body = Encoding.UTF8.GetString(service.Body);
                    Assert.StartsWith("multipart/form-data; boundary=", service.ContentType);
                    Assert.Contains("name=\"hash\"\r\n\r\n0123\r\n", body);
                    Assert.Contains("name=\"file\"; filename=\"" + Path.GetFileName(zip) + "\"", body);
                    Assert.Contains("\r\n\r\nexported driver\r\n", body);
                    Assert.Equal("refused", (string)task.ResultObject["error"]);
                }
            }
            finally
            {
                File.Delete(zip);
            }
        }
    }
}
