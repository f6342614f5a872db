using TalviTec.SymeDor.Subscription.Authorize.AuthToken;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Security;
using TalviTec.SymeDor.Subscription.Security.Authentication;
using Microsoft.Win32;
using System.Windows;
using Win = System.Windows;

namespace TalviTec.SymeDor.Subscription.Configuration
{
    /// <summary>
    /// ユーザー設定情報
    /// </summary>
    public class UserConfig
    {
        /// <summary>
        /// リフレッシュトークン
        /// </summary>
        public string RefreshToken;

        /// <summary>
        /// ログイン情報保存・ログアウトの有無
        /// </summary>
        public int KeepLogin;

        /// <summary>
        /// 認可サーバー切り替え日
        /// </summary>
        public string CheckDate;
    }
}
