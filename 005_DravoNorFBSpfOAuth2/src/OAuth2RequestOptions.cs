/*
 * Collects optional OpenID Connect authorization-request parameters and turns the ones that are
 * set into query pairs, which AcquireTokenAsync appends to the authorization URL. Each field has
 * an unset value that keeps it out of the request, and Others carries arbitrary extra pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DravoNor.FB.Spf.OAuth2 {

    public class OAuth2RequestOptions {

        /// <summary>
        /// Both enums start at 1 so that 0, the default, means not set and is skipped.
        /// </summary>
        public enum DisplayParam { Page = 1, Popup, Touch, Wap }
        public enum PromptParam { None = 1, Login, Consent, SelectAccount }

        internal Dictionary<string, string> ToQueryParameters() {

            var parameters = new Dictionary<string, string>();

            if (this.Display != default(DisplayParam)) {
                parameters.Add("display", this.Display.Value());
            }
            if (this.Prompt != null && this.Prompt.Length > 0) {
                // Several prompts are joined with spaces: {Login, Consent} gives 'login consent'.
                parameters.Add("prompt", String.Join(" ", this.Prompt.Select(prompt => prompt.Value()).ToArray()));
            }
            // The default -1 leaves max_age out; 0 is sent.
            if (this.MaxAge >= 0) {
                parameters.Add("max_age", this.MaxAge.ToString());
            }
            if (!String.IsNullOrEmpty(this.UiLocales)) {
                parameters.Add("ui_locales", this.UiLocales);
            }
            if (!String.IsNullOrEmpty(this.IDTokenHint)) {
                parameters.Add("id_token_hint", this.IDTokenHint);
            }
            if (!String.IsNullOrEmpty(this.LoginHint)) {
                parameters.Add("login_hint", this.LoginHint);
            }
            if (this.AcrValues != null && this.AcrValues.Length > 0) {
                parameters.Add("acr_values", String.Join(" ", this.AcrValues));
            }

            // Others is merged last; a key it shares with one already added, e.g. 'display', makes
            // ToDictionary throw ArgumentException.
            return parameters.Concat(this.Others).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        public DisplayParam Display { get; set; }

        public PromptParam[] Prompt { get; set; } = new PromptParam[0];

        public int MaxAge { get; set; } = -1;

        public string UiLocales { get; set; }

        public string IDTokenHint { get; set; }

        public string LoginHint { get; set; }

        public string[] AcrValues { get; set; } = new string[0];

        /// <summary>
        /// Get-only but mutable: callers add entries to this existing dictionary.
        /// </summary>
        public Dictionary<string, string> Others {get;} = new Dictionary<string, string>();

        public override string ToString() {
            var builder = new StringBuilder();
            // An unset Display gives null from Value, which Append writes as nothing, producing
            // e.g. 'Display=,Prompt=[],MaxAge=-1,...'.
            builder.Append("Display").Append("=").Append(this.Display.Value()).Append(",");
            builder.Append("Prompt").Append("=[").Append(String.Join(",", this.Prompt?.Select(prompt => prompt.Value()).ToArray() ?? new string[0])).Append("],");
            builder.Append("MaxAge").Append("=").Append(this.MaxAge).Append(",");
            builder.Append("UiLocales").Append("=").Append(this.UiLocales).Append(",");
            builder.Append("IDTokenHint").Append("=").Append(this.IDTokenHint).Append(",");
            builder.Append("LoginHint").Append("=").Append(this.LoginHint).Append(",");
            builder.Append("AcrValues").Append("=[").Append(String.Join(",", this.AcrValues ?? new string[0])).Append("],");
            builder.Append("Others").Append("={")
                .Append(
                    String.Join(
                        ",",
                        this.Others.Select(pair => String.Format("{0}={1}", pair.Key, pair.Value)).ToArray()
                    )
                ).Append("}");
            return builder.ToString();
        }
    }
}
