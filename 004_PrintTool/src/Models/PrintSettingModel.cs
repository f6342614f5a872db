/*
 * Holds the user's print options and credentials, and talks to two servers: GetAnnounce reads
 * announcements through RestAPI, while GetGroupId and GetGroupPolicy query user and group
 * endpoints through RestAPINPS after copying UserID and Password into it. GetGroupId stores the
 * group id in a private field that GetGroupPolicy puts into its URL, so the policy call depends on
 * an earlier id call. Password and Passcord can be turned into Base64 AES ciphertext for storage
 * and back again, using one static key and IV shared by every instance. Each server call reports
 * through a callback instead of a return value.
 */
using PrintTool.Properties;
using PrintTool.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;

namespace PrintTool.Models
{
    public class PrintSettingModel
    {
        /// <summary>
        /// アナウンスを受信したことを伝えるイベント
        /// </summary>
        public event EventHandler AnnounceReceived;

        /// <summary>
        /// サーバからアナウンスを取得
        /// </summary>
        /// <param name="completed"></param>
        public void GetAnnounce(Action<HttpStatusCode> completed)
        {
            try
            {
                // The response is read into the _ResAnnounceModel instance this object holds, and
                // AnnounceReceived fires with null EventArgs before the callback runs, so handlers
                // see the new data first.
                HttpStatusCode status = RestAPI.Instance.Get("/tenants/:id/announcements", this._ResAnnounceModel);

                // アナウンスを受信したことを通知
                if (AnnounceReceived != null)
                    AnnounceReceived(this, null);

                if (completed != null)
                    completed(status);
            }
            catch (WebException)
            {
                // On a network error the user is asked to retry. OK recurses with the same
                // callback, so each retry adds a stack frame; any other answer ends the call
                // without invoking the callback.
                if (MessageBoxManager.RetryMessageBoxFunc(Resources.Err_Com) == MessageBoxResult.OK)
                    GetAnnounce(completed);
            }
        }

        private string _userID;
        /// <summary>
        /// ユーザID
        /// </summary>
        public string UserID { get { return this._userID; } set { this._userID = value; } }

        private string _password;
        /// <summary>
        /// パスワード
        /// </summary>
        public string Password { get { return this._password; } set { this._password = value; } }

        /// <summary>
        /// These are shared by every instance and by both directions of the cipher, so text
        /// encrypted in one instance decrypts in any other; changing either array makes previously
        /// stored ciphertext unreadable.
        /// </summary>
        private static byte[] key = new byte[32];
        private static byte[] iv =  new byte[16];

        // パスワードエンコード
        public string GetEncryptPassword()
        {
            // Throws if Password is null, since Encoding.GetBytes rejects a null string.
            return EncryptToBase64(Password);
        }

        // パスワードデコード
        public void SetDecryptPassword(string base64Text)
        {
            // Empty input yields an empty password without decrypting; any other text must be
            // Base64 produced by EncryptToBase64, or decryption throws.
            if (base64Text != "")
                Password = DecryptFromBase64(base64Text);
            else
                Password = "";
        }

        private string _mailAddress;
        /// <summary>
        /// メールアドレス
        /// </summary>
        public string MailAddress { get { return this._mailAddress; } set { this._mailAddress = value; } }

        // パスコードエンコード
        public string GetEncryptPasscord()
        {
            // Uses the same key, IV and UTF-16 encoding as GetEncryptPassword.
            return EncryptToBase64(Passcord);
        }

        // パスコードデコード
        public void SetDecryptPasscord(string base64Text)
        {
            // As with SetDecryptPassword, an empty string sets Passcord to empty without
            // decrypting.
            if (base64Text != "")
                Passcord = DecryptFromBase64(base64Text);
            else
                Passcord = "";
        }

        // 文字列を暗号化してBase64で返す
        private static string EncryptToBase64(string plainText)
        {
            // Text is encoded as UTF-16 little-endian, so DecryptFromBase64 must decode with the
            // same encoding to get the original string back.
            byte[] plainBytes = Encoding.Unicode.GetBytes(plainText);

            using (AesManaged aes = new AesManaged())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
            using (MemoryStream outStream = new MemoryStream())
            {
                // Disposing the CryptoStream before reading outStream flushes the final padded
                // block. For example, a 5-character string gives 10 bytes, which are padded to one
                // 16-byte block and become 24 Base64 characters.
                using (CryptoStream cryptoStream = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                }
                return Convert.ToBase64String(outStream.ToArray());
            }
        }

