/*
 * Extension methods that map the request-option enums to the exact strings sent in the display and
 * prompt parameters.
 */
namespace DravoNor.FB.Spf.OAuth2 {
    public static class DisplayParamHelper {

        public static string Value(this OAuth2RequestOptions.DisplayParam self) {
            switch (self) {
                case OAuth2RequestOptions.DisplayParam.Page: return "page";
                case OAuth2RequestOptions.DisplayParam.Popup: return "popup";
                case OAuth2RequestOptions.DisplayParam.Touch: return "touch";
                case OAuth2RequestOptions.DisplayParam.Wap: return "wap";
                // Unset (0) or out-of-range values give null; ToQueryParameters skips 0, but
                // ToString does call this with it.
                default: return null;
            }
        }
    }

    public static class PromptParamHelper {

        public static string Value(this OAuth2RequestOptions.PromptParam self) {
            switch (self) {
                case OAuth2RequestOptions.PromptParam.None: return "none";
                case OAuth2RequestOptions.PromptParam.Login: return "login";
                case OAuth2RequestOptions.PromptParam.Consent: return "consent";
                case OAuth2RequestOptions.PromptParam.SelectAccount: return "select_account";
                // Same null for 0 or unknown values; inside a joined Prompt list it shows as an
                // empty entry, e.g. {0, Login} gives ' login'.
                default: return null;
            }
        }
    }
}
