/*
 * Loads and saves the login and print options a user chose to remember, keeping each one under its
 * own RegistryManager key, and sets up the shared RestAPI and RestAPINPS singletons from the same
 * store. The constructor reads each "Save…" flag. Only when that flag is the integer 1 does it
 * copy the stored value into ReqAuthModel and turn the matching IsSave… property on. SaveSetting
 * writes those flags and values back, blanking values whose flag is off. UpdateTenantList posts
 * the request model to "/auth", fills ResAuthModel from the reply and reports the status through
 * callbacks, offering a retry when the network call fails.
 */
using PrintTool.Utilities;
using System;
using System.Net;
using System.Windows;
using PrintTool.Properties;
using System.Globalization;
using System.Reflection;

namespace PrintTool.Models
{
    /// <summary>
    /// Constructing an instance has side effects beyond itself: it overwrites connection settings
    /// on RestAPI.Instance and RestAPINPS.Instance, so creating a second instance applies the
    /// stored values again.
    /// </summary>
    public class InitializeSettingModel
    {
        /// <summary>
        /// Remember-me flags; each one mirrors a "Save…" registry value and decides, in
        /// SaveSetting, whether the paired value is written or blanked.
        /// </summary>
        bool _IsSavePasswordAndTenant;
        bool _IsSaveUser;
        bool _IsSavePasscord;
        bool _IsSaveColorMode;
        bool _IsSaveBothSide;
        bool _IsSaveIsSavePrintableCount;
        bool _IsSavePasscordRadio;
        bool _IsSavePrintableCountRadio;
        bool _IsSaveMargin;
        bool _IsSaveMailAddressRadio;

        /// <summary>
        /// Request and response bodies for the "/auth" call; the constructor fills the request from
        /// saved values, and UpdateTenantList sends it and receives the reply into the response.
        /// </summary>
        ReqAuthModel _ReqAuthModel = new ReqAuthModel ();
        ResAuthModel _ResAuthModel = new ResAuthModel ();

        /// <summary>
        /// Starts empty; assigning through the SelectedTenant property, not this field, is what
        /// also updates RestAPI.Instance.TenantId.
        /// </summary>
        string _SelectedTenant = "";

        public InitializeSettingModel ()
        {
            RegistryManager mgr = new RegistryManager ();
            object obj = mgr["SaveUser"];
            // Each block follows the same rule: the flag must exist, be an Int32 and equal 1. A
            // missing flag, a 0, or a flag stored as another type leaves the option unsaved and
            // the model at its defaults. Example: SaveUser = 1 with UserId = "abc" gives Id "abc"
            // and IsSaveUser true; SaveUser = 1 with no UserId still turns IsSaveUser on but
            // leaves Id unchanged.
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["UserId"];
                if (r != null && r is String) {
                    ReqAuthModel.Id = r as String;
                }
                IsSaveUser = true;
            }

            obj = mgr["SavePasscord"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["Passcord"];
                if (r != null && r is String) {
                    ReqAuthModel.Passcord = r as String;
                }
                IsSavePasscord = true;
            }
            obj = mgr["SaveColorMode"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["ColorMode"];
                if (r != null && r is String) {
                    ReqAuthModel.ColorMode = r as String;
                }
                IsSaveColorMode = true;
            }
            obj = mgr["SaveBothSide"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["BothSide"];
                if (r != null && r is String) {
                    ReqAuthModel.BothSide = r as String;
                }
                IsSaveBothSide = true;
            }
            obj = mgr["SavePrintableCount"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["PrintableCount"];
                if (r != null && r is String) {
                    ReqAuthModel.PrintableCount = r as String;
                }
                IsSavePrintableCount = true;
            }
            obj = mgr["SavePasscordRadio"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["PasscordRadio"];
                if (r != null && r is String) {
                    // Radio and margin choices are read back as text. Only a string equal to
                    // Boolean.TrueString ("True") yields true, so lower-case "true" or any other
                    // text yields false, and a non-string value leaves the default untouched.
                    ReqAuthModel.PasscordRadio = (r as String) == Boolean.TrueString;
                }
                IsSavePasscordRadio = true;
            }

