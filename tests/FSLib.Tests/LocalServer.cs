/*
 * A loopback test server: it finds a free port and listens there with HttpListener, while a
 * background thread takes requests one at a time. For each request the thread copies the whole
 * body, appends a Received record to Requests before the handler runs, and closes the response
 * afterwards. Tests read Requests after the client call returns, and Dispose stops the listener,
 * which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace FSLib.Tests
{
    /// <summary>An HTTP server on 127.0.0.1 and a free port, for the tests only; it records each request.</summary>
    sealed class LocalServer : IDisposable
    {
        public sealed class Received
        {
            public string Method, Path;
            public NameValueCollection Headers;
            public byte[] Body;
            public DateTime At;
            /// <summary>
            /// Decodes as UTF-8 whatever encoding the client used; percent-encoded form bodies are
            /// plain ASCII, so they still compare as text.
            /// </summary>
            public string Text { get { return Encoding.UTF8.GetString(Body); } }
        }

        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<Received> Requests = new List<Received>();

        public LocalServer(Action<Received, HttpListenerResponse> handler)
        {
            // Port 0 makes the system pick a free port, which is released again before
            // HttpListener binds to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // GetContext throws once Dispose closes the listener, and the thread then
                    // ends.
                    try { c = listener.GetContext(); } catch { return; }
                    var body = new MemoryStream();
                    c.Request.InputStream.CopyTo(body);
                    var r = new Received { Method = c.Request.HttpMethod, Path = c.Request.Url.AbsolutePath, Headers = c.Request.Headers, Body = body.ToArray(), At = DateTime.Now };
                    lock (Requests) Requests.Add(r);
                    // The response is closed even when the handler throws, so the client is not
                    // left waiting.
                    try { handler(r, c.Response); } finally { c.Response.Close(); }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Send(HttpListenerResponse res, byte[] body, string contentType = "text/plain")
        {
            res.ContentType = contentType;
            // Content-Length is set before writing, so the body is sent with a fixed length rather
            // than chunked.
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
        }

        public static void Send(HttpListenerResponse res, string text)
        {
            Send(res, Encoding.UTF8.GetBytes(text), "text/plain; charset=utf-8");
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
