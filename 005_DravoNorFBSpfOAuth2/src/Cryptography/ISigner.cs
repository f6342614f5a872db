namespace DravoNor.FB.Spf.OAuth2.Cryptography {

    /// <summary>
    /// Signs a JWS. The caller supplies the implementation (the key stays with the caller).
    /// </summary>
    public interface ISigner {

        /// <summary>The JWS "alg" header value, e.g. "RS256".</summary>
        string Algorithm { get; }

        /// <summary>Signs the JWS signing input (ASCII of base64url(header) "." base64url(claims)).</summary>
        byte[] Sign(byte[] input);
    }
}
