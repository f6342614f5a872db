/*
 * Runs an OAuth2 authorization-code flow through a WinForms WebBrowser and trades the code, or a
 * refresh token, for tokens at the provider's token endpoint. AcquireTokenAsync builds the
 * authorization URL on a pool thread and navigates the browser through Invoke. It then blocks on a
 * one-shot gate until AuthZCodeReceived sees the redirect page load, reads the browser's current
 * URL and hands it to ReceiveAuthZCodeAsync, which checks the state and posts the code. Only
 * AuthZCodeReceived releases that wait, so it has to be subscribed to the browser's
 * DocumentCompleted event. Provider settings, credentials and HTTP settings are shared and read
 * under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Windows.Forms;
using DravoNor.FB.Spf.OAuth2.Utils;
using Newtonsoft.Json;

namespace DravoNor.FB.Spf.OAuth2 {
    public class OAuth2Client {

        public OAuth2Client() {}

        /// <summary>
        /// Guards op, credentials and http, so the properties and the request-building blocks below
        /// each see one consistent set of settings.
        /// </summary>
        private readonly object locker = new Object();
        /// <summary>
        /// Count 1 makes this a one-shot gate: Reset puts the count back to 1, and a single Signal
        /// drops it to zero and releases Wait.
        /// </summary>
        private readonly CountdownEvent condition = new CountdownEvent(1);
        private OpenIDProviderSettings op;
        private IClientCredentials credentials;
        /// <summary>
        /// Starts non-null, so CreateHttpClient can be called without any setup by the caller.
        /// </summary>
        private HttpSettings http = new HttpSettings(); // tiemout, proxy, ...

        public OpenIDProviderSettings OPSettings { get { lock (this.locker) { return this.op; } } set { lock (this.locker) { this.op = value; }}}

        public IClientCredentials ClientCredentials { get { lock(this.locker) { return this.credentials; }} set { lock(this.locker) { this.credentials = value; }}}

        public HttpSettings HttpSettings { get { lock (this.locker) { return this.http; } } set { lock (this.locker) { this.http = value; } } }

        /// <summary>
        /// Only scheme, host and path are compared, not port or query, so any load of the redirect
        /// page releases the waiter, with or without a code in it.
        /// </summary>
        public void AuthZCodeReceived(object sender, WebBrowserDocumentCompletedEventArgs args) {

            Uri uri = this.OPSettings.RedirectURI;
            if (args.Url.Scheme == uri.Scheme && args.Url.Host == uri.Host && args.Url.AbsolutePath == uri.AbsolutePath) {
                Logger.Info(this, String.Format("<--- Browser: {0}", args.Url.GetLeftPart(UriPartial.Path)));

                // こちらでは認可を受けたかどうかを知ることはできない。
                this.condition.Signal();
                Logger.Info(this, "Notify accepting authz code.");
            }
        }

        public async Task<TokenHolder> AcquireTokenAsync(WebBrowser browser, OAuth2RequestOptions options = null) {
            return await this.AcquireTokenAsync(browser, CancellationToken.None, options);
        }

        /// <summary>
        /// The work runs on a pool thread because the wait blocks; the browser is touched only
        /// through Invoke, since WinForms controls belong to the UI thread. The lambda returns
        /// ReceiveAuthZCodeAsync's task, which Task.Run unwraps, so the result is the token after
        /// the exchange has finished.
        /// </summary>
        public async Task<TokenHolder> AcquireTokenAsync(WebBrowser browser, CancellationToken canceller, OAuth2RequestOptions options = null) {

            try {
                return await Task.Run(() => {

                    Logger.Info(this, "*** Begin AcquireTokenAsync() ***");

                    // Fresh values for each call; the state is checked against the redirect in
                    // ReceiveAuthZCodeAsync.
                    string state = Guid.NewGuid().ToString();
                    string nonce = Guid.NewGuid().ToString();
                    string uri = null;

                    lock (this.locker) {
                        // Fails before any navigation, so the gate is never reset or waited on.
                        if (String.IsNullOrEmpty(this.op.EndpointAuthZ)) {
                            throw new ArgumentNullException("EndpointAuthZ");
                        }

                        var dict = new Dictionary<string, string>{
                            {"client_id", this.credentials.Username},
                            {"redirect_uri", this.op.RedirectURI.ToString()},
                            {"response_type", "code"},
                            {"state", state},
                            {"nonce", nonce}
                        };
                        // Scopes are joined with spaces, e.g. {"openid","profile"} gives "openid
                        // profile"; a null or empty array leaves scope out.
                        if (this.op.Scope != null && this.op.Scope.Length > 0) {
                            dict["scope"] = String.Join(" ", this.op.Scope);
                        }
                        var paramsList = dict.ToList();
                        if (options != null) {
                            // Option parameters are appended after the defaults as a list, so a
                            // key already present is sent twice instead of replaced.
                            paramsList = paramsList.Concat(options.ToQueryParameters()).ToList();
                        }

                        uri = $"{this.op.EndpointAuthZ}?{String.Join("&", paramsList.Select((pair) => $"{URLEncoder.Encode(pair.Key)}={URLEncoder.Encode(pair.Value)}"))}";
                    }

                    Logger.Info(this, String.Format("---> Browser: {0}", uri));
                    // Reset comes before Navigate so that a signal left over from an earlier run
                    // can't release the wait early, and the signal from this navigation can't be
                    // lost.
                    this.condition.Reset();
                    browser.Invoke(new Action(() => browser.Navigate(uri)));
                    Logger.Info(this, "Wait accepting authz code...");

                    // Has no timeout; only the signal or the token ends it, and cancelling throws
                    // OperationCanceledException.
                    this.condition.Wait(canceller);
                    // Once released, the browser's current URL, read on the UI thread, is taken as
                    // the redirect carrying the code and state.
                    Logger.Info(this, "Notified accepting authz code.");

                    // acquire token
                    return this.ReceiveAuthZCodeAsync((Uri) browser.Invoke(new Func<Uri>(() => browser.Url)), state, nonce, canceller);
                }, canceller);
            }
            catch (OperationCanceledException ex) {
                // Cancellation is logged at Info level and rethrown; every other failure is logged
                // as an error below.
                Logger.Info(this, $"{ex.GetType()}: {ex.Message}");
                throw;
            }
            catch (Exception ex) {
                Logger.Error(this, $"{ex.GetType()}: {ex.Message}");
                throw;
            }
            finally {
                Logger.Info(this, "*** End AcquireTokenAsync() ***");
            }
        }

        public async Task<TokenHolder> RefreshTokenAsync(string token) {
            return await this.RefreshTokenAsync(token, CancellationToken.None);
        }

        public async Task<TokenHolder> RefreshTokenAsync(string token, CancellationToken canceller) {

            // This check sits outside the try, so it isn't logged, and because the method is async
            // the exception surfaces only when the task is awaited.
            if (token == null) {
                throw new ArgumentNullException("Refresh token");
            }

            try {
                return await Task.Run(async() => {

                    Logger.Info(this, "*** Begin RefreshTokenAsync() ***");

                    // create query
                    FormUrlEncodedContent content = null;

                    lock (this.locker) {
                        var parameters = new Dictionary<string, string>{
                            {"grant_type", "refresh_token"},
                            {"refresh_token", token}
                        };

                        // The form is passed to the credentials before encoding, inside the lock
                        // so the credentials can't change while it is built.
                        this.credentials.Attach(parameters);
                        content = new FormUrlEncodedContent(parameters);
                    }

                    // send request
                    HttpResponseMessage response;
                    // A new client is made from the current HTTP settings for each request and
                    // disposed once the post returns.
                    using (var client = this.HttpSettings.CreateHttpClient()) {
                        var endpoint = this.OPSettings.EndpointToken;
                        Logger.Info(this, String.Format("---> Call endpoint: [POST] {0}", endpoint));
                        response = await client.PostAsync(new Uri(endpoint), content, canceller);
                        Logger.Info(this, String.Format("<--- Call endpoint: [POST] ({0}) {1}", response.StatusCode, endpoint));
                    }

                    // receive response
                    string result = await response.Content.ReadAsStringAsync();

                    // A 400 body is parsed as a JSON error object; 407 becomes a proxy error; any
                    // other status from 300 to 599, e.g. 302, becomes BadOAuth2ResponseException;
                    // anything else is deserialized as tokens.
                    if (response.StatusCode == HttpStatusCode.BadRequest) {
                        throw this.CreateOAuth2Exception(JsonConvert.DeserializeObject<Dictionary<string, string>>(result), $"Sending refresh token responses error. HTTP status: {(int) response.StatusCode}");
                    }
                    else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                        throw this.CreateOAuth2Exception<ProxyUnauthorizedEception>($"During sending refresh token, proxy authentication is failed. HTTP status: {(int) response.StatusCode}");
                    }
                    else if (300 <= (int) response.StatusCode && (int) response.StatusCode < 600) {
                      throw this.CreateOAuth2Exception<BadOAuth2ResponseException>($"Sending refresh token responses unexpected result. HTTP status: {(int) response.StatusCode}");
                    }

                    return JsonConvert.DeserializeObject<TokenHolder>(result);
                }, canceller);
            }
            catch (OperationCanceledException ex) {
                Logger.Info(this, $"{ex.GetType()}: {ex.Message}");
                throw;
            }
            catch (Exception ex) {
                Logger.Error(this, $"{ex.GetType()}: {ex.Message}");
                throw;
            }
            finally {
                Logger.Info(this, "*** End RefreshTokenAsync() ***");
            }
        }

        private async Task<TokenHolder> ReceiveAuthZCodeAsync(Uri redirectUri, string state, string nonce, CancellationToken canceller) {

            Logger.Info(this, string.Format("Received redirect URI: {0}", redirectUri.GetLeftPart(UriPartial.Path)));

            // Drops the leading '?', splits on '&' and then on the first '=', unescaping values
            // only: "?code=a%2Bb&state=x" gives {code: "a+b", state: "x"}. A repeated key makes
            // ToDictionary throw, and a fragment with no '=' fails on pair[1].
            var queryparams = redirectUri.Query.Substring(1).Split('&').Select(fragment => fragment.Split(new[] {'='}, 2)).ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1]));

            // 認可サーバからのレスポンスに設定されたstate値を確認する為の処理
            if(!queryparams.ContainsKey("state")) {
                throw this.CreateOAuth2Exception<BadOAuth2RequestException>($"Redirect URI doesn't inculde the 'state' parameter. Query string: {redirectUri.Query}");
            }
            // A mismatch means the redirect doesn't belong to the request this call sent.
            if(queryparams["state"] != state) {
                throw this.CreateOAuth2Exception<BadOAuth2RequestException>($"The value of the 'state' parameter in Redirect URI is diffeent from sending 'state' value. expected: {state}, actual: {queryparams["state"]}");
            }
            // The error is read only after the state has matched, and its error and
            // error_description go into the exception.
            if (queryparams.ContainsKey("error")) {
                throw this.CreateOAuth2Exception(queryparams, "Authorized request had illegal parameter(s).");
            }

            // create query
            FormUrlEncodedContent content = null;

            lock (this.locker) {
                // Indexing throws KeyNotFoundException when the redirect holds neither an error
                // nor a code.
                var parameters = new Dictionary<string, string>{
                    { "code", queryparams["code"] },
                    { "grant_type", "authorization_code" },
                    { "redirect_uri", this.op.RedirectURI.ToString() }
                };

                this.credentials.Attach(parameters);
                content = new FormUrlEncodedContent(parameters);
            }

            // send request
            HttpResponseMessage response;
            using (var client = this.HttpSettings.CreateHttpClient()) {
                var endpoint = this.OPSettings.EndpointToken;
                Logger.Info(this, String.Format("---> Call endpoint: [POST] {0}", endpoint));
                response = await client.PostAsync(new Uri(endpoint), content, canceller);
                Logger.Info(this, String.Format("<--- Call endpoint: [POST] ({0}) {1}", response.StatusCode, endpoint));
            }

            // receive response
            string result = await response.Content.ReadAsStringAsync();

            // Same mapping as for refresh, except that the generic failure range starts at 400, so
            // a 3xx status is deserialized as tokens.
            if (response.StatusCode == HttpStatusCode.BadRequest) {
                throw this.CreateOAuth2Exception(JsonConvert.DeserializeObject<Dictionary<string, string>>(result), $"Sending authz code responses error. HTTP status: {(int) response.StatusCode}");
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                throw this.CreateOAuth2Exception<ProxyUnauthorizedEception>($"During sending authz code, proxy authentication is failed. HTTP status: {(int) response.StatusCode}");
            }
            else if (400 <= (int) response.StatusCode && (int) response.StatusCode < 600) {
              throw this.CreateOAuth2Exception<BadOAuth2ResponseException>($"Sending authz code responses unexpected result. HTTP status: {(int) response.StatusCode}");
            }

            return JsonConvert.DeserializeObject<TokenHolder>(result);
        }

        /// <summary>
        /// Calls TEx's constructor that takes one string by reflection, since a generic type
        /// parameter can't be constructed with arguments directly.
        /// </summary>
        private TEx CreateOAuth2Exception<TEx>(string message) where TEx: OAuth2Exception {
            return typeof(TEx).InvokeMember(
                null,
                BindingFlags.CreateInstance,
                null, null,
                new Object[] {message}) as TEx;
        }

        /// <summary>
        /// An absent error or error_description is passed as null to OAuth2Exception.Create.
        /// </summary>
        private OAuth2Exception CreateOAuth2Exception(IDictionary<string, string> parameters, string message) {
            return OAuth2Exception.Create(
                parameters.ContainsKey("error") ? parameters["error"] : null,
                parameters.ContainsKey("error_description") ? parameters["error_description"] : null,
                message);
        }
    }
}
