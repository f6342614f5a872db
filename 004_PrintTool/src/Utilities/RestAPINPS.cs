/*
 * Sends JSON GET and POST requests and a multipart print-file upload to a configured host. All of
 * this goes through one shared instance that holds the connection settings, credentials, print
 * options and a cookie container. Get and Post both go through GetPost, which builds the URL, adds
 * the authorization header and cookies, sends the serialized request model and fills the response
 * model from the JSON reply. Error statuses go to CommonErrorProc, which shows a message or, on a
 * 401, repeats the login cached from the last POST to "/auth" and has the request resent once, so
 * that login has to be posted first. PostMultiPart writes form fields from the print option
 * properties, then streams PrintFile in chunks while reporting progress and checking IsCanceled;
 * on failure it stores the server's result code in ErrCode instead of showing a message.
 */
using PrintTool.Models;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Drawing.Printing;
using System.Windows;
using System.Web;

namespace PrintTool.Utilities
{
    public class RestAPINPS
    {
        #region // Private Valuable

        /// <summary>
        /// Written before every form part and, with a trailing "--", as the closing line of the
        /// body; by the multipart rules it must not occur inside any field value or the file bytes.
        /// </summary>
        private const string boundary = "----WebKitFormBoundary7MA4YWxkTrZu0gW";

        /// <summary>
        /// Bytes read from the print file and written to the request per chunk; progress is
        /// reported once per chunk.
        /// </summary>
        private const int block_size = 20480;

        /////////
        //
        // シングルトンインスタンス保持用
        //
        private static RestAPINPS _Instance = null;

        /// <summary>
        /// Holds a copy of the last ReqAuthModel posted to "/auth"; CommonErrorProc posts it again
        /// to log back in after a 401.
        /// </summary>
        private PrintTool.Models.ReqAuthModel cacheReqAuthModel = new PrintTool.Models.ReqAuthModel();

        /////////
        //
        // データ
        //
        private String _HostName = "";
        private String _ErrorMessage = "";
        private String _Notice = "";
        private String _Preview = "";
        private String _HomePage = "";
        /// <summary>
        /// ReplaceParam puts this in place of "/:SessionId", so until it is set such URIs are sent
        /// with "/:id".
        /// </summary>
        private String _SessionId = ":id";
        private String _TenantId = ":id";
        /// <summary>
        /// Path of the file PostMultiPart uploads; its length is read at the start of each upload.
        /// </summary>
        private String _PrintFile = "";
        /// <summary>
        /// Set from PrintFile's length by PostMultiPart and used both in Content-Length and as the
        /// end of the chunk loop.
        /// </summary>
        private int _TransferFileSize;

        /// <summary>
        /// Sent both as the fileName field and as the filename of the file part.
        /// </summary>
        private String _PrintTitle = "none";
        /// <summary>
        /// Put in front of "://" when request URLs are built.
        /// </summary>
        private String _protocols = "https";

        // Original members
        private string _UserID = "";
        /// <summary>
        /// Sent with UserID in the X-NPS-Authorization header of every request.
        /// </summary>
        private string _Password = "";
        private string _MailAddress = "";
        /// <summary>
        /// PostMultiPart rewrites a value of "4" to "5" before sending.
        /// </summary>
        private string _PaperSize = "";
        private string _ColorMode = "";
        private string _CharType = "";
        private string _BothSides = "";
        /// <summary>
        /// Sent as "1" when true and "0" when false.
        /// </summary>
        private bool _Margin = false;
        private string _SecretNumber = "";
        /// <summary>
        /// The value "-1" makes PostMultiPart leave out the printableCount part and use the shorter
        /// Content-Length formula.
        /// </summary>
        private string _PrintableCount = "";
        /// <summary>
        /// Has no initializer, so it is null until set; CreateParameter then sends an empty value
        /// for keepNumberOfDays.
        /// </summary>
        private string _KeepNumOfDays;
        private string _SendMail = "0";
        /// <summary>
        /// Filled from the result code in the error body when an upload gets an error status.
        /// </summary>
        private string _ErrCode = "";
        // Unknown string static value
        private static readonly string UNKNOWN = "unknown ";

