/*
 * Holds per-client HTTP options and turns them into a new HttpClient for each token request,
 * routing through Proxy when one is set.
 */
using System;
using System.Net;
using System.Net.Http;

namespace DravoNor.FB.Spf.OAuth2 {

    public class HttpSettings {

        public IWebProxy Proxy { get; set; } = null;
        public bool SSLVerify { get; set; } = true;
        /// <summary>
        /// Passed to TimeSpan.FromMilliseconds; the default -1 gives HttpClient an infinite
        /// timeout.
        /// </summary>
        public int Tiemout { get; set; } = -1; // milliseconds

        public HttpSettings() {}

        internal void SSLInitialize() {
            // Sets the process-wide ServicePointManager protocol list, so it affects every
            // connection in the process, not just this client's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        internal HttpClient CreateHttpClient() {

            this.SSLInitialize();

            if (this.Proxy != null) {
                HttpClient client = new HttpClient(new HttpClientHandler{ Proxy = this.Proxy, UseProxy = true });
                client.Timeout = TimeSpan.FromMilliseconds(this.Tiemout);
                return client;
            }
            else {
                return new HttpClient{ Timeout = TimeSpan.FromMilliseconds(this.Tiemout) };
            }
        }
    }
}
