/*
 * Hosts a login-gated print settings window: the constructor builds the model and view models,
 * wires the embedded settings view's buttons, and starts with items disabled until login. Login
 * runs three model calls in a row (login, group id lookup, group policy lookup), and only when the
 * policy's group matches the looked-up group are the settings enabled and the printable count
 * applied. A preview dialog shows the shared print file read-only, and closing the window deletes
 * that file. A Win32 message hook records why the window is closing, so that only a user-initiated
 * close asks for confirmation.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Security.Cryptography;
using Action = System.Action;
using PrintTool.Framework;
using PrintTool.Utilities;
using PrintTool.Properties;
using PrintTool.ViewModels;
using PrintTool.Models;

namespace PrintTool.Views {
    public partial class MainViewVHP: Window {
        /// <summary>
        /// Closing cause, used by MainView_Closing to decide whether to ask the user before
        /// closing.
        /// </summary>
        private enum CloseReason {
            EndTask,
            Logoff,
            User
        }

        /// <summary>
        /// Standard Win32 message identifiers and the SC_CLOSE system command value that WndProc
        /// compares against.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        /// <summary>
        /// Starts as EndTask, the enum's first value, so a close that WndProc or CancelClicked
        /// never classified shows no confirmation.
        /// </summary>
        private CloseReason _closeReason;

        private PrintTool.Models.MainModel _Model;
        private PrintTool.ViewModels.MainViewModel _ViewModel;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainViewVHP() {

            // The DataContext is set before InitializeComponent so bindings in the markup resolve
            // against the main view model from the start.
            this._Model = new PrintTool.Models.MainModel();
            this._ViewModel = new PrintTool.ViewModels.MainViewModel(this._Model);
            this.DataContext = this._ViewModel;

            this.InitializeComponent();

            // The HwndSource exists only once the window has a native handle, so the message hook
            // is attached on Loaded rather than here.
            Loaded += delegate(object x, RoutedEventArgs y) {
                var source = PresentationSource.FromDependencyObject(this) as System.Windows.Interop.HwndSource;
                source.AddHook(WndProc);
            };
            MainModel mainModel = _Model;
            // printSettingView comes from the markup, so this must follow InitializeComponent; its
            // print button shares the main view model's PrintCommand.
            PrintSettingViewModel printSettingViewModel = new PrintTool.ViewModels.PrintSettingViewModel(mainModel.PrintSettingModel);
            printSettingView.DataContext = printSettingViewModel;

            PrintTool.ViewModels.InitializeSettingViewModel initializeSettingViewModel = new PrintTool.ViewModels.InitializeSettingViewModel(mainModel.InitializeSettingModel);
            printSettingViewModel.PrintCommand = _ViewModel.PrintCommand;
            printSettingViewModel.MailAddress = Properties.Settings.Default.MailAddress;
            printSettingViewModel.IsUseMail = Properties.Settings.Default.MailAddressRadio;
            // Restores the saved mail settings and decrypted password from application settings,
            // while Passcord always starts blank.
            _Model.PrintSettingModel.SetDecryptPassword(Properties.Settings.Default.Password);
            _Model.PrintSettingModel.Passcord = "";
            EventManager.RegisterClassHandler(typeof(UIElement), AccessKeyManager.AccessKeyPressedEvent, new AccessKeyPressedEventHandler(OnAccessKeyPressed));
            this.Closed += new EventHandler(MainView_Closed);

            printSettingView.LoginClicked += new EventHandler(LoginClicked);
            printSettingView.CancelClicked += new EventHandler(CancelClicked);
            printSettingView.NoticeClicked += new EventHandler(PreviewClicked);
            this.Closing += new System.ComponentModel.CancelEventHandler(MainView_Closing);
            // Kept topmost only until the first render, where MainWindowContentRendered clears it,
            // so the window opens in front without staying pinned.
            this.Topmost = true;
            printSettingView.DisableItemsWhenNotLogin();
        }

        /// <summary>
        /// Each step must succeed before the next runs; a failed login shows Err_401, and every
        /// later failure or exception shows Err_403 and leaves the items disabled.
        /// </summary>
        private void LoginClicked(object sender, EventArgs e) {
            try {
                if (!Login()) {
                    MessageBoxManager.Show(Properties.Resources.Err_401, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string groupId = GetGroupId();
                if (string.IsNullOrEmpty(groupId)) {
                    MessageBoxManager.Show(Properties.Resources.Err_403, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var groupPolicyModel = GetGroupPolicy();
                // The group id from the user lookup must equal the id in the returned policy; a
                // failed policy call returns an uncopied model, which is rejected here by this
                // comparison.
                if (groupPolicyModel == null || !groupId.Equals(groupPolicyModel.GroupId)) {
                    MessageBoxManager.Show(Properties.Resources.Err_403, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                printSettingView.SetGroupPolicyAndEnableItems(groupPolicyModel);
                SetPrintableCount(groupPolicyModel);

                printSettingView.EnableItemsOtherThanGroupPolicy();
                printSettingView.DisableItemsWhenLogin();
            }
            catch (Exception ex) {
                MessageBoxManager.Show(Properties.Resources.Err_403, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A positive count is used only when the setting is 0 or 1; otherwise "-1" is stored.
        /// Example: count "5" with setting "1" gives "5", with setting "2" gives "-1", and an
        /// unparseable count gives "-1".
        /// </summary>
        private void SetPrintableCount(GroupPolicyModel groupPolicy) {
            var printableCountSetting = StringToLong(groupPolicy.PrintableCountSetting);
            var printableCount = StringToLong(groupPolicy.PrintableCount);
            if (printableCount > 0) {
                if (printableCountSetting == 0 || printableCountSetting == 1) {
                    this._Model.PrintSettingModel.PrintableCount = printableCount.ToString();
                }
                else {
                    this._Model.PrintSettingModel.PrintableCount = "-1";
                }
            }
            else {
                this._Model.PrintSettingModel.PrintableCount = "-1";
            }
        }

        /// <summary>
        /// Empty, null or unparseable text becomes -1, so callers treat a missing value the same as
        /// an invalid one.
        /// </summary>
        private long StringToLong(string src) {
            var ret = -1;
            try {
                if (string.IsNullOrEmpty(src)) {
                    return ret;
                }
                return long.Parse(src);
            }
            catch {
                return ret;
            }
        }

        /// <summary>
        /// The flag is read as soon as the model's Login returns, so only a callback that has
        /// already run with HTTP 200 counts as success; any exception reports failure.
        /// </summary>
        private bool Login() {
            var isSuccessLogin = false;
            try {
                // Forces TLS 1.2 process-wide before the request is made.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                this._Model.PrintSettingModel.UserID = printSettingView.user_id_textbox.Text;
                this._Model.PrintSettingModel.Password = printSettingView.password_textbox.Password;
                this._Model.PrintSettingModel.Login((httpStatus) => {
                    if (httpStatus == HttpStatusCode.OK) {
                        isSuccessLogin = true;
                    }
                });
                return isSuccessLogin;
            }
            catch (Exception ex) {
                return isSuccessLogin;
            }
        }

        /// <summary>
        /// Yields the group id only for a non-exception result, HTTP 200 and result code "0";
        /// anything else leaves the empty string, which LoginClicked treats as forbidden.
        /// </summary>
        private string GetGroupId() {
            string groupId = string.Empty;
            try {
                this._Model.PrintSettingModel.GetGroupId((result, httpStatus, resModel) => {
                    if (result != PrintSettingModel.GetGroupIdResult.Exception && httpStatus == HttpStatusCode.OK) {
                        if (resModel.ResultHeader.ResultCode == "0") {
                            groupId = resModel.ResultBody.GroupId;
                        }
                    }
                });
                return groupId;
            }
            catch (Exception ex) {
                return groupId;
            }
        }
        /// <summary>
        /// Never returns null: the new model is filled only through Copy on success and is returned
        /// unfilled otherwise.
        /// </summary>
        private GroupPolicyModel GetGroupPolicy() {
            GroupPolicyModel groupPolicyModel = new GroupPolicyModel();
            try {
                this._Model.PrintSettingModel.GetGroupPolicy((result, httpStatus, resModel) => {
                    if (result != PrintSettingModel.GetGroupPolicyResult.Exception && httpStatus == HttpStatusCode.OK) {
                        if (resModel.ResultHeader.ResultCode == "0" && resModel != null) {
                            groupPolicyModel.Copy(resModel);
                        }
                    }
                });
                return groupPolicyModel;
            }
            catch (Exception ex) {
                return groupPolicyModel;
            }
        }

        /// <summary>
        /// Marking the reason as User makes MainView_Closing show the exit confirmation.
        /// </summary>
        private void CancelClicked(object sender, EventArgs e) {
            this._closeReason = CloseReason.User;
            this.Close();
        }

        private void MainWindowContentRendered(object sender, EventArgs e) {
            this.Topmost = false;
            this.Activate();

            // ユーザID入力欄にフォーカスを当てる
            Keyboard.Focus(printSettingView.user_id_textbox);
        }

        /// <summary>
        /// Opened read-only; because ShowDialog blocks, the XPS document stays open until the
        /// preview window is closed and is then disposed by the using block.
        /// </summary>
        private void PreviewClicked(object sender, EventArgs e) {
            try {
                using (var document = new System.Windows.Xps.Packaging.XpsDocument(PrintTool.Utilities.RestAPI.Instance.PrintFile, System.IO.FileAccess.Read)) {
                    // 変換しないと PageCount が取得できない
                    var x = document.FixedDocumentSequenceReader;

                    var viewer = new DocumentViewer();
                    viewer.Document = document.GetFixedDocumentSequence();

                    // ツールバーを非表示にする
                    var tbarStyle = new Style(typeof(ToolBar));
                    tbarStyle.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
                    // An implicit style keyed by the ToolBar type collapses the viewer's built-in
                    // toolbar, removing its print button.
                    viewer.Resources.Add(typeof(ToolBar), tbarStyle);

                    // ショートカットキーでの印刷を無効にする
                    var key = new KeyGesture(System.Windows.Input.Key.P, ModifierKeys.Control);
                    // Binding Ctrl+P to a no-op command that can always execute swallows the
                    // gesture before the viewer's own print command sees it.
                    viewer.InputBindings.Add(new KeyBinding(new DelegateCommand(() => { }, () => true), key));

                    var newWindow = new Window {
                        Owner = this, // docViewerウインドウのオーナーを親ウインドウにしている
                        Content = viewer
                    };
                    newWindow.ShowDialog();
                }
            }
            catch(Exception ex) {
                MessageBoxManager.Show(Properties.Resources.VHP_FileError, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region クローズ処理

        /// <summary>
        /// ウインドウをクローズしようとする前に発生するイベント
        /// </summary>
        private void MainView_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Only User closes are confirmed, and not while the view model reports a shutdown in
            // progress; choosing No cancels the close.
            if (_closeReason == CloseReason.User) {
                //システム終了が実行されない場合
                if (! _ViewModel.IsShutdownNow) {
                    //確認メッセージ表示
                    switch (MessageBoxManager.Show(Properties.Resources.App_Exit, MessageBoxButton.YesNo, MessageBoxImage.Question)) {
                        case MessageBoxResult.Yes:
                            break;
                        case MessageBoxResult.No:
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// ウインドウがクローズしたと直後に発生するイベント
        /// </summary>
        private void MainView_Closed(object sender, System.EventArgs e) {
            // Removes the print file shared through RestAPI once the window has closed, whichever
            // way it was closed.
            if(File.Exists(PrintTool.Utilities.RestAPI.Instance.PrintFile))
            {
                File.Delete(PrintTool.Utilities.RestAPI.Instance.PrintFile);
            }
        }
        #endregion

        #region Escapeキーによるクローズ処理

        /// <summary>
        /// アクセラレーターキーが押されたタイミングで呼び出される
        /// </summary>
        static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e) {

            // Registered as a class handler for every UIElement, so it runs for all access keys in
            // the application; presses made while Enter or Escape is held are left alone.
            if (Keyboard.IsKeyDown(Key.Return) || Keyboard.IsKeyDown(Key.Escape)) {
                return;
            }

            // An unclaimed access key pressed without Alt is marked handled with no target, so
            // plain letter keys do not fire underscore-marked controls.
            if (!e.Handled && (e.Scope == null) && (e.Target == null) && ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)) {
                e.Target = null;
                e.Handled = true;
            }
        }
        #endregion

        #region メッセージフック

        private IntPtr WndProc(IntPtr hwnd, int msg,
                                   IntPtr wParam, IntPtr lParam,
                                   ref bool handled) {
            switch (msg) {
                // ログオフ/シャットダウン(シグナル)
                case WM_QUERYENDSESSION:
                case WM_ENDSESSION:
                    // Both end-session messages mark the close as Logoff, which skips the
                    // confirmation prompt.
                    _closeReason = CloseReason.Logoff;
                    break;

                // ウィンドウが閉じる？
                case WM_SYSCOMMAND:
                    // The low four bits of the system command are reserved by Windows, so they are
                    // masked off before comparing with SC_CLOSE; Alt+F4 and the title bar close
                    // button arrive this way.
                    int Command = (int)wParam & 0xfff0;
                    if (Command == SC_CLOSE) {
                        _closeReason = CloseReason.User;
                    }
                    break;
            }
            // handled is never set, so WPF still processes every message after the reason is
            // recorded.
            return IntPtr.Zero;
        }

        #endregion

        private void PrintSettingView_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void PrintSettingView_Loaded_1(object sender, RoutedEventArgs e)
        {
          
        }
    }
}
