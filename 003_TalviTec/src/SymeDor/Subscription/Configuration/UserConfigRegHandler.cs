/*
 * Keeps the current user's login state in memory and in HKCU. The single instance loads the
 * registry when the type is first used. save writes the refresh token and stamps CheckDate,
 * save_id derives and writes KeepLogin, and ClearTokenInfo resets memory and deletes the subkey.
 * Each of these methods takes the same lock, so their registry reads and writes do not interleave;
 * the property getters and the TokenInfo setter do not lock.
 */
using TalviTec.SymeDor.Subscription.Authorize.AuthToken;
using Microsoft.Win32;
using System;
using System.Globalization;

namespace TalviTec.SymeDor.Subscription.Configuration
{
    /// <summary>
    /// ユーザー設定情報ハンドラクラス (HKCU\Software\DRAVONOR\MPM3\Subscription\UserConfig)
    /// シングルトンです。値は UserConfig の各フィールドです。
    /// </summary>
    internal class UserConfigRegHandler
    {
        private const string HKCU_SUBKEY_SUB_USERCNG = @"Software\DRAVONOR\MPM3\Subscription\UserConfig";
        private const string NAME_REFRESH_TOKEN = nameof(UserConfig.RefreshToken);
        private const string NAME_KEEP_LOGIN = nameof(UserConfig.KeepLogin);
        private const string NAME_CHECK_DATE = nameof(UserConfig.CheckDate);

        /// <summary>
        /// The static initializer runs load once; an exception there surfaces as
        /// TypeInitializationException on first use of the type.
        /// </summary>
        private static readonly UserConfigRegHandler _handler = new UserConfigRegHandler();
        private readonly object _lock = new object();

        public static UserConfigRegHandler Instance
        {
            get { return _handler; }
        }

        /// <summary>
        /// トークン情報 (保存されるのは暗号化されたリフレッシュトークン)
        /// </summary>
        public TokenInfo TokenInfo { get; set; }

        /// <summary>
        /// ログイン情報保存・ログアウトの有無
        /// </summary>
        public bool KeepLogin { get; private set; }

        /// <summary>
        /// 最終認証確認日 (なければ DateTime.MinValue)
        /// </summary>
        public DateTime CheckDate { get; private set; }

        private UserConfigRegHandler()
        {
            load();
        }

        /// <summary>
        /// レジストリ情報を読み込む
        /// </summary>
        public void load()
        {
            lock (_lock)
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(HKCU_SUBKEY_SUB_USERCNG))
                {
                    string refreshToken = rk?.GetValue(NAME_REFRESH_TOKEN) as string;
                    // A missing or empty token gives null, which is how the empty string written
                    // by save reads back.
                    TokenInfo = string.IsNullOrEmpty(refreshToken) ? null : TokenInfo.FromRefreshToken(refreshToken);
                    // Only a DWORD unboxes to int; a missing value or any other kind counts as 0,
                    // that is false.
                    KeepLogin = (rk?.GetValue(NAME_KEEP_LOGIN) as int? ?? 0) != 0;
                    DateTime checkDate;
                    // TryParse fails on a missing value, because as string then gives null, and on
                    // bad text; both cases give DateTime.MinValue.
                    CheckDate = DateTime.TryParse(rk?.GetValue(NAME_CHECK_DATE) as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out checkDate)
                        ? checkDate : DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// トークンを保存し、認証確認日を更新する
        /// </summary>
        public void save()
        {
            lock (_lock)
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(HKCU_SUBKEY_SUB_USERCNG))
                {
                    rk.SetValue(NAME_REFRESH_TOKEN, TokenInfo?.RefreshToken ?? string.Empty);
                    // Saving with no token writes the empty string but leaves the stored CheckDate
                    // as it was.
                    if (TokenInfo != null)
                    {
                        CheckDate = DateTime.Now;
                        // The round-trip "o" format keeps full precision and the offset for load
                        // to parse back.
                        rk.SetValue(NAME_CHECK_DATE, CheckDate.ToString("o", CultureInfo.InvariantCulture));
                    }
                }
            }
        }

        /// <summary>
        /// ログイン情報保存の有無を保存する (トークンを持っている間は保存する)
        /// </summary>
        public void save_id()
        {
            lock (_lock)
            {
                // KeepLogin follows token presence, so calling this after ClearTokenInfo stores 0.
                KeepLogin = !string.IsNullOrEmpty(TokenInfo?.RefreshToken);
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(HKCU_SUBKEY_SUB_USERCNG))
                {
                    rk.SetValue(NAME_KEEP_LOGIN, KeepLogin ? 1 : 0, RegistryValueKind.DWord);
                }
            }
        }

        /// <summary>
        /// 保存されている認証情報を削除する
        /// </summary>
        public void ClearTokenInfo()
        {
            lock (_lock)
            {
                TokenInfo = null;
                KeepLogin = false;
                CheckDate = DateTime.MinValue;
                // With throwOnMissingSubKey false, deleting a subkey that is not there does
                // nothing.
                Registry.CurrentUser.DeleteSubKeyTree(HKCU_SUBKEY_SUB_USERCNG, false);
            }
        }
    }
}
