/*
 * Data-contract shapes for a JWK set: a keys array whose entries carry key type, id, use,
 * algorithm and the RSA modulus n and exponent e.
 */
using System.Runtime.Serialization;

namespace TalviTec.SymeDor.Subscription.Authorize.JWK
{
    /// <summary>
    /// JWK情報
    /// </summary>
    [DataContract]
    class JWKArray
    {
        [DataMember]
        public JWKData[] keys;
    }

    [DataContract]
    class JWKData
    {
        [DataMember]
        public string kty;
        [DataMember]
        public string kid;
        [DataMember]
        public string use;
        [DataMember]
        public string alg;
        [DataMember]
        public string n;
        [DataMember]
        public string e;
    }
}
