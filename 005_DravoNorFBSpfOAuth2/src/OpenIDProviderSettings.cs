/*
 * Plain holder for the provider endpoints, redirect address and scopes that OAuth2Client reads.
 */
using System;

namespace DravoNor.FB.Spf.OAuth2 {
    public class OpenIDProviderSettings {

        public string RedirectURL { get; set; }

        /// <summary>
        /// Parsed anew on each read; a null or malformed RedirectURL throws here.
        /// </summary>
        public Uri RedirectURI { get { return new Uri(this.RedirectURL); }}

        public string EndpointAuthZ { get; set; }

        public string EndpointToken { get; set; }

        public string[] Scope { get; set; } = new string[0];

	}
}
