/*
 * Reads the installed product's language code from the LocalMachine registry once, in the
 * singleton's constructor, and turns it into a culture name exposed as Language. Any missing,
 * unreadable-as-absent or unlisted code falls back to ja-JP. SetLocale is a separate static helper
 * that applies a culture name to the current thread's formatting and UI cultures;
 * AuthorizationManager.Login calls it with Language before logging in.
 */
using TalviTec.SymeDor.Subscription.Common;

using Microsoft.Win32;
using System.Windows;
using System.Globalization;
using System.Threading;

namespace TalviTec.SymeDor.Subscription.Configuration
{
    /// <summary>
    /// アプリケーション言語情報ハンドラクラス
    /// シングルトンです。
    /// </summary>
    internal class AppLanguageHandler
    {
        #region strings

        /// <summary>
        /// DWTOC_LOCALE 初期化されていない状態
        /// </summary>
        private const int    DW_LOCALE_UNDEFINED  = -1;

        /// <summary>
        /// DWTOC_LOCALE 日本語
        /// </summary>
        private const int    DW_LOCALE_JAPANESE   = 0;

        /// <summary>
        /// DWTOC_LOCALE 英語(アメリカ)
        /// </summary>
        private const int    DW_LOCALE_ENGLISH_US = 1;

        /// <summary>
        /// DWTOC_LOCALE 韓国語
        /// </summary>
        private const int    DW_LOCALE_KOREAN     = 3;

        /// <summary>
        ///  DWTOC_LOCALE 中国語簡体
        /// </summary>
        private const int    DW_LOCALE_SC         = 4;

        /// <summary>
        ///  DWTOC_LOCALE 中国語繁体
        /// </summary>
        private const int    DW_LOCALE_TC         = 5;

        /// <summary>
        /// DWTOC_LOCALE タイ語
        /// </summary>
        private const int    DW_LOCALE_THAI       = 7;

        /// <summary>
        /// DWTOC_LOCALE べトナム語
        /// </summary>
        private const int    DW_LOCALE_VIETNAM    = 8;

        /// <summary>
        /// ja-JP (日本語)
        /// </summary>
        private const string DWTOC_LOCALE_JA_JP    = "ja-JP";

        /// <summary>
        /// en-US ( 英語 (アメリカ) )
        /// </summary>
        private const string DWTOC_LOCALE_EN_US    = "en-US";

        /// <summary>
        /// zh-CHS ( 中国語 (簡体) 中国 )
        /// </summary>
        private const string DWTOC_LOCALE_ZH_CHS   = "zh-CHS";

        /// <summary>
        /// zh-CHT ( 中国語 (繁体) )
        /// </summary>
        private const string DWTOC_LOCALE_ZH_CHT   = "zh-CHT";

        /// <summary>
        /// zh-HK ( 中国語 ( 繁体, 香港 HKSCS ) )
        /// </summary>
        private const string DWTOC_LOCALE_ZH_HK    = "zh-HK";

        /// <summary>
        /// ko-KR ( 韓国語 )
        /// </summary>
        private const string DWTOC_LOCALE_KO_KR    = "ko-KR";

        /// <summary>
        /// th-TH ( タイ語 )
        /// </summary>
        private const string DWTOC_LOCALE_TH_TH    = "th-TH";

        /// <summary>
        /// vi-VN ( ベトナム語 )
        /// </summary>
        private const string DWTOC_LOCALE_VI_VN    = "vi-VN";

        /// <summary>
        /// レジストリディレクトリ言語情報
        /// </summary>
        private const string HKLM_SUBKEY_SUB_LANGUAGE     = @"Software\DRAVONOR\MPM3\SystemInfo";

        /// <summary>
        /// レジストリ 言語情報
        /// </summary>
        private const string NAME_LANGUAGE = "Language";
        #endregion

        /// <summary>
        /// インスタンス
        /// </summary>
        public static AppLanguageHandler Instance
        {
            // Returns the single instance created at type initialization; Language is fixed from
            // then on.
            get { return _handler; }
        }

