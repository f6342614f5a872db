/*
 * JWT header that SignedJWT serializes; createJWT sets typ and alg.
 */
using System.Runtime.Serialization;

namespace TalviTec.SymeDor.Subscription.Authorize.Client
{
    /// <summary>
    /// JWTヘッダ
    /// </summary>
    [DataContract]
    class JWTHeader
    {
        [DataMember]
        public string typ;
        [DataMember]
        public string alg;
    }
}
