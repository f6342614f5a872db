/*
 * Builds a compact JWS: fill Header and Claim, call Sign with a caller-supplied signer, then
 * ToBase64 returns header.claims.signature. Edits made after Sign are not reflected until Sign
 * runs again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DravoNor.FB.Spf.OAuth2.Cryptography;
using Newtonsoft.Json;

namespace DravoNor.FB.Spf.OAuth2.JWT {

    public class JWTObject {

        private string signingInput;
        private string signature;

        public JWTObject() {}

        public Dictionary<string, object> Header { get; } = new Dictionary<string, object> { {"typ", "JWT"} };

        public Dictionary<string, object> Claim { get; } = new Dictionary<string, object>();

        public void Sign(ISigner signer) {
            this.Header["alg"] = signer.Algorithm;
            this.signingInput = $"{Encode(JsonConvert.SerializeObject(this.Header))}.{Encode(JsonConvert.SerializeObject(this.Claim))}";
            // Signs the exact ASCII bytes that ToBase64 later emits.
            this.signature = Encode(signer.Sign(Encoding.ASCII.GetBytes(this.signingInput)));
        }

        public string ToBase64() {
            if (this.signingInput == null) {
                throw new InvalidOperationException("JWT is not signed.");
            }
            return $"{this.signingInput}.{this.signature}";
        }

        private static string Encode(string text) {
            return Encode(Encoding.UTF8.GetBytes(text));
        }

        private static string Encode(byte[] data) {
            // Base64url without padding: "{}" encodes to "e30=" in standard Base64 and to "e30"
            // here, and '+' and '/' become '-' and '_'.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
