/*
 * Claims of the client-assertion JWT; createJWT fills them, and SignedJWT serializes them using
 * the field names as JSON keys.
 */
using System.Runtime.Serialization;

namespace TalviTec.SymeDor.Subscription.Authorize.Client
{
    /// <summary>
    /// JWTペイロード
    /// </summary>
    [DataContract]
    class Payload
    {
        [DataMember]
        public long exp;
        [DataMember]
        public string sub;
        [DataMember]
        public string aud;
        [DataMember]
        public string iss;
        [DataMember]
        public string jti;
    }
}
