/*
 * Runs an OAuth2 authorization-code login against an authorization server. GetLoginUri builds the
 * URL a browser opens, and GetAuthCode picks the code out of each navigated URI into _authCode.
 * GetToken then exchanges that code for tokens, while RefreshToken works from token info saved
 * earlier. Both post a form with a freshly signed JWT client assertion, validate the returned
 * tokens against public keys fetched once from the JWK endpoint, and save or clear the result
 * through the UserConfigRegHandler singleton. _processing makes a token request return
 * LoginProcessing while another is in flight, and failures map to AuthorizationError values, some
 * with a message box.
 */
using TalviTec.SymeDor.Subscription.Authorize.AuthToken;
using TalviTec.SymeDor.Subscription.Authorize.Client;
using TalviTec.SymeDor.Subscription.Authorize.JWK;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Security;

using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using JWTHeader = TalviTec.SymeDor.Subscription.Authorize.Client.JWTHeader;
using Payload = TalviTec.SymeDor.Subscription.Authorize.Client.Payload;

namespace TalviTec.SymeDor.Subscription.Authorize
{
    /// <summary>
    /// 認証・認可クラス
    /// </summary>
    class Authorization
    {
        /// <summary>
        /// Matched as an integer case in getAuthenticatedTokens' status switch; on a match the
        /// connect-error message is shown and NetworkError is returned.
        /// </summary>
        private const int ConnectErrorStatusCode = -2146697211;

        private Uri _serverUri { get; set; }
        private string _clientId { get; set; }
        private Uri _redirectUri { get; set; }
        private string _scope { get; set; }
        /// <summary>
        /// Endpoint URIs are derived once in the constructor and never changed afterwards.
        /// </summary>
        private Uri _authorizationUri { get; set; }
        private Uri _accessTokenUri { get; set; }
        private Uri _refreshTokenUri { get; set; }
        private Uri _jwkUri { get; set; }
        private Uri _sorryServerUri { get; set; }
        /// <summary>
        /// Empty until GetAuthCode finds a code in the redirect query; GetToken refuses to post
        /// while it is null or empty.
        /// </summary>
        private String _authCode { get; set; }
        /// <summary>
        /// Filled lazily by getAuthenticatePublicKey; it stays null after a failed fetch, so the
        /// next validation tries the JWK endpoint again.
        /// </summary>
        private KeyInfo[] _publicKeys { get; set; }
        /// <summary>
        /// Checked at the start of both token requests and reset in their finally blocks.
        /// </summary>
        private Boolean _processing { get; set; }