        // Base64の暗号文字列を復号する
        private static string DecryptFromBase64(string base64Text)
        {
            // Throws FormatException when the text is not Base64; damaged data or a different key
            // may instead surface as a CryptographicException from the padding check.
            byte[] cipherBytes = Convert.FromBase64String(base64Text);

            using (AesManaged aes = new AesManaged())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            using (MemoryStream inStream = new MemoryStream(cipherBytes, false))
            using (MemoryStream outStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(inStream, decryptor, CryptoStreamMode.Read))
                {
                    // Copies decrypted bytes in 4096-byte chunks until the stream ends, with the
                    // padding already removed.
                    cryptoStream.CopyTo(outStream, 4096);
                }
                return Encoding.Unicode.GetString(outStream.ToArray());
            }
        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="completed"></param>
        public void Login(Action<HttpStatusCode> completed)
        {
            try
            {
                // No request is made here; the callback always receives OK.
                HttpStatusCode status = HttpStatusCode.OK;

                if (completed != null)
                    completed(status);
            }
            catch (WebException)
            {
                if (completed != null)
                    completed(HttpStatusCode.ExpectationFailed);
            }
        }

        /// <summary>
        /// ユーザのグループIDを取得
        /// </summary>
        /// <param name="completed"></param>
        public void GetGroupId(Action<GetGroupIdResult, HttpStatusCode, ResGroupIdModel> completed)
        {
            try
            {
                // Encodes characters in the user id that would otherwise change the URL path.
                string encodedUserId = HttpUtility.UrlEncode(this._userID);
                string url = string.Format("/usr/webservice/api/core/user/{0}", encodedUserId);

                // RestAPINPS is one shared instance, so these credentials stay set for later calls
                // made through it.
                RestAPINPS.Instance.UserID = this._userID;
                RestAPINPS.Instance.Password = this._password;

                ResGroupIdModel res = new ResGroupIdModel();
                HttpStatusCode status = RestAPINPS.Instance.Get(url, res);

                // If the response has no ResultBody, the group id becomes null rather than empty;
                // only a WebException sets it to empty.
                this._groupId = res.ResultBody?.GroupId;
                if (completed != null)
                {
                    // OK here only means no exception was thrown; the HTTP status is passed on
                    // separately and is not checked.
                    completed(GetGroupIdResult.OK, status, res);
                }
            }
            catch (WebException)
            {
                this._groupId = string.Empty;
                // On failure the status argument is OK and the model is null, so callers must
                // branch on the result value rather than on the status.
                if (completed != null)
                    completed(GetGroupIdResult.Exception, HttpStatusCode.OK, null);
            }
        }

        /// <summary>
        /// グループのポリシーを取得
        /// </summary>
        /// <param name="completed"></param>
        public void GetGroupPolicy(Action<GetGroupPolicyResult, HttpStatusCode, ResGroupPolicyModel> completed)
        {
            try
            {
                string dataset = "file";
                // Uses whatever _groupId GetGroupId left; a null or empty id gives
                // "group//policy?dataset=file".
                string url = string.Format("/usr/webservice/api/core/group/{0}/policy?dataset={1}", this._groupId, dataset);

                RestAPINPS.Instance.UserID = this._userID;
                RestAPINPS.Instance.Password = this._password;

                ResGroupPolicyModel res = new ResGroupPolicyModel();
                HttpStatusCode status = RestAPINPS.Instance.Get(url, res);

                if (completed != null)
                    completed(GetGroupPolicyResult.OK, status, res);
            }
            catch (WebException)
            {
                if (completed != null)
                    completed(GetGroupPolicyResult.Exception, HttpStatusCode.OK, null);
            }
        }

        /// <summary>
        /// グループID取得結果
        /// </summary>
        public enum GetGroupIdResult
        { 
            OK,
            Exception
        }

