namespace PrintTool.Properties {
    using System.Reflection;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrintTool.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string App_Exit {
            get {
                return ResourceManager.GetString("App_Exit", resourceCulture);
            }
        }
        
        public static string App_InternalError {
            get {
                return ResourceManager.GetString("App_InternalError", resourceCulture);
            }
        }
        
        public static string Common_Cancel {
            get {
                return ResourceManager.GetString("Common_Cancel", resourceCulture);
            }
        }

        public static string Common_Version {
            get {
                return ResourceManager.GetString("Common_Version", resourceCulture);
            }
        }
        
        public static string CompleteMsg_OK {
            get {
                return ResourceManager.GetString("CompleteMsg_OK", resourceCulture);
            }
        }
        
        public static string CompleteMsg_SendMail {
            get {
                return ResourceManager.GetString("CompleteMsg_SendMail", resourceCulture);
            }
        }
        
        public static string CompleteMsg_Title {
            get {
                return ResourceManager.GetString("CompleteMsg_Title", resourceCulture);
            }
        }
        
        public static string Err_400 {
            get {
                return ResourceManager.GetString("Err_400", resourceCulture);
            }
        }
        
        public static string Err_40000 {
            get {
                return ResourceManager.GetString("Err_40000", resourceCulture);
            }
        }
        
        public static string Err_40001 {
            get {
                return ResourceManager.GetString("Err_40001", resourceCulture);
            }
        }
        
        public static string Err_40002 {
            get {
                return ResourceManager.GetString("Err_40002", resourceCulture);
            }
        }
        
        public static string Err_40003 {
            get {
                return ResourceManager.GetString("Err_40003", resourceCulture);
            }
        }
        
        public static string Err_401 {
            get {
                return ResourceManager.GetString("Err_401", resourceCulture);
            }
        }
        
        public static string Err_403 {
            get {
                return ResourceManager.GetString("Err_403", resourceCulture);
            }
        }
        
        public static string Err_404 {
            get {
                return ResourceManager.GetString("Err_404", resourceCulture);
            }
        }
        
        public static string Err_405 {
            get {
                return ResourceManager.GetString("Err_405", resourceCulture);
            }
        }
        
        public static string Err_40900 {
            get {
                return ResourceManager.GetString("Err_40900", resourceCulture);
            }
        }
        
        public static string Err_40901 {
            get {
                return ResourceManager.GetString("Err_40901", resourceCulture);
            }
        }
        
        public static string Err_500 {
            get {
                return ResourceManager.GetString("Err_500", resourceCulture);
            }
        }
        
        public static string Err_503 {
            get {
                return ResourceManager.GetString("Err_503", resourceCulture);
            }
        }
        
        public static string Err_Com {
            get {
                return ResourceManager.GetString("Err_Com", resourceCulture);
            }
        }
        
        public static string Err_PinDigit {
            get {
                return ResourceManager.GetString("Err_PinDigit", resourceCulture);
            }
        }
        
        public static string Err_Retry {
            get {
                return ResourceManager.GetString("Err_Retry", resourceCulture);
            }
        }
        
        public static string Err_Sts40 {
            get {
                return ResourceManager.GetString("Err_Sts40", resourceCulture);
            }
        }
        
        public static string Err_Sts41 {
            get {
                return ResourceManager.GetString("Err_Sts41", resourceCulture);
            }
        }
        
        public static string Err_Sts42 {
            get {
                return ResourceManager.GetString("Err_Sts42", resourceCulture);
            }
        }
        
        public static string Err_Sts43 {
            get {
                return ResourceManager.GetString("Err_Sts43", resourceCulture);
            }
        }
        
        public static string Err_Sts44 {
            get {
                return ResourceManager.GetString("Err_Sts44", resourceCulture);
            }
        }
        
        public static string Err_Sts45 {
            get {
                return ResourceManager.GetString("Err_Sts45", resourceCulture);
            }
        }
        
        public static string Err_Sts46 {
            get {
                return ResourceManager.GetString("Err_Sts46", resourceCulture);
            }
        }
        
        public static string Err_Sts47 {
            get {
                return ResourceManager.GetString("Err_Sts47", resourceCulture);
            }
        }
        