        /// <summary>
        /// 環境にあったプロキシサーバを設定する。
        /// </summary>
        public IWebProxy Proxy { get; set; }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="serverUrl">認証に利用するサーバのURL</param>
        /// <param name="clientid">クライアントIDの文字列</param>
        /// <param name="redirectUrl">認証時のリダイレクトURL</param>
        /// <param name="scope">認証時のスコープ</param>
        public Authorization(String serverUrl, String clientid, String redirectUrl, String scope)
        {
            // new Uri throws for a null, relative or malformed serverUrl or redirectUrl, so a bad
            // argument fails here rather than at login time.
            _serverUri = new Uri(serverUrl);
            _clientId = clientid;
            _redirectUri = new Uri(redirectUrl);
            _scope = scope;

            //// OpenAM
            _authorizationUri = new Uri(_serverUri, "/amserver/oauth2/authorize");
            // Paths start with '/', so any path in serverUrl is dropped and only scheme, host and
            // port are kept; the access and refresh requests share one endpoint.
            _refreshTokenUri = new Uri(_serverUri, "/amserver/oauth2/access_token");
            _accessTokenUri = new Uri(_serverUri, "/amserver/oauth2/access_token");
            // The sorry page is absolute rather than relative to the server; GetAuthCode compares
            // navigated URIs against it.
            _sorryServerUri = new Uri("https://auth-portal.example/gen/spf/auth/etc/sorry.html");
            _jwkUri = new Uri(_serverUri, "/amserver/oauth2/connect/jwk_uri");

            //// Keycloak
            string sdomain = GetDomainName(serverUrl);
            // GetDomainName keeps the last two dot-separated pieces of the raw URL string; when
            // they equal the resource value, every endpoint and the sorry page are replaced with
            // the alternate realm set.
            if (Properties.Resources.INFO_SERVER_DOMAIN_FF == sdomain)
            {
                _authorizationUri = new Uri(_serverUri, "/auth/realms/spf/protocol/openid-connect/auth");
                _refreshTokenUri = new Uri(_serverUri, "/auth/realms/spf/protocol/openid-connect/token");
                _accessTokenUri = new Uri(_serverUri, "/auth/realms/spf/protocol/openid-connect/token");
                _jwkUri = new Uri(_serverUri, "/auth/realms/spf/protocol/openid-connect/certs");
                _sorryServerUri = new Uri("https://auth-portal-alt.example/gen/spf/auth/etc/sorry.html");
            }

            // Starting empty means GetToken returns AuthCodeNotFound until GetAuthCode has
            // succeeded.
            _authCode = string.Empty;
            // ORs TLS 1.1 and 1.2 into the process-wide setting, keeping protocols already
            // enabled; it affects every WebClient in the process, including the ones this class
            // creates.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }


        /// <summary>
        /// 認証・認可ログイン画面を表示するときのURLを取得する。
        /// </summary>
        /// <returns></returns>
        public Uri GetLoginUri()
        {
            // Only the query is replaced; scheme, host and path come from the authorization
            // endpoint.
            UriBuilder uriBuilder = new UriBuilder(_authorizationUri);

            // ParseQueryString on an empty string gives a collection whose ToString URL-encodes
            // each value, e.g. a scope of "openid profile" becomes "scope=openid+profile".
            System.Collections.Specialized.NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("response_type", "code");
            query.Add("client_id", _clientId);
            query.Add("redirect_uri", _redirectUri.AbsoluteUri);
            query.Add("scope", _scope);
            uriBuilder.Query = query.ToString();

            return uriBuilder.Uri;
        }

        /// <summary>
        /// WebBrowserでナビゲートした時点のURIから認可コードを取得する。
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public AuthorizationError GetAuthCode(Uri uri)
        {
            // Returned unchanged when the URI matches neither the sorry page nor the redirect URI,
            // e.g. for intermediate login pages.
            AuthorizationError result = AuthorizationError.AuthCodeNotFound;
            // Both checks run in order, so a redirect-URI match would overwrite the
            // ServiceUnavailable result.
            if (Common.Utility.IsSameUriString(uri, _sorryServerUri))
            {
                result = AuthorizationError.ServiceUnavailable;
            }
            if (Common.Utility.IsSameUriString(uri, _redirectUri))
            {
                // Only the query part is passed; ParseQueryString drops its leading '?'.
                result = getAuthenticationCode(uri.Query);
            }
            return result;
        }

        /// <summary>
        /// トークンの取得要求を行う。
        /// </summary>
        /// <returns></returns>
        public AuthorizationError GetToken()
        {
            Logger.WriteTraceLog("GetToken : in.");

            // Precondition: GetAuthCode must have stored a code, otherwise nothing is sent.
            if (string.IsNullOrEmpty(_authCode))
            {
                Logger.WriteTraceLog(string.Format("GetToken : _authCode is null. [return={0}]", AuthorizationError.AuthCodeNotFound));
                return AuthorizationError.AuthCodeNotFound;
            }

            string tokenString = string.Empty;
            // tokenString is filled only on a successful post; every failure path leaves it empty
            // and returns the reason.
            AuthorizationError result = getAuthenticatedTokens(ref tokenString);
            Logger.WriteTraceLog(string.Format("GetToken : getAuthenticatedTokens() call. [result={0}]", result));

            // An empty body means the request failed, so its error code (e.g. NetworkError or
            // LoginProcessing) is passed through without validation.
            if (string.IsNullOrEmpty(tokenString))
            {
                Logger.WriteTraceLog(string.Format("GetToken : tokenString is null. [return={0}]", result));
                return result;
            }

            TokenInfo tokenInfo = TokenInfo.FromJsonString(tokenString);

            // Validation uses the cached keys, or fetches them on first use.
            TokenError tokenError = tokenInfo.Validate(getAuthenticatePublicKey());
            Logger.WriteTraceLog(string.Format("GetToken : getAuthenticatePublicKey() call. [errorCode={0}]", tokenError));

            // Success saves and persists the tokens; InvalidScope and InvalidGrant persist a
            // cleared state so the next refresh needs a full login; any other error leaves the
            // stored token untouched.
            switch (tokenError)
            {
                case TokenError.Success: // Success
                    SetTokenInfo(tokenInfo);
                    Logger.WriteTraceLog(string.Format("GetToken : save token."));
                    break;
                case TokenError.InvalidScope:
                case TokenError.InvalidGrant:
                    SetTokenInfo(null);
                    Logger.WriteTraceLog(string.Format("GetToken : delete token."));
                    break;
                default:
                    break;
            }
            Logger.WriteTraceLog("GetToken : out.");

            // The caller gets the validation result mapped to AuthorizationError, not the HTTP
            // result.
            return makeAuthorizationError(tokenError);
        }

        /// <summary>
        /// リフレッシュトークンを利用して、アクセストークンのリフレッシュを行う。
        /// </summary>
        /// <returns></returns>
        public AuthorizationError RefreshToken(Boolean deserialize, Boolean lessGUI, Boolean refreshAlways)
        {
            Logger.WriteTraceLog("RefreshToken : in.");

            // With deserialize true the token info is reloaded from storage first; otherwise the
            // in-memory copy is used.
            TokenInfo tokenInfo = GetTokenInfo(deserialize);
            // With no saved refresh token a full login is needed, signalled as AuthCodeNotFound.
            if (tokenInfo == null || string.IsNullOrEmpty(tokenInfo.RefreshToken))
            {
                Logger.WriteTraceLog(string.Format("RefreshToken : no refresh token. [return={0}]", AuthorizationError.AuthCodeNotFound));
                return AuthorizationError.AuthCodeNotFound;
            }

            // The stored refresh token is encrypted; if decryption yields nothing, the stored
            // token is wiped so a broken value is not retried.
            string refreshToken = CryptoToken.DecryptToken(tokenInfo.RefreshToken);
            if (string.IsNullOrEmpty(refreshToken))
            {
                Logger.WriteTraceLog(string.Format("RefreshToken : token decrypt error. [return={0}]", AuthorizationError.Unexpected));
                SetTokenInfo(null);
                return AuthorizationError.Unexpected;
            }
            Logger.WriteTraceLog("RefreshToken : DecryptToken() call.");

            // refreshAlways skips both date checks and always posts.
            if (refreshAlways == false)
            {
                // A refresh happens at most once per calendar day: if the date matches the last
                // check date, Success is returned without any network call.
                if (NeedTokenRefresh() == false)
                {
                    Logger.WriteTraceLog(string.Format("RefreshToken : authorization is not need. [return={0}]", AuthorizationError.Success));
                    return AuthorizationError.Success;
                }

                // lessGUI never calls the server. Since the dates differ here, the span is never
                // 0: a check 3 days ago gives 3 and Success, while 7 or more days, or a negative
                // span from a clock set back, gives AuthCodeNotFound.
                if (lessGUI == true)
                {
                    int checkSpan = GetTokenRefreshSpan();
                    Logger.WriteTraceLog(string.Format("RefreshToken : GetTokenRefreshSpan() call. [checkSpan={0}]", checkSpan));
                    if ((0 < checkSpan) && (checkSpan < 7))
                    {
                        Logger.WriteTraceLog(string.Format("RefreshToken : lessGUI Success. [return={0}]", AuthorizationError.Success));
                        return AuthorizationError.Success;
                    }
                    else
                    {
                        Logger.WriteTraceLog(string.Format("RefreshToken : lessGUI Error. [return={0}]", AuthorizationError.AuthCodeNotFound));
                        return AuthorizationError.AuthCodeNotFound;
                    }
                }
            }

            string  tokenString = string.Empty;
            // On success tokenString holds the raw JSON body; on failure it is empty and result
            // says why.
            AuthorizationError result = refreshAuthenticatedTokens(refreshToken, ref tokenString);
            Logger.WriteTraceLog(string.Format("RefreshToken : refreshAuthenticatedTokens() call. [result={0}]", result));

            // A failed refresh with refreshAlways true returns its error unchanged; without it,
            // only NetworkError qualifies for the grace period below.
            if (string.IsNullOrEmpty(tokenString))
            {
                if (refreshAlways == false)
                {
                    if (result == AuthorizationError.NetworkError)
                    {
                        // Grace period: a last check 1 to 6 days ago turns the network failure
                        // into Success; from 4 days on the user is warned, e.g. span 5 shows 7 - 5
                        // = 2 days left.
                        int checkSpan = GetTokenRefreshSpan();
                        Logger.WriteTraceLog(string.Format("RefreshToken : GetTokenRefreshSpan() call. [checkSpan={0}]", checkSpan));
                        if ((0 < checkSpan) && (checkSpan < 7))
                        {
                            // チェック結果が最大使用期間（7日）の3日以下の場合は、超過までの残り日数を通知
                            if (checkSpan >= 4)
                            {
                                // 【Information】認証エラーメッセージ
                                System.Windows.Forms.MessageBox.Show(
                                    String.Format(Properties.Resources.LicenceErrorMessage, (7 - checkSpan).ToString()),
                                    Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            }
                            Logger.WriteTraceLog(string.Format("RefreshToken : Success. [return={0}]", AuthorizationError.Success));
                            // Success lets the caller continue offline; no token info is saved or
                            // changed here.
                            result = AuthorizationError.Success;
                        }
                        else
                        {
                            Logger.WriteTraceLog(string.Format("RefreshToken : Error. [return={0}]", result));
                        }
                    }
                    else
                    {
                        Logger.WriteTraceLog(string.Format("RefreshToken : Error. [return={0}]", result));
                    }
                }
                return result;
            }

            tokenInfo = TokenInfo.FromJsonString(tokenString);

            TokenError tokenError = tokenInfo.Validate(getAuthenticatePublicKey());
            Logger.WriteTraceLog(string.Format("RefreshToken : getAuthenticatePublicKey() call. [errorCode={0}]", tokenError));

            // Same outcome handling as GetToken: save on success, clear on scope or grant errors,
            // otherwise keep.
            switch (tokenError)
            {
                case TokenError.Success: // Success
                    SetTokenInfo(tokenInfo);
                    Logger.WriteTraceLog(string.Format("RefreshToken : save token."));
                    break;
                case TokenError.InvalidScope:
                case TokenError.InvalidGrant:
                    SetTokenInfo(null);
                    Logger.WriteTraceLog(string.Format("RefreshToken : delete token."));
                    break;
                default:
                    break;
            }
            Logger.WriteTraceLog("RefreshToken : out.");

            return makeAuthorizationError(tokenError);
        }

        #region private functions

        /// <summary>
        /// アクセストークンを取得する。
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private AuthorizationError getAuthenticatedTokens(ref string json)
        {
            try
            {
                // A second token request while one is posting returns LoginProcessing instead of
                // posting again.
                if (_processing)
                {
                    return AuthorizationError.LoginProcessing;
                }

                _processing = true;

                NameValueCollection parameter = HttpUtility.ParseQueryString(string.Empty);
                parameter.Add("grant_type", "authorization_code");
                parameter.Add("redirect_uri", _redirectUri.AbsoluteUri);
                parameter.Add("code", _authCode);
                parameter.Add("client_assertion_type", "urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                // createJWT is called per request, so each post carries a new jti and a
                // five-minute expiry.
                parameter.Add("client_assertion", createJWT());

                using (WebClient webClient = new WebClient())
                {
                    // The form body is URL-encoded by the collection's ToString, so the header has
                    // to say so.
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    // Without an assigned Proxy the WebClient keeps its default proxy.
                    if (Proxy != null)
                    {
                        webClient.Proxy = Proxy;
                    }
                    // UploadString sends a POST; any non-success status raises a WebException,
                    // handled below.
                    json = webClient.UploadString(_accessTokenUri, parameter.ToString());
                }

                return AuthorizationError.Success;
            }
            catch (WebException ex)
            {
                // Cleared on every failure path so callers can treat an empty string as failure.
                json = string.Empty;

                // There is no HTTP response when the connection itself fails (name resolution,
                // refused connection, timeout); this returns NetworkError with no message box.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                    return AuthorizationError.NetworkError;
                }

                // Switching on the int value lets the negative constant serve as a case label next
                // to the HTTP codes.
                switch ((int)response.StatusCode)
                {
                    case (int)HttpStatusCode.ProxyAuthenticationRequired:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.ProxyAuthErrorMessage,
                            Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.ProxyAuthenticationRequired);
                        return AuthorizationError.ProxyAuthenticationRequired;
                    case ConnectErrorStatusCode:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.ConnectErrorMessage,
                            Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                        return AuthorizationError.NetworkError;
                    case (int)HttpStatusCode.RequestTimeout:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.TimeoutErrorMessage,
                            Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.OtherError);
                        return AuthorizationError.OtherError;
                    case (int)HttpStatusCode.BadRequest:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.BadRequestErrorMessage,
                            Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.InvalidRequest);
                        return AuthorizationError.InvalidRequest;
                    case (int)HttpStatusCode.ServiceUnavailable:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.UnavailableErrorMessage,
                            Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.ServiceUnavailable);
                        return AuthorizationError.ServiceUnavailable;
                    // Any other 5xx shows the server-error message and returns OtherError;
                    // remaining codes such as 401 or 404 show the generic message with the number
                    // and return Unexpected.
                    default:
                        if ((500 <= (int)response.StatusCode) && ((int)response.StatusCode < 600))
                        {
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.No500ErrorMessage,
                                Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            Logger.WriteErrorLog(ex, authError: AuthorizationError.OtherError);
                            return AuthorizationError.OtherError;
                        }
                        System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.NetworkErrorMessage, (int)response.StatusCode),
                           Properties.Resources.ErrorMsgBoxTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.Unexpected);
                        return AuthorizationError.Unexpected;
                }
            }
            catch (Exception ex)
            {
                json = string.Empty;
                Logger.WriteErrorLog(ex, authError: AuthorizationError.Unexpected);
                return AuthorizationError.Unexpected;
            }
            finally
            {
                // The flag is reset on every exit path, including exceptions.
                _processing = false;
            }
        }

        /// <summary>
        /// アクセストークンのリフレッシュを要求する。
        /// </summary>
        /// <param name="refreshToken"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        private AuthorizationError refreshAuthenticatedTokens(string refreshToken, ref string json)
        {
            // Unlike getAuthenticatedTokens this shows no message boxes. Every status other than
            // 400 and 407, such as a 500, becomes NetworkError, which RefreshToken's grace period
            // accepts.
            Logger.WriteTraceLog("refreshAuthenticatedTokens : in.");
            try
            {
                if (_processing)
                {
                    Logger.WriteTraceLog(string.Format("refreshAuthenticatedTokens : updating another token. [return={0}]", AuthorizationError.LoginProcessing));
                    return AuthorizationError.LoginProcessing;
                }

                _processing = true;

                NameValueCollection parameter = HttpUtility.ParseQueryString(string.Empty);
                parameter.Add("grant_type", "refresh_token");
                parameter.Add("refresh_token", refreshToken);
                parameter.Add("client_assertion_type", "urn:ietf:params:oauth:client-assertion-type:jwt-bearer");
                // A fresh assertion per refresh, the same as for the code exchange.
                parameter.Add("client_assertion", createJWT());

                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    if (Proxy != null)
                    {
                        webClient.Proxy = Proxy;
                    }
                    // Posts to the refresh endpoint, which the constructor sets to the same URI as
                    // the access-token endpoint.
                    json = webClient.UploadString(_refreshTokenUri, parameter.ToString());
                }

                return AuthorizationError.Success;
            }
            catch (WebException ex)
            {
                json = string.Empty;

                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                    return AuthorizationError.NetworkError;
                }

                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.InvalidRequest);
                        return AuthorizationError.InvalidRequest;
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.ProxyAuthenticationRequired);
                        return AuthorizationError.ProxyAuthenticationRequired;
                    default:
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                        return AuthorizationError.NetworkError;
                }
            }
            catch (Exception ex)
            {
                json = string.Empty;
                Logger.WriteErrorLog(ex, authError: AuthorizationError.Unexpected);
                return AuthorizationError.Unexpected;
            }
            finally
            {
                _processing = false;
            }
        }

        /// <summary>
        /// WebResponseからエラー情報を取り出す。
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private string getErrorJson(WebResponse response)
        {
            // Returns the error response body as text, or an empty string when there is no
            // response or reading it throws.
            string json = string.Empty;
            if (response == null)
            {
                return json;
            }

            try
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    json = sr.ReadToEnd();
                }
            }
            catch
            {
                json = string.Empty;
            }

            return json;
        }

        /// <summary>
        /// JWTを作成する。
        /// </summary>
        /// <returns></returns>
        private string createJWT()
        {
            // Fixed header: typ "JWT", alg "RS256".
            JWTHeader header = new JWTHeader();
            header.typ = "JWT";
            header.alg = "RS256";

            Payload payload = new Payload();
            // Expiry is 300 seconds after the current UTC time, converted by Utility.ToEpochSec.
            payload.exp = Common.Utility.ToEpochSec(DateTime.UtcNow.AddSeconds(300));
            // sub and iss both carry the client id.
            payload.sub = _clientId;
            // aud is built by Utility.MakeUriString from the token endpoint and the domain of the
            // server URI.
            payload.aud = Common.Utility.MakeUriString(_accessTokenUri, GetDomainName(_serverUri.ToString()));
            payload.iss = _clientId;
            // A new GUID per assertion gives each one a distinct jti.
            payload.jti = Guid.NewGuid().ToString();

            // The result is null when signing produces no signature.
            return SignedJWT.Create(header, payload).ToString();
        }

        /// <summary>
        /// JWKを取得する。
        /// </summary>
        /// <returns></returns>
        private KeyInfo[] getAuthenticatePublicKey()
        {
            // Keys are fetched only while the cache is null; once parsed they are kept for the
            // lifetime of this instance.
            if (_publicKeys == null)
            {
                string json = string.Empty;
                // The error code is ignored; only whether JSON came back matters.
                getPublicKeyFromServer(ref json);
                // An empty body leaves the cache null, and callers receive null keys.
                if (!string.IsNullOrEmpty(json))
                {
                    _publicKeys = KeyInfo.FromJsonString(json);
                }
            }

            return _publicKeys;
        }

        /// <summary>
        /// 認可サーバから公開鍵を取得する。
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private AuthorizationError getPublicKeyFromServer(ref string json)
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    if (Proxy != null)
                    {
                        webClient.Proxy = Proxy;
                    }
                    // DownloadData issues a GET; the bytes are decoded as UTF-8 before parsing.
                    byte[] data = webClient.DownloadData(_jwkUri);
                    json = Encoding.UTF8.GetString(data);
                }

                return AuthorizationError.Success;
            }
            catch (WebException ex)
            {
                json = string.Empty;

                // Without an HTTP response the result is NetworkError; a 407 returns
                // ProxyAuthenticationRequired and every other status NetworkError, all without a
                // message box.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                    return AuthorizationError.NetworkError;
                }

                switch (response.StatusCode)
                {
                    case HttpStatusCode.ProxyAuthenticationRequired:
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.ProxyAuthenticationRequired);
                        return AuthorizationError.ProxyAuthenticationRequired;
                    default:
                        Logger.WriteErrorLog(ex, authError: AuthorizationError.NetworkError);
                        return AuthorizationError.NetworkError;
                }
            }
            catch (Exception ex)
            {
                json = string.Empty;
                Logger.WriteErrorLog(ex, authError: AuthorizationError.Unexpected);
                return AuthorizationError.Unexpected;
            }
        }

        /// <summary>
        /// URLパラメータから認証認可に成功した場合に送られるコードを取り出す。
        /// </summary>
        /// <param name="queryString"></param>
        /// <returns></returns>
        private AuthorizationError getAuthenticationCode(string queryString)
        {
            AuthorizationError result = AuthorizationError.AuthCodeNotFound;

            // Query parameters are URL-decoded by ParseQueryString.
            NameValueCollection parameters = HttpUtility.ParseQueryString(queryString);
            string error = parameters["error"];
            // The server reports a refusal through an "error" parameter; only when it is absent is
            // a code looked for.
            if (string.IsNullOrEmpty(error))
            {
                // Overwrites any earlier code, with null when "code" is missing, so a stale code
                // is not reused.
                this._authCode = parameters["code"];
                if (string.IsNullOrEmpty(_authCode))
                {
                    result = AuthorizationError.AuthCodeNotFound;
                }
                else
                {
                    result = AuthorizationError.Success;
                }
            }
            else
            {
                // Only two error strings get their own values; any other, e.g. "access_denied",
                // becomes OtherError.
                switch (error)
                {
                    case "invalid_request":
                        result = AuthorizationError.InvalidRequest;
                        break;
                    case "invalid_scope":
                        result = AuthorizationError.InvalidScope;
                        break;
                    default:
                        result = AuthorizationError.OtherError;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// 取得したトークンにまつわる情報を取得する。
        /// (再起動デシリアライズは行いません)
        /// </summary>
        /// <returns></returns>
        public TokenInfo GetTokenInfo()
        {
            // Reads the in-memory token info without reloading it from storage.
            return GetTokenInfo(false);
        }

        /// <summary>
        /// 取得したトークンにまつわる情報を取得する。
        /// </summary>
        /// <returns></returns>
        public TokenInfo GetTokenInfo(Boolean deserialize)
        {
            // With deserialize true, load() refreshes the singleton from storage before the read.
            if(deserialize == true)
            {
                Configuration.UserConfigRegHandler.Instance.load();
            }
            return Configuration.UserConfigRegHandler.Instance.TokenInfo;
        }

        /// <summary>
        /// 取得したトークンにまつわる情報を設定する。
        /// (再起動シリアライズも行います)
        /// </summary>
        /// <param name="tokenInfo"></param>
        public void SetTokenInfo(TokenInfo tokenInfo)
        {
            // Persists by default.
            SetTokenInfo(tokenInfo, true);
        }
        /// <summary>
        /// 取得したトークンにまつわる情報を設定する。
        /// </summary>
        /// <param name="tokenInfo"></param>
        public void SetTokenInfo(TokenInfo tokenInfo, Boolean serialize)
        {
            // Passing null clears the in-memory token info; with serialize true the cleared state
            // is also saved.
            Configuration.UserConfigRegHandler.Instance.TokenInfo = tokenInfo;
            if (serialize == true)
            {
                // save() and then save_id() run in that order whenever persistence is requested.
                Configuration.UserConfigRegHandler.Instance.save();
                Configuration.UserConfigRegHandler.Instance.save_id();
            }
        }

        /// <summary>
        /// TokenErrorより処理を判別する
        /// </summary>
        /// <param name="tokenError"></param>
        /// <returns></returns>
        private AuthorizationError makeAuthorizationError(TokenError tokenError)
        {
            // Every branch assigns result, so this initial value is never returned as it stands.
            AuthorizationError result = AuthorizationError.Success;
            // Six TokenError values map one-to-one; anything else becomes OtherError.
            switch (tokenError)
            {
                case TokenError.Success:
                    result = AuthorizationError.Success;
                    break;
                case TokenError.InvalidRequest:
                    result = AuthorizationError.InvalidRequest;
                    break;
                case TokenError.InvalidScope:
                    result = AuthorizationError.InvalidScope;
                    break;
                case TokenError.InvalidGrant:
                    result = AuthorizationError.InvalidGrant;
                    break;
                case TokenError.AuthenticateMethodChanged:
                    result = AuthorizationError.AuthenticateMethodChanged;
                    break;
                case TokenError.JwtHasExpired:
                    result = AuthorizationError.JwtHasExpired;
                    break;
                default:
                    result = AuthorizationError.OtherError;
                    break;
            }

            return result;
        }

        /// <summary>
        /// トークン切れチェック。
        /// </summary>
        /// <returns>true:リフレッシュ必要、false:必要なし</returns>
        private bool NeedTokenRefresh()
        {
            // Compares the configured local date, not the system clock, with the stored last-check
            // date.
            DateTime localDate = Configuration.AppConfigRegHandler.Instance.LocalDate;
            DateTime checkDate = Configuration.UserConfigRegHandler.Instance.CheckDate;
            Logger.WriteTraceLog(string.Format("NeedTokenRefresh : [localDate={0}, checkDate={1}]", localDate, checkDate));
            // Only the date parts count, e.g. 00:01 and 23:59 of the same day give false.
            if (localDate.Date.Equals(checkDate.Date) == false) // 日付が前回確認と異なるならTrue
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 前回確認日から何日経過しているかを返す。
        /// </summary>
        /// <returns></returns>
        private int GetTokenRefreshSpan()
        {
            DateTime localDate = Configuration.AppConfigRegHandler.Instance.LocalDate;
            DateTime checkDate = Configuration.UserConfigRegHandler.Instance.CheckDate;
            Logger.WriteTraceLog(string.Format("GetTokenRefreshSpan : [localDate={0}, checkDate={1}]", localDate, checkDate));
            // Date parts only, so a check at 23:00 and a local time of 01:00 the next day give 1;
            // a local date before the check date gives a negative value.
            TimeSpan timeSpan = localDate.Date.Subtract(checkDate.Date);
            return timeSpan.Days;
        }

        /// <summary>
        /// ドメイン取得
        /// </summary>
        /// <returns></returns>
        private string GetDomainName(string serverUrl)
        {
            // Splits the whole URL string, so for a host "x.y.z" with nothing after it the result
            // is "y.z", while any path, port or trailing slash stays attached to the last piece.
            string[] domain = serverUrl.Split('.');
            string sDomain = "";

            // With no dot at all the result is the empty string.
            if (1 < domain.Length)
            {
                sDomain = domain[domain.Length - 2] + "." + domain[domain.Length - 1];
            }

            return sDomain;
        }

        #endregion
    }
}
