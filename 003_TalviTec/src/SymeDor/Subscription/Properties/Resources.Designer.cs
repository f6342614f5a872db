namespace TalviTec.SymeDor.Subscription.Properties
{
    /// <summary>
    /// 文字列リソース (Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("TalviTec.SymeDor.Subscription.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        internal static string INFO_CLIENT_ID => Get(nameof(INFO_CLIENT_ID));
        internal static string INFO_CLIENT_ID_DWSU => Get(nameof(INFO_CLIENT_ID_DWSU));
        internal static string INFO_SCOPE => Get(nameof(INFO_SCOPE));
        internal static string INFO_SCOPE_DWSU => Get(nameof(INFO_SCOPE_DWSU));
        internal static string INFO_REDIRECT_URL => Get(nameof(INFO_REDIRECT_URL));
        internal static string INFO_REDIRECT_URL_FF => Get(nameof(INFO_REDIRECT_URL_FF));
        internal static string INFO_SERVER_URL => Get(nameof(INFO_SERVER_URL));
        internal static string INFO_SERVER_URL_FF => Get(nameof(INFO_SERVER_URL_FF));
        internal static string INFO_SERVER_DOMAIN_FF => Get(nameof(INFO_SERVER_DOMAIN_FF));
        internal static string ErrorMsgBoxTitle => Get(nameof(ErrorMsgBoxTitle));
        internal static string LicenceErrorMessage => Get(nameof(LicenceErrorMessage));
        internal static string NetworkErrorMessage => Get(nameof(NetworkErrorMessage));
        internal static string ProxyAuthErrorMessage => Get(nameof(ProxyAuthErrorMessage));
        internal static string ConnectErrorMessage => Get(nameof(ConnectErrorMessage));
        internal static string TimeoutErrorMessage => Get(nameof(TimeoutErrorMessage));
        internal static string BadRequestErrorMessage => Get(nameof(BadRequestErrorMessage));
        internal static string UnavailableErrorMessage => Get(nameof(UnavailableErrorMessage));
        internal static string No500ErrorMessage => Get(nameof(No500ErrorMessage));
    }
}
