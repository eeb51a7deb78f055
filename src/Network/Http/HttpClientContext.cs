/*
 * Holds state shared across requests, possibly by several Client instances: session cookies, an
 * optional global cookie collection and the Referer. Client reads all three when building each
 * request but writes them back only when KeepContext is on.
 */
using System.Net;

namespace FSLib.Network.Http {
    public class HttpClientContext {
        private CookieCollection cookies;
        private string referer;

        /// <summary>
        ///     获取或设置Cookies集合.
        /// </summary>
        public CookieCollection Cookies {
            get { return cookies; }
            set { cookies = value; }
        }

        /// <summary>
        ///     获取或设置全局Cookies集合.
        /// </summary>
        public CookieCollection GlobalCookieCollection { get; set; }

        /// <summary>
        ///     获取或设置Referer值.
        /// </summary>
        public string Referer {
            get { return referer; }
            set { referer = value; }
        }
    }
}
