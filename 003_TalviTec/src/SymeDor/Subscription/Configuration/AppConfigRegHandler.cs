/*
 * Loads the application's authorization settings once, in the singleton's constructor, and exposes
 * them as read-only properties. Values are layered in a fixed order: built-in resource defaults,
 * then resource URLs for after the switch time, then product-specific client ID and scope when the
 * installed product type is DWSU, then registry overrides. Under those overrides, the plain
 * RedirectUrl and ServerUrl registry values beat their FF variants. LogMode alone comes from the
 * current user's registry hive. CheckSeverChangeTime decides whether the FF URLs apply and is
 * evaluated afresh on each call.
 */
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Forms;
using TalviTec.SymeDor.Subscription.Properties;
using TalviTec.SymeDor.Subscription.View;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Forms;

namespace TalviTec.SymeDor.Subscription.Configuration
{
    /// <summary>
    /// アプリケーション設定情報
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// クライアントID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// スコープ
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// リダイレクト先URL
        /// </summary>
        public string RedirectUrl { get; set; }

        /// <summary>
        /// 認可サーバーURL
        /// </summary>
        public string ServerUrl { get; set; }
    }

    /// <summary>
    /// アプリケーション設定情報ハンドラクラス
    /// シングルトンです。
    /// </summary>
    internal class AppConfigRegHandler
    {
        #region strings

        /// <summary>
        /// アプリケーション設定情報のレジストリキー
        /// </summary>
        private const string HKCU_SUBKEY_SUB_APPCNG = @"Software\DRAVONOR\MPM3\Subscription\AppConfig";

        /// <summary>
        /// クライアントID
        /// </summary>
        private const string NAME_CLIENT_ID = "ClientId";

        /// <summary>
        /// スコープ
        /// </summary>
        private const string NAME_SCOPE = "Scope";

        /// <summary>
        /// リダイレクト先URL
        /// </summary>
        private const string NAME_REDIRECT_URL = "RedirectUrl";

        /// <summary>
        /// 認可サーバーURL
        /// </summary>
        private const string NAME_SERVER_URL = "ServerUrl";

        /// <summary>
        /// 有効期限読込日
        /// </summary>
        private const string NAME_LOCAL_DATE = "LocalDate";

        /// <summary>
        /// ログ出力レベル
        /// </summary>
        private const string NAME_LOGMODE = "LogMode";

        /// <summary>
        /// リダイレクト先URL 本番切り替え用
        /// </summary>
        private const string NAME_REDIRECT_URL_FF = "RedirectUrlFF";

        /// <summary>
        /// 認可サーバーURL 本番切り替え用
        /// </summary>
        private const string NAME_SERVER_URL_FF = "ServerUrlFF";

        /// <summary>
        /// 製品インストール情報
        /// </summary>
        private const string REG_SUBKEY_SUB_MPM3 = @"Software\DRAVONOR\MPM3";

        /// <summary>
        /// 製品情報
        /// </summary>
        private const string NAME_PRODUCT_TYPE = @"ProductType";

        /// <summary>
        /// 製品情報
        /// </summary>
        private const int PRODUCT_TYPE_DWSS = 2;

        /// <summary>
        /// 製品情報
        /// </summary>
        private const int PRODUCT_TYPE_DWSU = 3;

        /// <summary>
        /// 本番切り替え時刻
        /// </summary>
        private const string FF_CHANGE_TIME = "2022/11/01 00:00:00 +09:00";

        /// <summary>
        /// 本番切り替え時刻 取得文字列フォーマット
        /// </summary>
        private const string FF_CHANGE_TIME_FMT = "yyyy/MM/dd HH:mm:ss zzz";

        #endregion

        /// <summary>
        /// インスタンス
        /// </summary>
        public static AppConfigRegHandler Instance
        {
            // Returns the single instance built at type initialization; its settings are loaded
            // once and not refreshed afterwards.
            get { return _handler; }
        }

        /// <summary>
        /// クライアントID
        /// </summary>
        public string ClientId { get; private set; }

        /// <summary>
        /// スコープ
        /// </summary>
        public string Scope { get; private set; }

        /// <summary>
        /// リダイレクト先URL
        /// </summary>
        public string RedirectUrl { get; private set; }

        /// <summary>
        /// 認可サーバーURL
        /// </summary>
        public string ServerUrl { get; private set; }

        /// <summary>
        /// 有効期限読込日
        /// </summary>
        public DateTime LocalDate { get; private set; }

        /// <summary>
        /// ログ出力レベル
        /// </summary>
        public int LogMode { get; private set; }

        /// <summary>
        ///  製品インストール情報
        /// </summary>
        private int ProductType { get; set; }
        /// <summary>
        /// シングルトンのインスタンス
        /// </summary>
        private static readonly AppConfigRegHandler _handler = new AppConfigRegHandler();

        /// <summary>
        ///	アプリケーション設定情報ハンドラクラスのデフォルトコンストラクタ
        /// </summary>
        private AppConfigRegHandler()
        {
            // All properties are filled here, so every caller sees the values as they were when
            // the type was first used.
            load();
        }

        /// <summary>
        /// レジストリ情報を読み込む
        /// </summary>
        private void load()
        {
            RegistryKey rk = null;

            ClientId = Resources.INFO_CLIENT_ID;
            Scope = Resources.INFO_SCOPE;
            RedirectUrl = Resources.INFO_REDIRECT_URL;
            ServerUrl = Resources.INFO_SERVER_URL;
            // LocalDate defaults to the current local time and LogMode to 1 unless the registry
            // overrides them below.
            LocalDate = DateTime.Now;
            LogMode = 1;

            //サーバー変更時刻後は、設定ファイルのRedirectUrlFF,ServerUrlFFを参照できるようにする
            if (CheckSeverChangeTime() == true)
            {
                // Once the switch time has passed, the FF resource URLs replace the defaults;
                // registry values can still override them further down.
                RedirectUrl = Resources.INFO_REDIRECT_URL_FF;
                ServerUrl = Resources.INFO_SERVER_URL_FF;
            }

            ProductType = PRODUCT_TYPE_DWSS;
            try
            {
                //製品インストール情報「Software\DRAVONOR\MPM3」サブキー値「ProductType」
                rk = Registry.LocalMachine.OpenSubKey(REG_SUBKEY_SUB_MPM3);
                if (rk != null)
                {
                    // GetValue returns PRODUCT_TYPE_DWSS when the value is missing, and the cast
                    // expects the value to be stored as a DWORD.
                    ProductType = (int)rk.GetValue(NAME_PRODUCT_TYPE, PRODUCT_TYPE_DWSS);
                    //DWSUの場合は組込みの値からDWSUの値に変更
                    if (ProductType == PRODUCT_TYPE_DWSU)
                    {
                        // Only ClientId and Scope change for DWSU; the URLs stay as chosen above,
                        // and registry overrides below still win.
                        ClientId = Resources.INFO_CLIENT_ID_DWSU;
                        Scope = Resources.INFO_SCOPE_DWSU;
                    }
                }
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }

            try
            {
                // アプリケーション設定情報
                rk = Registry.LocalMachine.OpenSubKey(HKCU_SUBKEY_SUB_APPCNG);
                if (rk != null)
                {
                    // A missing value reads as an empty string, and every empty value leaves the
                    // earlier setting in place.
                    string cid = (string)rk.GetValue(NAME_CLIENT_ID, string.Empty);
                    string sco = (string)rk.GetValue(NAME_SCOPE, string.Empty);
                    string uri = (string)rk.GetValue(NAME_REDIRECT_URL, string.Empty);
                    string sur = (string)rk.GetValue(NAME_SERVER_URL, string.Empty);
                    string dat = (string)rk.GetValue(NAME_LOCAL_DATE, string.Empty);
                    string uri2 = (string)rk.GetValue(NAME_REDIRECT_URL_FF, string.Empty);
                    string sur2 = (string)rk.GetValue(NAME_SERVER_URL_FF, string.Empty);

                    if (!string.IsNullOrEmpty(cid))
                    {
                        ClientId = cid;
                    }

                    if (!string.IsNullOrEmpty(sco))
                    {
                        Scope = sco;
                    }

                    //サーバー変更時刻後は、レジストリのRedirectUrlFFを参照する。
                    if ((CheckSeverChangeTime() == true) && (!string.IsNullOrEmpty(uri2)))
                    {
                        RedirectUrl = uri2;
                    }

                    //レジストリのRedirectUrlが設定されていれば優先する
                    if (!string.IsNullOrEmpty(uri))
                    {
                        // Assigned after the FF check, so a non-empty RedirectUrl always beats
                        // RedirectUrlFF; for example, with both set after the switch time,
                        // RedirectUrl is the one kept.
                        RedirectUrl = uri;
                    }

                    //サーバー変更時刻後は、レジストリのServerUrlFFを参照する。
                    if ((CheckSeverChangeTime() == true) && (!string.IsNullOrEmpty(sur2)))
                    {
                        ServerUrl = sur2;
                    }

                    //レジストリのServerUrlが設定されていれば優先する
                    if (!string.IsNullOrEmpty(sur))
                    {
                        // Same precedence as the redirect URL: a non-empty ServerUrl always
                        // overrides ServerUrlFF.
                        ServerUrl = sur;
                    }

                    if (!string.IsNullOrEmpty(dat))
                    {
                        // DateTime.Parse uses the current culture and throws FormatException on
                        // text it cannot read; since this runs in the static initializer, the
                        // failure surfaces as a TypeInitializationException.
                        LocalDate = DateTime.Parse(dat);
                    }

                    // Closed here because rk is reused for the CurrentUser key, and the finally
                    // block closes only whatever rk holds last.
                    rk.Close();
                }

                rk = Registry.CurrentUser.OpenSubKey(HKCU_SUBKEY_SUB_APPCNG);
                {
                    if (rk != null)
                    {
                        // LogMode defaults to 1 when the value is absent; the cast expects a DWORD
                        // value.
                        LogMode = (int)rk.GetValue(NAME_LOGMODE, 1);
                    }
                }
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }
        }

        /// <summary>
        /// 認可サーバー切り替え時刻境界チェック
        /// </summary>
        /// <returns>true:切り替え有の場合、false:切り替え無の場合</returns>
        public bool CheckSeverChangeTime()
        {
            DateTime dtm;
            bool bChange = false;

            //　認証サーバー切り替え時刻とロケールを指定した意味の有るオブジェクトに変換する
            dtm = DateTime.ParseExact(FF_CHANGE_TIME, FF_CHANGE_TIME_FMT, System.Globalization.CultureInfo.InvariantCulture);

            // The boundary instant itself already counts as switched.
            if (DateTime.Now >= dtm)
            {
                bChange = true;
            }
            return bChange;
        }

        /// <summary>
        /// 製品インストール情報「Software\DRAVONOR\MPM3」
        /// サブキー値「ProductType」を参照して、
        /// 製品情報が「DWSU」かどうかを判定する。
        /// </summary>
        /// <returns>true:「DWSU」の場合、false:「DWSS」の場合</returns>
        public bool IsDWSUInstalled()
        {
            bool bInstalled = false;

            // Uses the ProductType cached by load, so a registry change after startup is not seen.
            if (ProductType == PRODUCT_TYPE_DWSU)
            {
                bInstalled = true;
            }

            return bInstalled;
        }
    }
}
