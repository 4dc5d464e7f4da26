/*
 * Checks CHttpWeb.ProcessRequest against an HttpListener run by the test on a free loopback port.
 * A background thread serves each request by echoing the method, content type, X-Test header and
 * body joined by '|'. The paths /slow and /error let the tests provoke a timeout and a server
 * error. Every failure gives an empty string, and the logged messages are checked through
 * LogCapture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SystemCore.Tests
{
    /// <summary>CHttpWeb against an HttpListener of the test's own on 127.0.0.1.</summary>
    public class CHttpWebTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string root;

        public CHttpWebTests()
        {
            // Port 0 lets the system pick a free port. The probe then releases it, so HttpListener
            // can bind the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            root = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(root);
            listener.Start();
            // A background thread does not keep the test process alive after the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which ends the Serve loop.
            listener.Close();
        }

        /// <summary>Answers each request with its method, content type, X-Test header and body.</summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                // The body is read before any reply, so the echo holds exactly what the client
                // sent.
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                // The 1.5 second delay outlasts the 300 ms timeout used against this path.
                if (path == "/slow")
                    Thread.Sleep(1500);
                if (path == "/error")
                    context.Response.StatusCode = 500;
                string reply = context.Request.HttpMethod + "|" + context.Request.ContentType + "|" + context.Request.Headers["X-Test"] + "|" + body;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
                try
                {
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception) { }
            }
        }

        [Fact]
        public void GetAndPostReachTheServer()
        {
            // With no body the request is a GET without a content type, so three fields are empty.
            Assert.Equal("GET|||", CHttpWeb.ProcessRequest(root + "get"));
            // A string body turns the request into a form POST. The extra header arrives as
            // X-Test, and the non-ASCII character in the body arrives intact.
            Assert.Equal("POST|application/x-www-form-urlencoded|abc|a=1&b=中",
                CHttpWeb.ProcessRequest(root + "form", "a=1&b=中", null, 5000, null, new Dictionary<string, string> { { "X-Test", "abc" }, { "X-Empty", "" } }));
            // An object body is serialized to JSON and sent as application/json.
            Assert.Equal("POST|application/json||{\"Id\":3,\"Name\":\"n\"}",
                CHttpWeb.ProcessRequest(root + "json", new { Id = 3, Name = "n" }));
            Assert.Equal("POST|text/plain||x", CHttpWeb.ProcessRequest(root + "text", "x", "text/plain"));

            // The trace log names a posted request's headers without their values.
            LogCapture.Take();
            Assert.Equal("POST|text/plain||x", CHttpWeb.ProcessRequest(root + "text", "x", "text/plain", 0, null, new Dictionary<string, string> { { "Authorization", "Bearer s3cret" } }));
            string[] log = LogCapture.Take();
            // The header name appears with a masked value, and the secret appears nowhere in the
            // log.
            Assert.Contains(log, m => m.Contains("[Authorization]=******"));
            Assert.DoesNotContain(log, m => m.Contains("s3cret"));
        }

        [Fact]
        public void FailuresGiveAnEmptyString()
        {
            LogCapture.Take();
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest(root + "slow", "", null, 300));
            // A status of 500 counts as a failure even though the server sent a body.
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest(root + "error"));
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest("not a uri"));
            // A non-HTTP scheme and a null object body are refused as well.
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest("ftp://127.0.0.1/x"));
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest(""));
            Assert.Equal(string.Empty, CHttpWeb.ProcessRequest<object>(root + "json", null));
            Assert.True(LogCapture.TookError());

            // A restricted header is refused and the request still goes out.
            Assert.Equal("GET|||", CHttpWeb.ProcessRequest(root + "get", "", null, 0, null, new Dictionary<string, string> { { "Content-Type", "x/y" } }));
        }
    }
}