            obj = mgr["SavePrintableCountRadio"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["PrintableCountRadio"];
                if (r != null && r is String) {
                    ReqAuthModel.PrintableCountRadio = (r as String) == Boolean.TrueString;
                }
                IsSavePrintableCountRadio = true;
            }

            obj = mgr["SaveMargin"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["Margin"];
                if (r != null && r is String) {
                    ReqAuthModel.Margin = (r as String) == Boolean.TrueString;
                }
                IsSaveMargin = true;
            }
            obj = mgr["SaveMailAddressRadio"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["MailAddressRadio"];
                if (r != null && r is String) {
                    ReqAuthModel.MailAddressRadio = (r as String) == Boolean.TrueString;
                }
                IsSaveMailAddressRadio = true;
            }

            obj = mgr["SavePasswordAndTenant"];
            if (obj != null && obj is Int32 && (Int32)obj == 1) {
                object r = mgr["Password"];
                if (r != null && r is String) {
                    ReqAuthModel.Password = r as String;
                }
                object r2 = mgr["TenantId"];
                if (r2 != null && r2 is String) {
                    // Assigned through the property so the stored tenant is also pushed to
                    // RestAPI.Instance.TenantId during construction.
                    SelectedTenant = r2 as String;
                }
                IsSavePasswordAndTenant = true;
            }

            // Protocols is decided for RestAPI first and then copied, so both clients end up with
            // the same scheme, "https" when nothing is stored.
            var tmp = mgr["Protocols"];
            if (tmp != null) {
                RestAPI.Instance.Protocols = (String)tmp;
            } else {
                RestAPI.Instance.Protocols = "https";
            }
            RestAPINPS.Instance.Protocols = RestAPI.Instance.Protocols;

            var host = mgr["HostName"] as String;
            // An empty string counts as absent here, so a blank registry entry falls back to the
            // application Settings default instead of clearing the host; the next three blocks
            // follow the same rule.
            if (host != null && host != "") {
                RestAPI.Instance.HostName = host;
                RestAPINPS.Instance.HostName = host;
            } else {
                RestAPI.Instance.HostName = PrintTool.Properties.Settings.Default.HostName;
                RestAPINPS.Instance.HostName = PrintTool.Properties.Settings.Default.HostName;
            }

            var error = mgr["ErrorMessage"] as String;
            if (error != null && error != "") {
                RestAPI.Instance.ErrorMessage = error;
                RestAPINPS.Instance.ErrorMessage = error;
            } else {
                RestAPI.Instance.ErrorMessage = PrintTool.Properties.Settings.Default.ErrorMessage;
                RestAPINPS.Instance.ErrorMessage = PrintTool.Properties.Settings.Default.ErrorMessage;
            }

            var notice = mgr["Notice"] as String;
            if (notice != null && notice != "") {
                RestAPI.Instance.Notice = notice;
                RestAPINPS.Instance.Notice = notice;
            } else {
                RestAPI.Instance.Notice = PrintTool.Properties.Settings.Default.Notice;
                RestAPINPS.Instance.Notice = PrintTool.Properties.Settings.Default.Notice;
            }

            var preview = mgr["Preview"] as String;
            if (preview != null && preview != "") {
                RestAPI.Instance.Preview = preview;
                RestAPINPS.Instance.Preview = preview;
            } else {
                RestAPI.Instance.Preview = PrintTool.Properties.Settings.Default.Preview;
                RestAPINPS.Instance.Preview = PrintTool.Properties.Settings.Default.Preview;
            }

            var home = mgr["HomePage"] as String;
            if (home != null && home != "") {
                RestAPI.Instance.HomePage = home;
                RestAPINPS.Instance.HomePage = home;
            } else {
                RestAPI.Instance.HomePage = PrintTool.Properties.Settings.Default.HomePage;
                RestAPINPS.Instance.HomePage = PrintTool.Properties.Settings.Default.HomePage;
            }

