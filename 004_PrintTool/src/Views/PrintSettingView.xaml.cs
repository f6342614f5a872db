/*
 * Code-behind for a print settings panel: it fills the form from saved user settings, limits what
 * can be typed into the password, passcode, mail address and printable-count boxes, and switches
 * controls on and off as login and policy steps run. The public methods set the form's state in
 * stages. DisableItemsWhenNotLogin makes the print options non-interactive, and
 * DisableItemsWhenLogin locks the credentials. SetGroupPolicyAndEnableItems fills and reopens
 * options according to a GroupPolicyModel, and EnableItemsOtherThanGroupPolicy opens the options
 * that no policy covers. The fields maxRange and limit are shared: the XML and policy loaders
 * write them, and the printable-count input filter reads maxRange as its upper bound. Login and
 * cancel clicks are only forwarded to events for the owner to handle.
 */
using PrintTool.Models;
using PrintTool.Properties;
using PrintTool.Utilities;
using PrintTool.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrintTool.Views
{
  /// <summary>
  /// PrintSettingView.xaml の相互作用ロジック
  /// </summary>
  public partial class PrintSettingView : UserControl
  {
    /// <summary>
    /// XPath-like path handed to XmlReadWriter.Read. Each element it yields is one named setting,
    /// read through its name, value, constant and persistence attributes.
    /// </summary>
    private static readonly String XML_PATH_ELEMENT = "AppSettings/SettingList/Setting";
    /// <summary>
    /// Holds the PrintSettingModel that this view writes to. The DataContextChanged handler swaps
    /// it for the DataContext view model's model, so writes made after that go to the owner's
    /// model.
    /// </summary>
    private MainModel _Model = new MainModel();
    /// <summary>
    /// These three flags start true and are changed only by ReadSettingXml, from a setting's
    /// persistence attribute ("true" sets the flag, any other value clears it).
    /// </summary>
    public bool savePasscordFlag = true;
    public bool saveUserIdFlag = true;
    public bool savePasswordFlag = true;

    /// <summary>
    /// Upper bound for the printable count, as digit text. Empty means no bound: the input filter
    /// then checks only that the text is digits. The policy and XML loaders set it, e.g. "20"
    /// allows 1 to 20.
    /// </summary>
    private String maxRange = "";
    /// <summary>
    /// Number of days ahead that the expiry date may reach. The date picker blacks out everything
    /// after today + limit.
    /// </summary>
    private double limit = 7;

    public PrintSettingView()
    {
      InitializeComponent();
      // The settings and the policy's printable count go to the model that the owner hands in
      // through the DataContext, the one the upload reads.
      DataContextChanged += (s, e) => { if (e.NewValue is PrintSettingViewModel vm) _Model.PrintSettingModel = vm.Model; };

      // This local view model wraps the model that exists before any DataContext arrives. Within
      // the constructor it copies saved user settings into that model, and the form is then filled
      // from it.
      PrintSettingViewModel printVM = new PrintSettingViewModel(_Model.PrintSettingModel);

      printVM.UserID = Settings.Default.UserID;
      printVM.ColorMode = Settings.Default.ColorMode;
      printVM.BothSides = Settings.Default.BothSide;
      printVM.PrintableCount = Settings.Default.PrintableCount;
      printVM.Margin = Settings.Default.Margin;
      printVM.IsUsePrintableCount = Settings.Default.PrintableCountRadio;
      printVM.IsUsePin = Settings.Default.PasscordRadio;

      if (string.IsNullOrEmpty(printVM.UserID))
      {
        String savedUserID = Settings.Default.UserID;
      }
      // Only the user ID is copied into its box here. The other values stay on the view model and
      // model and reach controls through other means.
      user_id_textbox.Text = printVM.UserID;
      String pass = printVM.Password;

      // When the view model has no password yet, the saved encrypted password is decrypted by the
      // model. The result is then read back from the model's Password property.
      if (string.IsNullOrEmpty(pass))
      {
        _Model.PrintSettingModel.SetDecryptPassword(Settings.Default.Password);
        pass = _Model.PrintSettingModel.Password;
      }
      password_textbox.Password = pass;
      passcode_textbox.Password = "";
      // Doubling each underscore keeps it visible. In WPF label content a single underscore marks
      // an access key and is not shown.
      filename_label.Content = RestAPI.Instance.PrintTitle.Replace("_", "__");

      // Space and Shift+Space are bound to NotACommand in the passcode and printable-count boxes.
      // Those key presses are consumed by the binding, which keeps spaces out of fields that only
      // accept digits.
      passcode_textbox.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.None));
      passcode_textbox.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.Shift));
      printable_count_textbox.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.None));
      printable_count_textbox.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Space, ModifierKeys.Shift));

      // Same rule as the two change handlers further down: login is possible only when both the
      // user ID and the password are non-empty. This sets the starting state from the values
      // loaded above.
      if (0 != user_id_textbox.Text.Length && 0 != password_textbox.Password.Length)
      {
        login.IsEnabled = true;
      }
      else
      {
        login.IsEnabled = false;
      }
    }

    // 暗証番号入力(PasswordBoxはバインドできないため、ViewModelへ渡す)
    private void Passcode_PasswordChanged(object sender, RoutedEventArgs e)
    {
      // Only a PrintSettingViewModel DataContext receives the passcode. With any other DataContext
      // the typed value stays in the box alone.
      if (DataContext is PrintSettingViewModel vm)
      {
        vm.Passcord = passcode_textbox.Password;
      }
    }

    // ログインボタン押下
    public event EventHandler LoginClicked;

    /// <summary>
    /// Forwards the click to LoginClicked with the original sender and arguments. The view performs
    /// no login itself.
    /// </summary>
    private void login_Click(object sender, RoutedEventArgs e)
    {
      if (null != LoginClicked)
      {
        LoginClicked(sender, e);
      }
    }

    // キャンセルボタン押下
    public event EventHandler CancelClicked;

    private void cancel_Click(object sender, RoutedEventArgs e)
    {
      if (null != CancelClicked)
      {
        CancelClicked(sender, e);
      }
    }

    // お知らせ画面表示
    public event EventHandler NoticeClicked;

    /// <summary>
    /// The notice address from RestAPI is opened with Process.Start, and only when NoticeClicked
    /// has at least one handler attached. The NoticeClicked event itself is not raised here.
    /// </summary>
    private void notice_Click(object sender, RoutedEventArgs e)
    {
      if (null != NoticeClicked)
      {
        Process.Start(RestAPI.Instance.Notice);
      }
    }

    /// <summary>
    /// 入力したキーが0～9のキーならTrueを返す
    /// </summary>
    /// <param name="key">入力したキー</param>
    /// <returns>
    /// TRUE... 入力したキーが数字キー
    /// FALSE... 入力したキーが数字キー以外のキー
    /// </returns>
    private bool IsNumberKey(Key key)
    {
      // Relies on Key.D0 to Key.D9 and Key.NumPad0 to Key.NumPad9 each being a contiguous range of
      // the Key enum. For example, Key.D5 and Key.NumPad3 pass, while Key.A and Key.Back do not.
      return (((Key.D0 <= key) && (Key.D9 >= key)) ||
          ((Key.NumPad0 <= key) && (Key.NumPad9 >= key)));
    }

    /// <summary>
    /// ログインパスワードの入力制限（数字のみ）
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Tab and Shift+Tab are left alone so focus can still move. Any other key pressed with
      // Shift, and any non-digit key, is marked handled; this includes editing keys such as Back
      // and Delete, since IsNumberKey rejects them.
      if ((Keyboard.Modifiers == ModifierKeys.Shift && e.Key != Key.Tab))
      {
        e.Handled = true;
      }

      if (!IsNumberKey(e.Key) && e.Key != Key.Tab)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// 暗証番号の入力制限（0～9のみ入力可能）
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Passcode_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // IsMatch is true only when every character of the text is a digit; composed input can
      // arrive as several characters at once.
      var isMatched = new Regex("^[0-9]+$").IsMatch(e.Text);
      e.Handled = isMatched == false;
    }

    // 印刷者メールアドレスの入力制限（一部の記号は入力不可）
    private void Mailaddress_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Unlike the digit filters, this pattern has no anchors, so a match anywhere rejects the
      // input. Text that contains any one of the listed symbols is marked handled.
      var isMatched = new Regex(@"[/\,!""#$%&'()=~|*{}[\]<>;:`^\\]").IsMatch(e.Text);
      e.Handled = isMatched;
    }

    /// <summary>
    /// 印刷可能回数で入力可能な数値の最大値を設定するメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void PrintableCount_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Step one rejects any input that is not all digits. The remaining steps run only for digit
      // text and enforce maxRange.
      var isMatched = new Regex("^[0-9]+$").IsMatch(e.Text);
      e.Handled = isMatched == false;

      if (e.Handled)
      {
        // 入力を受け付けない
        e.Handled = true;
        return;
      }

      // Builds the text the box would hold after this keystroke: the current selection is replaced
      // by the typed text. For example, text "12" with the caret at 1 and "5" typed gives "152".
      int currentCaret = printable_count_textbox.SelectionStart;
      int selectionLength = printable_count_textbox.SelectionLength;
      String checkInput = printable_count_textbox.Text
                    .Remove(currentCaret, selectionLength)
                    .Insert(currentCaret, e.Text);

      // With an empty maxRange, any digit text is accepted and no length limit is set here.
      if (!"".Equals(maxRange))
      {
        // Both values are parsed as int. A result above the maximum cancels the keystroke; with
        // maxRange "100", typing "5" into "12" at position 1 gives 152 and is rejected.
        int check = int.Parse(checkInput);
        int max = int.Parse(maxRange);

        // 入力値が最大値より大きい場合
        if (check > max)
        {
          e.Handled = true;
          return;
        } 
        // An empty box refuses a leading "0", so a count can never start at zero. The MaxLength
        // set in these branches already applies to the insertion that follows this handler.
        if (string.IsNullOrEmpty(printable_count_textbox.Text))
        {
          // テキストボックスが空の場合、0以外を入力可能にする
          if ("0".Equals(e.Text))
          {
            //入力を受け付けない
            e.Handled = true;
            return;
          }
          printable_count_textbox.MaxLength = maxRange.Length;
        }
        else if ("0".Equals(printable_count_textbox.Text))
        {
          // テキストボックスの値が0だけの場合、0以外を入力不可にする
          printable_count_textbox.MaxLength = 1;
        }
        else if (0 == printable_count_textbox.SelectionStart &&
            "0".Equals(e.Text))
        {
          // 先頭には0を入力不可にする
          //入力を受け付けない
          e.Handled = true;
          return;
        }
        else
        {
          // 上記以外の場合、最大桁数までは入力可能にする
          printable_count_textbox.MaxLength = maxRange.Length;
        }

        // Lowers MaxLength by one when the current text already sorts after maxRange without its
        // last digit. This uses string CompareTo, not numeric comparison. With maxRange "100", the
        // prefix is "10"; current text "2" compares greater, so MaxLength becomes 2 and "2" can
        // grow to at most two digits.
        if (1 != maxRange.Length)
        {
          // 最大値未満は入力不可にする
          if (0 < printable_count_textbox.Text.CompareTo(maxRange.Remove(maxRange.Length - 1)))
          {
            printable_count_textbox.MaxLength = maxRange.Length - 1;
          }
        }
      }
    }
    /// <summary>
    /// テキストボックスへの貼り付けを無効にする
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void PrintableCount_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
    {
      // Paste is cancelled so that pasted text cannot skip the digit, leading-zero and maximum
      // checks, which only run on typed text.
      if (e.Command == ApplicationCommands.Paste)
      {
        //貼り付け無効
        e.Handled = true;
      }
    }

    /// <summary>
    /// 未使用
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Upload_Click(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// 設定XMLからの画面設定処理
    /// </summary>
    /// <param name="xmlFile">設定XMLファイル</param>
    private void ReadSettingXml(String xmlFile)
    {
      // This view model is only read further down, when the printable-count setting is missing.
      PrintSettingViewModel printVM = new PrintSettingViewModel(_Model.PrintSettingModel);
      // Walks each Setting element and applies the one named by its name attribute to the form.
      // Settings the file does not mention get fixed defaults after the loop. name, value,
      // constant and persistence are declared once and filled by ref on each GetAttribute call,
      // whose bool result says whether the attribute was found.
      XDocument settingsData = XmlReadWriter.Load(xmlFile);
      String name = null;
      String value = null;
      String constant = null;
      String persistence = null;

      IEnumerable<XElement> enumerable = XmlReadWriter.Read(settingsData, XML_PATH_ELEMENT);
      foreach (XElement e in enumerable)
      {
        XmlReadWriter.GetAttribute(e, "name", ref name);

        // Each case applies the same convention: value sets the control, constant="true" disables
        // it so the user cannot change it, and persistence sets one of the save flags.
        switch (name)
        {
          // ユーザID
          case "userID":
            // A constant user ID is checked only when a value is present, so constant without
            // value has no effect.
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              user_id_textbox.Text = value;

              if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                  && constant == "true")
              {
                user_id_textbox.IsEnabled = false;
              }
            }
            if (XmlReadWriter.GetAttribute(e, "persistence", ref persistence))
            {
              if (persistence == "true")
              {
                saveUserIdFlag = true;
              }
              else
              {
                saveUserIdFlag = false;
              }
            }
            break;
          // パスワード
          case "password":
           if (XmlReadWriter.GetAttribute(e, "persistence", ref persistence))
            {
              if (persistence == "true")
              {
                savePasswordFlag = true;
              }
              else
              {
                savePasswordFlag = false;
              }
            }
            break;
          // 暗証番号
          case "secretNumber":
            if (XmlReadWriter.GetAttribute(e, "persistence", ref persistence))
            {
              if (persistence == "true")
              {
                savePasscordFlag = true;
              }
              else
              {
                savePasscordFlag = false;
              }
            }
            break;
          // 英数字固定
          case "charType":
            // Both items are always added. value "false" selects index 0, and any other value
            // selects index 1.
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              if (value == "false")
              {
                chartype_combobox.Items.Add("英数字固定");
                chartype_combobox.Items.Add("数字のみ固定");
                chartype_combobox.SelectedIndex = 0;
              }
              else
              {
                chartype_combobox.Items.Add("英数字固定");
                chartype_combobox.Items.Add("数字のみ固定");
                chartype_combobox.SelectedIndex = 1;
              }

              if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                  && constant == "true")
              {
                chartype_combobox.IsEnabled = false;
              }
            }
            break;
          // 暗証番号を使用する
          case "secretNumberSetting":
            // With no value, only passcode_true is unchecked and passcode_false is left as it was.
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              if (value == "false")
              {
                passcode_true.IsChecked = false;
                passcode_false.IsChecked = true;
              }
              else
              {
                passcode_false.IsChecked = false;
                passcode_true.IsChecked = true;
              }

              if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                  && constant == "true")
              {
                passcode_false.IsEnabled = false;
                passcode_true.IsEnabled = false;
              }
            }
            else
            {
              passcode_true.IsChecked = false;
            }
            break;
          // 印刷可能枚数の上限
          case "printableCountLimit":
            // The value becomes the upper bound for the input filter and the box starts at "1".
            // When constant is "true", the box instead shows the bound itself and all count
            // controls are disabled.
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              maxRange = value;
              this.printable_count_textbox.Text = "1";
              printablecount_true.IsChecked = Settings.Default.PrintableCountRadio;

              if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                  && constant == "true")
              {
                printablecount_true.IsChecked = true;
                this.printable_count_textbox.Text = maxRange;
                this.printable_count_textbox.IsEnabled = false;
                printablecount_true.IsEnabled = false;
                printablecount_false.IsEnabled = false;
              }
            }
            else
            {
              // No value means a bound of 10000, the same default the loop's fallback uses when
              // the box is still empty.
              maxRange = "10000";
              this.printable_count_textbox.Text = "1";
              printablecount_true.IsChecked = Settings.Default.PrintableCountRadio;
            }

            break;
          // 期限
          case "keepNumberOfDaysLimit":
            DateTime today;
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              // limit is parsed as a double day count. The default selection is today + limit or
              // today + 7, whichever is smaller, so it always stays within the allowed range. With
              // value "3", the date is today + 3 and days from today + 4 onward are blacked out.
              limit = double.Parse(value);
              today = DateTime.Now;
              if (limit < 7)
              {
                datepicker1.SelectedDate = today.AddDays(limit);
              }
              else
              {
                datepicker1.SelectedDate = today.AddDays(7);
              }

              // The selected date is set before the blackout range is added and lies at or before
              // today + limit, so it falls outside the range added next.
              datepicker1.BlackoutDates.AddDatesInPast();
              datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(limit + 1), DateTime.MaxValue));

              datepicker1.DisplayDateEnd = today.AddDays(limit);
            }
            else
            {
              // No value means 1825 days may be chosen, with today + 7 as the default selection.
              limit = 1825;
              today = DateTime.Now;
              datepicker1.SelectedDate = today.AddDays(7);

              datepicker1.BlackoutDates.AddDatesInPast();
              datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(limit + 1), DateTime.MaxValue));

              datepicker1.DisplayDateEnd = today.AddDays(limit);
            }
            break;
          // 印刷面の拡張（原稿綴じしろ）
          case "margin":
            if (XmlReadWriter.GetAttribute(e, "value", ref value))
            {
              if (value == "false")
              {
                margin_true.IsChecked = false;
              }
              else
              {
                margin_true.IsChecked = true;
              }

              if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                  && constant == "true")
              {
                margin_true.IsEnabled = false;
                margin_false.IsEnabled = false;
              }
            }
            else
            {
              margin_true.IsChecked = false;
            }
            break;
          // カラー/白黒
          case "colorMode":
            List<String> colorModeItemsList = new List<string>();
            // Allowed colour modes come from colorModeArray/string entries, read from settingsData
            // with the extended path rather than from the current element. Known codes "later",
            // "color" and "mono" each add their label in file order.
            IEnumerable<XElement> colorModeEnumerable =
                XmlReadWriter.Read(settingsData, XML_PATH_ELEMENT + "/colorModeArray/string");
            if (null != colorModeEnumerable)
            {
              foreach (XElement cme in colorModeEnumerable)
              {
                if (cme.Value == "later")
                {
                  this.color_mode_combobox.Items.Add("プリント時に選択");
                }
                else if (cme.Value == "color")
                {
                  this.color_mode_combobox.Items.Add("カラー");
                }
                else if (cme.Value == "mono")
                {
                  this.color_mode_combobox.Items.Add("白黒");
                }
                // Raw codes are kept in a parallel list so that the configured value, which is a
                // code, can be turned into an index. An absent code gives IndexOf -1, and the box
                // then has no selection.
                colorModeItemsList.Add(cme.Value);
              }

              if (XmlReadWriter.GetAttribute(e, "value", ref value))
              {
                this.color_mode_combobox.SelectedIndex = colorModeItemsList.IndexOf(value);

                if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                    && constant == "true")
                {
                  this.color_mode_combobox.IsEnabled = false;
                }
              }
              else
              {
                // Without a configured value, the saved ColorMode is matched against the displayed
                // labels, not the codes. The first item is used when it does not match.
                if (this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode) >= 0)
                {
                  this.color_mode_combobox.SelectedIndex = this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode);
                }
                else
                {
                  this.color_mode_combobox.SelectedIndex = 0;
                }
              }
            }
            else
            {
              this.color_mode_combobox.Items.Add("プリント時に選択");
              this.color_mode_combobox.Items.Add("カラー");
              this.color_mode_combobox.Items.Add("白黒");
              // When no array was returned, all three labels are offered. The saved ColorMode is
              // selected, or nothing is selected if it is not one of them.
              this.color_mode_combobox.SelectedIndex = this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode);
            }
            break;
          // 両面/片面
          case "bothSides":
            // Same scheme as colorMode, using bothSidesArray codes "later", "none", "lef" and
            // "sef", the saved BothSide label, and index 0 as the fallback.
            List<String> bothSidesItemsList = new List<string>();
            IEnumerable<XElement> bothSidesEnumerable =
                XmlReadWriter.Read(settingsData, XML_PATH_ELEMENT + "/bothSidesArray/string");
            if (null != bothSidesEnumerable)
            {
              foreach (XElement bse in bothSidesEnumerable)
              {
                if (bse.Value == "later")
                {
                  this.bothsides_combobox.Items.Add("プリント時に選択");
                }
                else if (bse.Value == "none")
                {
                  this.bothsides_combobox.Items.Add("しない");
                }
                else if (bse.Value == "lef")
                {
                  this.bothsides_combobox.Items.Add("長辺とじ");
                }
                else if (bse.Value == "sef")
                {
                  this.bothsides_combobox.Items.Add("短辺とじ");
                }
                bothSidesItemsList.Add(bse.Value);
              }

              if (XmlReadWriter.GetAttribute(e, "value", ref value))
              {
                this.bothsides_combobox.SelectedIndex = bothSidesItemsList.IndexOf(value);

                if (XmlReadWriter.GetAttribute(e, "constant", ref constant)
                    && constant == "true")
                {
                  this.bothsides_combobox.IsEnabled = false;
                }
              }
              else
              {
                if (this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide) >= 0)
                {
                  this.bothsides_combobox.SelectedIndex = this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide);
                }
                else
                {
                  this.bothsides_combobox.SelectedIndex = 0;
                }

              }
            }
            else
            {
              this.bothsides_combobox.Items.Add("プリント時に選択");
              this.bothsides_combobox.Items.Add("しない");
              this.bothsides_combobox.Items.Add("長辺とじ");
              this.bothsides_combobox.Items.Add("短辺とじ");

              this.bothsides_combobox.SelectedIndex = this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide);
            }
            break;
          default:
            break;
        }
      }

      // After the loop, each field still empty is filled with the same default its case would have
      // used. This covers settings that are absent from the file.
      if (user_id_textbox.Text == "")
      {
        user_id_textbox.Text = Settings.Default.UserID;
      }
      // An empty count box means no printableCountLimit setting was read. The bound becomes 10000,
      // and the radio follows the view model's printable-count flag.
      if (printable_count_textbox.Text == "")
      {
        maxRange = "10000";
        this.printable_count_textbox.Text = "1";
        printablecount_true.IsChecked = printVM.IsUsePrintableCount;
      }
      // datepicker1.Text is empty only when no SelectedDate was set above, so the 1825-day default
      // applies.
      if (datepicker1.Text == "")
      {
        limit = 1825;
        DateTime today;
        today = DateTime.Now;
        datepicker1.SelectedDate = today.AddDays(7);

        datepicker1.BlackoutDates.AddDatesInPast();
        datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(limit + 1), DateTime.MaxValue));

        datepicker1.DisplayDateEnd = today.AddDays(limit);
      }
      // Each combo box checks Items.Count, since the cases above only add items when their setting
      // exists.
      if (this.chartype_combobox.Items.Count == 0)
      {
        this.chartype_combobox.Items.Add("英数字固定");
        this.chartype_combobox.Items.Add("数字のみ固定");
        this.chartype_combobox.SelectedIndex = 0;
      }
      if (this.color_mode_combobox.Items.Count == 0)
      {
        this.color_mode_combobox.Items.Add("プリント時に選択");
        this.color_mode_combobox.Items.Add("カラー");
        this.color_mode_combobox.Items.Add("白黒");
        this.color_mode_combobox.SelectedIndex = this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode);
      }
      if (this.bothsides_combobox.Items.Count == 0)
      {
        this.bothsides_combobox.Items.Add("プリント時に選択");
        this.bothsides_combobox.Items.Add("しない");
        this.bothsides_combobox.Items.Add("長辺とじ");
        this.bothsides_combobox.Items.Add("短辺とじ");
        this.bothsides_combobox.SelectedIndex = this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide);
      }
    }

    /// <summary>
    /// Fills the form from the view model and defaults without any settings file or policy. The
    /// expiry range is 7 days, with today + 7 selected. The printable count is turned off: an empty
    /// bound, text "-1", and all count controls hidden.
    /// </summary>
    private void NotXmlSetting(PrintSettingViewModel printVM)
    {
      user_id_textbox.Text = printVM.UserID;
      password_textbox.Password = printVM.Password;
      passcode_textbox.Password = printVM.Passcord;
      passcode_true.IsChecked = printVM.IsUsePin;
      margin_true.IsChecked = printVM.Margin;
      this.color_mode_combobox.Items.Add("プリント時に選択");
      this.color_mode_combobox.Items.Add("カラー");
      this.color_mode_combobox.Items.Add("白黒");
      this.color_mode_combobox.SelectedIndex = this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode);

      this.chartype_combobox.Items.Add("英数字固定");
      this.chartype_combobox.Items.Add("数字のみ固定");
      this.chartype_combobox.SelectedIndex = 0;

      this.bothsides_combobox.Items.Add("プリント時に選択");
      this.bothsides_combobox.Items.Add("しない");
      this.bothsides_combobox.Items.Add("長辺とじ");
      this.bothsides_combobox.Items.Add("短辺とじ");

      this.bothsides_combobox.SelectedIndex = this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide);

      limit = 7;
      var today = DateTime.Now;
      datepicker1.SelectedDate = today.AddDays(limit);

      datepicker1.BlackoutDates.AddDatesInPast();
      datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(limit + 1), DateTime.MaxValue));

      datepicker1.DisplayDateEnd = today.AddDays(limit);

      // "-1" is the same value that SetGroupPolicyAndEnableItems writes to the box and the model
      // whenever the printable count is hidden.
      maxRange = "";
      this.printable_count_textbox.Text = "-1";

      // The hidden radio is left checked, so the form still behaves as "use printable count" even
      // though the user cannot see or change it.
      if (printablecount_true.IsChecked == false)
      {
        printablecount_true.IsChecked = true;
      }

      this.printable_count_textbox.IsEnabled = false;
      this.printable_count_textbox.Visibility = Visibility.Hidden;
      this.printablecount_label.Visibility = Visibility.Hidden;
      this.printablecount_true.Visibility = Visibility.Hidden;
      this.printablecount_false.Visibility = Visibility.Hidden;
      this.count_label.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// The mail address box is usable only while the notify option is checked. The passcode radios
    /// below drive the passcode box the same way.
    /// </summary>
    private void Not_notice_radiobutton_Checked(object sender, RoutedEventArgs e)
    {
      mailaddress_textBox.IsEnabled = false;
    }

    private void Notice_radiobutton_Checked(object sender, RoutedEventArgs e)
    {
      mailaddress_textBox.IsEnabled = true;
    }

    private void Passcode_false_Checked(object sender, RoutedEventArgs e)
    {
      passcode_textbox.IsEnabled = false;
    }

    private void Passcode_true_Checked(object sender, RoutedEventArgs e)
    {
      passcode_textbox.IsEnabled = true;
    }

    private void Printablecount_false_Checked(object sender, RoutedEventArgs e)
    {
      // PrintableCountFlag is set to true by SetGroupPolicyAndEnableItems only when the policy
      // lets the user choose. Under a fixed policy, or before any policy, these radios leave the
      // count box as it is.
      if (_Model.PrintSettingModel.PrintableCountFlag)
      {
        this.printable_count_textbox.IsEnabled = false;
        this.printable_count_textbox.IsReadOnly = true;
      }
    }

    private void Printablecount_true_Checked(object sender, RoutedEventArgs e)
    {
      if (_Model.PrintSettingModel.PrintableCountFlag)
      {
        this.printable_count_textbox.IsEnabled = true;
        this.printable_count_textbox.IsReadOnly = false;
      }
    }

    /// <summary>
    /// バージョン情報表示
    /// </summary>
    private void Version_button_Click(object sender, RoutedEventArgs e)
    {
      // Opens the version window with Show, which does not block. Each click creates a new window.
      VersionView versionview = new VersionView();
      versionview.Show();
    }

    /// <summary>
    /// ユーザーIDとパスワードの値が入力されている場合、ログインボタンが活性化する
    /// </summary>
    private void User_id_textbox_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Runs on every user ID change and mirrors the password handler below. Both must apply the
      // same rule, because either field can be the last one filled.
      if (0 != user_id_textbox.Text.Length && 0 != password_textbox.Password.Length)
      {
        login.IsEnabled = true;
      }
      else
      {
        login.IsEnabled = false;
      }
    }

    /// <summary>
    /// ユーザーIDとパスワードの値が入力されている場合、ログインボタンが活性化する
    /// </summary>
    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
      if (0 != user_id_textbox.Text.Length && 0 != password_textbox.Password.Length)
      {
        login.IsEnabled = true;
      }
      else
      {
        login.IsEnabled = false;
      }
    }

    /// <summary>
    /// 印刷条件画面を初期化して印刷条件の入力項目を押せないようにします
    /// </summary>
    public void DisableItemsWhenNotLogin() {
      // 印刷ボタンは非活性化
      upload.IsEnabled = false;

      // 用紙
      papersize_combobox.IsEditable = false;
      // Combo boxes are locked with IsReadOnly, IsTabStop and IsHitTestVisible instead of
      // IsEnabled. SetGroupPolicyAndEnableItems and EnableItemsOtherThanGroupPolicy unlock them by
      // restoring IsTabStop and IsHitTestVisible.
      papersize_combobox.IsReadOnly = true;
      papersize_combobox.IsTabStop = false;
      papersize_combobox.IsHitTestVisible = false;

      // カラー/白黒
      color_mode_combobox.IsEditable = false;
      color_mode_combobox.IsReadOnly = true;
      color_mode_combobox.IsTabStop = false;
      color_mode_combobox.IsHitTestVisible = false;

      // 英数字固定/数字のみ固定
      chartype_combobox.IsEditable = false;
      chartype_combobox.IsReadOnly = true;
      chartype_combobox.IsTabStop = false;
      chartype_combobox.IsHitTestVisible = false;

      // 暗証番号を使用する
      passcode_false.IsEnabled = false;
      passcode_true.IsEnabled = false;

      // 有効期限：デフォルトで7日を入れる
      // 日付のみ選択出来るようにする
      this.datepicker1.IsEnabled = false;
      // This local limit hides the field of the same name, so the 1825-day range set here does not
      // change the field.
      double limit = 1825;
      DateTime today;
      today = DateTime.Now;
      this.datepicker1.SelectedDate = today.AddDays(7);

      // Blackout ranges accumulate in the collection, so the ranges added here stay in place when
      // the policy later adds a narrower one. Dates are then blocked by the union of both.
      this.datepicker1.BlackoutDates.AddDatesInPast();
      this.datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(limit + 1), DateTime.MaxValue));

      this.datepicker1.DisplayDateEnd = today.AddDays(limit);

      // 両面/片面
      bothsides_combobox.IsEditable = false;
      bothsides_combobox.IsReadOnly = true;
      bothsides_combobox.IsTabStop = false;
      bothsides_combobox.IsHitTestVisible = false;

      // 印刷面の拡張（原稿綴じしろ）
      margin_false.IsEnabled = false;
      margin_true.IsEnabled = false;

      // お知らせ後の処理
      // メールで通知しない
      not_notice_radiobutton.IsEnabled = false;

      // メールで通知する
      notice_radiobutton.IsEnabled = false;

      // 印刷可能回数
      printablecount_false.IsEnabled = false;
      printablecount_true.IsEnabled = false;

      // テキスト入力
      printable_count_textbox.IsEnabled = false;
    }

    /// <summary>
    /// ログインボタンを非活性化します
    /// </summary>
    public void DisableItemsWhenLogin() {
      // ログインボタンは非活性化
      login.IsEnabled = false;
   
      // ユーザーID
      user_id_textbox.IsEnabled = false;

      // パスワード
      password_textbox.IsEnabled = false;
    }

    /// <summary>
    /// グループポリシー設定をして、非活性化していた入力項目を活性化します。
    /// </summary>
    public void SetGroupPolicyAndEnableItems(GroupPolicyModel groupPolicy)
    {
      // 英数字固定
      long charType = StringToLong(groupPolicy.AllowedCharTypeSetting);
      // StringToLong gives -1 for empty or unparseable text, so a negative value means no policy.
      // Value 1 fixes index 0 and value 2 fixes index 1; in both cases the box stays as locked as
      // it was. Any other value, or no policy, selects index 0 and lets the user choose.
      if (0 <= charType)
      {
        if (1 == charType)
        {
          this.chartype_combobox.Items.Add("英数字固定");
          this.chartype_combobox.Items.Add("数字のみ固定");
          this.chartype_combobox.SelectedIndex = 0;
        }
        else if (2 == charType)
        {
          this.chartype_combobox.Items.Add("英数字固定");
          this.chartype_combobox.Items.Add("数字のみ固定");
          this.chartype_combobox.SelectedIndex = 1;
        }
        else
        {
          this.chartype_combobox.Items.Add("英数字固定");
          this.chartype_combobox.Items.Add("数字のみ固定");
          this.chartype_combobox.SelectedIndex = 0;

          this.chartype_combobox.IsEnabled = true;
          this.chartype_combobox.IsTabStop = true;
          this.chartype_combobox.IsHitTestVisible = true;
        }
      }
      // テキスト解析できない時はグループポリシー処理無し
      else
      {
        this.chartype_combobox.Items.Add("英数字固定");
        this.chartype_combobox.Items.Add("数字のみ固定");
        this.chartype_combobox.SelectedIndex = 0;

        this.chartype_combobox.IsEnabled = true;
        this.chartype_combobox.IsTabStop = true;
        this.chartype_combobox.IsHitTestVisible = true;
      }

      // 暗証番号を使用する
      long secretNumberSetting = StringToLong(groupPolicy.AllowedSecretNumberSetting);
      if (0 <= secretNumberSetting)
      {
        // 固定値
        if (1 == secretNumberSetting)
        {
          // Value 1 fixes the passcode as on and leaves the radios locked. Any other non-negative
          // value defaults to off and unlocks both radios. A negative value leaves them untouched.
          this.passcode_true.IsChecked = true;
          this.passcode_false.IsChecked = false;
        }
        else
        {
          this.passcode_true.IsChecked = false;
          this.passcode_false.IsChecked = true;

          this.passcode_false.IsEnabled = true;
          this.passcode_false.IsTabStop = true;
          this.passcode_false.IsHitTestVisible = true;
          this.passcode_true.IsEnabled = true;
          this.passcode_true.IsTabStop = true;
          this.passcode_true.IsHitTestVisible = true;
        }
      }

      // 印刷可能回数： 印刷可能回数 固定値.
      long printableCountSetting = StringToLong(groupPolicy.PrintableCountSetting);
      // Value 1 fixes the count as on, and PrintableCountFlag false keeps the radio handlers from
      // reopening the box. Any other non-negative value unlocks the radios and sets the flag.
      // Without a policy value, the label and radios are hidden and "on" is forced.
      if (0 <= printableCountSetting)
      {
        // 固定値
        if (1 == printableCountSetting)
        {
          this.printablecount_true.IsChecked = true;
          this.printablecount_false.IsChecked = false;
          _Model.PrintSettingModel.PrintableCountFlag = false;
        }
        else
        {
          this.printablecount_true.IsChecked = true;
          this.printablecount_false.IsChecked = false;

          this.printablecount_false.IsEnabled = true;
          this.printablecount_false.IsTabStop = true;
          this.printablecount_false.IsHitTestVisible = true;

          this.printablecount_true.IsEnabled = true;
          this.printablecount_true.IsTabStop = true;
          this.printablecount_true.IsHitTestVisible = true;
          _Model.PrintSettingModel.PrintableCountFlag = true;
        }
      }
      else
      {
        this.printablecount_label.Visibility = Visibility.Hidden;
        if (this.printablecount_true.IsChecked == false)
        {
          this.printablecount_true.IsChecked = true;
        }

        this.printablecount_true.Visibility = Visibility.Hidden;
        this.printablecount_false.Visibility = Visibility.Hidden;
      }

      // 印刷可能回数の上限： 印刷可能回数
      long printableCount = StringToLong(groupPolicy.PrintableCount);
      // The count limit is applied only when it is positive. Combined with setting 0 the box is
      // editable up to the limit; with setting 1 it is fixed at the limit. For example,
      // PrintableCount "20" and setting "0" gives maxRange "20", box text "20", and values 1 to 20
      // may be typed.
      if (0 < printableCount)
      {
        // 上限値
        if (0 == printableCountSetting)
        {
          // The limit text goes to the box, to maxRange for the input filter, and to the model's
          // PrintableCount.
          this.maxRange = printableCount.ToString();
          String value = this.maxRange;
          printable_count_textbox.Text = value;
          _Model.PrintSettingModel.PrintableCount = value;
          this.printable_count_textbox.IsEnabled = true;
          this.printable_count_textbox.IsReadOnly = false;
        }
        // 固定値
        else if (1 == printableCountSetting)
        {
          this.maxRange = printableCount.ToString();
          String value = this.maxRange;
          printable_count_textbox.Text = value;
          _Model.PrintSettingModel.PrintableCount = value;
          this.printable_count_textbox.IsEnabled = false;
          this.printable_count_textbox.IsReadOnly = true;
        }
        // 印刷可能回数の上限（ガイドライン対応）B1 パターン002 
        // 印刷可能回数 上限値、固定値以外なら印刷可能回数を非表示にする。
        else
        {
          // Settings other than 0 or 1, including a missing one (-1), hide the count. The box and
          // model receive "-1", and the empty maxRange turns the bound check off.
          this.printable_count_textbox.IsEnabled = false;
          this.printable_count_textbox.Visibility = Visibility.Hidden;
          this.maxRange = "";
          String value = "-1";
          this.printable_count_textbox.Text = value;
          _Model.PrintSettingModel.PrintableCount = value;
          this.count_label.Visibility = Visibility.Hidden;
        }
      }
      else
      {
        // 印刷可能回数の上限（ガイドライン対応）B1 パターン003 
        // 印刷可能回数 上限値の初期値を-1に設定します。
        printable_count_textbox.IsEnabled = false;
        // A limit of zero, a negative limit or an unreadable limit also hides the count with "-1",
        // whatever the count setting is.
        printable_count_textbox.Visibility = Visibility.Hidden;
        this.maxRange = "";
        String value = "-1";
        printable_count_textbox.Text = value;
        _Model.PrintSettingModel.PrintableCount = value;
        this.count_label.Visibility = Visibility.Hidden;
      }

      // 有効期限： 有効期限の上限
      long keepNumberOfDaysSetting = StringToLong(groupPolicy.KeepNumberOfDaysSetting);
      // Here the setting value itself is the number of allowed days. The default selection is the
      // smaller of that number and 7. With "30", today + 7 is selected and days from today + 31
      // onward are blacked out.
      if (0 <= keepNumberOfDaysSetting)
      {
        //登録のみ、固定値
        var today = DateTime.Now;
        if (keepNumberOfDaysSetting < 7)
        {
          this.datepicker1.SelectedDate = today.AddDays(keepNumberOfDaysSetting);
        }
        else
        {
          this.datepicker1.SelectedDate = today.AddDays(7);
        }

        this.datepicker1.BlackoutDates.AddDatesInPast();
        this.datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(keepNumberOfDaysSetting + 1), DateTime.MaxValue));

        this.datepicker1.DisplayDateEnd = today.AddDays(keepNumberOfDaysSetting);
      }
      else
      {
        // No day policy means the same 1825-day range used before login.
        keepNumberOfDaysSetting = 1825;
        var today = DateTime.Now;
        this.datepicker1.SelectedDate = today.AddDays(7);

        this.datepicker1.BlackoutDates.AddDatesInPast();
        this.datepicker1.BlackoutDates.Add(new CalendarDateRange(today.AddDays(keepNumberOfDaysSetting + 1), DateTime.MaxValue));

        this.datepicker1.DisplayDateEnd = today.AddDays(keepNumberOfDaysSetting);
      }

      // 有効期限
      this.datepicker1.IsEnabled = true;
      this.datepicker1.IsTabStop = true;
      this.datepicker1.IsHitTestVisible = true;

      // カラー/白黒： カラー/白黒モードの選択（登録は全項目、上限は指定項目活性）
      List<String> colorModeSettingList = groupPolicy.AllowedColorModeSettingList;
      // Policy codes "0", "1" and "2" add their colour labels in list order, and other codes are
      // skipped. When no code matched, the full default list is used instead. A null or empty list
      // leaves the box untouched, including its locked state.
      if (null != colorModeSettingList && 0 < colorModeSettingList.Count)
      {
        foreach (String colorModeSetting in colorModeSettingList)
        {
          if (null != colorModeSetting && colorModeSetting.Equals("0"))
          {
            this.color_mode_combobox.Items.Add("プリント時に選択");
          }
          else if (null != colorModeSetting && colorModeSetting.Equals("1"))
          {
            this.color_mode_combobox.Items.Add("カラー");
          }
          else if (null != colorModeSetting && colorModeSetting.Equals("2"))
          {
            this.color_mode_combobox.Items.Add("白黒");
          }
        }

        // With at least one policy item, the first is selected and the saved ColorMode is not
        // consulted.
        if (0 < this.color_mode_combobox.Items.Count)
        {
          this.color_mode_combobox.SelectedIndex = 0;
        }
        else
        {
          this.color_mode_combobox.Items.Add("プリント時に選択");
          this.color_mode_combobox.Items.Add("カラー");
          this.color_mode_combobox.Items.Add("白黒");
          this.color_mode_combobox.SelectedIndex = this.color_mode_combobox.Items.IndexOf(Settings.Default.ColorMode);
        }

        this.color_mode_combobox.IsTabStop = true;
        this.color_mode_combobox.IsHitTestVisible = true;
      }

      // 両面/片面： 両面/片面の選択（登録は全項目、上限は指定項目活性）
      List<String> bothSidesSettingList = groupPolicy.AllowedBothSidesSettingList;
      // Same scheme for both-sides, using codes "0" to "3". A null or empty list leaves the box
      // untouched.
      if (null != bothSidesSettingList && 0 < bothSidesSettingList.Count)
      {
        foreach (String bothSidesSetting in bothSidesSettingList)
        {
          if (null != bothSidesSetting && bothSidesSetting.Equals("0"))
          {
            this.bothsides_combobox.Items.Add("プリント時に選択");
          }
          else if (null != bothSidesSetting && bothSidesSetting.Equals("1"))
          {
            this.bothsides_combobox.Items.Add("しない");
          }
          else if (null != bothSidesSetting && bothSidesSetting.Equals("2"))
          {
            this.bothsides_combobox.Items.Add("長辺とじ");
          }
          else if (null != bothSidesSetting && bothSidesSetting.Equals("3"))
          {
            this.bothsides_combobox.Items.Add("短辺とじ");
          }
        }

        if (0 < this.bothsides_combobox.Items.Count)
        {
          this.bothsides_combobox.SelectedIndex = 0;
        }
        else
        {
          this.bothsides_combobox.Items.Add("プリント時に選択");
          this.bothsides_combobox.Items.Add("しない");
          this.bothsides_combobox.Items.Add("長辺とじ");
          this.bothsides_combobox.Items.Add("短辺とじ");

          this.bothsides_combobox.SelectedIndex = this.bothsides_combobox.Items.IndexOf(Settings.Default.BothSide);
        }

        this.bothsides_combobox.IsTabStop = true;
        this.bothsides_combobox.IsHitTestVisible = true;
      }
      // 印刷面の拡張（原稿とじしろ確保のための余白調整）
      long marginSetting = StringToLong(groupPolicy.AllowedMarginSetting);
      // Value 1 fixes the margin as on and value 2 fixes it as off, both leaving the radios
      // locked. Any other non-negative value defaults to off and unlocks them. A negative value
      // leaves them as they were.
      if (0 <= marginSetting)
      {
        // 固定値
        if (1 == marginSetting)
        {
          this.margin_true.IsChecked = true;
          this.margin_false.IsChecked = false;
        }
        else if (2 == marginSetting)
        {
          this.margin_true.IsChecked = false;
          this.margin_false.IsChecked = true;
        }
        // 登録値
        else
        {
          this.margin_true.IsChecked = false;
          this.margin_false.IsChecked = true;

          this.margin_false.IsEnabled = true;
          this.margin_false.IsTabStop = true;
          this.margin_false.IsHitTestVisible = true;
          this.margin_true.IsEnabled = true;
          this.margin_true.IsTabStop = true;
          this.margin_true.IsHitTestVisible = true;
        }
      }
      // 両面印刷時の綴じしろ調整（拡張法・縮小法）はグループポリシー化対応しません。

      // メール通知（申請者）はグループポリシー化対応しません。
    }

    /// <summary>
    /// 施設ポリシーの対象外の入力項目を設定して押下できるようにします
    /// </summary>
    public void EnableItemsOtherThanGroupPolicy() {
      // 印刷ボタン活性
      upload.IsEnabled = true;

      // 用紙： 印刷可能用紙サイズ A4/A3/B5/B4/はがき
      // 施設ポリシーはありません
      // 用紙をコンボボックスに追加して１つ目を選択しておく
      this.papersize_combobox.Items.Add("A4");
      // Paper sizes have no policy: all five are added and the first one is selected.
      this.papersize_combobox.Items.Add("A3");
      this.papersize_combobox.Items.Add("B5");
      this.papersize_combobox.Items.Add("B4");
      this.papersize_combobox.Items.Add("はがき");
      this.papersize_combobox.SelectedIndex = 0;
      this.papersize_combobox.IsTabStop = true;
      this.papersize_combobox.IsHitTestVisible = true;

      // メールで通知しない
      // 施設ポリシーはありません
      this.not_notice_radiobutton.IsEnabled = true;
      // The two mail radios are unlocked with no policy check. Which one is checked decides
      // whether the address box is usable, through the Checked handlers.
      this.not_notice_radiobutton.IsTabStop = true;
      this.not_notice_radiobutton.IsHitTestVisible = true;

      // メールで通知する
      // 施設ポリシーはありません
      this.notice_radiobutton.IsEnabled = true;
      this.notice_radiobutton.IsTabStop = true;
      this.notice_radiobutton.IsHitTestVisible = true;
    }

    /// <summary>
    /// 文字列をLong型に変換します。
    /// </summary>
    /// <param name="src">変換したい文字列</param>
    /// <returns>Long型</returns>
    private long StringToLong(String src) {
      // Any negative result stands for "no value": null, empty and unparseable text all return -1.
      // Callers test with 0 <= or 0 <, so negative numbers that do parse, such as "-5", count as
      // absent too.
      int RESUTL_PARSE_ERROR = -1;
      try
      {
        if (string.IsNullOrEmpty(src))
        {
          return RESUTL_PARSE_ERROR;
        }
        else
        {
          // long.Parse throws on text that is not a number and on values outside the long range.
          // The catch below turns both into -1, so "abc" and "99999999999999999999" each give -1.
          return long.Parse(src);
        }
      }
      catch
      {
        return RESUTL_PARSE_ERROR;
      }
    }
  }
}
