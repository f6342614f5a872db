/*
 * Drives the main screen's print action: build an upload model from the two settings models,
 * upload off the UI thread behind a modal progress dialog, and poll until a print ID exists. It
 * then shows completion and closes the main window, or shows the upload error. The worker sets
 * printInfo and failed, and the UI thread reads them only after the dialog closes, which a
 * continuation of the finished task triggers.
 */
using PrintTool.Framework;
using PrintTool.Models;
using PrintTool.Properties;
using PrintTool.Utilities;
using PrintTool.Views;
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace PrintTool.ViewModels
{
    /// <summary>
    /// メイン画面のViewModel
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// ファイル状態取得の間隔(ms)
        /// </summary>
        private const int POLLING_INTERVAL = 1000;

        private readonly MainModel _Model;
        private DelegateCommand _PrintCommand;

        public MainViewModel(MainModel model)
        {
            _Model = model;
        }

        /// <summary>
        /// 印刷(アップロード)コマンド
        /// </summary>
        public DelegateCommand PrintCommand
        {
            get
            {
                if (_PrintCommand == null)
                {
                    // Created once; CanExecute turns false after a successful print, so the
                    // command cannot run twice.
                    _PrintCommand = new DelegateCommand(Print, () => !IsShutdownNow);
                }
                return _PrintCommand;
            }
        }

        /// <summary>
        /// 印刷が完了し、確認なしで終了する
        /// </summary>
        public bool IsShutdownNow { get; private set; }

        /// <summary>
        /// アップロードし、印刷IDを取得して完了画面を表示する。
        /// エラーはUpload_Error、キャンセルは設定画面に戻る。
        /// </summary>
        private void Print()
        {
            UploadModel uploadModel = new UploadModel(_Model.InitializeSettingModel, _Model.PrintSettingModel);
            UploadView uploadView = new UploadView(new UploadViewModel(uploadModel));
            ResPrintsModel printInfo = null;
            bool failed = false;

            // アップロードはUIスレッド外で行い、終わったら進捗画面を閉じる
            Task upload = Task.Run(() =>
            {
                uploadModel.Print((result, status, _) =>
                {
                    // Polling starts only when both the model result and the HTTP status are OK; a
                    // cancel leaves failed false, so no message appears.
                    if (result == UploadModel.PrintResult.OK && status == HttpStatusCode.OK)
                    {
                        printInfo = WaitForPrintInfo(uploadModel);
                        failed = printInfo == null;
                    }
                    else if (result != UploadModel.PrintResult.Cancel)
                    {
                        failed = true;
                    }
                });
            });
            // The continuation runs whether the task succeeded or threw, so the dialog closes
            // either way; IsCompleted is set before Close.
            upload.ContinueWith(t => uploadView.Dispatcher.BeginInvoke(new Action(() =>
            {
                uploadView.IsCompleted = true;
                uploadView.Close();
            })));
            uploadView.ShowDialog();

            if (upload.IsFaulted)
            {
                // Rethrows the worker's first inner exception on the UI thread with its original
                // stack trace.
                ExceptionDispatchInfo.Capture(upload.Exception.InnerException).Throw();
            }
            if (printInfo != null)
            {
                MessageBoxManager.CompleteMessageBoxShowSub(MessageBoxManager.MessageBoxType.Info, printInfo.ResultBody.PrintID, printInfo.ResultBody.AccessKey);
                IsShutdownNow = true;
                Application.Current.MainWindow.Close();
            }
            else if (failed)
            {
                MessageBoxManager.CompleteMessageBoxShow(MessageBoxManager.MessageBoxType.Error, Resources.Upload_Error + "\r\n" + RestAPI.Instance.PrintTitle);
            }
        }

        /// <summary>
        /// 印刷IDが届くまでファイル状態を取得する。取得に失敗した場合はnull。
        /// </summary>
        private static ResPrintsModel WaitForPrintInfo(UploadModel uploadModel)
        {
            while (true)
            {
                ResPrintsModel info = null;
                uploadModel.GetPrintInfo((result, status, res) =>
                {
                    if (result == UploadModel.GetPrintInfoResult.OK && status == HttpStatusCode.OK)
                    {
                        info = res;
                    }
                });
                // info is checked right after the call, so the callback must have run before
                // GetPrintInfo returns; a non-OK answer, a missing body or a ResultCode other than
                // "0" ends polling with null.
                if (info == null || info.ResultBody == null || info.ResultHeader?.ResultCode != "0")
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(info.ResultBody.PrintID))
                {
                    uploadModel.PollingCompleted = true;
                    return info;
                }
                // An empty print ID means the server is still working: wait one second and ask
                // again, with no limit on attempts.
                Thread.Sleep(POLLING_INTERVAL);
            }
        }
    }
}
