/*
 * Uploads a print job to the server and queries its status, using the one shared RestAPINPS
 * instance to carry every option. Print copies the choices in PrintSettingModel onto RestAPINPS,
 * converting display labels into numeric codes, and posts the request as multipart data; on
 * success it stores the returned session id there. GetPrintInfo then requests the fileStatus
 * endpoint. Upload progress and the polling flag both surface through the single ProgressChanged
 * event, and results go to callbacks whose enum separates success, cancellation and failure from
 * the HTTP status.
 */
using PrintTool.Utilities;
using System;
using System.IO;
using System.Net;

namespace PrintTool.Models
{
    public class UploadModel
    {
        /// <summary>
        /// Sent in place of a real address whenever mail is off or no address is given, so the mail
        /// address field always holds a value.
        /// </summary>
        private static readonly string DUMMY_MAILADDRESS = "dummy_driver@mailhost.example";

        public enum PrintResult
        {
            OK,
            Cancel,
            Error
        }

        public enum GetPrintInfoResult
        {
            OK,
            Exception
        }

        /// <summary>
        /// 進捗を通知するイベント
        /// </summary>
        public event EventHandler ProgressChanged;

        /// <summary>
        /// 初期化設定モデル
        /// </summary>
        private InitializeSettingModel _InitModel;

        // コンストラクタ
        public UploadModel(InitializeSettingModel initModel, PrintSettingModel printModel)
        {
            // 初期化モデル
            this._InitModel = initModel;
            this._PrintModel = printModel;
        }

        private PrintSettingModel _PrintModel;

        /// <summary>
        /// Updated from the upload progress callback and reset to 0 on cancel; the setter is
        /// private, so only Print changes it.
        /// </summary>
        private long _TransferedSize;
        /// <summary>
        /// 転送済みサイズ
        /// </summary>
        public long TransferedSize
        {
            get { return this._TransferedSize; }
            private set
            {
                this._TransferedSize = value;
            }
        }

        private bool _PollingCompleted;
        /// <summary>
        /// 2.に対してのポーリング用フラグ
        /// </summary>
        public bool PollingCompleted
        {
            get { return this._PollingCompleted; }
            // Raises ProgressChanged on every set, even when the value is unchanged, so listeners
            // re-read both progress and polling state from the same event.
            set
            {
                this._PollingCompleted = value;
                if (ProgressChanged != null) { ProgressChanged(this, System.EventArgs.Empty); }
            }
        }

