/*
 * Runs a HttpListener on a free loopback port and checks the requests RestClient sends and how it
 * reads the answers. Serve runs in the background. It records each request's method, path, content
 * type, body and Authorization header in seen, then answers by path. /secure without credentials
 * gets a 401 Basic challenge, /cut gets a broken-off answer, /catch gets an XML Catch document,
 * and any other path gets four fixed bytes. Tests make a call, then read the recorded request
 * through Last. xUnit builds a new instance, and so a new listener, for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IxvaZo.RestClient;
using Xunit;
using Rest = IxvaZo.RestClient;

namespace IxvaZo.Tests
{
    /// <summary>RestClient's own calls against a loopback listener that records what arrives.</summary>
    public class RestClientTests : IDisposable
    {
        /// <summary>
        /// The XML shape of the /catch answer and of the bodies the XML client sends.
        /// </summary>
        public class Catch
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        private static readonly byte[] Bytes = { 1, 2, 3, 250 };
        private readonly HttpListener listener = new HttpListener();
        private readonly List<(string Method, string Path, string ContentType, string Body, string Authorization)> seen = new List<(string, string, string, string, string)>();
        private readonly string url;

        public RestClientTests()
        {
            // Port 0 makes the system pick a free port; the probe is stopped at once so that the
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // Not awaited: Serve keeps running until Dispose closes the listener.
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes the pending wait throw, which ends the
                // loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var request = context.Request;
                using (var reader = new StreamReader(request.InputStream))
                {
                    var body = reader.ReadToEnd();
                    // The request is recorded before any answer, so an unauthenticated /secure
                    // request is recorded too. The lock is needed because the test thread reads
                    // seen through Last.
                    lock (seen) seen.Add((request.HttpMethod, request.Url.AbsolutePath, request.ContentType, body, request.Headers["Authorization"]));
                }
                if (request.Url.AbsolutePath.StartsWith("/secure") && request.Headers["Authorization"] == null)
                {
                    context.Response.StatusCode = 401;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    context.Response.Close();
                    continue;
                }
                if (request.Url.AbsolutePath == "/cut")
                {
                    // Promises more than it sends, then drops the connection.
                    context.Response.ContentLength64 = 100;
                    context.Response.OutputStream.Write(Bytes, 0, Bytes.Length);
                    context.Response.Abort();
                    continue;
                }
                var answer = request.Url.AbsolutePath == "/catch"
                    ? Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Catch><Name>Brasem</Name><Count>3</Count></Catch>")
                    : Bytes;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private (string Method, string Path, string ContentType, string Body, string Authorization) Last
        {
            get { lock (seen) return seen.Last(); }
        }

        [Fact]
        public void Calls_XmlRawStreamDeleteAndBytes_ArriveAsSentAndAnswersAreRead()
        {
            var xml = new Rest.RestClient("application/xml", "application/xml", DataFormat.Xml, DataFormat.Xml);
            // The base url and the resource catch make the path /catch, and the XML answer is read
            // into a Catch.
            var got = xml.Execute<Catch>(url, HttpMethod.Get, "catch").Data;
            Assert.Equal(("Brasem", 3), (got.Name, got.Count));

            xml.RequestExecute(url + "/catch", HttpMethod.Post, new Catch { Name = "Snoek", Count = 1 });
            var posted = (Catch)new XmlSerializer(typeof(Catch)).Deserialize(new StringReader(Last.Body));
            Assert.Equal(("POST", "application/xml", "Snoek", 1), (Last.Method, Last.ContentType, posted.Name, posted.Count));

            xml.Execute<Catch>(url, HttpMethod.Put, "catch", new Catch { Name = "Baars", Count = 2 });
            posted = (Catch)new XmlSerializer(typeof(Catch)).Deserialize(new StringReader(Last.Body));
            Assert.Equal(("PUT", "Baars", 2), (Last.Method, posted.Name, posted.Count));

            // A stream body goes as base64 text, whatever its length.
            var raw = new Rest.RestClient("application/json", "image/jpeg", DataFormat.None);
            // Lengths 0 to 4 cover every remainder of three, so the base64 comes both with and
            // without padding; for example, one byte gives four characters ending in ==.
            foreach (var length in new[] { 0, 1, 2, 3, 4, 10, 5000 })
            {
                var data = Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
                raw.RequestExecute(url + "/upload", HttpMethod.Put, new MemoryStream(data));
                Assert.Equal(("PUT", "image/jpeg", Convert.ToBase64String(data)), (Last.Method, Last.ContentType, Last.Body));
            }

            raw.Execute(url, HttpMethod.Delete, "catch/7");
            Assert.Equal(("DELETE", "/catch/7"), (Last.Method, Last.Path));
            // /secure answers 401 while no header is sent; the last recorded request must carry
            // Basic with the UTF-8 base64 of user:password.
            raw.Execute(url, HttpMethod.Delete, "secure/7", null, null, new NetworkCredential("piet", "geheim"));
            Assert.Equal(("DELETE", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("piet:geheim"))), (Last.Method, Last.Authorization));

            Assert.Equal(Bytes, raw.ExecuteAndGetBytes(url, HttpMethod.Get, "bytes"));
            Assert.Equal(("GET", "/bytes"), (Last.Method, Last.Path));
        }

        [Fact]
        public void Call_WhoseAnswerBreaksOff_FailsAndIsNotReadAsAnEmptyAnswer()
        {
            var raw = new Rest.RestClient("application/json", "application/json");
            // The listener promised 100 bytes and sent 4 before aborting, so reading the answer
            // must throw instead of returning what arrived.
            Assert.ThrowsAny<IOException>(() => raw.Execute(url, HttpMethod.Delete, "cut"));
        }
    }
}