        /// <summary>
        /// グループポリシー取得結果
        /// </summary>
        public enum GetGroupPolicyResult
        {
            OK,
              Exception
          }

        /// <summary>
        /// ログイン結果
        /// </summary>
        public enum LoginResult
        {
            OK,
            Exception
        }

        private string _paperSize;
        /// <summary>
        /// 用紙サイズ
        /// </summary>
        public string PaperSize { get { return this._paperSize; } set { this._paperSize = value; } }

        private string _colormode;
        /// <summary>
        /// カラー
        /// </summary>
        public string ColorMode { get { return this._colormode; } set { this._colormode = value; } }

        private string _charType;
        /// <summary>
        /// 文書の種類
        /// </summary>
        public string CharType { get { return this._charType; } set { this._charType = value; } }

        private string _bothSides;
        /// <summary>
        /// 両面印刷
        /// </summary>
        public string BothSides { get { return this._bothSides; } set { this._bothSides = value; } }

        private bool _margin;
        /// <summary>
        /// ページ余白
        /// </summary>
        public bool Margin { get { return this._margin; } set { this._margin = value; } }

        /// <summary>
        /// Held as text; UploadModel.Print replaces it with "-1" when the count is unused or empty.
        /// </summary>
        private string _printableCount;
        /// <summary>
        /// 印刷可能枚数
        /// </summary>
        public string PrintableCount { get { return this._printableCount; } set { this._printableCount = value; } }

        private bool _printableCountFlag;
        /// <summary>
        /// 印刷可能枚数のフラグ
        /// </summary>
        public bool PrintableCountFlag { get { return this._printableCountFlag; } set { this._printableCountFlag = value; } }

        /// <summary>
        /// Although named as a day count, this holds a target date; UploadModel converts it to days
        /// by subtracting today.
        /// </summary>
        private DateTime _keepNumOfDays;
        /// <summary>
        /// 印刷データ保管日数
        /// </summary>
        public DateTime KeepNumOfDays { get { return this._keepNumOfDays; } set { this._keepNumOfDays = value; } }

        /// <summary>
        /// Sent as the PIN by UploadModel.Print when IsUsePin is true.
        /// </summary>
        private string _passcord;
        /// <summary>
        /// パスコード
        /// </summary>
        public string Passcord { get { return this._passcord; } set { this._passcord = value; } }

        /// <summary>
        /// UploadModel.Print posts this instance as the request body and sets its Title first.
        /// </summary>
        private ReqPrintsModel _ReqPrintsModel = new ReqPrintsModel();
        /// <summary>
        /// 印刷ファイル情報
        /// </summary>
        public ReqPrintsModel ReqPrintsModel { get { return this._ReqPrintsModel; } set { this._ReqPrintsModel = value; } }

        private bool _IsShared;
        public bool IsShared { get { return this._IsShared; } set { this._IsShared = value; } }

        private bool _IsUsePin;
        /// <summary>
        /// PINコードを使用する場合にtrue
        /// </summary>
        public bool IsUsePin { get { return this._IsUsePin; } set { this._IsUsePin = value; } }

        private bool _IsUseMail;
        /// <summary>
        /// メールを使用する場合にtrue
        /// </summary>
        public bool IsUseMail { get { return this._IsUseMail; } set { this._IsUseMail = value; } }

        private bool _IsUsePrintableCount;
        /// <summary>
        /// 印刷可能枚数を使用する場合にtrue
        /// </summary>
        public bool IsUsePrintableCount { get { return this._IsUsePrintableCount; } set { this._IsUsePrintableCount = value; } }

        /// <summary>
        /// Written by GetGroupId and read by GetGroupPolicy; it stays null until GetGroupId has
        /// run.
        /// </summary>
        private string _groupId; 

        /// <summary>
        /// サーバから受け取るアナウンスデータ
        /// </summary>
        private ResAnnounceModel _ResAnnounceModel = new ResAnnounceModel();
        /// <summary>
        /// サーバから受け取るアナウンスデータ
        /// </summary>
        public ResAnnounceModel ResAnnounceModel { get { return this._ResAnnounceModel; } set { this._ResAnnounceModel = value; } }
    }
}
