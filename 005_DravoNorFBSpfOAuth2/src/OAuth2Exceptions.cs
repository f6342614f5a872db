/*
 * Exception types for failures of the OAuth2 client, all deriving from OAuth2Exception. Most are
 * named after OAuth 2.0 error codes and take the error code, its description and a message; the
 * last three take only a message. None adds members, so callers catch one class to handle a single
 * kind of failure, or OAuth2Exception to handle them all.
 */
namespace DravoNor.FB.Spf.OAuth2 {

    public class InvalidRequestException: OAuth2Exception {
        /// <summary>
        /// Passes all three arguments to the base constructor unchanged; every coded class below
        /// does the same.
        /// </summary>
        public InvalidRequestException(string error, string description, string message): base(error, description, message) {}
    }

    public class UnauthorizedClientException: OAuth2Exception {
        public UnauthorizedClientException(string error, string description, string message): base(error, description, message) {}
    }

    public class AccessDeniedException: OAuth2Exception {
        public AccessDeniedException(string error, string description, string message): base(error, description, message) {}
    }

    public class UnsupportedResponseTypeException: OAuth2Exception {
        public UnsupportedResponseTypeException(string error, string description, string message): base(error, description, message) {}
    }

    public class InvalidScopeException: OAuth2Exception {
        public InvalidScopeException(string error, string description, string message): base(error, description, message) {}
    }

    /// <summary>
    /// The client tests expect an invalid_grant answer to surface as this class, with Error holding
    /// that code.
    /// </summary>
    public class InvalidGrantException: OAuth2Exception {
        public InvalidGrantException(string error, string description, string message): base(error, description, message) {}
    }

    public class ServerErrorException: OAuth2Exception {
        public ServerErrorException(string error, string description, string message): base(error, description, message) {}
    }

    public class TemporarilyUnavaliableException: OAuth2Exception {
        public TemporarilyUnavaliableException(string error, string description, string message): base(error, description, message) {}
    }

    public class InvalidClientException: OAuth2Exception {
        public InvalidClientException(string error, string description, string message): base(error, description, message) {}
    }

    public class UnsupportedGrantTypeException: OAuth2Exception {
        public UnsupportedGrantTypeException(string error, string description, string message): base(error, description, message) {}
    }

    public class UnknownOAuth2Exception: OAuth2Exception {
        public UnknownOAuth2Exception(string error, string description, string message): base(error, description, message) {}
    }

    /// <summary>
    /// Message-only, like the two classes below: no error code or description is kept.
    /// </summary>
    public class ProxyUnauthorizedEception: OAuth2Exception {
        public ProxyUnauthorizedEception(string message): base(message) {}
    }

    public class BadOAuth2ResponseException: OAuth2Exception {
        public BadOAuth2ResponseException(string message): base(message) {}
    }

    public class BadOAuth2RequestException: OAuth2Exception {
        public BadOAuth2RequestException(string message): base(message) {}
    }
}
