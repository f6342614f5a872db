/*
 * A login dialog. When loaded, it opens the authorization server's login page in a WebBrowser, and
 * after each navigation it asks Authorization.GetAuthCode about the new URL. Any result other than
 * AuthCodeNotFound is stored in Result and closes the form. Closing the form earlier leaves the
 * LoginCancel set in the constructor.
 */
using TalviTec.SymeDor.Subscription.Authorize;
using TalviTec.SymeDor.Subscription.Common;
using System.Drawing;
using System.Windows.Forms;

namespace TalviTec.SymeDor.Subscription.View
{
    /// <summary>
    /// ログイン画面
    /// 認可サーバーのログインページを表示し、リダイレクトから認可コードを受け取ると閉じる。
    /// ユーザーが閉じた場合は LoginCancel。
    /// </summary>
    internal class LoginForm : Form
    {
        private readonly Authorization _authorization;
        private readonly WebBrowser _browser;

        public AuthorizationError Result { get; private set; }

        public LoginForm(Authorization authorization)
        {
            _authorization = authorization;
            Result = AuthorizationError.LoginCancel;

            Text = "Login";
            ClientSize = new Size(480, 640);
            MinimizeBox = false;
            MaximizeBox = false;

            _browser = new WebBrowser { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
            _browser.Navigated += browser_Navigated;
            Controls.Add(_browser);
            Load += (sender, e) => _browser.Navigate(_authorization.GetLoginUri());
        }

        private void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // GetLeftPart(Path) drops the query and fragment, so redirect parameters are not
            // written to the log.
            Logger.WriteTraceLog(string.Format("LoginForm : navigated. [url={0}]", e.Url.GetLeftPart(System.UriPartial.Path)));
            AuthorizationError result = _authorization.GetAuthCode(e.Url);
            // Ordinary pages of the login give AuthCodeNotFound; the redirect or the sorry page end the dialog.
            if (result != AuthorizationError.AuthCodeNotFound)
            {
                Result = result;
                Close();
            }
        }
    }
}
