/*
 * Drives FSLib.Network.Http.Client against a LocalServer on loopback and checks what actually
 * reaches the server, read from server.Requests in arrival order. The tests cover charset
 * detection, form, raw and multipart bodies, saving to a file, HEAD, Range headers, cookie and
 * Referer carrying, redirects, decompression, progress events, Delay and AutoReset. Each test
 * builds its own server from a handler lambda and disposes it at the end. Several results depend
 * on AutoReset being on by default, which clears posted data after each request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using FSLib.Network.Http;
using Xunit;

namespace FSLib.Tests
{
    public class HttpTests
    {
        /// <summary>
        /// Used both to encode server bodies and as a non-default request encoding, so charset
        /// handling shows up in the bytes.
        /// </summary>
        static readonly Encoding Gb2312 = Encoding.GetEncoding("gb2312");

        [Fact]
        public void GetString_TakesCharsetFromHeaderOrMetaTag_OrTheGivenEncoding()
        {
            using (var server = new LocalServer((req, res) =>
            {
                // The charset is stated three ways: /header in Content-Type, /html5 in a meta
                // charset tag, and any other path (here meta) in an http-equiv meta tag; all the
                // bodies are gb2312 bytes.
                if (req.Path == "/header")
                    LocalServer.Send(res, Gb2312.GetBytes("中文页面"), "text/plain; charset=gb2312");
                else if (req.Path == "/html5")
                    LocalServer.Send(res, Gb2312.GetBytes("<meta charset=\"gb2312\">中文"), "text/html");
                else
                    LocalServer.Send(res, Gb2312.GetBytes("<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gb2312\"></head><body>中文</body></html>"), "text/html");
            }))
            {
                var client = new Client();
                // Each page decodes correctly only if the client found the charset where that path
                // puts it.
                Assert.Equal("中文页面", client.GetString(server.Url + "header"));
                Assert.EndsWith("<body>中文</body></html>", client.GetString(server.Url + "meta"));
                Assert.EndsWith(">中文", client.GetString(server.Url + "html5"));
                // GetString(Encoding) fetches the current Url and decodes the response with the
                // given encoding.
                client.Url = server.Url + "meta";
                Assert.Contains("中文", client.GetString(Gb2312));
                // With no data to post, the request goes out as GET.
                Assert.Equal("GET", server.Requests[0].Method);
            }
        }

        [Fact]
        public void PostingData_IsSentAsUrlEncodedForm_InTheRequestEncoding()
        {
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, "ok")))
            {
                var client = new Client(server.Url);
                // Setting PostingData turns the request into a POST with a form-encoded body; the
                // space becomes '+' and the name's bytes are percent-encoded in lower-case hex.
                client.PostingData["name"] = "张 三";
                client.PostingData["age"] = "30";
                client.GetString();
                // AutoReset emptied PostingData after the first request, so the second body holds
                // only the name, this time as gb2312 bytes.
                client.RequestEncoding = Gb2312;
                client.PostingData["name"] = "张 三";
                client.GetString(server.Url);

                Assert.Equal("POST", server.Requests[0].Method);
                Assert.Equal("application/x-www-form-urlencoded", server.Requests[0].Headers["Content-Type"]);
                // Pairs keep their insertion order and are joined with '&'.
                Assert.Equal("name=%e5%bc%a0+%e4%b8%89&age=30", server.Requests[0].Text);
                Assert.Equal("name=%d5%c5+%c8%fd", server.Requests[1].Text);
            }
        }

        [Fact]
        public void SetPostData_SendsTheRawBody_WithRequestContentType()
        {
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, "ok")))
            {
                var client = new Client(server.Url);
                // RequestContentType becomes the Content-Type header sent with the raw body.
                client.RequestContentType = "application/json";
                client.SetPostData("{\"x\":1}", Encoding.UTF8);
                Assert.Equal("ok", client.GetString());

                Assert.Equal("POST", server.Requests[0].Method);
                Assert.Equal("application/json", server.Requests[0].Headers["Content-Type"]);
                Assert.Equal("{\"x\":1}", server.Requests[0].Text);
            }
        }

        [Fact]
        public void AttachFile_SendsFormFieldsAndFilesAsMultipart()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "from disk");
            try
            {
                using (var server = new LocalServer((req, res) => LocalServer.Send(res, "ok")))
                {
                    var client = new Client(server.Url);
                    client.PostingData["title"] = "two files";
                    client.AttachFile(Encoding.UTF8.GetBytes("from bytes"), "a.txt", "first");
                    // AttachFile is called while another handle holds the file open for writing
                    // and shares it for reading only.
                    using (File.Open(path, FileMode.Open, FileAccess.Write, FileShare.Read))
                        client.AttachFile(path, "second");
                    client.GetString();

                    var req = server.Requests[0];
                    string type = req.Headers["Content-Type"];
                    Assert.StartsWith("multipart/form-data; boundary=", type);
                    // In the body, each delimiter line is the header's boundary with "--" in
                    // front.
                    string boundary = "--" + type.Substring(type.IndexOf('=') + 1);
                    string body = req.Text;
                    Assert.StartsWith(boundary + "\r\n", body);
                    Assert.EndsWith("\r\n" + boundary + "--\r\n", body);
                    // Cutting the boundary plus "--\r\n" off the end leaves every part ending in
                    // the CRLF that precedes its delimiter; splitting on the delimiter lines gives
                    // an empty first piece, because the body starts with one.
                    string[] parts = body.Substring(0, body.Length - boundary.Length - 4).Split(new[] { boundary + "\r\n" }, StringSplitOptions.None);
                    // Form fields come before files, in the order they were added; the file from
                    // disk is named by its full path, and both files are sent as
                    // application/octet-stream.
                    Assert.Equal(new[]
                    {
                        "",
                        "Content-Disposition: form-data; name=\"title\"\r\n\r\ntwo files\r\n",
                        "Content-Disposition: form-data; name=\"first\"; filename=\"a.txt\"\r\nContent-Type: application/octet-stream\r\n\r\nfrom bytes\r\n",
                        "Content-Disposition: form-data; name=\"second\"; filename=\"" + path + "\"\r\nContent-Type: application/octet-stream\r\n\r\nfrom disk\r\n",
                    }, parts);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveAsFile_OverwritesAppendsOrSkipsAnExistingFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var server = new LocalServer((req, res) => LocalServer.Send(res, "body")))
                {
                    var client = new Client(server.Url);
                    File.WriteAllText(path, "old");
                    // Without an action, an existing file is overwritten.
                    client.SaveAsFile(path);
                    Assert.Equal("body", File.ReadAllText(path));
                    // Append writes the new body after the old one, giving body + body.
                    Assert.True(client.SaveAsFile(path, FileExistsAction.Append));
                    Assert.Equal("bodybody", File.ReadAllText(path));
                    File.WriteAllText(path, "old");
                    Assert.True(client.SaveAsFile(path, FileExistsAction.Overwrite));
                    Assert.Equal("body", File.ReadAllText(path));
                    File.WriteAllText(path, "old");
                    // Skip leaves an existing file as it is and returns false.
                    Assert.False(client.SaveAsFile(path, FileExistsAction.Skip));
                    Assert.Equal("old", File.ReadAllText(path));
                    File.Delete(path);
                    // With no file present, Skip downloads and returns true.
                    Assert.True(client.SaveAsFile(path, FileExistsAction.Skip));
                    Assert.Equal("body", File.ReadAllText(path));
                }
            }
            finally
            {
                // File.Delete does not throw when the file is already gone.
                File.Delete(path);
            }
        }

        [Fact]
        public void HeadContentLength_ReadsContentLengthOfAHeadRequest()
        {
            // The handler sets only the length and writes no body, which is all a HEAD response
            // carries.
            using (var server = new LocalServer((req, res) => res.ContentLength64 = 1234))
            {
                Assert.Equal(1234, new Client(server.Url).HeadContentLength());
                Assert.Equal("HEAD", server.Requests[0].Method);
            }
        }

        [Fact]
        public void StartAndEndPoint_SendTheRangeHeader()
        {
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, "part")))
            {
                var client = new Client(server.Url);
                client.StartPoint = 10;
                client.EndPoint = 20;
                client.GetString(server.Url);
                client.StartPoint = 5;
                client.GetString(server.Url);
                client.GetString(server.Url);

                // Both points give a closed range, bytes=10-20, and StartPoint alone gives an open
                // one, bytes=5-; neither value carries over to the next request, since the second
                // request had only StartPoint set again and the third has no Range.
                Assert.Equal("bytes=10-20", server.Requests[0].Headers["Range"]);
                Assert.Equal("bytes=5-", server.Requests[1].Headers["Range"]);
                Assert.Null(server.Requests[2].Headers["Range"]);
            }
        }

        /// <summary>
        /// Sets sid only on /login, so a Cookie header on any later request must come from state
        /// the client kept.
        /// </summary>
        static LocalServer CookieServer()
        {
            return new LocalServer((req, res) =>
            {
                if (req.Path == "/login")
                    res.AppendHeader("Set-Cookie", "sid=abc123; Path=/");
                LocalServer.Send(res, "ok");
            });
        }

        [Fact]
        public void KeepContext_CarriesCookiesAndReferer()
        {
            using (var server = CookieServer())
            {
                // With true as the third constructor argument, the next request carries the login
                // cookie and the previous URL as Referer.
                var client = new Client(server.Url + "login", null, true);
                client.GetString();
                client.GetString(server.Url + "page");
                // A client built without it sends neither header.
                var fresh = new Client(server.Url + "page");
                fresh.GetString();

                Assert.Equal("sid=abc123", server.Requests[1].Headers["Cookie"]);
                Assert.Equal(server.Url + "login", server.Requests[1].Headers["Referer"]);
                Assert.Null(server.Requests[2].Headers["Cookie"]);
                Assert.Null(server.Requests[2].Headers["Referer"]);
            }
        }

        [Fact]
        public void GlobalContextTransfer_SharesCookiesBetweenClients_UntilCleared()
        {
            using (var server = CookieServer())
            {
                var first = new Client(server.Url + "login", null, true);
                first.UseGlobalContextTransfer = true;
                first.GetString();
                var second = new Client(server.Url + "page");
                first.Context.GlobalCookieCollection.Add(new Cookie("other", "x", "/", "27.0.0.1"));
                // second reuses first's global collection, so it sends the sid cookie that first
                // received at login.
                second.EnableGlobalContextTransfer(first.Context.GlobalCookieCollection);
                second.GetString();
                // Clearing empties the shared cookies, so first's next request has none, yet
                // UseGlobalContextTransfer stays on.
                first.ClearGlobalContextTransfer();
                first.GetString(server.Url + "page");

                Assert.True(first.UseGlobalContextTransfer);
                Assert.Equal("sid=abc123", server.Requests[1].Headers["Cookie"]);
                Assert.Null(server.Requests[2].Headers["Cookie"]);
            }
        }

        [Fact]
        public void Found_IsFollowedWithLocationRedirect_UnlessCancelled()
        {
            using (var server = new LocalServer((req, res) =>
            {
                if (req.Path == "/a")
                {
                    res.StatusCode = 302;
                    res.RedirectLocation = "b";
                    LocalServer.Send(res, "moved");
                }
                else
                    LocalServer.Send(res, "at b");
            }))
            {
                var seen = new List<string>();
                var client = new Client();
                // LocationRedirect reports the Location resolved against the request URL: the
                // relative "b" becomes server.Url + "b".
                client.LocationRedirect += (s, e) => seen.Add(e.Location);
                Assert.Equal("at b", client.GetString(server.Url + "a"));
                Assert.Equal(new[] { server.Url + "b" }, seen);

                // A second handler is added that cancels, so the 302 body "moved" and status Found
                // come back and /b is not fetched, making three requests in all.
                client.LocationRedirect += (s, e) => e.Cancel = true;
                Assert.Equal("moved", client.GetString(server.Url + "a"));
                Assert.Equal(HttpStatusCode.Found, client.ResponseStatusCode);
                Assert.Equal(3, server.Requests.Count);
            }
        }

        [Fact]
        public void OtherRedirects_AreFollowed_AsGetBut307_KeepingTheirCookies()
        {
            using (var server = new LocalServer((req, res) =>
            {
                if (req.Path.StartsWith("/to"))
                {
                    // The status code comes from the path, so /to301 answers 301, and each
                    // redirect also sets sid to its code.
                    res.StatusCode = int.Parse(req.Path.Substring(3));
                    res.RedirectLocation = "b";
                    res.AppendHeader("Set-Cookie", "sid=" + res.StatusCode + "; Path=/");
                }
                LocalServer.Send(res, "ok");
            }))
            {
                var client = new Client(null, null, true);
                foreach (string code in new[] { "301", "303", "307" })
                {
                    // Set again on each round because AutoReset empties PostingData after a
                    // request.
                    client.PostingData["a"] = "1";
                    Assert.Equal("ok", client.GetString(server.Url + "to" + code));
                }
                client.SetPostData("raw", Encoding.UTF8);
                client.GetString(server.Url + "to307");
                client.GetString(server.Url + "c");

                // 301 and 303 turn the POST into a bodiless GET of /b, while 307 repeats the POST
                // with the same body, whether form or raw; GET bodies are empty, hence the
                // trailing space.
                Assert.Equal(new[] { "POST /to301 a=1", "GET /b ", "POST /to303 a=1", "GET /b ", "POST /to307 a=1", "POST /b a=1", "POST /to307 raw", "POST /b raw", "GET /c " },
                    server.Requests.Select(r => r.Method + " " + r.Path + " " + r.Text));
                // The cookie set by a redirect response goes with the followed request, and by the
                // time /c is fetched the last value, sid=307, has replaced the earlier ones.
                Assert.Equal("sid=301", server.Requests[1].Headers["Cookie"]);
                Assert.Equal("sid=307", server.Requests[8].Headers["Cookie"]);
            }
        }

        [Fact]
        public void CompressedBodies_AreDecoded_UnlessDataDecompressingCancels()
        {
            byte[] text = Encoding.UTF8.GetBytes("hello, compressed world");
            var packed = new Dictionary<string, byte[]>();
            foreach (string name in new[] { "gzip", "deflate" })
            {
                var ms = new MemoryStream();
                using (Stream z = name == "gzip" ? (Stream)new GZipStream(ms, CompressionMode.Compress) : new DeflateStream(ms, CompressionMode.Compress))
                    z.Write(text, 0, text.Length);
                // ToArray is read after the using block, because disposing the compressing stream
                // flushes its last bytes; it also closes ms, which ToArray still allows.
                packed[name] = ms.ToArray();
            }
            using (var server = new LocalServer((req, res) =>
            {
                string name = req.Path.Trim('/');
                // The path names the encoding: /gzip or /deflate.
                res.AddHeader("Content-Encoding", name);
                LocalServer.Send(res, packed[name]);
            }))
            {
                var client = new Client();
                var seen = new List<string>();
                // DataDecompressing fires once per compressed response, carrying its
                // Content-Encoding value.
                client.DataDecompressing += (s, e) => seen.Add(e.ContentEncoding);
                Assert.Equal("hello, compressed world", client.GetString(server.Url + "gzip"));
                Assert.Equal("hello, compressed world", client.GetString(server.Url + "deflate"));
                Assert.Equal(new[] { "gzip", "deflate" }, seen);

                // Cancelling skips decoding, so GetBytes returns the compressed bytes exactly as
                // they were sent.
                client.DataDecompressing += (s, e) => e.Cancel = true;
                client.Url = server.Url + "gzip";
                Assert.Equal(packed["gzip"], client.GetBytes());
                client.Url = server.Url + "deflate";
                Assert.Equal(packed["deflate"], client.GetBytes());
            }
        }

        [Fact]
        public void StatusUpdate_ReportsBytesGotOfContentLength()
        {
            // 1000 bytes whose values cycle through 0 to 255.
            byte[] body = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, body, "application/octet-stream")))
            {
                var updates = new List<StatusUpdateEventArgs>();
                var client = new Client(server.Url);
                client.StatusUpdate += (s, e) => updates.Add(e);
                Assert.Equal(body, client.GetBytes());

                // Every update reports the Content-Length as BytesTotal, and BytesGot rises
                // strictly until it ends at 1000, over at least four updates.
                Assert.True(updates.Count >= 4);
                Assert.All(updates, u => Assert.Equal(1000, u.BytesTotal));
                Assert.Equal(1000, updates.Last().BytesGot);
                Assert.True(updates.Zip(updates.Skip(1), (a, b) => a.BytesGot < b.BytesGot).All(x => x));
            }
        }

        [Fact]
        public void Delay_HoldsTheNextRequestBack()
        {
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, "ok")))
            {
                var client = new Client(server.Url);
                // AutoReset is off, so the client's settings stay as set for the second request.
                client.AutoReset = false;
                client.Delay = 400;
                client.GetString();
                DateTime done = DateTime.Now;
                client.GetString();
                // The second request must arrive at least 400 ms after the first GetString
                // returned, less a 10 ms tolerance.
                Assert.True((server.Requests[1].At - done).TotalMilliseconds >= 390);
            }
        }

        [Fact]
        public void AutoReset_ClearsWhatWasPosted()
        {
            using (var server = new LocalServer((req, res) => LocalServer.Send(res, "ok")))
            {
                var client = new Client(server.Url);
                client.PostingData["a"] = "1";
                client.GetString();
                // AutoReset cleared PostingData, so this request is a GET with an empty body.
                client.GetString(server.Url);
                client.AutoReset = false;
                // With AutoReset off, b=2 stays posted for both of the following requests.
                client.PostingData["b"] = "2";
                client.GetString(server.Url);
                client.GetString(server.Url);

                Assert.Equal(new[] { "POST", "GET", "POST", "POST" }, server.Requests.Select(r => r.Method));
                Assert.Equal("", server.Requests[1].Text);
                Assert.Equal("b=2", server.Requests[3].Text);
            }
        }
    }
}
