using System;

namespace DravoNor.FB.Spf.OAuth2.Utils {

    public static class URLEncoder {

        /// <summary>Percent-encodes one query key or value; null gives "".</summary>
        public static string Encode(string value) {
            return value == null ? String.Empty : Uri.EscapeDataString(value);
        }
    }
}
