/*
 * Shows a modal completion dialog with a print ID, the date until which the job is kept and an
 * icon, owned by whichever window is active. Show builds the window and blocks in ShowDialog until
 * it closes, and it returns OK however the window was closed. The preview button opens a URL built
 * from RestAPI's preview base, the user ID from RestAPINPS and the access key given to the
 * constructor.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Windows.Interop;
using System.Web;

using System.Diagnostics;
using PrintTool.Utilities;

namespace PrintTool.Views
{
    public partial class CompleteMessageBoxView : Window
    {
        string accessKey = "";

        public CompleteMessageBoxView(MessageBoxManager.MessageBoxType type,string msg, string access)
        {
            InitializeComponent();

            accessKey = access;

            this.print_id_textbox.Text = msg;

            DateTime now = DateTime.Now;
            // Int32.Parse throws if KeepNumOfDays is not an integer. For example, "7" shows the
            // date one week from today.
            now = now.AddDays(System.Int32.Parse(RestAPINPS.Instance.KeepNumOfDays));
            // Long date and weekday name follow the current culture.
            this.keepdays_label.Content = now.ToLongDateString() + "、" + now.ToString("dddd");

            if (type == MessageBoxManager.MessageBoxType.Infomation)
                this.LoadIcon(SystemIcons.Information);
            else
                this.LoadIcon(SystemIcons.Error);

            if (System.Windows.Application.Current != null)
            {
                // SingleOrDefault gives null when no window is active, leaving the dialog unowned,
                // and throws if more than one window is active.
                this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            }            
        }

        public static MessageBoxResult Show(MessageBoxManager.MessageBoxType type, string msg, string access)
        {
            var window = new CompleteMessageBoxView(type,msg,access);

            window.ShowDialog();
            // Returns OK whether the user clicked OK or closed the window.
            return MessageBoxResult.OK;
        }

        void LoadIcon(Icon iconSource)
        {
            Bitmap bitmap = new Bitmap(iconSource.Width, iconSource.Height);
            Graphics g = Graphics.FromImage(bitmap);

            //背景は透過なので描かれない

            //アイコンを描く
            g.DrawIcon(iconSource, 0, 0);
            g.Dispose();
            bitmap.Dispose();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the concatenated URL to the shell, which opens it with the
            // default handler.
            Process.Start(RestAPI.Instance.Preview + "u=" + RestAPINPS.Instance.UserID + "&k=" + accessKey);
        }
    }
}
