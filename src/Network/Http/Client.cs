/*
 * Wraps HttpWebRequest in a reusable client: its properties describe the next request and its Get
 * methods send it. CreateRequest waits out Delay since the last decoded string and copies headers
 * and matching cookies from Context. It then chooses HEAD, POST or GET, buffers a multipart, raw
 * or url-encoded body, and writes that body only after all headers are set. GetResponse sends the
 * request, merges cookies and Referer back into Context when KeepContext is on, and follows 301,
 * 302, 303 and 307 by recursing. GetBytes reads and optionally inflates the body, GetString picks
 * a charset, and Reset clears per-request state.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Web;

#endregion

namespace FSLib.Network.Http {
    /// <summary>
    ///     HttpClient
    /// </summary>
    public class Client {
        /// <summary>
        ///     获取或设置一个值,指示是否使用全局Cookies传递.
        /// </summary>
        public bool UseGlobalContextTransfer {
            // There is no backing flag: the mode is on exactly when Context holds a non-null
            // global collection. Setting true always installs a new empty collection and discards
            // any cookies already gathered there.
            get { return Context.GlobalCookieCollection != null; }
            set {
                if(!value)
                    Context.GlobalCookieCollection = null;
                else
                    Context.GlobalCookieCollection = new CookieCollection();
            }
        }

        /// <summary>
        ///     获取或设置访问延迟.
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示是否保持状态.
        /// </summary>
        public bool KeepContext { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示默认请求所用语言.
        /// </summary>
        public string DefaultLanguage {
            get { return defaultLanguage; }
            set { defaultLanguage = value; }
        }

        /// <summary>
        ///     获取或设置一个值,指示默认请求所用编码.
        /// </summary>
        public Encoding DefaultEncoding {
            get { return defaultEncoding; }
            set { defaultEncoding = value; }
        }

        /// <summary>
        /// CreateRequest switches this to POST when a body exists, GetResponse switches a POST back
        /// to GET on non-307 redirects, and Reset sets GET.
        /// </summary>
        private HttpVerb verb;

        /// <summary>
        ///     获取或设置请求谓词.
        /// </summary>
        public HttpVerb Verb {
            get { return verb; }
            set { verb = value; }
        }

        /// <summary>
        ///     获取文件上传列表
        /// </summary>
        public List<HttpUploadingFile> Files {
            // Returns the live list, so callers may add or remove entries directly; any entry
            // turns the next request into a multipart POST.
            get { return files; }
        }

        /// <summary>
        ///     获取POST提交数据
        /// </summary>
        public Dictionary<string, string> PostingData {
            // Live dictionary of form fields. They become form-data parts when files are attached;
            // otherwise they form a url-encoded body, but they are not sent when PostData is set.
            get { return postingData; }
        }

        /// <summary>
        ///     获取或设置要POST的数据
        /// </summary>
        public byte[] PostData { get; set; }

        /// <summary>
        ///     获取或设置访问的网址.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        ///     获取一个值,指示响应头
        /// </summary>
        public WebHeaderCollection ResponseHeaders { get; private set; }

        #region 标头等自定义属性

        /// <summary>
        /// Sent as Accept-Language on every request; ResetHeaders assigns the same value, so both
        /// places must change together.
        /// </summary>
        private string defaultLanguage = "zh-CN";

        /// <summary>
        /// Fallback for GetString when neither the headers nor the body name a charset, or when
        /// Encoding.GetEncoding does not know the named one.
        /// </summary>
        private Encoding defaultEncoding = Encoding.UTF8;

        private string accept = "*/*";

        /// <summary>
        ///     获取或设置Accept头值.
        /// </summary>
        public string Accept {
            get { return accept; }
            set { accept = value; }
        }

        /// <summary>
        ///     获取或设置POST数据时的ContentType值.
        /// </summary>
        public string RequestContentType { get; set; }

        /// <summary>
        /// ResetHeaders assigns the same literal, so keep the two in step.
        /// </summary>
        private string userAgent =
            "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";

        /// <summary>
        ///     获取或设置UserAgent头值.
        /// </summary>
        public string UserAgent {
            get { return userAgent; }
            set { userAgent = value; }
        }

        #endregion

        /// <summary>
        ///     获取或设置状态.
        /// </summary>
        public HttpClientContext Context { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示请求记录起始点位置.
        /// </summary>
        public int StartPoint { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示请求记录结束点位置.
        /// </summary>
        public int EndPoint { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示是否自动解压缩GZip编码.
        /// </summary>
        public bool AutoDecodingGzip { get; set; }

        /// <summary>
        ///     获取或设置一个值,指示是否自动重定向.
        /// </summary>
        public bool AutoRedirect { get; set; }

        /// <summary>
        ///     获取或设置状态码
        /// </summary>
        public HttpStatusCode ResponseStatusCode { get; private set; }

        /// <summary>
        ///     获取或设置POST数据时使用的编码.
        /// </summary>
        public Encoding RequestEncoding { get; set; }

        #region 公开事件

        /// <summary>
        ///     获取或设置一个值,指示在操作完成后是否重置Client对象状态.
        /// </summary>
        public bool AutoReset { get; set; }        

        /// <summary>
        ///     获取或设置ContentType值.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        ///     获取或设置超时时间.
        /// </summary>
        public int Timeout { get; set; }

        #endregion

        /// <summary>
        ///     初始化
        /// </summary>
        public Client()
            : this(null) {
        }

        /// <summary>
        ///     初始化
        /// </summary>
        /// <param name="url">URL</param>
        public Client(string url)
            : this(url, null) {
        }

        /// <summary>
        ///     初始化
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="context">上下文</param>
        public Client(string url, HttpClientContext context)
            : this(url, context, false) {
        }

        #region POST操作相关

        private readonly List<HttpUploadingFile> files = new List<HttpUploadingFile>();

        private readonly Dictionary<string, string> postingData = new Dictionary<string, string>();

        /// <summary>
        ///     初始化
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="context">上下文</param>
        /// <param name="keepContext">是否保持状态</param>
        public Client(string url, HttpClientContext context, bool keepContext) {
            // Defaults: decompress bodies, follow redirects, reset after each string or file
            // result, and a 30-second timeout given in milliseconds.
            AutoDecodingGzip = true;
            AutoRedirect = true;
            AutoReset = true;
            Timeout = 30000;
            Url = url;
            Context = context;
            KeepContext = keepContext;
            // A missing context is replaced with an empty one so every later use of Context can
            // skip null checks. Cookies are written back into it only when KeepContext is true.
            if(Context == null)
                Context = new HttpClientContext();
        }

        #region 附加文件

        /// <summary>
        ///     附加上传文件
        /// </summary>
        /// <param name="fileName">本地文件名</param>
        /// <param name="fieldName">HTTP请求中的文件名</param>
        public void AttachFile(string fileName, string fieldName) {
            // The local file is read completely here, so a missing or unreadable file throws from
            // AttachFile rather than when sending.
            HttpUploadingFile file = new HttpUploadingFile(fileName, fieldName);
            files.Add(file);
        }

        /// <summary>
        ///     附加上传文件
        /// </summary>
        /// <param name="data">字节序列</param>
        /// <param name="fileName">HTTP请求中的文件名</param>
        /// <param name="fieldName">HTTP请求中的字段名</param>
        public void AttachFile(byte[] data, string fileName, string fieldName) {
            HttpUploadingFile file = new HttpUploadingFile(data, fileName, fieldName);
            files.Add(file);
        }

        #endregion

        #endregion

        /// <summary>
        ///     设置Post提交的数据.
        /// </summary>
        /// <param name="content">要提交的字符串.</param>
        public void SetPostData(string content) {
            // Uses Encoding.Default, not DefaultEncoding, so the bytes follow the platform default
            // rather than the UTF-8 fallback used for responses.
            SetPostData(content, Encoding.Default);
        }

        /// <summary>
        ///     设置Post提交的数据.
        /// </summary>
        /// <param name="content">要提交的字符串.</param>
        /// <param name="encode">字符编码类型.</param>
        public void SetPostData(string content, Encoding encode) {
            // When no files are attached, PostData takes precedence over PostingData.
            // CreateRequest clears it once written, so it covers a single request plus any 307
            // resend.
            PostData = encode.GetBytes(content);
        }

        #region 会话相关

        /// <summary>
        ///  清空全局会话中的Cookies集合
        /// </summary>
        public void ClearGlobalContextTransfer() {
            // Toggling off and on is how the global collection gets emptied; when the mode is off
            // nothing changes, so clearing never enables it.
            if(!UseGlobalContextTransfer)
                return;
            UseGlobalContextTransfer = false;
            UseGlobalContextTransfer = true;
        }

        /// <summary>
        ///     启用全局会话
        /// </summary>
        /// <param name="c">Cookies全局集合</param>
        public void EnableGlobalContextTransfer(CookieCollection c) {
            // Stores the caller's collection itself, so cookies merged in by GetResponse are
            // visible to anyone else holding it; passing null disables global mode.
            Context.GlobalCookieCollection = c;
        }

        #endregion

        /// <summary>
        ///     恢复客户端头信息
        /// </summary>
        public void ResetHeaders() {
            // Restores the field initializer values; RequestContentType and RequestEncoding are
            // left as they are.
            defaultLanguage = "zh-CN";
            defaultEncoding = Encoding.UTF8;
            accept = "*/*";
            userAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
            ContentType = null;
        }

        /// <summary>
        ///     恢复Client对象状态
        /// </summary>
        public void Reset() {
            // Only per-request state is cleared; Url, Context, KeepContext, Timeout and the Auto
            // flags survive a reset.
            verb = HttpVerb.GET;
            files.Clear();
            postingData.Clear();
            ResponseHeaders = null;
            StartPoint = 0;
            EndPoint = 0;
            // GetResponse returns this same response object, so a reset closes any response a
            // caller still holds.
            if(_res != null) {
                _res.Close();
                _res = null;
            }
            if(_req != null) {
                _req.Abort();
                _req = null;
            }
            // Delay is per-request: it throttles only until the next reset, which the string and
            // file methods trigger while AutoReset is on.
            Delay = 0;
            ResetHeaders();
        }

        /// <summary>
        /// Last request and response, kept so Reset can close them and redirect handling can abort
        /// the previous hop.
        /// </summary>
        private HttpWebRequest _req;

        private HttpWebResponse _res;

        /// <summary>
        ///     创建请求
        /// </summary>
        /// <returns>HttpWebRequest请求对象.</returns>
        private HttpWebRequest CreateRequest() {
            //延迟
            if(Delay != 0 && lastTicks > 0) {
                // Example: with Delay 500 and the last string decoded 200 ms ago, target =
                // lastTicks + 5,000,000 ticks and pause = 3,000,000 / 10,000 = 300 ms of sleep.
                // lastTicks is set only by GetString(byte[]), so nothing waits before the first
                // decoded string.
                long target = Delay * TimeSpan.TicksPerMillisecond + lastTicks;
                long pause = (target - DateTime.Now.Ticks) / TimeSpan.TicksPerMillisecond;
                if(pause > 0)
                    System.Threading.Thread.Sleep((int)pause);
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
            // GetResponse follows redirects instead, so each hop raises LocationRedirect and
            // applies the verb and cookie rules.
            req.AllowAutoRedirect = false;
            // A fresh container per request means cookies come only from Context, never from an
            // earlier request object.
            req.CookieContainer = new CookieContainer();
            req.Headers.Add("Accept-Language", defaultLanguage);
            req.Accept = accept;
            req.UserAgent = userAgent;
            req.KeepAlive = false;
            // Sends the body straight away instead of waiting for a 100 Continue reply.
            req.ServicePoint.Expect100Continue = false;
            req.Timeout = Timeout;
            // When the global collection is present it replaces Context.Cookies entirely. A cookie
            // whose domain equals the host is added as is. A cookie for a parent domain is copied,
            // by name and value only, into a new cookie bound to the exact host with path "/".
            if(Context.GlobalCookieCollection != null) {
                for(int i = 0; i < Context.GlobalCookieCollection.Count; i++) {
                    if(req.RequestUri.Host.Equals(Context.GlobalCookieCollection[i].Domain))
                        req.CookieContainer.Add(Context.GlobalCookieCollection[i]);
                    else if(MatchesDomain(req.RequestUri.Host, Context.GlobalCookieCollection[i].Domain))
                        req.CookieContainer.Add(new Cookie(Context.GlobalCookieCollection[i].Name,
                                                           Context.GlobalCookieCollection[i].Value, "/",
                                                           req.RequestUri.Host));
                }
            } else if(Context.Cookies != null) {
                for(int i = 0; i < Context.Cookies.Count; i++) {
                    // Session cookies are added unchanged when the host equals their domain or
                    // falls under it.
                    if(MatchesDomain(req.RequestUri.Host, Context.Cookies[i].Domain))
                        req.CookieContainer.Add(Context.Cookies[i]);
                }
            }

            if(!string.IsNullOrEmpty(Context.Referer))
                req.Referer = Context.Referer;

            // HEAD returns early, so no body, Range header or ContentType override is applied.
            if(verb == HttpVerb.HEAD) {
                req.Method = "HEAD";
                return req;
            }

            // Any form field, file or PostData forces POST even when Verb says GET, and the change
            // stays in verb afterwards.
            if(postingData.Count > 0 || files.Count > 0 || (PostData != null && PostData.Length > 0)) {
                verb = HttpVerb.POST;
            }

            MemoryStream body = null;
            if(verb == HttpVerb.POST) {
                req.Method = "POST";

                // The body is assembled in memory first because the request stream may be opened
                // only after every header, including Range and ContentType, is set.
                body = new MemoryStream();
                StreamWriter writer = new StreamWriter(body);

                //文件上传
                if(files.Count > 0) {
                    //上传文件
                    string newLine = "\r\n";
                    // A GUID without dashes gives a 32-character hex boundary.
                    string boundary = Guid.NewGuid().ToString().Replace("-", "");
                    req.ContentType = "multipart/form-data; boundary=" + boundary;
                    //发送表单数据部分
                    foreach(string key in postingData.Keys) {
                        // Each text field part is a boundary line, a Content-Disposition line, a
                        // blank line and then the value.
                        writer.Write("--" + boundary + newLine);
                        writer.Write("Content-Disposition: form-data; name=\"{0}\"{1}{1}", key, newLine);
                        writer.Write(postingData[key] + newLine);
                    }
                    //发送文件数据
                    foreach(HttpUploadingFile file in files) {
                        writer.Write("--" + boundary + newLine);
                        writer.Write("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
                                     file.FieldName,
                                     file.FileName, newLine);
                        writer.Write("Content-Type: " + "application/octet-stream" + newLine + newLine);
                        // The writer buffers text, so it is flushed before the file bytes go
                        // straight into body; otherwise the part headers and the data would land
                        // out of order.
                        writer.Flush();
                        body.Write(file.Data, 0, file.Data.Length);
                        writer.Write(newLine);
                    }
                    // The closing boundary carries a trailing "--".
                    writer.Write("--" + boundary + "--" + newLine);
                } else {
                    // RequestContentType applies only to non-multipart bodies; the ContentType
                    // property, applied later, overrides whatever is chosen here.
                    req.ContentType = string.IsNullOrEmpty(RequestContentType) ? "application/x-www-form-urlencoded" : RequestContentType;
                    StringBuilder post = new StringBuilder();

                    //自定义数据
                    if(PostData != null && PostData.Length > 0) {
                        body.Write(PostData, 0, PostData.Length);
                        // PostData is consumed here; GetResponse kept a copy for a 307 resend.
                        PostData = null;
                    } else {
                        //表单数据
                        foreach(string key in postingData.Keys) {
                            // Keys and values are url-encoded with RequestEncoding when it is set,
                            // otherwise with HttpUtility's UTF-8 default. Example: fields a=1 and
                            // b="x y" produce "a=1&b=x+y&", and the next step drops the trailing
                            // ampersand.
                            if(RequestEncoding == null)
                                post.AppendFormat("{0}={1}&", HttpUtility.UrlEncode(key),
                                                  HttpUtility.UrlEncode(postingData[key]));
                            else
                                post.AppendFormat("{0}={1}&", HttpUtility.UrlEncode(key, RequestEncoding),
                                                  HttpUtility.UrlEncode(postingData[key], RequestEncoding));
                        }
                        if(post.Length > 0)
                            post.Length -= 1;
                        writer.Write(post.ToString());
                    }
                }

                // Flushing moves the text into body; disposing the writer would also close body,
                // so it is not disposed.
                writer.Flush();
            }

            // Range rules: with both values nonzero it sends bytes=Start-End, and with only
            // StartPoint it sends bytes=Start- to the end. A zero StartPoint sends no Range header
            // even when EndPoint is set.
            if(StartPoint != 0 && EndPoint != 0)
                req.AddRange(StartPoint, EndPoint);
            else if(StartPoint != 0 && EndPoint == 0)
                req.AddRange(StartPoint);
            
            // Overrides any type chosen above and is cleared after one use.
            if(!string.IsNullOrEmpty(ContentType)) {
                req.ContentType = ContentType;
                ContentType = null;
            }

            //标头设置完毕后再写入请求体
            if(body != null) {
                // Opening the request stream fixes the headers, which is why the body is written
                // last.
                using(Stream requestStream = req.GetRequestStream()) {
                    body.WriteTo(requestStream);
                }
            }

            return req;
        }

        /// <summary>
        ///     主机名是否与Cookie的域相同或属于其子域.
        /// </summary>
        private static bool MatchesDomain(string host, string domain) {
            domain = domain.TrimStart('.');
            return host.Equals(domain, StringComparison.OrdinalIgnoreCase) ||
                   host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     获得响应
        /// </summary>
        /// <returns>HttpWebResponse响应类型</returns>
        public HttpWebResponse GetResponse() {
            return GetResponse(null);
        }

        /// <summary>
        ///     获得响应
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>HttpWebResponse响应类型</returns>
        public HttpWebResponse GetResponse(string url) {
            if(!string.IsNullOrEmpty(url))
                Url = url;
            // Saved before CreateRequest clears PostData, so a 307 redirect can resend the same
            // raw body.
            byte[] postData = PostData;
            _req = CreateRequest();
            // With automatic redirects off, a 3xx reply arrives here as an ordinary response.
            _res = (HttpWebResponse)_req.GetResponse();
            ResponseStatusCode = _res.StatusCode;
            // With KeepContext on, response cookies are merged into Context.Cookies, created on
            // first use, and into the global collection if it is enabled. Url then becomes the
            // Referer for the next request.
            if(KeepContext) {
                if(Context.Cookies == null)
                    Context.Cookies = new CookieCollection();
                Context.Cookies.Add(_res.Cookies);
                if(Context.GlobalCookieCollection != null)
                    Context.GlobalCookieCollection.Add(_res.Cookies);
                Context.Referer = Url;
            }
            // Only 301, 302, 303 and 307 are followed, and only while AutoRedirect is on; any
            // other status is returned to the caller.
            if((ResponseStatusCode == HttpStatusCode.Found || ResponseStatusCode == HttpStatusCode.MovedPermanently ||
                ResponseStatusCode == HttpStatusCode.SeeOther || ResponseStatusCode == HttpStatusCode.TemporaryRedirect) && AutoRedirect) {
                string location = _res.Headers[HttpResponseHeader.Location];
                if(location.IndexOf("://") == -1)
                    location = new Uri(_req.RequestUri, location).AbsoluteUri;
                LocationRedirectEventArgs lre = null;
                // The event is raised only when a handler is attached. A handler that sets Cancel
                // makes this method return the redirect response itself.
                if(LocationRedirect != null) {
                    lre = new LocationRedirectEventArgs {Location = location, Cancel = false, Request = _req, Response = _res};
                    OnLocationRedirect(lre);
                }
                if(lre == null || !lre.Cancel) {
                    Url = location;
                    _res.Close();
                    _req.Abort();
                    //307重发原请求, 其余重定向以GET访问新地址
                    if(ResponseStatusCode == HttpStatusCode.TemporaryRedirect)
                        PostData = postData;
                    else if(verb == HttpVerb.POST) {
                        verb = HttpVerb.GET;
                        postingData.Clear();
                        files.Clear();
                    }
                    // Each hop re-enters GetResponse with the new Url, so cookies, Referer and the
                    // event apply per hop.
                    return GetResponse();
                }
            }
            // Set only for the final response, the one returned to the caller.
            ResponseHeaders = _res.Headers;
            return _res;
        }

        /// <summary>
        ///     获得响应流
        /// </summary>
        /// <returns>Stream响应流</returns>
        public Stream GetStream() {
            // The caller owns the stream; nothing here resets the client or closes the response.
            return GetResponse().GetResponseStream();
        }

        /// <summary>
        ///     获得字节序列
        /// </summary>
        public byte[] GetBytes() {
            HttpWebResponse res = GetResponse();
            return GetBytes(res);
        }

        /// <summary>
        /// Reads the body in 256-byte chunks and raises StatusUpdate after each one with the
        /// running count and ContentLength, which is -1 when the server sends no length.
        /// </summary>
        public byte[] GetBytes(HttpWebResponse res) {
            //流的总长度
            int total = (int)(res.ContentLength);

            MemoryStream content = new MemoryStream();
            //用来存储流的缓存
            byte[] buffer = new byte[256];

            Stream resStream = res.GetResponseStream();
            int i = resStream.Read(buffer, 0, buffer.Length);
            while(i > 0) {
                //写入缓存中
                content.Write(buffer, 0, i);

                OnStatusUpdate(new StatusUpdateEventArgs((int)content.Length, total));

                //继续读取
                i = resStream.Read(buffer, 0, buffer.Length);
            }
            // The raw body is now fully buffered in content, so the network stream can be closed
            // before decoding.
            resStream.Close();

            //回到流的开始位置
            content.Seek(0, SeekOrigin.Begin);
            //是否进行GZip解压
            if(res.ContentEncoding.Contains("gzip") && AutoDecodingGzip) {
                DecompressingEventArgs dea = null;
                if(DataDecompressing != null) {
                    dea = new DecompressingEventArgs {Cancel = false, ContentEncoding = res.ContentEncoding, Stream = content};
                    // A handler sees the compressed stream and can cancel, in which case the
                    // compressed bytes are returned unchanged. The stream is rewound afterwards in
                    // case the handler moved it.
                    OnDataCompressing(dea);
                }
                if(dea == null || dea.Cancel == false) {
                    //GZip解压
                    content.Seek(0, SeekOrigin.Begin);
                    MemoryStream outStream = new MemoryStream();
                    GZipStream gZipStream = new GZipStream(content, CompressionMode.Decompress);
                    buffer = new byte[2048];

                    int readedFlag;
                    while((readedFlag = gZipStream.Read(buffer, 0, buffer.Length)) > 0) {
                        outStream.Write(buffer, 0, readedFlag);
                    }

                    // Closing content also ends the decompressor's source; outStream then takes
                    // content's place.
                    content.Close();
                    content.Dispose();
                    //再把outStream的值传给原有的变量
                    content = outStream;
                }
            }
            //进行Deflate解压缩
            else if(res.ContentEncoding.Contains("deflate") && AutoDecodingGzip) {
                DecompressingEventArgs dea = null;
                if(DataDecompressing != null) {
                    dea = new DecompressingEventArgs {Cancel = false, ContentEncoding = res.ContentEncoding, Stream = content};
                    // Same event and cancel rule as for gzip, but the stream is not rewound after
                    // the handler runs.
                    OnDataCompressing(dea);
                }
                if(dea == null || dea.Cancel == false) {
                    MemoryStream outStream = new MemoryStream();
                    DeflateStream deflateStream = new DeflateStream(content, CompressionMode.Decompress);
                    buffer = new byte[2048];
                    int readedFlag;
                    while((readedFlag = deflateStream.Read(buffer, 0, buffer.Length)) > 0) {
                        outStream.Write(buffer, 0, readedFlag);
                    }
                    content.Close();
                    content.Dispose();

                    content = outStream;
                }
            }
            // ToArray copies the whole buffer regardless of the stream position.
            return content.ToArray();
        }

        #region 事件

        public event EventHandler<StatusUpdateEventArgs> StatusUpdate;

        private void OnStatusUpdate(StatusUpdateEventArgs e) {
            // Copying the delegate first keeps a handler removed on another thread from causing a
            // null call between the check and the invoke.
            EventHandler<StatusUpdateEventArgs> handler = StatusUpdate;
            if(handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Passed to DataDecompressing before gzip or deflate data is inflated.
        /// </summary>
        public class DecompressingEventArgs : EventArgs {
            /// <summary>
            ///     获取或设置是否取消.
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            ///     获取或设置要解压缩的数据流.
            /// </summary>
            public MemoryStream Stream { get; set; }

            /// <summary>
            ///     获取或设置一个值,指示内容编码。
            /// </summary>
            public string ContentEncoding { get; set; }

            public DecompressingEventArgs() {
                Cancel = false;
            }
        }

        public event EventHandler<DecompressingEventArgs> DataDecompressing;

        /// <summary>
        /// Despite its name it raises DataDecompressing; an override must call the base method to
        /// keep handlers firing.
        /// </summary>
        protected virtual void OnDataCompressing(DecompressingEventArgs e) {
            if(DataDecompressing != null)
                DataDecompressing(this, e);
        }

        /// <summary>
        /// Passed to LocationRedirect with the absolute target plus the current request and
        /// response; setting Cancel stops the client from following it.
        /// </summary>
        public class LocationRedirectEventArgs : EventArgs {
            /// <summary>
            ///     获取或设置一个值,指示是否取消默认行为.
            /// </summary>
            public bool Cancel { get; set; }

            /// <summary>
            ///     获取 Location标识头中的内容.
            /// </summary>
            public string Location { get; set; }

            /// <summary>
            ///     获取 请求
            /// </summary>
            public HttpWebRequest Request { get; set; }

            /// <summary>
            ///     获取 响应
            /// </summary>
            public HttpWebResponse Response { get; set; }


            public LocationRedirectEventArgs() {
                Cancel = false;
            }
        }

        public event EventHandler<LocationRedirectEventArgs> LocationRedirect;

        protected virtual void OnLocationRedirect(LocationRedirectEventArgs e) {
            if(LocationRedirect != null)
                LocationRedirect(this, e);
        }

        #endregion

        #region 获取字符串部分(及其编码获取)

        /// <summary>
        ///     获取字符串
        /// </summary>
        public string GetString() {
            // GetBytes sends the request, which also fills ResponseHeaders, and the charset lookup
            // reads those headers.
            return GetString(GetBytes());
        }

        /// <summary>
        ///     获取字符串
        /// </summary>
        /// <param name="url">URL</param>
        public string GetString(string url) {
            if(!String.IsNullOrEmpty(url))
                Url = url;
            return GetString();
        }

        /// <summary>
        ///     获取字符串
        /// </summary>        
        public string GetString(HttpWebResponse resp) {
            return GetString(GetBytes(resp));
        }

        /// <summary>
        /// Ticks of the last string decode, read by CreateRequest for Delay; zero means there is
        /// nothing to wait for yet.
        /// </summary>
        private long lastTicks = 0;

        /// <summary>
        ///     获得字符串
        /// </summary>
        public string GetString(byte[] data) {
            // Charset order: the Content-Type header, then a charset= marker in the body, then
            // DefaultEncoding; a name GetEncoding does not know also falls back to the default.
            string encoding = GetEncodingFromHeaders();
            if(encoding == null) {
                encoding = GetEncodingFromBody(data);
            }

            Encoding result;
            if(encoding == null) {
                result = defaultEncoding;
            } else {
                try {
                    result = Encoding.GetEncoding(encoding);
                } catch(ArgumentException) {
                    result = defaultEncoding;
                }
            }
            // Stamped after the download, so Delay is measured from when the previous result was
            // decoded.
            lastTicks = DateTime.Now.Ticks;
            string str = result.GetString(data);
            // Reset runs only after decoding because GetEncodingFromHeaders needs ResponseHeaders,
            // which Reset clears.
            if(AutoReset)
                Reset();
            return str;
        }

        /// <summary>
        ///     获得字符串
        /// </summary>
        public string GetString(Encoding encoding) {
            // An explicit encoding skips detection and does not update lastTicks, so Delay does
            // not count from this call.
            byte[] buffer = GetBytes(GetResponse());
            if(AutoReset)
                Reset();
            return encoding.GetString(buffer);
        }

        /// <summary>
        ///     从HTTP响应头获得编码类型.
        /// </summary>
        private string GetEncodingFromHeaders() {
            string strEncoding = null;
            //尝试从HTTP响应头中查找编码格式
            String contentType = ResponseHeaders["Content-Type"];
            if(contentType != null) {
                // Everything after "charset=" is kept, so "text/html; charset=gbk" gives "gbk".
                // Any trailing parameters stay attached, and GetEncoding then rejects the name and
                // the default is used.
                int start = contentType.IndexOf("charset=");
                if(start != -1)
                    strEncoding = contentType.Substring(start + 8);
            }
            return strEncoding;
        }

        /// <summary>
        ///     从HTML主体中得到编码类型.需要注意的是,现在的页面要做到主体中指定编码类型的要求还是不够现实的.
        /// </summary>
        /// <param name="data">请求到的字节流</param>
        private static string GetEncodingFromBody(byte[] data) {
            string result = null;
            // ASCII decoding is enough to find the marker; each non-ASCII byte becomes '?', so
            // character positions still match byte positions.
            string body = Encoding.ASCII.GetString(data);
            if(body != null) {
                //尝试从HTML主体内容中查找编码格式
                int start = body.IndexOf("charset=");
                if(start != -1) {
                    // In charset="utf-8" the first quote sits right after "=", so the search moves
                    // on to the closing quote and "\"utf-8\"" is trimmed to utf-8. In
                    // content="text/html; charset=gbk" the first quote found closes the attribute,
                    // and "gbk\"" is trimmed to gbk.
                    int end = body.IndexOf("\"", start);
                    //charset="..." 时跳过等号后的引号
                    if(end == start + 8)
                        end = body.IndexOf("\"", end + 1);
                    if(end != -1) {
                        int valueStart = start + 8;
                        result = body.Substring(valueStart, end - valueStart + 1);
                        result = result.Trim('>', '"');
                    }
                }
            }
            return result;
        }

        #endregion

        #region 流操作

        /// <summary>
        ///     获取HTTP HEAD的Content-Length头
        /// </summary>
        /// <returns>Content-Length头的整数值.</returns>
        public int HeadContentLength() {
            // Reset runs first, so pending fields, files and custom headers are dropped and
            // oldVerb is always GET. The returned length is -1 when the server sends none.
            Reset();
            HttpVerb oldVerb = verb;

            verb = HttpVerb.HEAD;
            using(HttpWebResponse response = GetResponse()) {
                verb = oldVerb;
                return (int)response.ContentLength;
            }
        }

        /// <summary>
        ///     存储请求到的数据到文件
        /// </summary>
        /// <param name="fileName">文件名.</param>
        public void SaveAsFile(string fileName) {
            SaveAsFile(fileName, FileExistsAction.Overwrite);
        }

        /// <summary>
        ///     存储请求到的数据到文件
        /// </summary>
        /// <param name="fileName">文件名.</param>
        /// <param name="existsAction">如果存在执行的操作.</param>
        public bool SaveAsFile(string fileName, FileExistsAction existsAction) {
            // Downloads and resets before touching the file, so the client is reset even if the
            // write then fails.
            byte[] data = GetBytes(GetResponse());

            if(AutoReset)
                Reset();
            switch(existsAction) {
                case FileExistsAction.Overwrite: {
                    using(BinaryWriter stream = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write))) {
                        stream.Write(data);
                    }
                    return true;
                }
                case FileExistsAction.Append: {
                    using(BinaryWriter stream = new BinaryWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write))) {
                        stream.Write(data);
                    }
                    return true;
                }
                default: {
                    // Any action other than Overwrite or Append writes only when the file does not
                    // exist yet, and returns false otherwise.
                    if(!File.Exists(fileName)) {
                        using(
                            BinaryWriter stream =
                                new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write))) {
                            stream.Write(data);
                        }
                        return true;
                    }
                    return false;
                }
            }
        }

        #endregion
    }
}
