/*
 * Outcome codes of token checking; Success is zero, the type's default value, and the others count
 * up in declared order.
 */
namespace TalviTec.SymeDor.Subscription.Authorize.AuthToken
{
    /// <summary>
    /// トークン検証エラー
    /// </summary>
    public enum TokenError
    {
        Success = 0,
        OtherError,
        InvalidRequest,
        InvalidScope,
        InvalidGrant,
        UnsupportedResponseType,
        RedirectUriMismatch,
        JwtHasExpired,
        InvalidClient,
        AuthenticateMethodChanged,
        ServerError,
    }
}
