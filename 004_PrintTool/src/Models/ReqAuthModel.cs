/*
 * Carries login and print-option fields as a JSON request body. Each private field is mapped to a
 * fixed JSON name and order, and each string property reads back as empty instead of null.
 * CopyFrom overwrites this instance with another instance's values.
 */
using System.Runtime.Serialization;

namespace PrintTool.Models
{
	[DataContract]
    public class ReqAuthModel : ReqBaseModel
    {
        /// <summary>
        /// Serialization reads the private fields, not the properties, so a null string is written
        /// as JSON null even though its getter returns empty.
        /// </summary>
        [DataMember(Name = "id", Order = 0)]
        private string _id;
        public string Id { get { return (_id != null) ? _id : ""; } set { _id = value; } }

        [DataMember(Name = "password", Order = 1)]
        private string _password;
        public string Password { get { return (_password != null) ? _password : ""; } set { _password = value; } }

        [DataMember(Name = "clientId", Order = 2)]
        private string _clientId;
        public string ClientId { get { return (_clientId != null) ? _clientId : ""; } set { _clientId = value; } }

        [DataMember(Name = "clientVersion", Order = 3)]
        private string _clientVer;
        public string ClientVersion { get { return (_clientVer != null) ? _clientVer : ""; } set { _clientVer = value; } }

        [DataMember(Name = "lang", Order = 4)]
        private string _lang;
        public string Lang { get { return (_lang != null) ? _lang : ""; } set { _lang = value; } }

        [DataMember(Name = "passcord", Order = 5)]
        private string _passcord;
        public string Passcord { get { return (_passcord != null) ? _passcord : ""; } set { _passcord = value; } }

        [DataMember(Name = "passcordRadio", Order = 6)]
        private bool _passcordRadio;
        public bool PasscordRadio { get { return _passcordRadio; } set { _passcordRadio = value; } }

        /// <summary>
        /// JSON names are case-sensitive and must stay exactly as written, including the capital
        /// first letter used here and on Margin and PrintableCountRadio.
        /// </summary>
        [DataMember(Name = "MailAddressRadio", Order = 7)]
        private bool _mailAddressRadio;
        public bool MailAddressRadio { get { return _mailAddressRadio; } set { _mailAddressRadio = value; } }

        [DataMember(Name = "colorMode", Order = 8)]
        private string _colorMode;
        public string ColorMode { get { return (_colorMode != null) ? _colorMode : ""; } set { _colorMode = value; } }

        [DataMember(Name = "bothSide", Order = 9)]
        private string _bothSide;
        public string BothSide { get { return (_bothSide != null) ? _bothSide : ""; } set { _bothSide = value; } }

        [DataMember(Name = "Margin", Order = 10)]
        private bool _margin;
        public bool Margin { get { return _margin; } set { _margin = value; } }

        [DataMember(Name = "printableCount", Order = 11)]
        private string _printableCount;
        public string PrintableCount { get { return (_printableCount != null) ? _printableCount : ""; } set { _printableCount = value; } }

        [DataMember(Name = "PrintableCountRadio", Order = 12)]
        private bool _printableCountRadio;
        public bool PrintableCountRadio { get { return _printableCountRadio; } set { _printableCountRadio = value; } }

        /// <summary>
        /// Copies all thirteen serialized members through the properties, so null strings in the
        /// source arrive here as empty strings. Every copied member is a string or a bool, so the
        /// two objects share nothing mutable afterwards.
        /// </summary>
        internal void CopyFrom(ReqAuthModel reqAuthModel)
        {
            Id = reqAuthModel.Id;
            Password = reqAuthModel.Password;
            ClientId = reqAuthModel.ClientId;
            ClientVersion = reqAuthModel.ClientVersion;
            Lang = reqAuthModel.Lang;
            Passcord = reqAuthModel.Passcord;
            ColorMode = reqAuthModel.ColorMode;
            BothSide = reqAuthModel.BothSide;
            PrintableCount = reqAuthModel.PrintableCount;
            PasscordRadio = reqAuthModel.PasscordRadio;
            PrintableCountRadio = reqAuthModel.PrintableCountRadio;
            MailAddressRadio = reqAuthModel.MailAddressRadio;
            Margin = reqAuthModel.Margin;
        }
    }
}