        public static string Err_Sts48 {
            get {
                return ResourceManager.GetString("Err_Sts48", resourceCulture);
            }
        }
        
        public static string Err_Sts50 {
            get {
                return ResourceManager.GetString("Err_Sts50", resourceCulture);
            }
        }
        
        public static string Err_Timeout {
            get {
                return ResourceManager.GetString("Err_Timeout", resourceCulture);
            }
        }
        
        public static string Err_Tnt {
            get {
                return ResourceManager.GetString("Err_Tnt", resourceCulture);
            }
        }
        
        public static string Err_Unknown {
            get {
                return ResourceManager.GetString("Err_Unknown", resourceCulture);
            }
        }
        
        public static string Err_Xml {
            get {
                return ResourceManager.GetString("Err_Xml", resourceCulture);
            }
        }
        
        public static string InitSet_GetTnt {
            get {
                return ResourceManager.GetString("InitSet_GetTnt", resourceCulture);
            }
        }
        
        public static string InitSet_MemID {
            get {
                return ResourceManager.GetString("InitSet_MemID", resourceCulture);
            }
        }
        
        public static string InitSet_MemPass {
            get {
                return ResourceManager.GetString("InitSet_MemPass", resourceCulture);
            }
        }
        
        public static string InitSet_Next {
            get {
                return ResourceManager.GetString("InitSet_Next", resourceCulture);
            }
        }
        
        public static string InitSet_Pass {
            get {
                return ResourceManager.GetString("InitSet_Pass", resourceCulture);
            }
        }
        
        public static string InitSet_Tenant {
            get {
                return ResourceManager.GetString("InitSet_Tenant", resourceCulture);
            }
        }
        
        public static string InitSet_TntSet {
            get {
                return ResourceManager.GetString("InitSet_TntSet", resourceCulture);
            }
        }
        
        public static string InitSet_UserId {
            get {
                return ResourceManager.GetString("InitSet_UserId", resourceCulture);
            }
        }
        
        public static string InitSet_UserInfoSet {
            get {
                return ResourceManager.GetString("InitSet_UserInfoSet", resourceCulture);
            }
        }
        
        public static string InitSet_UserSet {
            get {
                return ResourceManager.GetString("InitSet_UserSet", resourceCulture);
            }
        }
        
        public static string Main_Title {
            get {
                return ResourceManager.GetString("Main_Title", resourceCulture);
            }
        }
        
        public static string Msg_Title {
            get {
                return ResourceManager.GetString("Msg_Title", resourceCulture);
            }
        }
        
        public static string PrtSet_GblDesc {
            get {
                return ResourceManager.GetString("PrtSet_GblDesc", resourceCulture);
            }
        }
        
        public static string PrtSet_GblPrt {
            get {
                return ResourceManager.GetString("PrtSet_GblPrt", resourceCulture);
            }
        }
        
        public static string PrtSet_InitSet {
            get {
                return ResourceManager.GetString("PrtSet_InitSet", resourceCulture);
            }
        }
        
        public static string PrtSet_Notice {
            get {
                return ResourceManager.GetString("PrtSet_Notice", resourceCulture);
            }
        }
        
        public static string PrtSet_Pin {
            get {
                return ResourceManager.GetString("PrtSet_Pin", resourceCulture);
            }
        }
        
        public static string PrtSet_Private {
            get {
                return ResourceManager.GetString("PrtSet_Private", resourceCulture);
            }
        }
        
        public static string PrtSet_Reg {
            get {
                return ResourceManager.GetString("PrtSet_Reg", resourceCulture);
            }
        }
        
        public static string PrtSet_Scope {
            get {
                return ResourceManager.GetString("PrtSet_Scope", resourceCulture);
            }
        }
        
        public static string PrtSet_Share {
            get {
                return ResourceManager.GetString("PrtSet_Share", resourceCulture);
            }
        }
        
        public static string PrtSet_UseGbl {
            get {
                return ResourceManager.GetString("PrtSet_UseGbl", resourceCulture);
            }
        }
        
        public static string PrtSet_UsePin {
            get {
                return ResourceManager.GetString("PrtSet_UsePin", resourceCulture);
            }
        }
        
