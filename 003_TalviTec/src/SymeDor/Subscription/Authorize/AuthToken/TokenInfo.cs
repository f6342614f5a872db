/*
 * Holds OAuth token results and turns them into TokenInfo objects, with data-contract types for
 * the JWT header and payload. FromJsonString parses a token-endpoint JSON response: it decodes the
 * access token's header and payload, takes the expiry from the exp claim, and keeps access,
 * refresh and ID tokens only in CryptoToken-encrypted form. FromRefreshToken builds an instance
 * that carries nothing but a refresh token. Validate either maps a server error code to a
 * TokenError or checks the decrypted access token's signature against JWK keys. IsExpired treats a
 * token as expired five minutes before its exp claim.
 */
using TalviTec.SymeDor.Subscription.Authorize.JWK;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Configuration;
using TalviTec.SymeDor.Subscription.Security;
using TalviTec.SymeDor.Subscription.Security.Authentication;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Web.Script.Serialization;

namespace TalviTec.SymeDor.Subscription.Authorize.AuthToken
{
    #region JWT Header and Payload Definition

    /// <summary>
    /// JWT ヘッダーの定義
    /// </summary>
    [DataContract]
    class JWTHeader
    {
        /// <summary>
        /// typ
        /// </summary>
        [DataMember]
        public string typ;

        /// <summary>
        /// alg
        /// </summary>
        [DataMember]
        public string alg;

        /// <summary>
        /// cty
        /// </summary>
        [DataMember]
        public string cty;

        /// <summary>
        /// kid
        /// </summary>
        [DataMember]
        public string kid;
    }

    /// <summary>
    /// JWT ペイロードの定義
    /// </summary>
    [DataContract]
    class Payload
    {
        /// <summary>
        /// sub
        /// </summary>
        [DataMember]
        public string sub;

        /// <summary>
        /// iss
        /// </summary>
        [DataMember]
        public string iss;

        /// <summary>
        /// iat
        /// </summary>
        [DataMember]
        public long iat;

        /// <summary>
        /// auth_time
        /// </summary>
        [DataMember]
        public long auth_time;

        /// <summary>
        /// exp
        /// </summary>
        [DataMember]
        public long exp;

        /// <summary>
        /// fx_sub
        /// </summary>
        [DataMember]
        public string fx_sub;
    }
    #endregion

    /// <summary>
    /// アクセストークン情報クラス
    /// </summary>
    internal class TokenInfo
    {
        /// <summary>
        /// トークン情報
        /// </summary>
        public Payload _payload { get; private set; }
        /// <summary>
        /// Set only by parseAccessToken; isValidToken reads its kid to choose the matching public
        /// key.
        /// </summary>
        private JWTHeader _header;
        private byte[] _signature;

        /// <summary>
        /// トークンタイプ
        /// </summary>
        public string TokenType { get; private set; }

        /// <summary>
        /// アクセストークン
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// ID トークン
        /// </summary>
        public string IDToken { get; private set; }

        /// <summary>
        /// リフレッシュトークン
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// アクセストークンの取得失敗時のエラー呼称
        /// </summary>
        public string Error { get; private set; }

        /// <summary>
        /// アクセストークンの取得失敗時のエラー詳細
        /// </summary>
        public string ErrorDescription { get; private set; }

        /// <summary>
        /// 有効期限
        /// </summary>
        public long Expire { get; private set; }

        /// <summary>
        /// 有効期限までの残り時間
        /// </summary>
        public long ExpireIn
        {
            get
            {
                // The expiry is compared against five minutes from now; with exp 900 seconds
                // ahead, ExpireIn is 900 - 300 = 600, but with exp 200 seconds ahead it is -100.
                return Expire - Utility.ToEpochSec(DateTime.UtcNow.AddMinutes(ExpiredMinutes));
            }
        }

        /// <summary>
        /// トークン時間切れ判定
        /// </summary>
        public bool IsExpired
        {
            // Zero counts as expired; an instance with no access token has Expire 0 and so always
            // reports expired.
            get { return ExpireIn <= 0; }
        }