        /////////
        //
        // クッキー格納用
        //
        protected System.Net.CookieContainer _cookie = new System.Net.CookieContainer();

        #endregion

        #region // Implements
        /// <summary>
        /// コンストラクタ
        /// </summary>
        private RestAPINPS()
        {
        }

        /// <summary>
        /// インスタンス
        /// </summary>
        public static RestAPINPS Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards, so every caller
                // shares the same settings, credentials and cookies.
                if (_Instance == null)
                {
                    _Instance = new RestAPINPS();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// ホスト名
        /// </summary>
        public String HostName
        {
            get { return _HostName; }
            set { _HostName = value; }
        }

        /// <summary>
        /// エラー名
        /// </summary>
        public String ErrorMessage
        {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }

        /// <summary>
        /// お知らせ
        /// </summary>
        public String Notice
        {
            get { return _Notice; }
            set { _Notice = value; }
        }

        /// <summary>
        /// プレビュー
        /// </summary>
        public String Preview
        {
            get { return _Preview; }
            set { _Preview = value; }
        }

        /// <summary>
        /// ホームページ
        /// </summary>
        public String HomePage
        {
            get { return _HomePage; }
            set { _HomePage = value; }
        }

        /// <summary>
        /// セッションID
        /// </summary>
        public String SessionId
        {
            get { return _SessionId; }
            set { _SessionId = value; }
        }

        /// <summary>
        /// テナントID
        /// </summary>
        public String TenantId
        {
            get { return _TenantId; }
            set { _TenantId = value; }
        }

        /// <summary>
        /// 印刷パス
        /// </summary>
        public String PrintFile
        {
            get { return _PrintFile; }
            set { _PrintFile = value; }
        }

        /// <summary>
        /// 転送ファイルサイズ
        /// </summary>
        public int TransferFileSize
        {
            get { return _TransferFileSize; }
            // Only assignable inside this class, where PostMultiPart sets it from the file length.
            private set { _TransferFileSize = value; }
        }

        /// <summary>
        /// HTTPタイムアウト時間(ms)
        /// </summary>
        public int WebRequestTimeout_ms { get; set; }

        /// <summary>
        /// 印刷タイトル
        /// </summary>
        public String PrintTitle
        {
            get { return _PrintTitle; }
            set { _PrintTitle = value; }
        }        

        public String Protocols
        {
            get { return _protocols; }
            set { _protocols = value; }
        }

        public String UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }

        public String Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public String MailAddress
        {
            get { return _MailAddress; }
            set { _MailAddress = value; }
        }

        public String PaperSize
        {
            get { return _PaperSize; }
            set { _PaperSize = value; }
        }

        public String ColorMode
        {
            get { return _ColorMode; }
            set { _ColorMode = value; }
        }

        public String CharType
        {
            get { return _CharType; }
            set { _CharType = value; }
        }

        public String BothSides
        {
            get { return _BothSides; }
            set { _BothSides = value; }
        }

        public String SecretNumber
        {
            get { return _SecretNumber; }
            set { _SecretNumber = value; }
        }

        public bool Margin
        {
            get { return _Margin; }
            set { _Margin = value; }
        }

        public String PrintableCount
        {
            get { return _PrintableCount; }
            set { _PrintableCount = value; }
        }

        public String KeepNumOfDays
        {
            get { return _KeepNumOfDays; }
            set { _KeepNumOfDays = value; }
        }
        public String SendMail
        {
            get { return _SendMail; }
            set { _SendMail = value; }
        }

        public String ErrCode
        {
            get { return _ErrCode; }
            set { _ErrCode = value; }
        }