            // The timeout must be stored as an Int32; anything else gives both clients 600000 ms,
            // which is ten minutes.
            var timeoutTmp = mgr["WebRequestTimeout"];
            if (timeoutTmp != null && timeoutTmp is Int32) {
                RestAPI.Instance.WebRequestTimeout_ms = (Int32)timeoutTmp;
                RestAPINPS.Instance.WebRequestTimeout_ms = (Int32)timeoutTmp;
            } else {
                RestAPI.Instance.WebRequestTimeout_ms = 600000;
                RestAPINPS.Instance.WebRequestTimeout_ms = 600000;
            }

            var sslValidationTmp = mgr["SSLValidation"];
            // SetSslValidationCallback is called only when SSLValidation is present and equals 0;
            // a missing value skips the call.
            if (sslValidationTmp != null && (int)sslValidationTmp == 0) {
                SetSslValidationCallback();
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void SetSslValidationCallback()
        {
        }
        /// <summary>
        /// Writes every option's flag as 1 or 0 together with its value, or with an empty string
        /// when the flag is off, so turning an option off also erases what was stored before. Call
        /// it after the user's choices have been copied into ReqAuthModel and the IsSave…
        /// properties.
        /// </summary>
        public void SaveSetting ()
        {
            RegistryManager mgr = new RegistryManager ();
            if (IsSaveUser) {
                mgr["SaveUser"] = 1;
                mgr["UserId"] = ReqAuthModel.Id;
            } else {
                mgr["SaveUser"] = 0;
                mgr["UserId"] = "";
            }
            if (IsSavePasswordAndTenant) {
                mgr["SavePasswordAndTenant"] = 1;
                mgr["TenantId"] = SelectedTenant;
                mgr["Password"] = ReqAuthModel.Password;
            } else {
                mgr["SavePasswordAndTenant"] = 0;
                mgr["TenantId"] = "";
                mgr["Password"] = "";
            }

            if (IsSavePasscord) {
                mgr["SavePasscord"] = 1;
                mgr["Passcord"] = ReqAuthModel.Passcord;
            } else {
                mgr["SavePasscord"] = 0;
                mgr["Passcord"] = "";
            }

            if(IsSavePasscordRadio) {
                mgr["SavePasscordRadio"] = 1;
                // Unlike the text options, the value handed to RegistryManager here is the bool
                // from ReqAuthModel; the off branch writes an empty string. The next two blocks do
                // the same.
                mgr["PasscordRadio"] = ReqAuthModel.PasscordRadio;
            } else {
                mgr["SavePasscordRadio"] = 0;
                mgr["PasscordRadio"] = "";
            }

            if(IsSavePrintableCountRadio) {
                mgr["SavePrintableCountRadio"] = 1;
                mgr["PrintableCountRadio"] = ReqAuthModel.PrintableCountRadio;
            } else {
                mgr["SavePrintableCountRadio"] = 0;
                mgr["PrintableCountRadio"] = "";
            }
            if(IsSaveMargin) {
                mgr["SaveMargin"] = 1;
                mgr["Margin"] = ReqAuthModel.Margin;
            } else {
                mgr["SaveMargin"] = 0;
                mgr["Margin"] = "";
            }
            if(IsSaveMailAddressRadio) {
                mgr["SaveMailAddressRadio"] = 1;
                mgr["MailAddressRadio"] = ReqAuthModel.MailAddressRadio;
            } else {
                mgr["SaveMailAddressRadio"] = 0;
                mgr["MailAddressRadio"] = "";
            }
            if (IsSaveColorMode) {
                mgr["SaveColorMode"] = 1;
                mgr["ColorMode"] = ReqAuthModel.ColorMode;
            } else {
                mgr["SaveColorMode"] = 0;
                mgr["ColorMode"] = "";
            }
            if (IsSaveBothSide) {
                mgr["SaveBothSide"] = 1;
                mgr["BothSide"] = ReqAuthModel.BothSide;
            } else {
                mgr["SaveBothSide"] = 0;
                mgr["BothSide"] = "";
            }
            if (IsSavePrintableCount) {
                mgr["SavePrintableCount"] = 1;
                mgr["PrintableCount"] = ReqAuthModel.PrintableCount;
            } else {
                mgr["SavePrintableCount"] = 0;
                mgr["PrintableCount"] = "";
            }
        }

        public ReqAuthModel ReqAuthModel
        {
            get { return _ReqAuthModel; }
            set { _ReqAuthModel = value; }
        }

        public ResAuthModel ResAuthModel
        {
            get { return _ResAuthModel; }
            set { _ResAuthModel = value; }
        }

        /// <summary>
        /// The setter writes RestAPI.Instance.TenantId as well; RestAPINPS is not updated here.
        /// </summary>
        public String SelectedTenant
        {
            get { return _SelectedTenant; }
            set {
                _SelectedTenant = value;
                RestAPI.Instance.TenantId = value;
            }
        }
        public bool IsSavePasswordAndTenant
        {
            get { return _IsSavePasswordAndTenant; }
            set { _IsSavePasswordAndTenant = value; }
        }
        public bool IsSaveUser
        {
            get { return _IsSaveUser; }
            set { _IsSaveUser = value; }
        }
        public bool IsSavePasscord
        {
            get { return _IsSavePasscord; }
            set { _IsSavePasscord = value; }
        }
        public bool IsSaveColorMode
        {
            get { return _IsSaveColorMode; }
            set { _IsSaveColorMode = value; }
        }

        public bool IsSaveBothSide
        {
            get { return _IsSaveBothSide; }
            set { _IsSaveBothSide = value; }
        }

        /// <summary>
        /// Backed by _IsSaveIsSavePrintableCount; both the getter and the setter use that field.
        /// </summary>
        public bool IsSavePrintableCount
        {
            get { return _IsSaveIsSavePrintableCount; }
            set { _IsSaveIsSavePrintableCount = value; }
        }

        public bool IsSavePasscordRadio
        {
            get { return _IsSavePasscordRadio; }
            set { _IsSavePasscordRadio = value; }
        }

        public bool IsSavePrintableCountRadio
        {
            get { return _IsSavePrintableCountRadio; }
            set { _IsSavePrintableCountRadio = value; }
        }

        public bool IsSaveMargin
        {
            get { return _IsSaveMargin; }
            set { _IsSaveMargin = value; }
        }

        public bool IsSaveMailAddressRadio
        {
            get { return _IsSaveMailAddressRadio; }
            set { _IsSaveMailAddressRadio = value; }
        }


        /// <summary>
        /// Replaces Id, Password and Passcord with the UserID, Password and Passcord entries from
        /// the application configuration, overwriting anything loaded from the registry, and
        /// returns true in every case.
        /// </summary>
        public bool CanLogin ()
        {
            ReqAuthModel.Id = System.Configuration.ConfigurationManager.AppSettings ["UserID"];
            ReqAuthModel.Password = System.Configuration.ConfigurationManager.AppSettings ["Password"];
            ReqAuthModel.Passcord = System.Configuration.ConfigurationManager.AppSettings ["Passcord"];

            return true;
        }
        /// <summary>
        /// Each attempt stamps the request with the client id, the assembly version and the
        /// language, posts it to "/auth" with ResAuthModel as the target for the reply, then passes
        /// the HTTP status to completed. A WebException shows the retry box; OK repeats the whole
        /// attempt, and any other answer calls canceled and stops. Because completed runs inside
        /// the try, a WebException thrown from it also brings up the retry prompt.
        /// </summary>
        public void UpdateTenantList(Action<HttpStatusCode> completed, Action canceled = null)
        {
            while (true)
            {
                try
                {
                    _ReqAuthModel.ClientId = "<client-id>";
                    _ReqAuthModel.ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    // Only a Japanese UI culture gives "ja"; every other culture, for example ISO
                    // name "eng" or "deu", sends "en".
                    _ReqAuthModel.Lang = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName == "jpn" ? "ja" : "en";
                    var status = RestAPI.Instance.Post("/auth", _ReqAuthModel, _ResAuthModel);
                    if (completed != null)
                        completed(status);
                }
                catch (WebException)
                {
                    var result = MessageBoxManager.RetryMessageBoxFunc.Invoke(Resources.Err_Com);
                    if (result == MessageBoxResult.OK)
                        continue;
                    if (canceled != null)
                        canceled();
                }
                // Reached after a completed attempt or a declined retry; only an OK answer skips
                // it through continue, and exceptions other than WebException leave the method.
                break;
            }
        }
    }
}
