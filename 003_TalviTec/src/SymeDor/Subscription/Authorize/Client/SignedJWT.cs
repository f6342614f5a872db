/*
 * Holds a JWT header and payload and turns them into the compact token used as the client
 * assertion. Create pairs the two objects, and ToString serializes, encodes and signs them on each
 * call.
 */
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Security;

using System.Text;

namespace TalviTec.SymeDor.Subscription.Authorize.Client
{
    /// <summary>
    /// 署名付きJWT
    /// </summary>
    class SignedJWT
    {
        private JWTHeader _header;
        private Payload _payload;

        private SignedJWT()
        {
            _header = null;
            _payload = null;
        }

        /// <summary>
        /// The objects are stored as given, so changing them later changes the next ToString
        /// result.
        /// </summary>
        public static SignedJWT Create(JWTHeader header, Payload payload)
        {
            SignedJWT jwt = new SignedJWT();
            jwt._header = header;
            jwt._payload = payload;
            return jwt;
        }

        /// <summary>
        /// JWTトークンの文字列化を行う。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        { 
            string jwtHeader = Utility.ToJsonString(typeof(JWTHeader), _header);
            string jwtPayload = Utility.ToJsonString(typeof(Payload), _payload);

            // Each JSON part is UTF-8 encoded and then base64url-encoded for the first two
            // segments.
            string header = Utility.EncodeBase64URLSafe(Encoding.UTF8.GetBytes(jwtHeader));
            string payload = Utility.EncodeBase64URLSafe(Encoding.UTF8.GetBytes(jwtPayload));
            // Cryptography.SignData receives the raw JSON strings, not the encoded segments; a
            // null signature makes the whole result null.
            string signature = Cryptography.SignData(jwtHeader, jwtPayload);

            if (signature == null)
            {
                return null;
            }
            // The segments are joined as header.payload.signature.
            return string.Format("{0}.{1}.{2}", header, payload, signature);
        }
    }
}
