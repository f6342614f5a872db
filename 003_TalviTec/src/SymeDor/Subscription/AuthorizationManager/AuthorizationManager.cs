/*
 * A single shared manager wraps one Authorization object, built from the server URL, client ID,
 * redirect URL and scope read from app configuration, and handles login, logout and access-token
 * retrieval. Login first tries to renew the token with the refresh token. Only if that fails and
 * GUI is allowed does it show a modal LoginForm, raising LoginWindowShowing before and
 * LoginWindowClosed after, and then fetch a token when the form reports Success. GetAccessToken
 * returns the stored token while it is unexpired, otherwise it refreshes once and checks the
 * stored token again. Saved-login state is read from UserConfigRegHandler.Instance, and
 * ClearAuthorizationInfo clears it there.
 */
using TalviTec.SymeDor.Subscription.Authorize;
using TalviTec.SymeDor.Subscription.Authorize.AuthToken;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Configuration;
using TalviTec.SymeDor.Subscription.View;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;
using Win = System.Windows;
using Authorization = TalviTec.SymeDor.Subscription.Authorize.Authorization;

namespace TalviTec.SymeDor.Subscription.AuthorizationManager
{
    /// <summary>
    /// ログイン画面表示のためのイベント設定
    /// </summary>
    public class LoginWindowShowingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// ログイン画面終了のためのイベント設定
    /// </summary>
    public class LoginWindowClosedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// 認可 ＆ アクセストークン管理クラス
    /// </summary>
    public class AuthorizationManager
    {
        /// <summary>
        /// Created once during static initialization, so the constructor reads the app
        /// configuration values a single time and passes them to Authorization; every caller of
        /// Instance shares this one Authorization and its token state.
        /// </summary>
        private static readonly AuthorizationManager _manager = new AuthorizationManager();
        private Authorization _authorization { get; set; }

