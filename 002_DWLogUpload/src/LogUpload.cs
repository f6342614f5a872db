/*
 * Copies selected log files into a working folder, encrypts the copies, zips the folder and
 * uploads the archive after client authentication. Main first takes a named mutex. The first
 * instance started without -f then waits a random one to five hours on a named event, which a
 * later instance started with -f can set to start the upload at once. After that, ClientInfo
 * supplies the file list and paths, Compress puts the zip inside the working folder,
 * ProcessClientAuthUpload obtains a key and upload URL, and ProcessUploadFiles sends the zip with
 * retries. Once ClientInfo is built, the working folder is deleted at the end of every path
 * through Main.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.IO.Compression;
using System.Globalization;

namespace DWLogUpload
{
    class LogUpload
    {

        #region 定数
        /// 最小待機時間（3600秒=1時間）
        private const int minWaitTime = 3600;
        /// 最大待機時間（18000秒=5時間） 18000
        private const int maxWaitTime = 18000;
        /// リトライ時の待機時間(1時間)
        private const int retryIntervalTime = 1000 * 60 * 60;

        /// 初回認証処理時の待機時間(45秒)
        internal const int initialAuthRetryIntervalTime = 1000 * 45;
        /// 初回認証リトライ回数
        internal const int initialAuthRetryIntervalCount = 5;

        /// 初回ファイルアップロード時の時間(5分)
        private const int initialUploadRetryIntervalTime = 1000 * 60 * 5;
        /// 初回ファイルアップロード時の回数
        private const int initialUploadRetryIntervalCount = 5;
        #endregion

        #region フィールド
        private static int sleepTime;
        #endregion

        #region メソッド
        /// <summary>
        /// エントリーポイント
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public static int Main(string[] args)
        {
            // Only the first argument is checked. A "-f" there marks a manual run, which removes
            // the upload retry delays and, in a first instance, the random wait.
            bool isManual = false;
            if (args.Length > 0 && "-f".Equals(args[0]))
            {
                isManual = true;
            }
            int returnValue;
            ClientInfo clInfo;
            try
            {
                bool canCreate;
                // The named mutex stays owned by the first instance for the whole random wait, so
                // a second process started meanwhile sees canCreate false. The handle is closed
                // when the using block ends, before the upload begins.
                using (new Mutex(true, "UploadMutex", out canCreate))
                {
                    // アップロードの開始タイミングを設定
                    if (!(SetUploadStartTiming(canCreate, isManual)))
                    {
                        return 0;
                    }
                }
            }
            catch
            {
                // Any exception while taking the mutex or setting the timing ends the run with -1
                // before any file is touched.
                return -1;
            }
            // Stays -1 unless the upload reports success, so a run with clientInfoStatus false or
            // an empty file list also returns -1.
            returnValue = -1;
            clInfo = new ClientInfo();
            try
            {
                // アップロードの開始ログを出力
                LogModeConfig.GetInstance().m_log.Info(string.Format("DwLogUpload start: {0} {1} {2} {3}"
                                                                    , clInfo.clientInfoStatus
                                                                    , clInfo.lastuploaddate
                                                                    , clInfo.logFolderDWUploadPath
                                                                    , clInfo.logFolderPath));
                if (clInfo.clientInfoStatus && 0 < clInfo.filenames.Count)
                {
                    //１．アップロードするログファイルは選択したログレベルを超える場合、
                    //   作業用フォルダにコピーして、本日のログファイルを超える
                    LogEncrypt logEncrypt = new LogEncrypt();
                    // Each listed file is copied from the log folder into the working folder, and
                    // the copy's path, not the source's, is passed to EncryptFile.
                    foreach (String file in clInfo.filenames)
                    {
                        Utils.CopyFile(clInfo.logFolderPath, clInfo.logFolderDWUploadPath, file);
                        logEncrypt.EncryptFile(clInfo.logFolderDWUploadPath + "\\" + file, clInfo);
                        LogModeConfig.GetInstance().m_log.Info(string.Format("used log file is {0}", file));
                    }
                    //２．作業用フォルダ下にあるファイルをZIP圧縮し、作業用フォルダを確認してからZIPファイルを処理する
                    DirectoryInfo directorySelected = new DirectoryInfo(clInfo.logFolderDWUploadPath);
                    // Checked before Compress, so an empty working folder returns 0 without
                    // building a zip or contacting the server; the finally block still runs.
                    if (directorySelected.GetFiles().Length == 0)
                    {
                        LogModeConfig.GetInstance().m_log.Info(string.Format("DwLogUpload end: {0} {1} {2} {3}"
                                                                            , clInfo.clientInfoStatus
                                                                            , clInfo.lastuploaddate
                                                                            , clInfo.logFolderDWUploadPath
                                                                            , clInfo.logFolderPath));
                        return 0;
                    }
                    //３．ZIP圧縮とアップロード処理
                    Compress(directorySelected);
                    if (ProcessClientAuthUpload(clInfo.serialNumber, directorySelected, isManual) == 1)
                    {
                        returnValue = 0;
                    }
                }
            }
#pragma warning disable 0168
            catch (Exception ex)
#pragma warning restore 0168
            {
                // Errors from copying, encrypting, compressing or authenticating are only logged,
                // with the exception object's hash code as the error code, and returnValue stays
                // -1.
                LogModeConfig.GetInstance().m_log.Error(string.Format("ErroeCode: {0},ReturnValue: {1},Params: ", ex.GetHashCode(), returnValue), ex);
            }
            finally
            {
                //作業用フォルダが存在すれば、処理する前に全てのファイルを削除する
                if (Directory.Exists(clInfo.logFolderDWUploadPath))
                {
                    // The recursive delete also removes the zip that Compress moved into this
                    // folder.
                    Directory.Delete(clInfo.logFolderDWUploadPath, true);
                }
            }
            LogModeConfig.GetInstance().m_log.Info(string.Format("DwLogUpload end: {0} {1} {2} {3}"
                                                                 , clInfo.clientInfoStatus
                                                                 , clInfo.lastuploaddate
                                                                 , clInfo.logFolderDWUploadPath
                                                                 , clInfo.logFolderPath));
            return returnValue;
        }
        
        /// <summary>
        /// アップロード順序設定処理
        /// </summary>
        /// <param name="canCreate">排他チェック結果</param>
        /// <param name="isManual">手動実行bool</param>
        /// <returns>True：手動でアップロード、False：手動アップロードを待つ</returns>
        private static bool SetUploadStartTiming(bool canCreate, bool isManual)
        {
            // Returns true when this process should go on to upload and false when another
            // instance already created the mutex. Only the first instance configures LogModeConfig
            // and, unless manual, blocks here until its timer fires or a manual instance signals.
            bool returnFlag = true;
            bool isFileDebug;
            bool isUpload;
            int logModeConf;
            EventWaitHandle handle;
            Thread thread;
            // The event is named, so it is shared between processes. It is auto-reset, so one Set
            // releases one waiting process.
            handle = new EventWaitHandle(false, EventResetMode.AutoReset, "UploadWaitHandle");
            try
            {
                if (canCreate)
                {
                    isFileDebug = true;
                    isUpload = false;
                    // A result of -1 keeps the defaults of file debug on and upload off.
                    logModeConf = Utils.GetIntValueFromReg(Utils.LogSubKey, "Logmode");
                    if (logModeConf != -1)
                    {
                        // Bit 0 selects isFileDebug and bit 1 sets isUpload. For example, Logmode
                        // 2 gives 2 & 1 = 0, so isFileDebug is false, and (2 >> 1) & 1 = 1, so
                        // isUpload is true; Logmode 3 turns both on.
                        if (1 == (logModeConf & (1 << 0)))
                        {
                            isFileDebug = true;
                        }
                        else
                        {
                            isFileDebug = false;
                        }
                        if (1 == (logModeConf >> 1 & (1 << 0)))
                        {
                            isUpload = true;
                        }
                    }
                    LogModeConfig.GetInstance(isFileDebug, isUpload);
                    // Random.Next excludes its upper bound, so the wait is 3600 to 17999 seconds,
                    // then converted to milliseconds. A draw of 7200 gives 7,200,000 ms, two hours
                    // later than now as logged.
                    if (!isManual)
                    {
                        // 処理開始タイミングを決める
                        sleepTime = new System.Random().Next(minWaitTime, maxWaitTime) * 1000;
                        LogModeConfig.GetInstance().m_log.Info(string.Format("scheduled upload start time is {0}", DateTime.Now.AddMilliseconds(sleepTime).ToLongTimeString()));
                        // A separate thread sleeps and then sets the event, so WaitOne returns on
                        // whichever comes first, the timer or a Set from a manual instance. The
                        // sleeper is then aborted in case it is still sleeping.
                        thread = new Thread(WakeAfterSleep);
                        thread.Start(handle);
                        //チェックイン処理、指定時間までスリープ
                        handle.WaitOne();
                        thread.Abort();
                    }
                }
                else
                {
                    //同じプロセスが立ち上がっている場合、手動の場合、排他解除を通知
                    if (isManual)
                    {
                        //スリープから復帰する
                        handle.Set();
                    }
                    // A second instance never uploads. It only wakes the waiting instance when run
                    // with -f, and Main then returns 0.
                    returnFlag = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (handle != null)
                {
                    handle.Dispose();
                }
            }
            return returnFlag;
        }

        /// <summary>
        /// 認証とファイルアップロード処理
        /// </summary>
        /// <param name="OpenID">OpenId</param>
        /// <param name="directorySelected">DWログファイルパス</param>
        /// <param name="isManual">手動処理flag</param>
        /// <returns>1：成功　0：失敗</returns>
        private static int ProcessClientAuthUpload(string OpenID, DirectoryInfo directorySelected, bool isManual)
        {
            // Returns 1 only when the zip was uploaded. Each pass starts with a fresh
            // ClientRegistration and rereads the key and queue position from the registry. Only
            // continue starts another pass, every other path breaks, and there is no limit on the
            // number of passes.
            int returnValue;
            ClientRegistration clRegistration;
            string registrationKey;
            string queueNext;
            bool isReRegistration;
            bool isRegistration;

            while (true)
            {
                //返り値初期化
                returnValue = 0;
                clRegistration = new ClientRegistration();
                registrationKey = string.Empty;
                queueNext = string.Empty;
                isReRegistration = false;
                isRegistration = false;
                try
                {
                    // 認証開始前に、レジストリに認証キーと処理中順を確認する
                    // ますレジストリからクライアント認証認証キーの値を取得する
                    registrationKey = Utils.ReadAuthKeyFromReg();
                    // 認証キーがなければ、認証キーを貰う
                    queueNext = Utils.ReadNextFromReg();
                    if (string.IsNullOrEmpty(registrationKey))
                    {
                        // Registration is requested only when no key is stored. A re-registration
                        // signal restarts the pass; otherwise both the key and the queue position
                        // must come back non-empty.
                        clRegistration.getRegistrationKeyAndNext(OpenID, out registrationKey, out queueNext, out isReRegistration, isManual);
                        isRegistration = true;
                        // クライアント認証の再登録の為の状態管理でリトライが発生する場合はRetryFlgの値をTrueにする
                        if (isReRegistration)
                        {
                            continue;
                        }

                        // 登録キーとNextは何れかが空なら
                        if (string.IsNullOrEmpty(registrationKey) || string.IsNullOrEmpty(queueNext))
                        {
                            LogModeConfig.GetInstance().m_log.Error(string.Format("authkey is empty"));
                            returnValue = 0;
                            break;
                        }
                    }
                    // POST先URL取得(リトライ無し)
                    bool authRetryFlg = false;
                    string postFileUrl = clRegistration.getUploadUrl(OpenID, registrationKey, queueNext, out authRetryFlg, out isReRegistration, isManual);
                    // A retry or re-registration signal restarts the loop only when this pass did
                    // not just register; right after a registration, the returned URL is used as
                    // it is.
                    if ((authRetryFlg || isReRegistration) && !isRegistration)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(postFileUrl))
                    {
                        // files[0] is the zip that gets sent; if no zip is found, 0 is returned
                        // without an upload.
                        FileInfo[] files = directorySelected.GetFiles("*.zip");
                        FileInfo[] logFiles = directorySelected.GetFiles("*.log");
                        if (files.Length == 0)
                        {
                            returnValue = 0;
                            break;
                        }
                        // All files share one folder, so sorting by full name orders them by name.
                        // For names holding a yyyyMMdd date, the newest log comes last, which
                        // ProcessUploadFiles relies on.
                        Array.Sort(logFiles, new FullNameComparer());
                        if (ProcessUploadFiles(files[0], logFiles, postFileUrl, isManual))
                        {
                            returnValue = 1;
                            break;
                        }
                        else
                        {
                            returnValue = 0;
                            break;
                        }
                    }
                    else
                    {
                        // There is no retry here; the break after the try ends the loop with 0.
                        LogModeConfig.GetInstance().m_log.Error(string.Format("postFileUrl is empty"));
                        returnValue = 0;
                    }
                }
#pragma warning disable 0168
                catch (Exception ex)
#pragma warning restore 0168
                {
                    // Any exception in the pass lands here and returns 0 under the same message as
                    // an empty URL. That includes a missing or misnamed log file, or a non-web
                    // error from the request.
                    LogModeConfig.GetInstance().m_log.Error(string.Format("postFileUrl is empty"));
                    returnValue = 0;
                }
                break;
            }
            return returnValue;
        }

        /// <summary>
        /// Scheduled runs try up to six times: the count starts at 5, and each failure decrements
        /// it and sleeps five minutes while it is still 0 or more. That gives attempts at counts 5
        /// down to 0 with five waits between them. Manual runs start at 0 and try once with no
        /// wait.
        /// </summary>
        private static bool ProcessUploadFiles(FileInfo zipFile,FileInfo[] logFiles ,string postFileUrl, bool isManual)
        {
            int retryIntervalCount = initialUploadRetryIntervalCount;
            int initialRetryInterval = initialUploadRetryIntervalTime;
            if (isManual)
            {
                initialRetryInterval = 0;
                retryIntervalCount = 0;
            }
            // Requires at least one log file named OperationLog-yyyyMMdd.log. The prefix and
            // extension are stripped, and the date is parsed with the invariant culture.
            string lastLogDate = logFiles[logFiles.Length - 1].Name.Replace("OperationLog-", string.Empty).Replace(".log", string.Empty);
            DateTime nextDate = DateTime.ParseExact(lastLogDate, "yyyyMMdd", CultureInfo.GetCultureInfo("").DateTimeFormat);
            nextDate = nextDate.AddDays(1);
            // The next day is formatted back as yyyyMMdd, so a log from the last day of a month
            // yields the first day of the following month.
            string nextLogDay = string.Format("{0}{1}{2}", nextDate.Year.ToString("0000"), nextDate.Month.ToString("00"), nextDate.Day.ToString("00"));
            //ファイルアップロード処理
            while (retryIntervalCount >= 0)
            {
                try
                {
                    // A null or empty response counts as success and stores the next day as an
                    // integer; any other text counts as a failed attempt.
                    if (string.IsNullOrEmpty(RequestUtil.SendRequestFile(postFileUrl, lastLogDate, zipFile)))
                    {
                        Utils.SetIntToReg(Utils.LogSubKey, "lastuploaddate", Convert.ToInt32(nextLogDay));
                        LogModeConfig.GetInstance().m_log.Info(string.Format("new log update is {0}", nextLogDay));
                        //リトライ回数を５以下にして、処理成功
                        retryIntervalCount = initialUploadRetryIntervalCount;
                        // upload成功log削除
                        File.Delete(zipFile.FullName);
                        return true;
                    }
                }
#pragma warning disable 0168
                catch (System.Net.WebException ex)
#pragma warning restore 0168
                {
                }
                // Only a WebException is swallowed, as a failed attempt; other exceptions leave
                // this method and reach the caller's catch.
                retryIntervalCount--;
                if (!isManual && retryIntervalCount >= 0)
                {
                    Thread.Sleep(initialRetryInterval);
                }
            }
            return false;
        }

        /// <summary>
        /// ZIP圧縮処理
        /// </summary>
        /// <param name="directorySelected"></param>
        private static void Compress(DirectoryInfo directorySelected)
        {
            // The archive is built beside the working folder so that the zip is not included in
            // itself. An old archive of the same name is deleted first, because
            // CreateFromDirectory does not overwrite.
            string compressFullname = directorySelected.Parent.FullName + "\\" + directorySelected.Name + ".zip";

            if (File.Exists(compressFullname))
            {
                File.Delete(compressFullname);
            }
            ZipFile.CreateFromDirectory(directorySelected.FullName, compressFullname);
            // Moving the zip inside lets ProcessClientAuthUpload find it by *.zip and lets Main's
            // finally block delete it with the folder.
            string moveFullName = directorySelected.FullName + "\\" + directorySelected.Name + ".zip";
            File.Move(compressFullname, moveFullName);
        }

        /// <summary>
        /// Reads the static sleepTime, which must be set before the thread starts, then signals the
        /// event passed as its argument.
        /// </summary>
        private static void WakeAfterSleep(object ewh)
        {
            EventWaitHandle handle = (EventWaitHandle)ewh;
            Thread.Sleep(sleepTime);
            handle.Set();
        }
        #endregion
    }

    /// <summary>
    /// Sorts files in ascending order by full path.
    /// </summary>
    internal class FullNameComparer : System.Collections.IComparer
    {
        /// <summary>
        /// String.CompareTo compares by the current culture, not ordinally. Array.Sort calls this
        /// only with FileInfo objects.
        /// </summary>
        int System.Collections.IComparer.Compare(object x, object y)
        {
            FileInfo xx = (FileInfo)x;
            FileInfo yy = (FileInfo)y;
            return xx.FullName.CompareTo(yy.FullName);
        }
    }
}
