/*
 * Runs the startup checks for a print tool and then hands the file to print, and a file-safe title
 * for it, to the RestAPI singleton. The startup handler first confirms the license: it sends
 * random bytes to DWLicenseManager and requires them to come back unchanged. It then reads the
 * file path and raw title from the command line and cleans the title into a short name ending in
 * .xps. Last, it deletes the file and stops if the file is not readable XPS or is too large.
 * Unhandled exceptions from any thread go to one handler that shows a message, writes an event-log
 * entry and shuts down.
 */
using PrintTool.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Xps.Packaging;

namespace PrintTool
{
    [global::System.Diagnostics.DebuggerNonUserCode()]
    public partial class App : System.Windows.Application
    {
        public App()
        {
            // The dispatcher event only catches exceptions on the UI thread, so the AppDomain
            // event is also hooked to catch those from other threads.
            this.DispatcherUnhandledException += this.Application_DispatcherUnhandledException;
            global::System.AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 乱数列を作成
            byte[] rndValues = new byte[8];
            // Fresh random bytes on each start make the expected answer different every run, so a
            // stored earlier reply cannot pass the check below.
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(rndValues);
            }

            // 認証
            byte[] vaildInfoData = null;
            DWLicenseManager licenseWrap = new DWLicenseManager();
            // A return value of 0 means success, and only then is the output decoded by
            // GetValidationData; any other value is treated as a license failure.
            if (licenseWrap.CallIsDWBELicenseValid(rndValues, out vaildInfoData) == 0)
            {
                vaildInfoData = licenseWrap.GetValidationData(vaildInfoData);

                // 認証データと乱数列が一致するかチェック
                for (int i = 0; i < rndValues.Length; i++)
                {
                    // Only the first 8 decoded bytes are compared, one for each random byte; the
                    // first mismatch shows the license error and stops startup.
                    if (rndValues[i] != vaildInfoData[i])
                    {
                        this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_LicenseError, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }
            else
            {
                this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_LicenseError, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Shutdown only requests the exit and does not stop this method, so each error branch
            // returns straight after it.
            if (e.Args.Length == 0)
            {
                this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_FileError, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (e.Args.Length == 1)
            {
                // With only this switch there is no file to print, so the user is told and the app
                // closes.
                if (e.Args[0] == "/optionsettingui")
                {
                    this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_NoParamError, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    RestAPI.Instance.PrintFile = e.Args[0];
                    // With no title argument, a placeholder title is used; it goes through the
                    // cleanup below like any other title.
                    RestAPI.Instance.PrintTitle = "none.xps";
                }
            }
            else if (e.Args.Length > 1)
            {
                RestAPI.Instance.PrintFile = e.Args[0];
                RestAPI.Instance.PrintTitle = e.Args[1];
            }

            if (RestAPI.Instance.PrintFile != "")
            {
                //--- ファイル名取得 ---
                // PrintTitleからファイル名を取得（拡張子をxpsに変更）
                // 拡張子がxdw/xbd以外の場合は "-" より前を取り除く
                string title = RestAPI.Instance.PrintTitle;
                string ext = System.IO.Path.GetExtension(title);
                // Titles not ending in .xdw or .xbd keep only the text after the last '-':
                // "job-report.pdf" becomes "report.pdf" and later "report.pdf.xps". With no '-',
                // LastIndexOf gives -1, so the +1 keeps the whole string.
                if (ext != ".xdw" && ext != ".xbd")
                {
                    title = title.Substring(title.LastIndexOf('-') + 1);
                }

                // TrimStart with an empty array removes leading white space.
                title = title.TrimStart(new char[] { });

                // If GetFileName throws, title keeps its value from the previous step.
                try
                {
                    // 余分なパスがつく場合があるので、ファイル名を取り出す
                    title = Path.GetFileName(title);
                }
                catch (Exception)
                {
                    /* 握り潰し */
                }

                // ファイル名が取得できない場合は日時をファイル名として利用する
                if (title == "")
                {
                    DateTime dt = DateTime.Now;
                    // A name such as "20240131_154502" is used when the cleanup leaves nothing.
                    title = dt.ToString("yyyyMMdd_HHmmss");
                }

                // windows取込み不能文字を除く
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    title = title.Replace(c, '_');
                }
                // バッチファイル取込み不能文字を除く
                foreach (char c in new char[] { '&', '\'', '%' })
                {
                    title = title.Replace(c, '_');
                }

                // ファイル名長制限（UTF-8で176バイトまで）
                title = this.LeftB(title, Encoding.GetEncoding("utf-8"), 176);
                title = title + ".xps";

                RestAPI.Instance.PrintTitle = title;

                //--- ファイル妥当性チェック ---
                FileInfo fileInfo = new FileInfo(RestAPI.Instance.PrintFile);

                // XPSファイルとして読み込めるかチェック
                if (GetXpsPageCount(RestAPI.Instance.PrintFile) < 0)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception) { }
                    this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_FileError, MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // ファイルサイズチェック
                // 10MBを超える場合は処理しない
                try
                {
                    // 10485760 bytes is 10 × 1024 × 1024. If the file was already deleted above,
                    // Length throws and the empty catch swallows it.
                    if (fileInfo.Length > 10485760)
                    {
                        fileInfo.Delete();
                        this.ShowMessageAndShutDown(PrintTool.Properties.Resources.VHP_FileSizeOver, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                catch (Exception) { }
            }
        }

        private void ShowMessageAndShutDown(string ErrorContent , MessageBoxButton ButtonKind = MessageBoxButton.OK , MessageBoxImage BoxImage = MessageBoxImage.Hand)
        {
            MessageBoxManager.Show(ErrorContent, ButtonKind , BoxImage);
            // Exit code 0 is passed on every path, including the error paths.
            System.Windows.Application.Current.Shutdown(0);
        }

        /// <summary>XPSファイルのページ数を取得する</summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static int GetXpsPageCount(string filename)
        {
            XpsDocument xpsDocument = null;

            try
            {
                // The file is opened read-only. Any failure while opening or counting pages falls
                // through to the catch.
                xpsDocument = new XpsDocument(filename, FileAccess.Read);
                var seqReader = xpsDocument.FixedDocumentSequenceReader;
                int pages = 0;
                for (int i = 0; i < seqReader.FixedDocuments.Count; i++)
                {
                    // Pages are summed across every fixed document in the sequence, so an empty
                    // document gives 0, not -1.
                    pages += seqReader.FixedDocuments[i].FixedPages.Count;
                }

                return pages;
            }
            catch (Exception)
            {
                // Callers treat any negative value as a file that is not XPS.
                return -1;
            }
            finally
            {
                // The document is closed whether counting succeeded or not, and a failure while
                // closing is ignored so the count or -1 still gets returned.
                if (xpsDocument != null)
                {
                    try
                    {
                        xpsDocument.Close();
                    }
                    catch (Exception) { }
                }
            }
        }

        private string LeftB(string s, Encoding encoding, int maxByteCount)
        {
            byte[] bytes = encoding.GetBytes(s);
            if (bytes.Length <= maxByteCount)
                return s;

            // Decoding the first maxByteCount bytes can cut a multi-byte character, and the cut
            // piece decodes as a replacement character. Example: 60 three-byte characters make 180
            // bytes, and 176 bytes hold 58 whole characters plus 2 leftover bytes. The substring
            // therefore starts at 59 or more characters (177 or more bytes), and the loop drops
            // characters until 58 remain (174 bytes).
            string result = s.Substring(0, encoding.GetString(bytes, 0, maxByteCount).Length);
            while (encoding.GetByteCount(result) > maxByteCount)
                result = result.Substring(0, result.Length - 1);

            return result;
        }
        /// <summary>
        /// ハンドルされない例外をキャッチする。
        /// WPF側の挙動
        ///   → WPFはアプリケーションのスレッド上の例外であれば
        ///      いくつかのコントロールのイベントハンドラ内で発生した例外さえ
        ///      拾うことが出来る
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            this.CommonUnhandledException(e.Exception);
            // Marking the exception handled stops WPF's default crash; the common handler has
            // already shut the app down.
            e.Handled = true;
        }

        /// <summary>
        /// ハンドルされない例外をキャッチする。
        /// .NET全般の挙動
        ///   → Taskで生成されたスレッド上の例外であっても、特別に指定しておくことにより
        ///      例外を捉え、AppDomainのUnhandledExceptionイベントで処理させることが出来る
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so the cast gives null when it is not an
            // Exception.
            this.CommonUnhandledException(e.ExceptionObject as Exception);
        }

        /// <summary>
        /// ハンドルされない例外をキャッチした場合の共通処理
        /// </summary>
        private void CommonUnhandledException(Exception e)
        {
            //ダイアログを表示して、アプリケーションを終了させる
            string str = string.Format(PrintTool.Properties.Resources.App_InternalError, e.GetType(), e.Message);

            // The message is shown before the log write and the shutdown, so the user sees it even
            // if logging fails.
            MessageBoxManager.Show(str, MessageBoxButton.OK,MessageBoxImage.Hand);

            //イベントログに記録する
            const string SOURCE = "CodPrintTool";
            // The event source is created on first use; WriteEntry then records the message with
            // event ID 1 and category 1000.
            if (!EventLog.SourceExists(SOURCE))
                EventLog.CreateEventSource(SOURCE, "");
            EventLog.WriteEntry(SOURCE, str, EventLogEntryType.Error, 1, 1000);

            System.Windows.Application.Current.Shutdown(0);
        }
    }
}
