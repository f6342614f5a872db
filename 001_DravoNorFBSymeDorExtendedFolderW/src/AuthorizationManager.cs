/*
 * Declares a COM event interface, dispatched through IDispatch with fixed ids 1 and 2, signalling
 * around the login window, plus a user id and name pair.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DravoNor.FB.SymeDor.ExtendedFolder.WorkingFolder
{
    /// <summary>
    /// IAuthorizationManagrで通知されるイベント類
    /// </summary>
    [ComVisible(true)]
    [Guid("DAA6E6A1-3B05-498F-9F61-4D60905997E9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]

    public interface IAuthorizationManagerEvents
    {
        /// <summary>
        /// ログイン認証画面が表示される前に通知される
        /// </summary>
        [DispId(1)]
        void LoginWindowShowing();

        /// <summary>
        /// ログイン認証画面が閉じられてから通知される
        /// </summary>
        [DispId(2)]
        void LoginWindowClosed();
    }

    /// <summary>
    /// Being a struct, each copy is independent, and both strings stay null until assigned.
    /// </summary>
    public struct SPFUserInfo
    {
        public String Id;   //ユーザーID
        public String Name;
    }
}