        /// <summary>
        /// 印刷データをサーバに送る
        /// </summary>
        /// <param name="completed"></param>
        public void Print(Action<PrintResult, HttpStatusCode, bool> completed)
        {
            try
            {
                string url = "/usr/webservice/api/core/registrationFileTask";

                //送るリクエスト情報が設定されている。
                ReqBaseModel req = this._PrintModel.ReqPrintsModel;

                // req refers to this same object, so the title set here is part of the posted
                // body.
                this._PrintModel.ReqPrintsModel.Title = RestAPI.Instance.PrintTitle;

                ResPrintsModel res = new ResPrintsModel();

                // PINコードを使用しない場合はPINコードに""（=初期値のまま）を格納
                if (this._PrintModel.IsUsePin == false)
                { RestAPINPS.Instance.SecretNumber = ""; }
                else
                { RestAPINPS.Instance.SecretNumber = this._PrintModel.Passcord; }

                // MaillAddressの設定
                if (this._PrintModel.IsUseMail == false || this._PrintModel.MailAddress == "")
                {
                    // Reached when mail is disabled or the address is empty; a null address with
                    // IsUseMail true takes the other branch and is sent as null.
                    RestAPINPS.Instance.SendMail = "0";
                    RestAPINPS.Instance.MailAddress = DUMMY_MAILADDRESS;
                }
                else
                {
                    RestAPINPS.Instance.SendMail = "1";
                    RestAPINPS.Instance.MailAddress = this._PrintModel.MailAddress;
                }

                // PrintableCountの設定
                if (this._PrintModel.IsUsePrintableCount == false || this._PrintModel.PrintableCount == "")
                {
                    // Writes back into the shared PrintSettingModel, so after Print the model
                    // holds "-1" for an unused count; -1 is what gets sent when no count applies.
                    this._PrintModel.PrintableCount = "-1";
                }

                // ColorModeの設定
                switch(this._PrintModel.ColorMode)
                {
                    // Only these three labels are mapped; any other value leaves
                    // RestAPINPS.ColorMode at whatever an earlier call set.
                    case "プリント時に選択":
                        RestAPINPS.Instance.ColorMode = "0";
                        break;

                    case "カラー":
                        RestAPINPS.Instance.ColorMode = "1";
                        break;

                    case "白黒":
                        RestAPINPS.Instance.ColorMode = "2";
                        break;
                }

                // BothSidesの設定
                switch (this._PrintModel.BothSides)
                {
                    // Four labels map to "0" through "3"; an unmatched label keeps the previous
                    // BothSides value.
                    case "プリント時に選択":
                        RestAPINPS.Instance.BothSides = "0";
                        break;

                    case "しない":
                        RestAPINPS.Instance.BothSides = "1";
                        break;

                    case "長辺とじ":
                        RestAPINPS.Instance.BothSides = "2";
                        break;

                    case "短辺とじ":
                        RestAPINPS.Instance.BothSides = "3";
                        break;
                }

                // KeepNumOfDaysの設定
                int keepDays = (int)(this._PrintModel.KeepNumOfDays - DateTime.Today).TotalDays;

                // RestAPINPSにファイル情報を設定
                RestAPINPS.Instance.PrintFile = RestAPI.Instance.PrintFile;
                // The file and title come from RestAPI, so RestAPI.Instance must already hold them
                // when Print runs.
                RestAPINPS.Instance.PrintTitle = RestAPI.Instance.PrintTitle;

                // Credentials are copied again here, overwriting anything GetGroupId set on the
                // shared instance.
                RestAPINPS.Instance.UserID = this._PrintModel.UserID;
                RestAPINPS.Instance.Password = this._PrintModel.Password;
                RestAPINPS.Instance.PaperSize = this._PrintModel.PaperSize;
                RestAPINPS.Instance.CharType = this._PrintModel.CharType;
                RestAPINPS.Instance.Margin = this._PrintModel.Margin;
                // keepDays is the whole number of days from today to the KeepNumOfDays date,
                // truncated toward zero: a date 3 days ahead at midnight gives 3, one 2.5 days
                // ahead gives 2, and a past date gives a negative count.
                RestAPINPS.Instance.KeepNumOfDays = keepDays.ToString();
                RestAPINPS.Instance.PrintableCount = this._PrintModel.PrintableCount;

                //RestAPINPSのオブジェクトをPOSTする。
                HttpStatusCode status = RestAPINPS.Instance.PostMultiPart(url, req, res, transferedSize =>
                {
                    // Called from inside PostMultiPart with the transferred size it reports;
                    // ProgressChanged fires after each update.
                    this.TransferedSize = transferedSize;

                    if (ProgressChanged != null) { ProgressChanged(this, System.EventArgs.Empty); }
                });

                //アップロードキャンセル処理
                if (RestAPINPS.Instance.IsCanceled)
                {
                    // Cancellation is read from RestAPINPS after the post returns; progress is
                    // reset and the caller gets Cancel with whatever status came back.
                    this.TransferedSize = 0;

                    if (completed != null) { completed(PrintResult.Cancel, status, false); }
                    return;
                }
                else
                {
                    // HttpステータスコードがOKの場合
                    // SessionIdをRestAPINPSに保存 
                    if (status == System.Net.HttpStatusCode.OK)
                    {
                        // Only an OK status stores the session id; other statuses still report
                        // PrintResult.OK, so callers must check the status as well.
                        RestAPINPS.Instance.SessionId = res.ResultBody.SessionId;
                    }
                    // The third callback argument is false on every path of this method.
                    if (completed != null) { completed(PrintResult.OK, status, false); }
                    return;
                }
            }
            catch (FileNotFoundException)
            {
                //host側で処理するのでそのまま投げる
                throw;
            }
            catch (IOException)
            {
                // FileNotFoundException derives from IOException, so the earlier clause catches
                // and rethrows it before this one; other I/O and network errors report Error with
                // an OK status that carries no meaning here.
                if (completed != null) { completed(PrintResult.Error, HttpStatusCode.OK, false); }
            }
            catch (WebException)
            {
                if (completed != null) { completed(PrintResult.Error, HttpStatusCode.OK, false); }
            }
        }

        /// <summary>
        /// 2. ファイル状態取得＜GET＞ URL＋セッションID
        /// </summary>
        /// <param name="completed"></param>
        public void GetPrintInfo(Action<GetPrintInfoResult, HttpStatusCode, ResPrintsModel> completed)
        {
            try
            {
                // The URL holds a :SessionId placeholder, and Print stores the session id in
                // RestAPINPS on success, so this call follows a successful Print.
                string url = "/usr/webservice/api/core/fileStatus/:SessionId";

                ResPrintsModel res = new ResPrintsModel();

                HttpStatusCode status = RestAPINPS.Instance.Get(url, res);

                // OK only means no exception was thrown; the HTTP status and response are passed
                // on unchecked.
                if (completed != null) { completed(GetPrintInfoResult.OK, status, res); }
            }
            catch (WebException)
            {
                // On failure the model is null and the status is OK, so callers must branch on the
                // result value.
                if (completed != null) { completed(GetPrintInfoResult.Exception, HttpStatusCode.OK, null); }
            }
        }
    }
}