        /// <summary>
        /// 許容する時間切れ時間
        /// DwSrvからの有効期限５分前にリフレッシュさせたい為、
        /// 15分程度しか有効期限が無く、他プロセスでトークンを取得するようなものを考慮して５分前に有効期限切れとする。
        /// </summary>
        private const double ExpiredMinutes = 5;

        /// <summary>
        /// JSONからトークン情報構築
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static TokenInfo FromJsonString(string json)
        {
            var tokenInfo = new TokenInfo();
            // Any field missing from the JSON stays null or 0, so callers must call Validate
            // before trusting the result.
            tokenInfo.parse(json);

            return tokenInfo;
        }

        /// <summary>
        /// リフレッシュトークンからトークン情報構築
        /// </summary>
        /// <param name="refreshToken">リフレッシュトークン</param>
        /// <returns></returns>
        public static TokenInfo FromRefreshToken(string refreshToken)
        {
            // Only RefreshToken is set, so Validate on this instance returns OtherError (no access
            // token) and IsExpired is true.
            var tokenInfo = new TokenInfo()
            {
                RefreshToken = refreshToken,
            };

            return tokenInfo;
        }

        /// <summary>
        /// トークン検証
        /// </summary>
        /// <param name="publicKeyInfo">公開鍵情報</param>
        /// <returns>検証結果</returns>
        public TokenError Validate(KeyInfo[] publicKeyInfo)
        {
            TokenError result = TalviTec.SymeDor.Subscription.Authorize.AuthToken.TokenError.OtherError;

            // DwSrvから正常取得していない場合の判定
            if (string.IsNullOrEmpty(Error))
            {
                // A response without an error code is still rejected unless both an access token
                // and a refresh token were received.
                if (string.IsNullOrEmpty(AccessToken) || string.IsNullOrEmpty(RefreshToken))
                {
                    result = TokenError.OtherError;
                }
                else
                {
                    if (publicKeyInfo == null)
                    {
                        // With no key set supplied, the token counts as valid without any
                        // signature check.
                        result = TokenError.Success;
                    }
                    else
                    {
                        result = isValidToken(publicKeyInfo);
                    }
                }
            }
            else
            {
                // The error codes are matched exactly and case-sensitively; any unlisted code, or
                // a differently cased one, falls to OtherError.
                switch (Error)
                {
                    case "invalid_request":
                        result = TokenError.InvalidRequest;
                        break;
                    case "invalid_scope":
                        result = TokenError.InvalidScope;
                        break;
                    case "invalid_grant":
                        result = TokenError.InvalidGrant;
                        break;
                    case "unsupported_response_type":
                        result = TokenError.UnsupportedResponseType;
                        break;
                    case "redirect_uri_mismatch":
                        result = TokenError.RedirectUriMismatch;
                        break;
                    case "invalid_client":
                        // Only the exact description "JWT has expired" separates an expired client
                        // assertion from other invalid_client failures.
                        if (ErrorDescription == "JWT has expired")
                        {
                            result = TokenError.JwtHasExpired;
                        }
                        else
                        {
                            result = TokenError.InvalidClient;
                        }
                        break;
                    case "server_error":
                        // A server_error whose description is also "server_error" is reported as
                        // AuthenticateMethodChanged; any other description stays ServerError.
                        if (ErrorDescription == "server_error")
                        {
                            result = TokenError.AuthenticateMethodChanged;
                        }
                        else
                        {
                            result = TokenError.ServerError;
                        }
                        break;
                    default:
                        result = TokenError.OtherError;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// トークン検証の判断は、検証成功で終了させ、以降の公開鍵の判定は行わない。
        /// </summary>
        /// <param name="keyInfo">公開鍵情報</param>
        /// <returns>検証結果</returns>
        private TokenError isValidToken(KeyInfo[] keyInfo)
        {
            TokenError result = TalviTec.SymeDor.Subscription.Authorize.AuthToken.TokenError.OtherError;

            // アクセストークンの復号と分割
            string decryptedAccessToken = CryptoToken.DecryptToken(AccessToken);
            if (string.IsNullOrEmpty(decryptedAccessToken))
            {
                return result;
            }

            string[] tokens = decryptedAccessToken.Split(".".ToCharArray());
            string header = tokens[0];
            string payload = tokens[1];
            // Header and payload stay in their base64url text form because the JWS signing input
            // is the encoded header and payload; only the signature is decoded to bytes.
            byte[] signature = Utility.DecodeBase64URLSafe(tokens[2]);                  // デコード対象のトークンは、シグニチャのみ

            foreach (KeyInfo jwkKeyInfo in keyInfo)
            {
                // A key is tried only when its use is "sig" and its id equals the header kid, both
                // compared case-insensitively, before VerifyData is called.
                if ((string.Compare(jwkKeyInfo.Use, "sig", true) == 0) && (string.Compare(this._header.kid, jwkKeyInfo.Id, true) == 0)
                    && Cryptography.VerifyData(header, payload, signature, jwkKeyInfo))
                {
                    result = TokenError.Success;
                    // The first key that verifies ends the search, so later keys with the same kid
                    // are never checked.
                    break;
                }
            }

            // When no key matches, or the key array is empty, the default OtherError is returned.
            return result;
        }

        /// <summary>
        /// 認可処理結果からトークン情報構築
        /// </summary>
        /// <param name="json"></param>
        private void parse(string json)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // The response is read as a flat string-to-string map; keys that are absent simply
            // leave the matching property unset.
            var nameValueDic = ser.Deserialize<Dictionary<string, string>>(json);

            if (nameValueDic != null)
            {
                if (nameValueDic.ContainsKey("access_token"))
                {
                    string accessToken = nameValueDic["access_token"];
                    // parseAccessToken needs the plaintext token, so it runs before the token is
                    // encrypted; the expiry is then copied from the decoded exp claim.
                    parseAccessToken(accessToken);
                    AccessToken = CryptoToken.EncryptToken(accessToken);
                    Expire = _payload.exp;
                    Logger.WriteTraceLog("parse : [AccessToken=(set)]");
                }
                if (nameValueDic.ContainsKey("refresh_token"))
                {
                    RefreshToken = CryptoToken.EncryptToken(nameValueDic["refresh_token"]);
                    Logger.WriteTraceLog("parse : [RefreshToken=(set)]");
                }
                if (nameValueDic.ContainsKey("id_token"))
                {
                    IDToken = CryptoToken.EncryptToken(nameValueDic["id_token"]);
                    Logger.WriteTraceLog("parse : [IDToken=(set)]");
                }
                if (nameValueDic.ContainsKey("token_type"))
                {
                    // TokenType, Error and ErrorDescription are kept in plain text, unlike the
                    // three tokens.
                    TokenType = nameValueDic["token_type"];
                    Logger.WriteTraceLog($"parse : [TokenType={TokenType}]");
                }
                if (nameValueDic.ContainsKey("error"))
                {
                    Error = nameValueDic["error"];
                    Logger.WriteTraceLog($"parse : [Error={Error}]");
                }
                if (nameValueDic.ContainsKey("error_description"))
                {
                    ErrorDescription = nameValueDic["error_description"];
                    Logger.WriteTraceLog($"parse : [ErrorDescription={ErrorDescription}]");
                }
            }
        }

        /// <summary>
        /// アクセストークンから情報を取得し分割する
        /// </summary>
        /// <param name="accessToken"></param>
        private void parseAccessToken(string accessToken)
        {
            // アクセストークンは JWS Compact Serialization の形で返却される
            string[] tokens = accessToken.Split(new char[] { '.' });
            // The compact JWS form is header.payload.signature; the first two parts are
            // base64url-decoded and read as UTF-8 JSON.
            string header = Encoding.UTF8.GetString(Utility.DecodeBase64URLSafe(tokens[0]));
            string payload = Encoding.UTF8.GetString(Utility.DecodeBase64URLSafe(tokens[1]));
            byte[] signature = Utility.DecodeBase64URLSafe(tokens[2]);

            JavaScriptSerializer ser = new JavaScriptSerializer();
            // The decoded header and payload are turned into JWTHeader and Payload objects, which
            // supply the kid used by isValidToken and the exp read back in parse.
            _header = ser.Deserialize<JWTHeader>(header);
            _payload = ser.Deserialize<Payload>(payload);
            _signature = signature;
        }
    }
}
