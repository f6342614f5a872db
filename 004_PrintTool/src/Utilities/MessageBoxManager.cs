/*
 * Shows modal message boxes from any thread and hands back the button the user chose. Each public
 * Show method calls one of four public static delegate fields, and each field starts out pointing
 * at a private default that runs the dialog on the application's dispatcher thread. Assigning
 * another function to a field changes what the matching Show method does for every caller, because
 * the fields are shared static state. The plain box uses the standard WPF MessageBox, while the
 * print-status and retry boxes use CompleteMessageBoxView and RetryMessageBoxView.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PrintTool.Properties;
using PrintTool.Views;

namespace PrintTool.Utilities
{
    /// <summary>
    /// MessageBoxのユーティリティクラス
    /// </summary>
    public class MessageBoxManager
    {
        /// <summary>
        /// 印刷状況メッセージボックス種別
        /// </summary>
        public enum MessageBoxType
        {
            /// <summary>
            /// 情報
            /// </summary>
            Info = 0,
            /// <summary>
            /// エラー
            /// </summary>
            Error = 1,
            /// <summary>
            /// 情報(Infoの別名)
            /// </summary>
            Infomation = Info,

        }

        /// <summary>
        /// MessageBoxの挙動を描いたデリゲート
        /// </summary>
        public static Func<string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult>
            MessageBoxFunc = _MessageBox;

        /// <summary>
        /// 印刷状況チェック「情報」メッセージボックスの挙動を描いたデリゲート
        /// </summary>
        public static Func<MessageBoxType, string, MessageBoxResult>
            CompleteMessageBoxFunc = _CompleteMessageBox;

        /// <summary>
        /// 印刷状況チェック「認証設定箇所付」のメッセージボックスの挙動を描いたデリゲート
        /// </summary>
        public static Func<MessageBoxType, string, string, MessageBoxResult>
            CompleteMessageBoxFuncSub = _CompleteMessageBoxSub;

        /// <summary>
        /// 印刷状況チェック「リトライ」のメッセージボックスの挙動を描いたデリゲート
        /// </summary>
        public static Func<string, MessageBoxResult>
            RetryMessageBoxFunc = _RetryMessageBox;

        /// <summary>
        /// MessageBoxのデフォルト動作
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="title">タイトル</param>
        /// <param name="button">押下ボタン</param>
        /// <param name="image">イメージ</param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerNonUserCode]
        private static MessageBoxResult _MessageBox(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            // The event starts unsignalled, so the wait below holds this thread until the dialog
            // has closed and the lambda has stored its result.
            var waitHandle = new AutoResetEvent(false);
            // Cancel is only a starting value; the lambda overwrites it before the wait ends.
            var result = MessageBoxResult.Cancel;

            // Dispatcher.Invoke runs the lambda on the UI thread and blocks until it returns, so a
            // worker thread can ask for a dialog without touching WPF objects itself.
            Application.Current.Dispatcher.Invoke(
              new Action(() =>
              {
                  // OK is the default result, and DefaultDesktopOnly makes the box appear on the
                  // default desktop rather than under an owner window.
                  result = MessageBox.Show(message, title, button, image, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                  // Signalling after Show returns keeps the store of result ahead of the read that
                  // follows the wait.
                  waitHandle.Set();
              }));

            // Invoke has already finished by this point, so this wait returns at once and only
            // confirms that Set ran.
            waitHandle.WaitOne();

            return result;

        }

        /// <summary>
        /// 印刷状況チェック「情報」メッセージボックスの動作
        /// </summary>
        /// <param name="type">メッセージボックス種類</param>
        /// <param name="message">メッセージ</param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerNonUserCode]
        private static MessageBoxResult _CompleteMessageBox(MessageBoxType type, string message)
        {
            // Same dispatch-and-wait pattern as _MessageBox, but it shows the print-status view
            // instead of the standard box.
            var waitHandle = new AutoResetEvent(false);
            var result = MessageBoxResult.Cancel;

            Application.Current.Dispatcher.Invoke(
              new Action(() =>
              {
                  // Passes an empty string as the access location, so this is the same view as
                  // _CompleteMessageBoxSub called with no access text.
                  result = CompleteMessageBoxView.Show(type, message, "");
                  waitHandle.Set();
              }));

            waitHandle.WaitOne();

            return result;
        }

        /// <summary>
        /// 印刷状況チェック「認証設定箇所付」のメッセージボックスの動作
        /// </summary>
        /// <param name="type">メッセージボックス種類</param>
        /// <param name="message">メッセージ</param>
        /// <param name="access">認証設定場所</param>
        /// <returns></returns>
        private static MessageBoxResult _CompleteMessageBoxSub(MessageBoxType type, string message, string access)
        {
            // Same pattern as _CompleteMessageBox, except that the caller supplies the access
            // location text.
            var waitHandle = new AutoResetEvent(false);
            var result = MessageBoxResult.Cancel;

            Application.Current.Dispatcher.Invoke(
              new Action(() =>
              {
                  result = CompleteMessageBoxView.Show(type, message, access);
                  waitHandle.Set();
              }));

            waitHandle.WaitOne();

            return result;
        }

        /// <summary>
        /// 印刷状況チェック「リトライ」のメッセーッボックスの動作
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerNonUserCode]
        private static MessageBoxResult _RetryMessageBox(string message)
        {
            // Same pattern again, showing the retry view with only a message.
            var waitHandle = new AutoResetEvent(false);
            var result = MessageBoxResult.Cancel;

            Application.Current.Dispatcher.Invoke(
              new Action(() =>
              {
                  result = RetryMessageBoxView.Show(message);
                  waitHandle.Set();
              }));

            waitHandle.WaitOne();

            return result;
        }

        /// <summary>
        /// MessageBoxをオーバーロードする。（表示条件・ボタン押下後の挙動を指定する）
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="button">ボタン</param>
        /// <param name="image">イメージ</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage image)
        {
            // Every plain box gets Resources.Msg_Title as its caption, so callers cannot set the
            // title through these overloads.
            return MessageBoxFunc.Invoke(message, Resources.Msg_Title, button, image);
        }

        /// <summary>
        /// MessageBoxをオーバーロードする。（表示条件・ボタン押下後の挙動を指定する）
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="button">ボタン</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message, MessageBoxButton button)
        {
            // An omitted image becomes Asterisk, for example Show("x", MessageBoxButton.YesNo)
            // shows Yes and No buttons with that icon.
            return Show(message, button, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// MessageBoxをオーバーロードする。
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string message)
        {
            // An omitted button and image become OK and Asterisk.
            return Show(message, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 印刷状況「情報」メッセージ表示
        /// </summary>
        /// <param name="type">メッセージボックス種類</param>
        /// <param name="message">メッセージ</param>
        /// <returns></returns>
        public static MessageBoxResult CompleteMessageBoxShow(MessageBoxType type, string message)
        {
            // Goes through the replaceable field rather than calling _CompleteMessageBox directly,
            // so any function assigned to the field is used instead.
            return CompleteMessageBoxFunc.Invoke(type, message);
        }

        /// <summary>
        /// 印刷状況「認証設定箇所付」メッセージ表示
        /// </summary>
        /// <param name="type">メッセージボックス種類</param>
        /// <param name="message">メッセージ</param>
        /// <param name="access">認証設定場所</param>
        /// <returns></returns>
        public static MessageBoxResult CompleteMessageBoxShowSub(MessageBoxType type, string message, string access)
        {
            // Because Infomation has the same value as Info, callers can pass either name and the
            // view cannot tell them apart.
            return CompleteMessageBoxFuncSub.Invoke(type, message, access);
        }

        /// <summary>
        /// 印刷状況リトライメッセージ表示
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <returns></returns>
        public static MessageBoxResult RetryMessageBoxShow(string message)
        {
            // Returns whatever result the current RetryMessageBoxFunc produces.
            return RetryMessageBoxFunc.Invoke(message);
        }
    }
}
