/*
 * Exception for authentication failures that stores its numeric error code in HResult.
 */
using System;

namespace TalviTec.SymeDor.Subscription.Core.Exception
{
    /// <summary>
    /// WebApi例外クラス認証例外基底クラス
    /// </summary>
    class AuthenticationException : System.Exception
    {
        public AuthenticationException(int errorCode)
        {
            HResult = errorCode;
        }
    }
}
