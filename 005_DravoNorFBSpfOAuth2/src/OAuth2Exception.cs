/*
 * Base type for OAuth2 protocol errors: it keeps the server's error code and description next to a
 * local message, and Message combines all three. Create maps the standard error codes to dedicated
 * subclasses and falls back to UnknownOAuth2Exception for anything else.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DravoNor.FB.Spf.OAuth2 {
    public abstract class OAuth2Exception: Exception {

        /// <summary>
        /// Kept separately because Message is overridden, so the base Exception message is never
        /// shown.
        /// </summary>
        private readonly string message;

        protected OAuth2Exception() {
            this.message = String.Empty;
        }

        /// <summary>
        /// Error and Description stay null with these constructors; Message still appends them, as
        /// JSON nulls.
        /// </summary>
        protected OAuth2Exception(string message): base() {
            this.message = message;
        }

        protected OAuth2Exception(string message, Exception original): base(message, original) {
            this.message = message;
        }

        public OAuth2Exception(string error, string description, string message) {
            this.Error = error;
            this.Description = description;
            this.message = message;
        }

        public string Error { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Local message, a newline, then the error as JSON, e.g. 'Sending
        /// ...\n{"error":"invalid_grant","error_description":"expired"}'; unset fields serialize as
        /// null.
        /// </summary>
        public override string Message {
            get {
                var result = new Dictionary<string, string> {
                    {"error", this.Error},
                    {"error_description", this.Description}
                };

                return $"{this.message}\n{JsonConvert.SerializeObject(result)}";
            }
        }

        public static OAuth2Exception Create(string error, string description, string message) {
            // Matching is case-sensitive; a null or unrecognised code such as 'slow_down' goes to
            // default.
            switch (error) {
                case "invalid_request":
                    return new InvalidRequestException(error, description, message);
                case "unauthorized_client":
                    return new UnauthorizedClientException(error, description, message);
                case "access_denied":
                    return new AccessDeniedException(error, description, message);
                case "unsupported_response_type":
                    return new UnsupportedResponseTypeException(error, description, message);
                case "invalid_scope":
                    return new InvalidScopeException(error, description, message);
                case "invalid_grant":
                    return new InvalidGrantException(error, description, message);
                case "server_error":
                    return new ServerErrorException(error, description, message);
                case "temporarily_unavailable":
                    return new TemporarilyUnavaliableException(error, description, message);
                case "invalid_client":
                    return new InvalidClientException(error, description, message);
                case "unsupported_grant_type":
                    return new UnsupportedGrantTypeException(error, description, message);
                default:
                    return new UnknownOAuth2Exception(error, description, message);
            }
        }
    }
}