        /// <summary>
        /// 言語情報
        /// </summary>
        public string Language { get; private set; }

        /// <summary>
        /// シングルトンのインスタンス
        /// </summary>
        private static readonly AppLanguageHandler _handler = new AppLanguageHandler();

        /// <summary>
        ///	アプリケーション言語情報ハンドラクラスのデフォルトコンストラクタ
        /// </summary>
        private AppLanguageHandler()
        {
            load();
        }

        /// <summary>
        /// 言語情報を取得する
        /// </summary>
        private void load()
        {
            RegistryKey rk = null;
            // Stays -1 unless the registry supplies a value, which routes to the default case.
            int lang       = DW_LOCALE_UNDEFINED;

            try
            {
                // レジストリ「Software\DRAVONOR\MPM3\SystemInfo」サブキー値「Language」
                rk   = Registry.LocalMachine.OpenSubKey(HKLM_SUBKEY_SUB_LANGUAGE);
                if (rk != null)
                {
                    // GetValue falls back to -1 when the value is missing; the cast expects the
                    // value to be stored as a DWORD.
                    lang = (int)rk.GetValue(NAME_LANGUAGE, DW_LOCALE_UNDEFINED);
                }
            }
            finally
            {
                if (rk != null)
                {
                    rk.Close();
                }
            }

            // Only codes 0, 1, 3, 4, 5, 7 and 8 are listed; any other code, for example 2 or 6,
            // takes the default branch.
            switch (lang)
            {
                // 日本語
                case DW_LOCALE_JAPANESE:
                    {
                        Language = DWTOC_LOCALE_JA_JP;
                        break;
                    }

                // 英語(アメリカ)
                case DW_LOCALE_ENGLISH_US:
                    {
                        Language = DWTOC_LOCALE_EN_US;
                        break;
                    }

                // 韓国語
                case DW_LOCALE_KOREAN:
                    {
                        Language = DWTOC_LOCALE_KO_KR;
                        break;
                    }

                // 中国語簡体
                case DW_LOCALE_SC:
                    {
                        Language = DWTOC_LOCALE_ZH_CHS;
                        break;
                    }

                // 中国語繁体
                case DW_LOCALE_TC:
                    {
                        // Traditional Chinese (code 5) maps to zh-HK, not to the zh-CHT name that
                        // is also defined.
                        Language = DWTOC_LOCALE_ZH_HK;
                        break;
                    }

                // タイ語
                case DW_LOCALE_THAI:
                    {
                        Language = DWTOC_LOCALE_TH_TH;
                        break;
                    }

                // べトナム語
                case DW_LOCALE_VIETNAM:
                    {
                        Language = DWTOC_LOCALE_VI_VN;
                        break;
                    }

                default:
                    {
                        // Unknown or missing codes select Japanese.
                        Language = DWTOC_LOCALE_JA_JP;
                        break;
                    }
            }
        }

        /// <summary>
        /// カルチャ情報設定関数
        /// </summary>
        /// <param name="pLocale">設定するロケール情報</param>
        public static void SetLocale(string pLocale)
        {
            // 現在のカルチャ情報を取得
            Logger.WriteTraceLog($"SetLocale : before. [CurrentCulture={Thread.CurrentThread.CurrentCulture.ToString()}],  [CurrentUICulture={Thread.CurrentThread.CurrentUICulture.ToString()}].");

            // 言語情報からカルチャ情報を新規作成してスレッドに設定する
            CultureInfo cultureInfo = new CultureInfo(pLocale);
            // Both cultures are set on the current thread only, so other threads, including ones
            // started earlier, keep their own cultures.
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;

            // スレッドに設定した後のカルチャ情報を取得
            Logger.WriteTraceLog($"SetLocale : after. [CurrentCulture={Thread.CurrentThread.CurrentCulture.ToString()}],  [CurrentUICulture={Thread.CurrentThread.CurrentUICulture.ToString()}].");
        }
    }
}
