/*
 * Wraps the print server's REST API in one shared instance that sends JSON GET and POST requests
 * and multipart file uploads with HttpWebRequest. Every request builds its URL from Protocols,
 * HostName, "/api" and a path whose ":id" placeholders are filled from TenantId and PrintId. All
 * requests share one cookie container; the credentials sent to "/auth" are kept so that a later
 * 401 can log in again and repeat the request once. Error responses go through CommonErrorProc,
 * which picks a localized message, shows it in a box chosen by the path, and decides whether to
 * retry.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using PrintTool.Models;
using PrintTool.Properties;
using System.Windows;

namespace PrintTool.Utilities
{
    /// NetPrintサーバー REST-APIのラッパー
    public class RestAPI 
    {
        /// <summary>
        /// Multipart boundary sent in the Content-Type header. The delimiter literals in
        /// PostMultiPart, CreateBinaryHeader and CreateJsonHeader are this value with the two extra
        /// leading hyphens that multipart delimiters add, so changing it means changing those
        /// literals too.
        /// </summary>
        private const string boundary = "---------------------------CODPINTTOOLBOUNDARY";
        /// <summary>
        /// Upload chunk size of 20,480 bytes. Each chunk is read from the file, written to the
        /// request stream and reported to the progress callback.
        /// </summary>
        private const int block_size = 20 * 1024;
        private static RestAPI _Instance = null;
        /// <summary>
        /// Size in bytes of the file being uploaded, set by PostMultiPart from the file's length
        /// and used as the upload loop bound.
        /// </summary>
        private int _TransferFileSize = 0;
        /// <summary>
        /// Copy of the last model posted to "/auth", kept so CommonErrorProc can log in again with
        /// the same credentials after a 401.
        /// </summary>
        private ReqAuthModel cacheReqAuthModel = new ReqAuthModel();


        private RestAPI() { }
        /// <summary>
        /// Created on first access, and the same object is returned after that, so host, ids,
        /// cookies and the cached credentials are shared by all callers.
        /// </summary>
        public static RestAPI Instance
        {
            get
            {
                if(_Instance == null)
                {
                    _Instance = new RestAPI();
                }
                return _Instance;
            }
        }

        private string _HostName    = "";
        private string _ErrorMessage = "";
        private string _Notice = "";
        private string _Preview = "";
        private string _HomePage = "";
        /// <summary>
        /// Defaults to the ":id" placeholder, so ReplaceParam leaves "/prints/:id" unchanged until
        /// a real id is set.
        /// </summary>
        private string _PrintId = ":id";
        private string _AccessKey = "";
        /// <summary>
        /// Defaults to the ":id" placeholder, so ReplaceParam leaves "/tenants/:id" unchanged until
        /// a real id is set.
        /// </summary>
        private string _TenantId = ":id";
        private string _PrintFile = "";
        /// <summary>
        /// Shown in the upload error message that CommonErrorProc builds for "/prints" paths.
        /// </summary>
        private string _PrintTitle = "none";
        private string _protocols = "https";

        public string HostName
        {
            get
            {
                return _HostName;
            }
            set
            {
                _HostName = value;
            }
        }


        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                _ErrorMessage = value;
            }
        }

        public string Notice
        {
            get
            {
                return _Notice;
            }
            set
            {
                _Notice = value;
            }
        }

        public string Preview
        {
            get { return _Preview; }
            set { _Preview = value; }
        }

        public string HomePage
        {
            get { return _HomePage; }
            set { _HomePage = value; }
        }

        public string PrintId
        {
            get { return _PrintId; }
            set { _PrintId = value; }
        }

        public string AccessKey
        {
            get { return _AccessKey; }
            set { _AccessKey = value; }
        }

        public string TenantId
        {
            get { return _TenantId; }
            set { _TenantId = value; }
        }

        public string PrintFile
        {
            get { return _PrintFile; }
            set { _PrintFile = value; }
        }

        public int TransferFileSize
        {
            get { return _TransferFileSize; }
            private set { _TransferFileSize = value; }
        }


        /// <summary>
        /// 印刷物のタイトル
        /// </summary>
        public string PrintTitle
        {
            get { return _PrintTitle; }
            set { _PrintTitle = value; }
        }


        /// <summary>
        /// WebRequestのタイムアウト時間(ms)、GET, POSTに利用される
        /// </summary>
        public int WebRequestTimeout_ms { get; set; }

        /// <summary>
        /// httpかhttpsか
        /// </summary>
        public string Protocols
        {
            get { return _protocols; }
            set { _protocols = value; }
        }

        /// <summary>
        /// クッキーコンテナ
        /// </summary>
        protected CookieContainer _cookie = new CookieContainer();


        /// <summary>
        /// GET
        /// </summary>
        /// <param name="uri">URL</param>
        /// <param name="resModel">レスポンスのモデルクラス</param>
        /// <returns>レスポンスのステータスコード</returns>
        public HttpStatusCode Get(string uri, ResBaseModel resModel)
        {
            return GetPost("GET", uri, null, resModel);
        }

        /// <summary>
        /// POST
        /// </summary>
        /// <param name="uri">URL</param>
        /// <param name="req">リクエストのモデルクラス</param>
        /// <param name="res">レスポンスのモデルクラス</param>
        /// <returns>レスポンスのステータスコード</returns>
        public HttpStatusCode Post(string uri, ReqBaseModel req, ResBaseModel res)
        {
            return GetPost("POST", uri, req, res);
        }



        /// <summary>
        /// GET or POST
        /// </summary>
        /// <param name="method">GET or POST</param>
        /// <param name="uri">URL</param>
        /// <param name="reqModel">リクエストのモデルクラス</param>
        /// <param name="resModel">レスポンスのモデルクラス</param>
        /// <returns>レスポンスのステータスコード</returns>
        /// <exception cref="System.Net.WebException" >401(認証エラー)、あるいはネットワーク接続でエラーの場合発生</exception>
        private HttpStatusCode GetPost(string method, string uri, ReqBaseModel reqModel, ResBaseModel resModel)
        {
            HttpStatusCode result = HttpStatusCode.OK;
            int retryCounter = 0;
            string url = Protocols + "://" + this.HostName + "/api" + this.ReplaceParam(uri);
            Encoding enc = Encoding.GetEncoding("utf-8");
            byte[] json_bytes = new byte[0];
            // A body is only sent for a POST with a model; a GET, or a POST without a model, goes
            // out with Content-Length 0.
            if (reqModel != null && method == "POST")
            {
                string requestJson = reqModel.GetJson();
                json_bytes = enc.GetBytes(requestJson);
            }

            // At most two passes. retryCounter is only raised by CommonErrorProc on the first 401,
            // so the second pass is the single repeat after a successful re-login.
            while (retryCounter < 2)
            {
                // A new request object is built on every pass, because an HttpWebRequest can be
                // sent only once.
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = method;
                req.ContentType = "application/json;charset=UTF-8";
                req.ContentLength = json_bytes.Length;
                req.CookieContainer = _cookie;
                req.Timeout = this.WebRequestTimeout_ms;

                if (reqModel != null && method == "POST")
                {
                    // Credentials are cached on every login so a later 401 on another path can
                    // repeat the login with them.
                    if (uri == "/auth")
                    {
                        ReqAuthModel temp = reqModel as ReqAuthModel;
                        if (temp != null)
                        {
                            cacheReqAuthModel.CopyFrom(temp);
                        }
                    }

                    Stream sw = req.GetRequestStream();
                    if (json_bytes.Length != 0)
                    {
                        sw.Write(json_bytes, 0, json_bytes.Length);
                    }
                    sw.Close();
                }


                HttpWebResponse res = null;
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                    using (Stream sr = res.GetResponseStream())
                    {
                        if(resModel != null)
                        {
                            resModel.ReadJsonStream(sr);
                        }
                        sr.Close();
                    }
                    // The session cookies from the login response go into the shared container, so
                    // later requests carry them.
                    if (uri == "/auth")
                    {
                        _cookie.Add(res.Cookies);
                    }
                    break;
                }
                catch (WebException webEx)
                {
                    // Without a response (timeout, connection failure) there is no status to
                    // handle, so the exception is rethrown to the caller.
                    res = (HttpWebResponse)webEx.Response;
                    if(res == null)
                    {
                        throw;
                    }
                    // A true result means a re-login succeeded and the request should be sent
                    // again; any other error ends the loop after its message has been shown.
                    if (CommonErrorProc(uri, res, ref retryCounter))
                    {
                        continue;
                    }
                    break;
                }
                finally
                {
                    // The status is taken from whichever response was seen, success or error, so
                    // the caller gets the real code, such as 404. After a retry the next pass
                    // overwrites it.
                    if (res != null)
                    {
                        result = res.StatusCode;
                        res.Close();
                        res = null;
                    }
                }
                
            }
            return result;
        }

        /// <summary>
        /// POST マルチパート
        /// </summary>
        /// <param name="uri">URL</param>
        /// <param name="reqModel">リクエストのモデルクラス</param>
        /// <param name="resModel">レスポンスのモデルクラス</param>
        /// <param name="progress">途中経過のトレース、メインビューではコールバックで画面表示を更新する。</param>
        /// <returns>レスポンスのステータスコード</returns>
        /// <exception cref="System.Net.WebException" >401(認証エラー)、あるいはネットワーク接続でエラーの場合発生</exception>
        public HttpStatusCode PostMultiPart(string uri, ReqBaseModel reqModel, ResBaseModel resModel, Action<int> progress)
        {
            HttpStatusCode result = HttpStatusCode.OK;
            int retryCounter = 0;
            string url = Protocols + "://" + this.HostName + "/api" + this.ReplaceParam(uri);
            Encoding enc = Encoding.GetEncoding("utf-8");
            // reqModel is read here without a null check, so it must not be null. Its JSON becomes
            // the "attributes" part.
            byte[] json_bytes = enc.GetBytes(reqModel.GetJson());

            FileInfo targetFile = new FileInfo(this.PrintFile);
            // The file length is taken once, before any pass, and used both for Content-Length and
            // as the loop bound for the chunks.
            TransferFileSize = (int)targetFile.Length;

            byte[] boundary_header = enc.GetBytes(CreateJsonHeader("attributes"));
            byte[] file_header = enc.GetBytes(CreateBinaryHeader(this.PrintFile));
            byte[] boundary_footer = enc.GetBytes("\r\n");
            byte[] last_footer = enc.GetBytes("-----------------------------CODPINTTOOLBOUNDARY--\r\n");

            while (retryCounter < 2)
            {
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = "multipart/form-data; boundary=" + RestAPI.boundary;
                // The declared length must equal the bytes actually written below: the JSON part
                // header, the JSON, CRLF, the file part header, the file bytes, CRLF and the
                // closing delimiter. Any mismatch makes the request stream fail.
                req.ContentLength = boundary_header.Length + json_bytes.Length + boundary_footer.Length + file_header.Length + TransferFileSize + boundary_footer.Length + last_footer.Length;
                req.CookieContainer = _cookie;
                req.Timeout = WebRequestTimeout_ms;

                
                // The whole body, file included, is written again on each pass, because a retry
                // after re-login needs a complete new request.
                Stream sw = req.GetRequestStream();
                sw.Write(boundary_header, 0, boundary_header.Length);
                sw.Write(json_bytes, 0, json_bytes.Length);
                sw.Write(boundary_footer, 0, boundary_footer.Length);
                sw.Write(file_header, 0, file_header.Length);
 
                using (FileStream fs = new FileStream(this.PrintFile, FileMode.Open, FileAccess.Read))
                using (BinaryReader sr = new BinaryReader(fs))
                {
                    int pos = 0;
                    while(pos < TransferFileSize)
                    {
                        // Cancellation is checked before each chunk. The request is aborted and OK
                        // is returned, so callers must check IsCanceled rather than the status to
                        // tell a cancel from a success.
                        if(IsCanceled)
                        {
                            req.Abort();
                            return HttpStatusCode.OK;
                        }

                        // The last chunk is shortened to the remaining bytes. Example: a
                        // 50,000-byte file is sent as 20,480, 20,480 and 9,040 bytes, and progress
                        // receives 20,480, 40,960 and 50,000.
                        int length = block_size;
                        if(TransferFileSize - pos < block_size)
                        {
                            length = TransferFileSize - pos;
                        }
                        byte[] data = new byte[length];

                        sr.Read(data, 0, length);
                        sw.Write(data, 0, length);
                        pos += length;

                        // Progress receives the running byte total, not the chunk size.
                        progress(pos);
                    }
                }

                sw.Write(boundary_footer, 0, boundary_footer.Length);
                sw.Write(last_footer, 0, last_footer.Length);
                sw.Close();

                HttpWebResponse res = null;
                try
                {
                    res = (HttpWebResponse)req.GetResponse();
                    using (Stream sr = res.GetResponseStream())
                    {
                        if (resModel != null)
                        {
                            resModel.ReadJsonStream(sr);
                        }
                        sr.Close();
                    }
                    break;
                }
                catch (WebException webEx)
                {
                    res = (HttpWebResponse)webEx.Response;
                    if(res == null)
                    {
                        throw;
                    }
                    // Same retry rule as GetPost: a re-login that succeeds after the first 401
                    // repeats the whole upload once.
                    if (CommonErrorProc(uri, res, ref retryCounter))
                    {
                        continue;
                    }
                    break;
                }
                finally
                {
                    if (res != null)
                    {
                        result = res.StatusCode;
                        res.Close();
                        res = null;
                    }
                }
            }
            
            return result;
        }



        /// <summary>
        /// エラーステータスコードの共通処理
        /// </summary>
        /// <param name="uri">URL</param>
        /// <param name="res">ReSTのレスポンス情報</param>
        /// <param name="retryCounter">リトライ回数のカウンタ</param>
        /// <returns>リトライする場合はtrueを返す</returns>
        private bool CommonErrorProc(string uri, HttpWebResponse res, ref int retryCounter)
        {
            bool retry = false;
            string msg = "";

            // For 400 and 409 the server's JSON error body is read, and its "Code" chooses the
            // message. Unknown codes are put into the generic unknown-error text.
            if(res.StatusCode == HttpStatusCode.BadRequest || res.StatusCode == HttpStatusCode.Conflict)
            {
                ResErrorModel error = new ResErrorModel();
                using (Stream sr = res.GetResponseStream())
                {
                    error.ReadJsonStream(sr);
                }
                if(error.Code == "40000")
                {
                    msg = Resources.Err_40000;
                }
                else if(error.Code == "40001")
                {
                    msg = Resources.Err_40001;
                }
                else if(error.Code == "40002")
                {
                    msg = Resources.Err_40002;
                }
                else if(error.Code == "40003")
                {
                    msg = Resources.Err_40003;
                }
                else if(error.Code == "40900")
                {
                    msg = Resources.Err_40900;
                }
                else if(error.Code == "40901")
                {
                    msg = Resources.Err_40901;
                }
                else
                {
                    msg = string.Format(Resources.Err_Unknown, error.Code);
                }
            }
            else if(res.StatusCode == HttpStatusCode.Unauthorized)
            {
                // 認証エラーの時
                if(uri != "/auth" && retryCounter == 0)
                {
                    retryCounter++;
                    ResAuthModel resAuth = new ResAuthModel();
                    // This nested Post goes through GetPost and CommonErrorProc again with uri
                    // "/auth", so a failed login shows its own warning box. A login with no
                    // response throws out of this method.
                    if (Post("/auth", cacheReqAuthModel, resAuth) == HttpStatusCode.OK)
                    {
                        // If the re-login does not return OK, retry stays false and msg stays
                        // empty, so this method shows no message of its own.
                        retry = true;
                    }
                }
                else
                {
                    msg = Resources.Err_401;
                }
            }
            else if(res.StatusCode == HttpStatusCode.Forbidden)
            {
                // 権限がない
                msg = Resources.Err_403;
            }
            else if(res.StatusCode == HttpStatusCode.NotFound)
            {
                // 見つからない
                msg = Resources.Err_404;
            }
            else if(res.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
                // HTTPプロトコルである
                msg = Resources.Err_405;
            }
            else if(res.StatusCode == HttpStatusCode.InternalServerError)
            {
                // サーバ障害
                msg = Resources.Err_500;
            }
            else if(res.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                // サービス停止中
                msg = Resources.Err_503;
            }
            else if(res.StatusCode >= HttpStatusCode.BadRequest)
            {
                // 未定義のエラー(^ ^;
                msg = string.Format(Resources.Err_Unknown, res.StatusCode.ToString("D"));
            }

            if(msg != "")
            {
                // The message box depends on the path. Upload paths get the upload error text with
                // the print title, "/auth" gets a warning box, "/invalidate" shows nothing, and
                // all other paths get an error box.
                if(uri.IndexOf("/prints") != -1)
                {
                    msg = PrintTool.Properties.Resources.Upload_Error + "\r\n" + Instance.PrintTitle + "\r\n\r\n" + msg;
                    MessageBoxManager.CompleteMessageBoxShow(MessageBoxManager.MessageBoxType.Error, msg);
                }
                else if(uri == "/auth")
                {
                    // 認証リクエストでのエラーは警告ボックス
                    MessageBoxManager.Show(msg, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else if (uri != "/invalidate")
                {
                    // ログオフ([/invalidate])の時は何も出さない。クッキーがなくなるので、どっち道認証エラーになる。
                    MessageBoxManager.Show(msg, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return retry;
        }


        /// <summary>
        /// マルチパートヘッダーを生成する
        /// </summary>
        /// <param name="fileName">添付ファイル名</param>
        /// <returns>マルチパートヘッダー</returns>
        private string CreateBinaryHeader(string fileName)
        {
            // Header of the file part. The file name is inserted as given, and the content type is
            // always the XPS document type.
            return
                "-----------------------------CODPINTTOOLBOUNDARY\r\n" +
                "Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n" +
                "Content-Type: application/vnd.ms-xpsdocument\r\n\r\n";
        }

        /// <summary>
        /// マルチパートのパート部分ヘッダーを生成する
        /// </summary>
        /// <param name="name">パート名</param>
        /// <returns>マルチパートのパート部分ヘッダー</returns>
        private string CreateJsonHeader(string name)
        {
            // Header of a JSON part. PostMultiPart uses it for the "attributes" part, which
            // carries the request model.
            return
                "-----------------------------CODPINTTOOLBOUNDARY\r\n" +
                "Content-Disposition: form-data; name=\"" + name + "\"\r\n" +
                "Content-Type: application/json;charset=UTF-8\r\n\r\n";
        }


        /// <summary>
        /// URLパラメータの置き換え
        /// </summary>
        /// <param name="uri">URL</param>
        /// <returns>URLパラメータ変換後のURI</returns>
        private string ReplaceParam(string uri)
        {
            // Replaces only the exact "/tenants/:id" and "/prints/:id" segments. Example: with
            // TenantId "t1" and PrintId "p9", "/tenants/:id/prints/:id" becomes
            // "/tenants/t1/prints/p9".
            return uri.Replace("/tenants/:id", "/tenants/" + TenantId).Replace("/prints/:id", "/prints/" + PrintId);
        }

        /// <summary>
        /// ユーザによる印刷ジョブアップロードのキャンセルの有無
        /// </summary>
        public bool IsCanceled
        {
            // Read by the upload loop before each chunk. Cancel only sets it to true, so the
            // public setter is how it goes back to false before another upload.
            get;
            set;
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public void Cancel()
        {
            // Takes effect at the next chunk boundary of a running PostMultiPart. It does not
            // interrupt GetPost.
            IsCanceled = true;
        }

    }
}