        public static string RetryMsg_Title {
            get {
                return ResourceManager.GetString("RetryMsg_Title", resourceCulture);
            }
        }
        
        public static string Upload_Cancel {
            get {
                return ResourceManager.GetString("Upload_Cancel", resourceCulture);
            }
        }
        
        public static string Upload_DoneMsg {
            get {
                return ResourceManager.GetString("Upload_DoneMsg", resourceCulture);
            }
        }
        
        public static string Upload_DoneMsgLimit {
            get {
                return ResourceManager.GetString("Upload_DoneMsgLimit", resourceCulture);
            }
        }
        
        public static string Upload_Error {
            get {
                return ResourceManager.GetString("Upload_Error", resourceCulture);
            }
        }
        
        public static string Upload_Msg {
            get {
                return ResourceManager.GetString("Upload_Msg", resourceCulture);
            }
        }
        
        public static string Upload_Name {
            get {
                return ResourceManager.GetString("Upload_Name", resourceCulture);
            }
        }
        
        public static string Upload_PinCodeFirst {
            get {
                return ResourceManager.GetString("Upload_PinCodeFirst", resourceCulture);
            }
        }
        
        public static string Upload_PinCodeLatter {
            get {
                return ResourceManager.GetString("Upload_PinCodeLatter", resourceCulture);
            }
        }
        
        public static string Upload_Size {
            get {
                return ResourceManager.GetString("Upload_Size", resourceCulture);
            }
        }
        
        public static string Upload_Title {
            get {
                return ResourceManager.GetString("Upload_Title", resourceCulture);
            }
        }
        
        public static string Version_Author {
            get {
                return ResourceManager.GetString("Version_Author", resourceCulture);
            }
        }
        
        public static string Version_HomePage {
            get {
                return ResourceManager.GetString("Version_HomePage", resourceCulture);
            }
        }
        
        public static string Version_OK {
            get {
                return ResourceManager.GetString("Version_OK", resourceCulture);
            }
        }
        
        public static string Version_Title {
            get {
                return ResourceManager.GetString("Version_Title", resourceCulture);
            }
        }
        
        public static string Version_Version {
            get {
                return ResourceManager.GetString("Version_Version", resourceCulture);
            }
        }
        
        public static string VHP_AnswerQuestionnaire {
            get {
                return ResourceManager.GetString("VHP_AnswerQuestionnaire", resourceCulture);
            }
        }
        
        public static string VHP_Cancel {
            get {
                return ResourceManager.GetString("VHP_Cancel", resourceCulture);
            }
        }
        
        public static string VHP_ColorMode {
            get {
                return ResourceManager.GetString("VHP_ColorMode", resourceCulture);
            }
        }
        
        public static string VHP_DoNot {
            get {
                return ResourceManager.GetString("VHP_DoNot", resourceCulture);
            }
        }
        
        public static string VHP_ExpirationDate {
            get {
                return ResourceManager.GetString("VHP_ExpirationDate", resourceCulture);
            }
        }
        
        public static string VHP_FileDetail {
            get {
                return ResourceManager.GetString("VHP_FileDetail", resourceCulture);
            }
        }
        
        public static string VHP_FileError {
            get {
                return ResourceManager.GetString("VHP_FileError", resourceCulture);
            }
        }
        
        public static string VHP_FileName {
            get {
                return ResourceManager.GetString("VHP_FileName", resourceCulture);
            }
        }
        
        public static string VHP_FileSizeOver {
            get {
                return ResourceManager.GetString("VHP_FileSizeOver", resourceCulture);
            }
        }
        
        public static string VHP_ImageLossPrevention {
            get {
                return ResourceManager.GetString("VHP_ImageLossPrevention", resourceCulture);
            }
        }
        
        public static string VHP_KeepNumOfDays {
            get {
                return ResourceManager.GetString("VHP_KeepNumOfDays", resourceCulture);
            }
        }
        
        public static string VHP_LicenseError {
            get {
                return ResourceManager.GetString("VHP_LicenseError", resourceCulture);
            }
        }
        
        public static string VHP_LittleSmall {
            get {
                return ResourceManager.GetString("VHP_LittleSmall", resourceCulture);
            }
        }
        