        /// <summary>
        /// ログイン情報保存・ログアウト情報の管理状態
        /// </summary>
        public bool AuthorizationInfoSaved
        {
            get
            {
                // Reports true only when KeepLogin is true and the stored refresh token is
                // non-empty; a null TokenInfo yields a null refresh token through the ?. operator
                // and so counts as not saved.
                bool result = false;

                UserConfigRegHandler config = UserConfigRegHandler.Instance;
                if (config.KeepLogin == true)
                {
                    if (!string.IsNullOrEmpty(config.TokenInfo?.RefreshToken))
                    {
                        result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// 認可 ＆ アクセストークン管理クラスインスタンス取得
        /// </summary>
        public static AuthorizationManager Instance
        {
            get { return _manager; }
        }

        /// <summary>
        /// ログイン画面が表示しようとした時に発火
        /// </summary>
        public delegate void LoginWindowShowingEventHandler(object sender, LoginWindowShowingEventArgs e);
        public event LoginWindowShowingEventHandler LoginWindowShowing;

        /// <summary>
        /// ログイン画面が表示され終わった時に発火
        /// </summary>
        public delegate void LoginWindowClosedEventHandler(object sender, LoginWindowClosedEventArgs e);
        public event LoginWindowClosedEventHandler LoginWindowClosed;

        private AuthorizationManager()
        {
            string serverUrl = AppConfigRegHandler.Instance.ServerUrl;
            string clientId = AppConfigRegHandler.Instance.ClientId;
            string redirectUrl = AppConfigRegHandler.Instance.RedirectUrl;
            string scope = AppConfigRegHandler.Instance.Scope;
            _authorization = new Authorization(serverUrl, clientId, redirectUrl, scope);
        }

        /// <summary>
        /// ログイン認証
        /// </summary>
        /// <param name="hwnd">親ウィンドウのハンドル</param>
        /// <param name="proxy">プロキシ情報</param>
        /// <param name="lessGUI">リフレッシュトークンを取得する場合は、ダイアログを起動せず、AuthorizationErrorに結果を返します。
        /// 状態・・・定数名・・・設定する戻り値
        /// 正常処理・・・認証OK・・・AuthorizationError.Success
        /// 未認証・・・認証NG・・・AuthorizationError.LoginError
        /// サーバ変更未認証・・・認証NG・・・AuthorizationError.ChangeLoginServer
        /// </param>
        /// <param name="refreshAlways">認証ユーザが未入力時、
        /// ログイン画面を表示するか判定します。
        /// true: ログイン画面表示する。
        /// false: ログイン画面非表示、リフレッシュトークンによるアクセストークン取得を行う。
        /// サーバ変更未認証時は、ログイン画面表示する。
        /// </param>
        /// <returns></returns>
        public AuthorizationError Login(IntPtr hwnd, IWebProxy proxy, bool lessGUI, bool refreshAlways)
        {
            // The locale is set before the refresh attempt so that any UI shown later during this
            // call uses the configured language.
            Logger.WriteTraceLog($"Login : in.");

            // カルチャ情報をセット
            AppLanguageHandler.SetLocale(AppLanguageHandler.Instance.Language);

            // プロキシを設定
            _authorization.Proxy = proxy;

            // リフレッシュ・トークンを使用してトークンの更新でのログインを試みる
            AuthorizationError result = _authorization.RefreshToken(true, lessGUI, refreshAlways);
            // The refresh is always attempted first, so a valid saved refresh token logs in
            // silently without showing the dialog.
            Logger.WriteTraceLog($"Login : RefreshToken() call. [result={result}]");
            // LoginProcessing is handled like Success and returned at once, so no second dialog is
            // opened while a login is already in progress.
            if ((result == AuthorizationError.Success) || (result == AuthorizationError.LoginProcessing))
            {
                Logger.WriteTraceLog($"Login : Refresh of token succeeded or login processing. [return={result}]");
                return result;
            }
            // lessGUIがtrueの場合はGUIを起動せず終了する
            else if (lessGUI == true)
            {
                // When lessGUI is true, any other refresh result, such as LoginError or
                // ChangeLoginServer, goes back to the caller unchanged and no form is shown.
                Logger.WriteTraceLog($"Login : Restrict display of GUI. [return={result}]");
                return result;
            }

            // ログインフォームを表示する
            result = this.showLoginDialog(hwnd);
            Logger.WriteTraceLog($"Login : showLoginDialog() call. [result={result}]");

            // A token is requested only after the dialog reports Success; LoginCancel or
            // UnknownError from the form is returned as is.
            if (result == AuthorizationError.Success)
            {
                // ログインボタンを押下されているので、アクセストークンを再取得する
                result = _authorization.GetToken();
                Logger.WriteTraceLog($"Login : GetToken() call. [result={result}]");
            }
            Logger.WriteTraceLog($"Login : out. [result={result}]");
            return result;
        }

        /// <summary>
        /// ログアウト処理
        /// </summary>
        public void Logout()
        {
            _authorization.SetTokenInfo(null, false);
        }

        /// <summary>
        /// アクセストークンが期限切れの場合、リフレッシュトークンを使用してアクセストークンを更新してからアクセストークンを返却
        /// </summary>
        /// <returns></returns>
        public string GetAccessToken()
        {
            //保存されたアクセストークンがあれば有効かどうか判定する
            TokenInfo tokenInfo = _authorization.GetTokenInfo();
            // An empty string is the only signal of failure, so callers must check for it rather
            // than for null.
            if ((tokenInfo == null) || string.IsNullOrEmpty(tokenInfo.AccessToken))
            {
                return string.Empty;
            }

            // アクセストークンが有効で残り有効期限以上あれば暗号化されたアクセストークンを返却する
            if (tokenInfo.IsExpired == false)
            {
                // The stored token is returned directly while IsExpired is false, and no network
                // call is made.
                return tokenInfo.AccessToken;
            }

            // トークンが無効な場合、リフレッシュトークンを使用して期限切れのアクセストークンを更新する
            _authorization.RefreshToken(false, false, true);

            // 更新後のアクセストークンを取得する
            tokenInfo = _authorization.GetTokenInfo();
            // The RefreshToken result is ignored; success is judged only by re-reading the stored
            // token info after the refresh.
            if ((tokenInfo == null) || string.IsNullOrEmpty(tokenInfo.AccessToken))
            {
                return string.Empty;
            }

            // 更新後のアクセストークンの有効期限判定
            if (tokenInfo.IsExpired == false)
            {
                return tokenInfo.AccessToken;
            }
            // A token that is still expired after one refresh attempt gives an empty string, so
            // there is never a second retry.
            return string.Empty;
        }

        /// <summary>
        /// レジストリ情報を削除する
        /// 使用されるタイミングは以下の通りとする
        ///  リフレッシュトークン取得失敗後のログイン失敗時
        /// </summary>
        public void ClearAuthorizationInfo()
        {
            // This removes the saved token info from the user configuration store, after which
            // AuthorizationInfoSaved reports false.
            UserConfigRegHandler.Instance.ClearTokenInfo();
        }

        /// <summary>
        /// ログインダイアログを表示する
        /// </summary>
        /// <returns>失敗: AuthorizationError.UnknownError, ログイン認証キャンセル: AuthorizationError.LoginCancel 成功: AuthorizationError.Success</returns>
        private AuthorizationError showLoginDialog(IntPtr hwnd)
        {
            // ログイン画面表示前にイベント発火
            // 画面がマルチスレッドで表示される事をアプリケーション側に通知する
            LoginWindowShowing?.Invoke(this, new LoginWindowShowingEventArgs());

            using LoginForm loginForm = new LoginForm(_authorization);

            //「親ウィンドウのハンドル」が有れば親のある画面、無ければ単独画面。
            if (hwnd != IntPtr.Zero)
            {
                // A non-zero handle is wrapped as the dialog owner, so the form is centered on
                // that parent window and kept out of the taskbar.
                loginForm.StartPosition = FormStartPosition.CenterParent;
                loginForm.ShowInTaskbar = false;
                loginForm.ShowDialog(new WindowHandleWrapper(hwnd));
            }
            else
            {
                // With no parent handle the form is shown as an ownerless window centered on the
                // screen and given its own taskbar entry.
                loginForm.StartPosition = FormStartPosition.CenterScreen;
                loginForm.ShowInTaskbar = true;
                loginForm.ShowDialog();
            }

            // ログイン画面表示後にイベント発火
            // 画面がマルチスレッドで表示が終わった事をアプリケーション側に通知する
            LoginWindowClosed?.Invoke(this, new LoginWindowClosedEventArgs());

            // Result is read after ShowDialog returns but before the using declaration disposes
            // the form at the end of the method.
            return loginForm.Result;
        }

        /// <summary>
        /// サポートしているカルチャ名かどうかを判定する
        /// </summary>
        /// <param name="cultureName">カルチャ名</param>
        /// <returns></returns>
        private bool isSupportedCulture(string cultureName)
        {
            bool result = false;

            // 現時点では日本語のみのため日本語環境のみtrueを返す
            if(cultureName == "ja-JP")
            {
                // The comparison is exact and case-sensitive, so "ja" or "ja-jp" gives false.
                result = true;
            }

            return result;
        }
    }
}
