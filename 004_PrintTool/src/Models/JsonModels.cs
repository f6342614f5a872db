/*
 * Data-contract classes that map the JSON response of a print-data submission onto C# objects.
 * ReadJsonStream deserializes a stream into a new instance of the caller's runtime type with
 * DataContractJsonSerializer, then copies that instance's non-null public property values onto the
 * calling object through reflection. ResPrintsModel is the root: it holds a ResHeaderModel read
 * from "resultHeader" and a ResBodyModel read from "resultBody". The header's result code and the
 * body's file status URL read back as an empty string when absent, while the other body strings
 * stay null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace PrintTool.Models
{
     [DataContract]
    public class ResBaseModel
    {
        /// <summary>
        /// レスポンスのJSONを読み込む
        /// </summary>
        ///<param name="stream">Stream型のレスポンスデータ</param>
        public void ReadJsonStream(Stream stream)
        {
            // GetType() returns the derived runtime type, so calling this on a ResPrintsModel
            // builds a ResPrintsModel from the "resultHeader" and "resultBody" keys rather than an
            // empty base object.
            Object data = (new DataContractJsonSerializer(GetType())).ReadObject(stream);

            //Get Object PropertyInfo.
            PropertyInfo[] properties = data.GetType().GetProperties();
            
            //Set this object value.
            Type thisType = this.GetType();

            // Each public property of the deserialized copy is matched by name on this object; a
            // null value leaves this object's current value in place instead of clearing it.
            foreach (PropertyInfo prop in properties)
            {
                //Get the value that matches the name of the object.
                PropertyInfo propOrigin = thisType.GetProperty(prop.Name.ToString());

                //Get the object value.
                Object obj = prop.GetValue(data, null);

                //Null can not be set, so exclude null.
                if (obj != null)
                {
                    //Set the value to this class.
                    propOrigin.SetValue(this, obj, null);
                }
            }
        }
    }

#region 印刷データ送信結果

    /// <summary>
    /// Json型のプリント結果レスポンスクラス
    /// </summary>
    [DataContract]
    public class ResPrintsModel : ResBaseModel
    {
        /// <summary>
        /// The serializer writes the JSON into this private property, and ReadJsonStream then
        /// copies it through the public ResultHeader, since reflection here lists only public
        /// properties.
        /// </summary>
        [DataMember(Name = "resultHeader", Order = 0)]
        #region _resultHeader
        private ResHeaderModel _resultHeader { get; set; }
        #endregion
        /// <summary>
        /// receive header
        /// </summary>
        public ResHeaderModel ResultHeader
        {
            get { return _resultHeader; }
            set { this._resultHeader = value; }
        }

        [DataMember(Name = "resultBody", Order = 1)]
        #region _resultBody
        private ResBodyModel _resultBody { get; set;}
        #endregion
        /// <summary>
        /// receive body
        /// </summary>
        public ResBodyModel ResultBody
        {
            get { return _resultBody; }
            set { this._resultBody = value; }
        }
    }

#endregion

#region レスポンスヘッダ

    /// <summary>
    /// Json型のレスポンスヘッダクラス
    /// </summary>
    [DataContract]
    public class ResHeaderModel
    {
        [DataMember(Name = "resultCode", Order = 0)]
        #region _resultCode
        private string _resultCode;
        #endregion
        /// <summary>
        /// result code
        /// </summary>
        public string ResultCode
        {
            // A missing or null "resultCode" reads as "", so callers can compare the code without
            // a null check; a JSON object with no resultCode key yields ResultCode == "".
            get { return _resultCode == null ? string.Empty : _resultCode; }
            set { this._resultCode = value; }
        }
    }
#endregion

#region レスポンスボディ

    /// <summary>
    /// Json型のレスポンスボディクラス
    /// </summary>
    [DataContract]
    public class ResBodyModel
    {
        /// <summary>
        /// file status url
        /// </summary>
        [DataMember(Name = "fileStatusURL", Order = 0)]
        #region _fileStatusURL
        private string _fileStatusURL;
        #endregion
        /// <summary>
        /// Like ResultCode, this getter maps a missing "fileStatusURL" to an empty string.
        /// </summary>
        public string FileStatusURL
        {
            get { return _fileStatusURL == null ? string.Empty : _fileStatusURL; }
            set { this._fileStatusURL = value; }
        }

        /// <summary>
        /// session id
        /// </summary>
        [DataMember(Name = "sessionId", Order = 1)]
        #region _sessionId
        private string _sessionId;
        #endregion
        /// <summary>
        /// Unlike FileStatusURL, this and the following properties return null when the key is
        /// absent, so callers must check for null.
        /// </summary>
        public string SessionId
        {
            get { return _sessionId; }
            set { this._sessionId = value; }
        }

        /// <summary>
        /// additional info
        /// </summary>
        [DataMember(Name = "additionalInfo", Order = 2)]
        #region _additionalInfo
        private string _additionalInfo;
        #endregion
        public string AdditionalInfo
        {
            get { return _additionalInfo; }
            set { this._additionalInfo = value; }
        }

        /// <summary>
        /// print id
        /// </summary>
        [DataMember(Name = "printID", Order = 3)]
        #region _printID
        private string _printID;
        #endregion
        public string PrintID
        {
            get { return _printID; }
            set { this._printID = value; }
        }

        /// <summary>
        /// access key
        /// </summary>
        [DataMember(Name = "accessKey", Order = 4)]
        #region _accessKey
        private string _accessKey;
        #endregion
        public string AccessKey
        {
            get { return _accessKey; }
            set { this._accessKey = value; }
        }

        /// <summary>
        /// message
        /// </summary>
        [DataMember(Name = "message", Order = 5)]
        #region _message
        private string _message;
        #endregion
        public string Message
        {
            get { return _message; }
            set { this._message = value; }
        }
    }

#endregion
}
