/*
 * Outcome codes of login and authorization; Success is zero, the default. LoginForm starts at
 * LoginCancel and keeps waiting while AuthCodeNotFound is returned.
 */
namespace TalviTec.SymeDor.Subscription.Common
{
    /// <summary>
    /// 認証エラー
    /// </summary>
    public enum AuthorizationError
    {
        Success = 0,
        Unexpected,
        LoginProcessing,
        LoginCancel,
        AuthCodeNotFound,
        NetworkError,
        ProxyAuthenticationRequired,
        InvalidRequest,
        InvalidScope,
        InvalidGrant,
        AuthenticateMethodChanged,
        JwtHasExpired,
        ServiceUnavailable,
        OtherError,
    }
}
