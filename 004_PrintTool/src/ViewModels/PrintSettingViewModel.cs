/*
 * Wraps a PrintSettingModel for WPF binding. Most properties read and write straight through to
 * the model and raise PropertyChanged under their own name, so the view and the model stay in
 * step. A few values live only in the view model: the passcode error text, the validation flag,
 * the copy of the printable count, the print command and the visibility. Title, IsGlobal and Pin
 * reach one level deeper into the model's ReqPrintsModel. Announcements held by the model are
 * turned into one display string by AnnounceList. That string is re-read whenever the model raises
 * AnnounceReceived or the list is cleared.
 */
using PrintTool.Framework;
using PrintTool.Models;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace PrintTool.ViewModels
{
    public class PrintSettingViewModel : ViewModelBase
    {
        private string _passcord_error_msg;
        private bool _is_validated;
        private PrintSettingModel _Model;
        /// <summary>
        /// Starts empty and is written only through PrintableCount, so the getter shows the value
        /// last set here rather than whatever the model held when it was passed in.
        /// </summary>
        private string _printablecount = "";
        /// <summary>
        /// Hidden by default; any value other than Visible also clears IsGlobal, as handled in the
        /// Visibility setter.
        /// </summary>
        private Visibility _visibility = Visibility.Hidden;

        /// <summary>
        /// Goes through the Model setter so the AnnounceReceived subscription is made; every
        /// property getter dereferences the model, so a model must be supplied here.
        /// </summary>
        public PrintSettingViewModel(PrintSettingModel model)
        {
            Model = model;
        }

        public string UserID
        {
            get { return _Model.UserID; }
            set
            {
                _Model.UserID = value;
                OnPropertyChanged("UserID");
            }
        }

        public string Password
        {
            get { return _Model.Password; }
            set
            {
                _Model.Password = value;
                OnPropertyChanged("Password");
            }
        }

        public string MailAddress
        {
            get { return _Model.MailAddress; }
            set
            {
                _Model.MailAddress = value;
                OnPropertyChanged("MailAddress");
            }
        }

        public string PaperSize
        {
            get { return _Model.PaperSize; }
            set
            {
                _Model.PaperSize = value;
                OnPropertyChanged("PaperSize");
            }
        }

        public string ColorMode
        {
            get { return _Model.ColorMode; }
            set
            {
                _Model.ColorMode = value;
                OnPropertyChanged("ColorMode");
            }
        }

        public string CharType
        {
            get { return _Model.CharType; }
            set
            {
                _Model.CharType = value;
                OnPropertyChanged("CharType");
            }
        }

        public string BothSides
        {
            get { return _Model.BothSides; }
            set
            {
                _Model.BothSides = value;
                OnPropertyChanged("BothSides");
            }
        }

        public bool Margin
        {
            get { return _Model.Margin; }
            set
            {
                _Model.Margin = value;
                OnPropertyChanged("Margin");
            }
        }

        public string PrintableCount
        {
            get { return _printablecount; }
            set
            {
                _printablecount = value;
                // The field and the model hold the same string after each set.
                _Model.PrintableCount = _printablecount;
                OnPropertyChanged("PrintableCount");
            }
        }

        public DateTime KeepNumOfDays
        {
            get { return _Model.KeepNumOfDays ; }
            set
            {
                _Model.KeepNumOfDays = value;
                OnPropertyChanged("KeepNumOfDays");
            }
        }

        public string Passcord
        {
            get { return _Model.Passcord; }
            set
            {
                _Model.Passcord = value;
                OnPropertyChanged("Passcord");
            }
        }

        public string PasscordErrorMsg
        {
            get { return _passcord_error_msg; }
            set
            {
                _passcord_error_msg = value;
                OnPropertyChanged("PasscordErrorMsg");
            }
        }

        public bool IsValidated
        {
            get { return _is_validated; }
            set
            {
                _is_validated = value;
                OnPropertyChanged("IsValidated");
            }
        }

        public PrintSettingModel Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                // Each assignment adds a new handler to the assigned model; a handler added to an
                // earlier model stays attached to it, so that model can still raise AnnounceList
                // notifications here.
                _Model.AnnounceReceived += (s, a) =>
                {
                    OnPropertyChanged("AnnounceList");
                };
            }
        }

        /// <summary>
        /// Title, IsGlobal and Pin raise no PropertyChanged of their own, so a bound view only sees
        /// its own edits, except for IsGlobal, which the Visibility setter notifies explicitly.
        /// </summary>
        public string Title
        {
            get { return _Model.ReqPrintsModel.Title; }
            set { _Model.ReqPrintsModel.Title = value; }
        }

        public bool IsGlobal
        {
            get { return _Model.ReqPrintsModel.IsGlobal; }
            set { _Model.ReqPrintsModel.IsGlobal = value; }
        }

        public string Pin
        {
            get { return _Model.ReqPrintsModel.Pin; }
            set { _Model.ReqPrintsModel.Pin = value; }
        }

        /// <summary>
        /// IsShared and IsUser are two views of one model flag and are always opposite; each setter
        /// raises both names so bindings on either side refresh together.
        /// </summary>
        public bool IsShared
        {
            get
            {
                return _Model.IsShared;
            }
            set
            {
                _Model.IsShared = value;
                OnPropertyChanged("IsShared");
                OnPropertyChanged("IsUser");
            }
        }

        public bool IsUser
        {
            get
            {
                return ! _Model.IsShared;
            }
            set
            {
                _Model.IsShared = ! value;
                OnPropertyChanged("IsShared");
                OnPropertyChanged("IsUser");
            }
        }

        public bool IsUsePin
        {
            get { return _Model.IsUsePin; }
            set
            {
                _Model.IsUsePin = value;
                OnPropertyChanged("IsUsePin");
            }
        }

        public bool IsUseMail
        {
            get { return _Model.IsUseMail; }
            set
            {
                _Model.IsUseMail = value;
                OnPropertyChanged("IsUseMail");
            }
        }

        public bool IsUsePrintableCount
        {
            get { return _Model.IsUsePrintableCount; }
            set
            {
                _Model.IsUsePrintableCount = value;
                OnPropertyChanged("IsUsePrintableCount");
            }
        }

        public string AnnounceList
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var IT in Model.ResAnnounceModel.Items)
                {
                    // Strips carriage returns, line feeds and closing </br> tags,
                    // case-insensitively, so only the HTML line break tags decide where lines end.
                    string str = Regex.Replace(IT.Description, @"\r|\n|</br>", "", RegexOptions.IgnoreCase);
                    str = str.Replace('\t', ' ');
                    // <br> and <br/> in any case become newlines. Example: "A\r\n<BR>B</br>C"
                    // becomes "A<BR>BC" after the first step and "A\nBC" here.
                    str = Regex.Replace(str, @"<(br/|br)>", "\n", RegexOptions.IgnoreCase);
                    // Each item is laid out as its title, a newline, the cleaned description and a
                    // blank line; an empty item list gives an empty string.
                    sb.Append(IT.Title).Append("\n").Append(str).Append("\n\n");
                }
                return sb.ToString();
            }
        }

        internal void ClearAnnounceList()
        {
            // Empties the model's item collection in place and notifies, so the bound text clears
            // at once; a later AnnounceReceived re-reads whatever the model holds then.
            Model.ResAnnounceModel.Items.Clear();
            OnPropertyChanged("AnnounceList");
        }

        private DelegateCommand _printCommand;
        public DelegateCommand PrintCommand
        {
            get { return _printCommand; }
            set
            {
                _printCommand = value;
                OnPropertyChanged("PrintCommand");
            }
        }
        
        public Visibility Visibility {
            get { return _visibility; }
            set {
                _visibility = value;
                OnPropertyChanged("Visibility");
                // Leaving the visible state always turns IsGlobal off; because IsGlobal's setter
                // raises nothing, the notification is sent here by hand.
                if (value != Visibility.Visible)
                {
                    IsGlobal = false;
                    OnPropertyChanged("IsGlobal");
                }
            }
        }
    }
}
