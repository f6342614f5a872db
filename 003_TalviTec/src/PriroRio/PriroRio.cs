/*
 * Runs a subscription login and answers a numeric challenge string, replying with a random digit
 * string that carries a hidden check value only when login succeeds. CheckDwCal turns a 30-digit
 * received string into a four-digit check number, runs the login while holding a static lock, and
 * builds the reply through getSendString. Login and CheckDwCal both go through LoginInternal.
 * LoginInternal puts its inputs in static fields and runs LoginThread on a new STA thread, waiting
 * for it to finish. LoginThread reads proxy settings from a native library and repeats the
 * AuthorizationManager login every five seconds while it reports that login is still in progress.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TalviTec.SymeDor.Subscription.Authorize;
using TalviTec.SymeDor.Subscription.AuthorizationManager;
using TalviTec.SymeDor.Subscription.Common;
using TalviTec.SymeDor.Subscription.Configuration;

namespace PriroRio
{
    public class PriroRio
    {
        #region メンバ項目
        /// <summary>
        /// Static, so it is shared by every instance; it keeps CheckDwCal and Login from running
        /// LoginInternal at the same time, because the static fields below carry each login's
        /// inputs and result to the worker thread.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Written by LoginThread and read by LoginInternal after Join, so its value is final when
        /// returned.
        /// </summary>
        private static AuthorizationError _result;
        private static bool _callAPI;
        private static IntPtr _hwnd;
        /// <summary>
        /// Milliseconds for Monitor.TryEnter, so a caller waits up to 10 seconds for a running
        /// login before giving up.
        /// </summary>
        private const int LOCK_TIMEOUT = 10000;
        /// <summary>
        /// Forwarded to AuthorizationManager.Login; Login sets it to true and CheckDwCal sets it to
        /// false.
        /// </summary>
        private static bool _refreshAlways;
        #endregion

        #region privateメソッド
        /// <summary>
        /// Native関数[GetProxyInfo](DwNetSet2.dll参照)
        /// </summary>
        /// <param name="bUseFlag">プロキシを使用するかどうかのフラグ</param>
        /// <param name="host">ホストを返却する変数</param>
        /// <param name="port">ポートを返却する変数</param>
        /// <param name="username">ユーザー名を返却する変数</param>
        /// <param name="password">パスワードを返却する変数</param>
        [DllImport("..\\DWNetSet2.dll", CharSet = CharSet.Unicode)]
        private static extern int GetProxyInfo(out bool bUseFlag, StringBuilder host, out int port, StringBuilder username, StringBuilder password);

        #endregion

        #region publicメソッド
        /// <summary>
        /// 認証情報削除メソッド
        /// </summary>
        public void ClearSaveInfo()
        {
            Logger.WriteTraceLog("ClearSaveInfo : in.");

            // 言語設定を行う
            var language = AppLanguageHandler.Instance.Language;
            AppLanguageHandler.SetLocale(language);

            // 認証情報の削除
            AuthorizationManager.Instance.ClearAuthorizationInfo();

            Logger.WriteTraceLog("ClearSaveInfo : out.");
        }

        /// <summary>
        /// 最終認証日取得メソッド
        /// </summary>
        /// <returns>最終認証日文字列返却(MM/DD/YYYY hh:mm形式)</returns>
        public string GetAuthorizeDate()
        {
            Logger.WriteTraceLog("GetAuthorizeDate : in.");

            // 言語設定を行う
            var language = AppLanguageHandler.Instance.Language;
            AppLanguageHandler.SetLocale(language);

            // チェック日を取得
            var checkDate = "";
            // DateTime.MinValue means no check date is stored, and the method then returns an
            // empty string.
            if (!UserConfigRegHandler.Instance.CheckDate.Equals(DateTime.MinValue))
            {
                // DateTime.ToString() with no format uses the current thread culture, so the text
                // follows that culture rather than a fixed pattern.
                checkDate = UserConfigRegHandler.Instance.CheckDate.ToString();
            }

            Logger.WriteTraceLog(string.Format("GetAuthorizeDate : out. [return={0}]", checkDate));

            return checkDate;
        }

        /// <summary>
        /// 認証処理判定メソッド
        /// </summary>
        /// <param name="receiveStr">受信文字列</param>
        /// <param name="hwindow">ウィンドウハンドル</param>
        /// <param name="callAPI">API呼出有無</param>
        /// <param name="clearSaveInfo">認証情報削除有無</param>
        /// <returns>送信文字列</returns>
        public string CheckDwCal(string receiveStr, ulong hwindow, bool callAPI, bool clearSaveInfo)
        {
            Logger.WriteTraceLog(string.Format("CheckDwCal : in. [receiveStr={0}], [callAPI={1}], [clearSaveInfo={2}]", receiveStr, callAPI, clearSaveInfo));

            // 戻り値の認証エラー
            var result = AuthorizationError.Unexpected;

            // 受信文字列の検証
            var checkNum = calcReceiveNumber(receiveStr);
            // checkNum is -1 for malformed input; otherwise it is 0 to 9999.
            Logger.WriteTraceLog(string.Format("CheckDwCal : calcReceiveNumber() call. [receiveStr={0}, checkNum={1}]", receiveStr, checkNum));

            // 受信文字列不正な場合
            // 送信文字列を返却する
            if (checkNum < 0)
            {
                Logger.WriteTraceLog("CheckDwCal : Invalid number.");

                // Malformed input gets a purely random reply without taking the lock or trying to
                // log in.
                return getSendString(checkNum, false);
            }

            // ロック待ち
            if (!Monitor.TryEnter(_lock, LOCK_TIMEOUT))
            {
                // Another login held the lock for more than 10 seconds, so this call replies as if
                // it had failed.
                Logger.WriteTraceLog("CheckDwCal : Timed out.");

                return getSendString(checkNum, false);
            }

            // ロックブロック
            try
            {
                // 認証情報削除フラグがON時
                // 保存されている認証情報を削除
                if (clearSaveInfo)
                {
                    Logger.WriteTraceLog("CheckDwCal : Clear authorization info.");

                    // 認証情報の削除
                    AuthorizationManager.Instance.ClearAuthorizationInfo();
                }

                // ログイン処理
                result = LoginInternal(hwindow, callAPI, false);
            }
            finally
            {
                // Exiting in finally releases the lock even if clearing or login throws; the
                // exception then leaves this method.
                Monitor.Exit(_lock);
            }

            Logger.WriteTraceLog(string.Format("CheckDwCal : Authentication process is over. [result={0}]", result));

            // LoginInternal失敗時
            // 送信文字列を返却する
            if (result != AuthorizationError.Success)
            {
                Logger.WriteTraceLog("CheckDwCal : Authentication failed.");

                // A failed reply has the same shape as a successful one, 30 random digits, but
                // carries no check value.
                return getSendString(checkNum, false);
            }

            Logger.WriteTraceLog("CheckDwCal : Authentication success.");

            return getSendString(checkNum, true);
        }

        /// <summary>
        /// ログイン処理
        /// </summary>
        public AuthorizationError Login(ulong hwindow)
        {
            Logger.WriteTraceLog("Login : in.");

            // ロック待ち
            AuthorizationError result;
            // A lock timeout gives Unexpected without attempting login; this path always passes
            // callAPI false and refreshAlways true.
            if (!Monitor.TryEnter(_lock, LOCK_TIMEOUT))
            {
                Logger.WriteTraceLog("Login : Timed out.");

                result = AuthorizationError.Unexpected;
                return result;
            }

            // ロックブロック
            try
            {
                // ログイン処理
                result = LoginInternal(hwindow, false, true);
            }
            finally
            {
                Monitor.Exit(_lock);
            }

            Logger.WriteTraceLog(string.Format("Login : out. [return={0}]", result));

            return result;
        }

        /// <summary>
        /// アクセストークン取得メソッド
        /// </summary>
        /// <returns>アクセストークン</returns>
        public string GetAccessToken()
        {
            Logger.WriteTraceLog("GetAccessToken : in.");

            // アクセストークンを取得する
            var token = AuthorizationManager.Instance.GetAccessToken();

            Logger.WriteTraceLog("GetAccessToken : out.");

            return token;
        }
		#endregion

		#region private staticメソッド
        /// <summary>
        /// ログイン処理
        /// </summary>
        /// <returns>ログイン成功/失敗</returns>
        private AuthorizationError LoginInternal(ulong hwindow, bool callAPI, bool refreshAlways)
        {
            // The explicit long-to-IntPtr conversion throws OverflowException in a 32-bit process
            // if the handle value does not fit.
            _hwnd = (IntPtr)(long)hwindow;
            // Reset to Success so a stale result from an earlier call is never returned;
            // LoginThread overwrites it on each attempt.
            _result = AuthorizationError.Success;
            _callAPI = callAPI;
            _refreshAlways = refreshAlways;

            // A dedicated thread lets the login run in a single-threaded apartment whatever the
            // caller's apartment is, and Join makes the call blocking.
            var th = new Thread(new ThreadStart(LoginThread));
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
            th.Join();

            return _result;
        }

        /// <summary>
        /// ログイン処理スレッド
        /// </summary>
        private static void LoginThread()
        {
            Logger.WriteTraceLog("LoginThread : in.");

            // プロキシ情報を取得し、取得できる場合は認証処理にプロキシ情報をセットする
            var bUseFlag = false;
            // Capacity 256 gives the native call room to write host, user name and password.
            var host = new StringBuilder(256);
            var port = 0;
            var username = new StringBuilder(256);
            var password = new StringBuilder(256);

            var WebP = (WebProxy)null;
            var res = GetProxyInfo(out bUseFlag, host, out port, username, password);

            Logger.WriteTraceLog(string.Format("LoginThread : GetProxyInfo() call. [bUseFlag={0}, host={1}, port={2}, ret={3}]", bUseFlag, host, port, res));

            // A proxy is used only when the native call returns 0 and reports it as enabled;
            // otherwise WebP stays null.
            if (0 == res && bUseFlag)
            {
                Logger.WriteTraceLog("LoginThread : Set proxy information.");

                // Joins host and port as "host:port", for example host "proxy" and port 8080 give
                // "proxy:8080".
                WebP = new WebProxy(host + ":" + port.ToString());
                WebP.Credentials = new NetworkCredential(username.ToString(), password.ToString());
            }

            // The loop has no attempt limit; it ends only when the result is anything other than
            // LoginProcessing.
            while (true)
            {
                // 認証処理
                Logger.WriteTraceLog("LoginThread : Do login.");
                _result = AuthorizationManager.Instance.Login(_hwnd, WebP, _callAPI, _refreshAlways);

                // 認証処理結果確認
                // ログイン中ならループ、他ならループを抜ける
                if (AuthorizationError.LoginProcessing != _result)
                {
                    Logger.WriteTraceLog(string.Format("LoginThread : Break login processing. [_result={0}]", _result));

                    break;
                }

                // 少し待ってから、処理を続ける
                Thread.Sleep(5000);
            }

            Logger.WriteTraceLog("LoginThread : out.");
        }

        /// <summary>
        /// ランダム文字列作成メソッド
        /// </summary>
        /// <returns>ランダム作成した文字列</returns>
        private string getRandomNumString()
        {
            // ランダムな文字列を作成する
            var ret = "";

            // 乱数
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Builds 30 digits as 15 two-digit numbers.
                var buf = new byte[1];
                for (var i = 0; i < 15; i++)
                {
                    do
                    {
                        rng.GetBytes(buf);
                    } while (buf[0] >= 180);
                    // Adding 10 gives 10 to 99, always two digits; for example byte 95 gives 95 %
                    // 90 = 5, written as "15".
                    ret += (10 + (buf[0] % 90)).ToString();
                }
            }

            return ret;
        }

        /// <summary>
        /// 受信文字列検査メソッド
        /// </summary>
        /// <param name="receiveStr">受信した文字列</param>
        /// <returns>受信文字列から演算した値</returns>
        private int calcReceiveNumber(string receiveStr)
        {
            // 受信文字列が30文字ではない場合は失敗
            if (receiveStr.Length != 30)
            {
                return -1;
            }

            // 受信文字列を1文字ずつのint配列に挿入
            var ints = new int[30];
            // Each of the 30 characters must parse as one decimal digit. The result then uses
            // digits 22, 23, 25 and 26 as pointers into positions 5 to 14, and the digits found
            // there become the thousands, hundreds, tens and units, giving 0 to 9999. Example: if
            // ints[22]=3, ints[23]=0, ints[25]=9 and ints[26]=1, the result is ints[8], ints[5],
            // ints[14], ints[15], so digits 4, 7, 2, 1 give 4721.
            for (var i = 0; i < 30; i++)
            {
                // 変換できない場合は-1を返却
                try
                {
                    // A non-digit character makes int.Parse throw FormatException, which is caught
                    // and turned into -1.
                    ints[i] = int.Parse(receiveStr[i].ToString());
                }
                catch
                {
                    return -1;
                }
                if (ints[i] < 0 || 9 < ints[i])
                {
                    return -1;
                }
            }

            // 受信文字列を演算し、返却する
            return ((ints[ints[22] + 5] * 1000) + (ints[ints[23] + 5] * 100) + (ints[ints[25] + 5] * 10) + ints[ints[26] + 5]);
        }

        /// <summary>
        /// 送信文字列作成メソッド
        /// </summary>
        /// <param name="checkNum">検査数</param>
        /// <param name="valid">認証結果</param>
        /// <returns>文字列送信用文字列</returns>
        private string getSendString(int checkNum, bool valid)
        {
            // ランダムな文字列を作成する
            var sendStr = getRandomNumString();

            // 認証エラーならば、ランダム文字列を返却する
            //　作成した文字列を返却する
            if (checkNum < 0 || !valid)
            {
                // Invalid input and failed login both get the plain random string.
                return sendStr;
            }

            // ランダム文字列を挿入した配列を作成する
            var ints = new int[30];
            for (var i = 0; i < 30; i++)
            {
                // getRandomNumString always yields exactly 30 digits, so every index parses.
                ints[i] = int.Parse(sendStr[i].ToString());
            }

            // Digits 22 and 25 choose where the two halves of the check value go; if they are
            // equal they would pick the same slot, so digit 25 is moved up by one modulo 10, for
            // example 9 becomes 0.
            if (ints[22] == ints[25])
            {
                ints[25] = (ints[25] + 1) % 10;
            }

            // ints[22]*2 is an even index from 0 to 18, so each half fills a pair of cells within
            // 0 to 19. Positions 22 and 25 are never overwritten and stay readable as pointers.
            // Example: checkNum 4721, ints[22]=3 and ints[25]=7 put 4 and 7 at indices 6 and 7,
            // and 2 and 1 at indices 14 and 15.
            ints[ints[22] * 2] = ((checkNum / 1000) % 10);
            ints[(ints[22] * 2) + 1] = ((checkNum / 100) % 10);
            ints[ints[25] * 2] = ((checkNum / 10) % 10);
            ints[(ints[25] * 2) + 1] = (checkNum % 10);

            // 作成した配列から文字列を生成し、返却する
            sendStr = "";
            for (var i = 0; i < 30; i++)
            {
                sendStr += ints[i].ToString();
            }

            return sendStr;
        }
        #endregion
    }
}