        /// <summary>
        /// GET処理
        /// </summary>
        /// <param name="uri">ＵＲＩ</param>
        /// <param name="resModel">受信Model</param>
        public HttpStatusCode Get(String uri, ResBaseModel resModel)
        {
            // No body is sent, because GetPost serializes a model only for POST.
            return GetPost("GET", uri, null, resModel);
        }

        /// <summary>
        /// POST処理
        /// </summary>
        /// <param name="uri">ＵＲＩ</param>
        /// <param name="req">送信Model</param>
        /// <param name="res">受信Model</param>
        public HttpStatusCode Post(String uri, ReqBaseModel req, ResBaseModel res)
        {
            return GetPost("POST", uri, req, res);
        }

        /// <summary>
        /// GET/POST処理
        /// </summary>
        /// <param name="method">送信メソッド</param>
        /// <param name="uri">ＵＲＩ</param>
        /// <param name="reqModel">送信Model</param>
        /// <param name="resModel">受信Model</param>
        private HttpStatusCode GetPost(String method, String uri, ReqBaseModel reqModel, ResBaseModel resModel)
        {
            // The finally block overwrites this with the status of each response received, so the
            // value returned is the status of the last response.
            HttpStatusCode result = HttpStatusCode.OK;
            // CommonErrorProc raises this to 1 on the first 401, so the loop makes at most two
            // attempts.
            int retryCounter = 0;

            // URI加工
            String url = this.Protocols + "://" + this.HostName + this.ReplaceParam(uri);

            // The JSON body is encoded once here, and the same bytes are sent again on a retry.
            Encoding encoding = Encoding.GetEncoding("utf-8");
            byte[] data = new byte[0];
            if (reqModel != null && method == "POST")
            {
                // リクエストModel => json => byte
                String reqJson = reqModel.GetJson();
                data = encoding.GetBytes(reqJson);
            }
            while (retryCounter < 2)
            {
                // A new request is built on each pass because an HttpWebRequest can be sent only
                // once.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                // This is 0 for GET and for a POST without a model, so the server is told there is
                // no body.
                request.ContentLength = data.Length;
                // 認証・クッキー
                request.CookieContainer = _cookie;
                request.Timeout = this.WebRequestTimeout_ms; // Use From Configuration.            
                // 認証情報をヘッダーに追加(Preview用)
                Byte[] bytePreAuth = encoding.GetBytes(UserID + "%" + Password + "%11");
                // The header value is Base64 of UserID, "%", Password and a fixed suffix; it is
                // added on every attempt, so a resend after re-login carries it too.
                request.Headers.Add("X-NPS-Authorization", Convert.ToBase64String(bytePreAuth));

                if (reqModel != null && method == "POST")
                {
                    // Caching every login model here lets CommonErrorProc repeat the same login
                    // later without asking the caller again.
                    if (uri == "/auth")
                    {
                        ReqAuthModel reqAuthModel = reqModel as ReqAuthModel;
                        if (reqAuthModel != null)
                        {
                            cacheReqAuthModel.CopyFrom(reqAuthModel);
                        }
                    }

                    // 送信要求ストリーム
                    Stream stream = request.GetRequestStream();
                    if (data.Length > 0)
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    stream.Close();
                }

                // レスポンス受信
                HttpWebResponse response = null;
                try
                {
                    // GetResponse throws WebException for error statuses, which the catch below
                    // handles.
                    response = (HttpWebResponse)request.GetResponse();

                    using (Stream resStream = response.GetResponseStream())
                    {
                        // resModelがnullの場合は処理しない
                        if (resModel != null)
                        {
                            // resModel is filled in place from the response body, so the caller
                            // reads the result from the object it passed.
                            resModel.ReadJsonStream(resStream);
                        }
                        // in the case of login, cookie was set in the CookieContainer
                        resStream.Close();
                    }
                    // Cookies from a login are copied into the shared container so that later
                    // requests on this instance send them.
                    if (uri == "/auth")
                    {
                        _cookie.Add(response.Cookies);
                    }
                    // Leaving the loop here still runs finally, which records the success status.
                    break;
                }
                catch (WebException ex)
                {
                    // An error status arrives as a WebException that carries a response. Its
                    // status is returned rather than thrown, after CommonErrorProc has shown its
                    // message or, for a 401, logged in again to resend once. Failures with no
                    // response, such as a timeout or a failed name lookup, are rethrown.
                    response = (HttpWebResponse)ex.Response;
                    if (response == null)
                    {
                        throw;
                    }
                    // finally still runs before the next pass, so this failed status is recorded
                    // and then replaced by the resend's status.
                    if (CommonErrorProc(uri, response, ref retryCounter))
                    {
                        continue;
                    }
                    // With no retry, the error status reaches the caller through finally and no
                    // exception is thrown.
                    break;
                }
                finally
                {
                    if (response != null)
                    {
                        result = response.StatusCode;
                        response.Close();
                        response = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sends PrintFile with the print options as one multipart/form-data POST and returns the
        /// response status; progress receives the running total of bytes sent after each chunk.
        /// </summary>
        public HttpStatusCode PostMultiPart(String uri,
                                           ReqBaseModel reqModel, ResBaseModel resModel,
                                           Action<int> progress)
        {
            HttpStatusCode result = HttpStatusCode.OK;
            int retryCounter = 0;

            // ReplaceParam is not applied here, so any "/:SessionId" in the URI is sent unchanged.
            String url = this.Protocols + "://" + this.HostName + uri;

            Encoding encoding = Encoding.GetEncoding("utf-8");
            Byte[] bytePreAuth = encoding.GetBytes(UserID + "%" + Password + "%11");

            // FileInfo.Length throws if the file doesn't exist, so a missing file fails here
            // before any request is made.
            var printFileInfo = new FileInfo(PrintFile);
            TransferFileSize = (int)printFileInfo.Length;

            byte[] binaryFileHeader = encoding.GetBytes(CreateBinaryHeaderNPS(PrintTitle));

            byte[] byteFileName = encoding.GetBytes(this.CreateParameter("fileName", this.PrintTitle));
            byte[] byteMailAddress = encoding.GetBytes(this.CreateParameter("mailAddress", this.MailAddress));
            // This changes the property itself, so PaperSize still reads "5" after the call.
            if (this.PaperSize == "4")
            {
                this.PaperSize = "5";
            }
            byte[] bytePaperSize = encoding.GetBytes(this.CreateParameter("paperSize", this.PaperSize));
            byte[] byteColorMode = encoding.GetBytes(this.CreateParameter("colorMode", this.ColorMode));
            byte[] byteCharType = encoding.GetBytes(this.CreateParameter("charType", this.CharType));
            byte[] byteBothSides = encoding.GetBytes(this.CreateParameter("bothSides", this.BothSides));
            string marginString = "0";
            if (this.Margin == true)
            {
                marginString = "1";
            }
            byte[] byteMargin = encoding.GetBytes(this.CreateParameter("margin", marginString)); // bool to char
            byte[] byteSendMail = encoding.GetBytes(this.CreateParameter("sendMail", this.SendMail));
            byte[] byteSecretNumber = encoding.GetBytes(this.CreateParameter("secretNumber", this.SecretNumber));
            // The identifier comes from GetUserIdentifer and describes the app and the Windows
            // version it runs on.
            byte[] byteUserIdentifer = encoding.GetBytes(this.CreateParameter("userIdentifer", this.GetUserIdentifer()));
            byte[] bytePrintableCount = encoding.GetBytes(this.CreateParameter("printableCount", this.PrintableCount));
            byte[] byteKeepNumberOfDays = encoding.GetBytes(this.CreateParameter("keepNumberOfDays", this.KeepNumOfDays));

            byte[] byteSoloReturnCode = encoding.GetBytes("\r\n");
            // The closing boundary ends with "--" and marks the end of the whole body.
            byte[] byteClosing = encoding.GetBytes("--" + boundary + "--\r\n");

            // Every path through the body breaks, returns or throws, so unlike GetPost this loop
            // runs only once and a 401 is not resent.
            while (retryCounter < 2)
            {
                HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);

                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                // Each field is followed by one CRLF and one more comes before the closing line;
                // with printableCount that is 12 separators plus the one counted alone, 13 CRLFs
                // or 26 bytes, and the total must equal the bytes written below.
                if (this.PrintableCount != "-1")
                {
                    request.ContentLength
                        = binaryFileHeader.Length + TransferFileSize
                        + byteSoloReturnCode.Length + byteClosing.Length + byteFileName.Length
                        + byteMailAddress.Length + bytePaperSize.Length + byteColorMode.Length
                        + byteCharType.Length + byteBothSides.Length + byteMargin.Length
                        + byteSendMail.Length + byteSecretNumber.Length + byteUserIdentifer.Length
                        + bytePrintableCount.Length + byteKeepNumberOfDays.Length + byteSoloReturnCode.Length * 12;
                    // *12 due to additional CRLF(2byte)
                }
                else
                {
                    // Without printableCount there are 11 separators plus the one before the
                    // closing line, so 12 CRLFs or 24 bytes.
                    request.ContentLength
                        = binaryFileHeader.Length + TransferFileSize
                        + byteSoloReturnCode.Length + byteClosing.Length + byteFileName.Length
                        + byteMailAddress.Length + bytePaperSize.Length + byteColorMode.Length
                        + byteCharType.Length + byteBothSides.Length + byteMargin.Length
                        + byteSendMail.Length + byteSecretNumber.Length + byteUserIdentifer.Length
                        + byteKeepNumberOfDays.Length + byteSoloReturnCode.Length * 11;
                    // *11 due to additional CRLF(2byte)
                }

                // 認証・クッキー
                request.CookieContainer = _cookie;
                // 応答タイムアウト時間
                request.Timeout = this.WebRequestTimeout_ms;
                // 認証情報をヘッダーに追加(Preview用)
                request.Headers.Add("X-NPS-Authorization", Convert.ToBase64String(bytePreAuth));
                // Set rather than added, so any Cache-Control value already on the request is
                // replaced.
                request.Headers.Set("Cache-Control", "no-cache");

                // リクエストストリームを取得
                Stream reqStr = request.GetRequestStream();
                // プリント本文とヘッダ情報の送信
                reqStr.Write(byteFileName, 0, byteFileName.Length);
                // Every field part is followed by a CRLF, which separates it from the boundary
                // line of the next part.
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteMailAddress, 0, byteMailAddress.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(bytePaperSize, 0, bytePaperSize.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteColorMode, 0, byteColorMode.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteCharType, 0, byteCharType.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteBothSides, 0, byteBothSides.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteMargin, 0, byteMargin.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteSendMail, 0, byteSendMail.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteSecretNumber, 0, byteSecretNumber.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteUserIdentifer, 0, byteUserIdentifer.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                reqStr.Write(byteKeepNumberOfDays, 0, byteKeepNumberOfDays.Length);
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                // printableCount is written last among the fields, which matches the
                // Content-Length branch chosen above.
                if (this.PrintableCount != "-1")
                {
                    reqStr.Write(bytePrintableCount, 0, bytePrintableCount.Length);
                    reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                }
                // The file part header must come right before the file bytes, since its trailing
                // blank line starts that part's content.
                reqStr.Write(binaryFileHeader, 0, binaryFileHeader.Length);

                // プリント対象を送信
                using (FileStream fileStream = new FileStream(PrintFile, FileMode.Open, FileAccess.Read))
                using (BinaryReader reader = new BinaryReader(fileStream))
                {

                    int numBytesSent = 0;
                    while (numBytesSent < TransferFileSize)
                    {
                        // On cancel the request is aborted part way through the body and OK is
                        // returned, with no response read and resModel left as it was.
                        if (this.IsCanceled)
                        {
                            request.Abort(); // Processing canceled.
                            return HttpStatusCode.OK;
                        }
                        int numBytesToRead = block_size;
                        // The last chunk is cut short: a 50000-byte file goes out as 20480, 20480
                        // and 9040 bytes, and progress gets 20480, 40960 and 50000.
                        if (TransferFileSize - numBytesSent < block_size)
                        {
                            numBytesToRead = TransferFileSize - numBytesSent;
                        }
                        byte[] data = new byte[numBytesToRead];
                        reader.Read(data, 0, numBytesToRead);
                        reqStr.Write(data, 0, numBytesToRead); // Send
                        numBytesSent += numBytesToRead;
                        // progress runs on the thread doing the upload, between chunk writes.
                        progress(numBytesSent);
                    }
                }
                // バウンダリー送信
                reqStr.Write(byteSoloReturnCode, 0, byteSoloReturnCode.Length);
                // The CRLF just before this line ends the file content, and the closing boundary
                // ends the body.
                reqStr.Write(byteClosing, 0, byteClosing.Length);
                // ストリームをクローズします。
                reqStr.Close();

                // 受信処理
                HttpWebResponse response = null;
                try
                {
                    // レスポンス受信
                    response = (HttpWebResponse)request.GetResponse();

                    using (Stream resStream = response.GetResponseStream())
                    {
                        // resModelがnullの場合は処理しない
                        if (resModel != null)
                        {
                            resModel.ReadJsonStream(resStream);
                        }
                        resStream.Close();
                    }
                    // Leaving the loop here still runs finally, which records the success status.
                    break;
                }
                catch (WebException ex)
                {
                    response = (HttpWebResponse)ex.Response;
                    if (response == null)
                    {
                        throw;
                    }

                    // エラーコード取得
                    ResPrintsModel prtResModel = new ResPrintsModel();
                    // The error body is always read as ResPrintsModel and no message is shown
                    // here; callers read ErrCode to learn why the upload failed.
                    using (Stream resStream = response.GetResponseStream())
                    {
                        /* HttpWebResponse -> ResponseModel */
                        prtResModel.ReadJsonStream(resStream);
                        this.ErrCode = prtResModel.ResultHeader.ResultCode;
                    }

                    break;
                }
                finally
                {
                    if (response != null)
                    {
                        result = response.StatusCode;
                        response.Close();
                        response = null;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Joins the app version, the Windows version and the architecture into a fixed format with
        /// underscores; each part falls back to "unknown ", trailing space included, so building
        /// the identifier does not throw.
        /// </summary>
        private string GetUserIdentifer()
        {
            string fmt = "netprint_Printer_{0}_{1}_{2}";
            string version = GetAppVersion();
            string windowsVersion = GetWindowsVersion();
            string windowsArchitecture = GetWindowsArchitecture();
            return string.Format(fmt, version, windowsVersion, windowsArchitecture);
        }

        private string GetAppVersion()
        {
            try
            {
                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".","");
                if (String.IsNullOrEmpty(version))
                {
                    version = UNKNOWN;
                }
                return version;
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }

        /// <summary>
        /// Major 10, minor 0, build 12345 and UBR 678 give "10-0-12345-678".
        /// </summary>
        private string GetWindowsVersion()
        {
            try
            {
                OperatingSystem windowsEnvironmentOSVersion = Environment.OSVersion;
                string majorVersion = windowsEnvironmentOSVersion.Version.Major.ToString();
                string minorVersion = windowsEnvironmentOSVersion.Version.Minor.ToString();
                string buildVersion = windowsEnvironmentOSVersion.Version.Build.ToString();
                // If the UBR lookup fails, only that segment becomes "unknown " and the other
                // three are kept.
                string ubr = GetRegistryUBR();
                return string.Format("{0}-{1}-{2}-{3}",majorVersion,minorVersion,buildVersion,ubr);
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }

        private string GetRegistryUBR()
        {
            try
            {
                string registryName = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
                string key = "UBR";
                return getRegistryValue(registryName, key);
            }
            catch
            {
                return UNKNOWN;
            }
        }

        private string getRegistryValue(string keyName, string valueName)
        {
            try
            {
                // Registry.GetValue returns the given default when the value is missing and null
                // when the key is missing; ToString on that null throws, and the catch turns it
                // into "unknown " too.
                return Microsoft.Win32.Registry.GetValue(keyName, valueName, UNKNOWN).ToString();
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }

        private string GetWindowsArchitecture()
        {
            try
            {
                // Any 64-bit operating system is reported as "AMD64", whatever its processor;
                // every other one is reported as "x86".
                if (Environment.Is64BitOperatingSystem)
                {
                    return "AMD64";
                }
                return "x86";
            }
            catch (Exception)
            {
                return UNKNOWN;
            }
        }

        /// <summary>
        /// 共通エラー処理
        /// </summary>
        /// <param name="res">HTTP応答</param>
        private bool CommonErrorProc(String uri, HttpWebResponse res, ref int retryCounter)
        {
            // Turns an error response into a message and shows it or, on a first 401 outside
            // "/auth", logs in again; it returns true only when that login got OK, telling GetPost
            // to resend.
            bool isRetry = false;
            String msg = "";
            // 400 and 409 responses carry a JSON body whose code picks the message; codes not
            // listed are put into Err_Unknown.
            if ((res.StatusCode == HttpStatusCode.BadRequest) ||
                (res.StatusCode == HttpStatusCode.Conflict))
            {
                ResErrorModel error = new ResErrorModel();
                using (Stream resStream = res.GetResponseStream())
                {
                    error.ReadJsonStream(resStream);
                }
                if (error.Code == "40000")
                {
                    msg = Properties.Resources.Err_40000;
                }
                else if (error.Code == "40001")
                {
                    msg = Properties.Resources.Err_40001;
                }
                else if (error.Code == "40002")
                {
                    msg = Properties.Resources.Err_40002;
                }
                else if (error.Code == "40003")
                {
                    msg = Properties.Resources.Err_40003;
                }
                else if (error.Code == "40900")
                {
                    msg = Properties.Resources.Err_40900;
                }
                else if (error.Code == "40901")
                {
                    msg = Properties.Resources.Err_40901;
                }
                else
                {
                    msg = String.Format(Properties.Resources.Err_Unknown, error.Code);
                }
            }
            else if (res.StatusCode == HttpStatusCode.Unauthorized)
            {
                // A 401 on "/auth" itself, or on the second attempt, falls through to the message
                // branch, so a bad login can't loop.
                if ((uri != "/auth") && (retryCounter == 0))
                {
                    // re-login
                    retryCounter++;
                    ResAuthModel oResAuthModel = new ResAuthModel();
                    // This goes back into GetPost for "/auth", where a 401 is not retried, so the
                    // nesting stops at one level; a failed login leaves isRetry false and shows no
                    // Err_401 for the first call.
                    if (this.Post("/auth", this.cacheReqAuthModel, oResAuthModel) == HttpStatusCode.OK)
                    {
                        isRetry = true;
                    }
                }
                else
                {
                    msg = Properties.Resources.Err_401;
                }
            }
            else if (res.StatusCode == HttpStatusCode.Forbidden)
            {
                msg = Properties.Resources.Err_403;
            }
            else if (res.StatusCode == HttpStatusCode.NotFound)
            {
                msg = Properties.Resources.Err_404;
            }
            else if (res.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                msg = Properties.Resources.Err_405;
            }
            else if (res.StatusCode == HttpStatusCode.InternalServerError)
            {
                msg = Properties.Resources.Err_500;
            }
            else if (res.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                msg = Properties.Resources.Err_503;
            }
            else if (res.StatusCode >= HttpStatusCode.BadRequest)
            {
                // Any other status of 400 or above shows Err_Unknown with the numeric code, so 502
                // gives "502"; a status below 400 leaves msg empty and nothing is shown.
                msg = String.Format(Properties.Resources.Err_Unknown, res.StatusCode.ToString("D"));
            }


            if (msg != "")
            {
                // Upload errors name the print, but the title is read from RestAPI.Instance and
                // not from this class.
                if ((uri.IndexOf("/prints")) != -1)
                {
                    msg = Properties.Resources.Upload_Error + "\r\n"
                            + RestAPI.Instance.PrintTitle
                            + "\r\n\r\n" + msg;

                    MessageBoxManager.CompleteMessageBoxShow(MessageBoxManager.MessageBoxType.Error, msg);

                }
                else
                {
                    // Login errors use the exclamation icon, errors on "/invalidate" are not shown
                    // at all, and all other URIs use the hand icon.
                    if (uri == "/auth")
                    {
                        // ログイン時のエラー
                        MessageBoxManager.Show(msg, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else if(uri != "/invalidate")
                    {
                        // それ以外のエラー
                        MessageBoxManager.Show(msg, MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                }
            }

            return isRetry;

        }

        /// <summary>
        /// Builds the header of the file part; its trailing blank line means the raw file bytes
        /// must be written right after it.
        /// </summary>
        private String CreateBinaryHeaderNPS(String fileName)
        {
            // Quotes and line breaks in the filename are percent-encoded so that they can't end
            // the quoted header value. The part is declared as XPS whatever the file holds.
            return "--" + boundary + "\r\n" +
                   "Content-Disposition: form-data; name=\"fileBody\"; filename=\"" + fileName.Replace("\"", "%22").Replace("\r", "%0D").Replace("\n", "%0A") + "\"\r\n" +
                   "Content-Type: application/vnd.ms-xpsdocument\r\n\r\n";
        }

        /// <summary>
        /// JSONヘッダ作成
        /// </summary>
        /// <param name="name">パラメータ名</param>
        /// <returns>JSONヘッダ</returns>
        private String CreateJsonHeader(String name)
        {
            // Like CreateParameter, but it declares a JSON content type and ends with the blank
            // line, so the JSON text written next becomes the part's body.
            return "--" + boundary + "\r\n" +
                   "Content-Disposition: form-data; name=\"" + name + "\"\r\n" +
                   "Content-Type: application/json;charset=UTF-8\r\n\r\n";
        }

        private String CreateParameter(String paramName, String value)
        {
            // CreateParameter("margin", "1") gives the boundary line, the Content-Disposition line
            // for "margin", a blank line and "1"; the value is not escaped, and the CRLF after it
            // is written by PostMultiPart.
            return "--" + boundary + "\r\n" +
                   "Content-Disposition: form-data; name=\"" + paramName + "\"\r\n\r\n" + value;
        }

        private String ReplaceParam(String uri)
        {
            // Every occurrence of "/:SessionId" is replaced, and only when it follows a slash; a
            // URI without it is returned unchanged.
            return uri.Replace("/:SessionId", "/" + SessionId);
        }
        #endregion

        #region // for Printing Process of RestAPINPS

        /// <summary>
        /// PostMultiPart checks this before each chunk; Cancel only sets it to true, so it stays
        /// true until a caller sets it back.
        /// </summary>
        public bool IsCanceled
        {
            get;
            set;
        }

        public void Cancel()
        {
            // This does not interrupt a chunk that is already being written; the upload stops at
            // the next check.
            IsCanceled = true;
        }

        #endregion

    }
}