        public static string VHP_Login {
            get {
                return ResourceManager.GetString("VHP_Login", resourceCulture);
            }
        }
        
        public static string VHP_MailAddress {
            get {
                return ResourceManager.GetString("VHP_MailAddress", resourceCulture);
            }
        }
        
        public static string VHP_MailInfo {
            get {
                return ResourceManager.GetString("VHP_MailInfo", resourceCulture);
            }
        }
        
        public static string VHP_LanveTix {
            get {
                return ResourceManager.GetString("VHP_LanveTix", resourceCulture);
            }
        }
        
        public static string VHP_NoParamError {
            get {
                return ResourceManager.GetString("VHP_NoParamError", resourceCulture);
            }
        }
        
        public static string VHP_Note {
            get {
                return ResourceManager.GetString("VHP_Note", resourceCulture);
            }
        }
        
        public static string VHP_NotSetting_N {
            get {
                return ResourceManager.GetString("VHP_NotSetting_N", resourceCulture);
            }
        }
        
        public static string VHP_NumberOfTimes {
            get {
                return ResourceManager.GetString("VHP_NumberOfTimes", resourceCulture);
            }
        }
        
        public static string VHP_PaperSize {
            get {
                return ResourceManager.GetString("VHP_PaperSize", resourceCulture);
            }
        }
        
        public static string VHP_Passcode_ValidErr {
            get {
                return ResourceManager.GetString("VHP_Passcode_ValidErr", resourceCulture);
            }
        }
        
        public static string VHP_PasscodeInfo {
            get {
                return ResourceManager.GetString("VHP_PasscodeInfo", resourceCulture);
            }
        }
        
        public static string VHP_Passcord {
            get {
                return ResourceManager.GetString("VHP_Passcord", resourceCulture);
            }
        }
        
        public static string VHP_PasscordNote {
            get {
                return ResourceManager.GetString("VHP_PasscordNote", resourceCulture);
            }
        }
        
        public static string VHP_Password {
            get {
                return ResourceManager.GetString("VHP_Password", resourceCulture);
            }
        }
        
        public static string VHP_Preview {
            get {
                return ResourceManager.GetString("VHP_Preview", resourceCulture);
            }
        }
        
        public static string VHP_PrintableCount {
            get {
                return ResourceManager.GetString("VHP_PrintableCount", resourceCulture);
            }
        }
        
        public static string VHP_QuestionnaireComment {
            get {
                return ResourceManager.GetString("VHP_QuestionnaireComment", resourceCulture);
            }
        }
        
        public static string VHP_ReserveNumType {
            get {
                return ResourceManager.GetString("VHP_ReserveNumType", resourceCulture);
            }
        }
        
        public static string VHP_ResultNotice {
            get {
                return ResourceManager.GetString("VHP_ResultNotice", resourceCulture);
            }
        }
        
        public static string VHP_ScreenSetting {
            get {
                return ResourceManager.GetString("VHP_ScreenSetting", resourceCulture);
            }
        }
        
        public static string VHP_Setting_S {
            get {
                return ResourceManager.GetString("VHP_Setting_S", resourceCulture);
            }
        }
        
        public static string VHP_SettingInfo {
            get {
                return ResourceManager.GetString("VHP_SettingInfo", resourceCulture);
            }
        }
        
        public static string VHP_SettingMail {
            get {
                return ResourceManager.GetString("VHP_SettingMail", resourceCulture);
            }
        }
        
        public static string VHP_Upload {
            get {
                return ResourceManager.GetString("VHP_Upload", resourceCulture);
            }
        }
        
        public static string VHP_UploadComment {
            get {
                return ResourceManager.GetString("VHP_UploadComment", resourceCulture);
            }
        }
        
        public static string VHP_UserID {
            get {
                return ResourceManager.GetString("VHP_UserID", resourceCulture);
            }
        }
        
        public static string VHP_Version {
            get {
                return ResourceManager.GetString("VHP_Version", resourceCulture);
            }
        }
        
        public static string Wrn_Over {
            get {
                return ResourceManager.GetString("Wrn_Over", resourceCulture);
            }
        }
    }
}
