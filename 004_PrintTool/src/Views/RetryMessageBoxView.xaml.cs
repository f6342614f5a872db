/*
 * Shows a modal error dialog with a message and the system error icon, and reports whether the
 * user chose retry or cancel. The constructor draws the icon through GDI+ into a bitmap, converts
 * it to a WPF image source and then frees the GDI resources. Show blocks in ShowDialog and returns
 * Result, which only the two button handlers set. Closing the window any other way leaves Result
 * at MessageBoxResult.None.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Interop;

namespace PrintTool.Views
{
    public partial class RetryMessageBoxView : Window
    {
        public MessageBoxResult Result { get; set; }

        public RetryMessageBoxView(string msg)
        {
            InitializeComponent();

            this.errMsg.Text = msg;

            //icon error
            var iconSource = SystemIcons.Error;
            Bitmap bitmap = new Bitmap(iconSource.Width, iconSource.Height);
            Graphics g = Graphics.FromImage(bitmap);
            //背景は透過なので描かれない

            //アイコンを描く
            g.DrawIcon(iconSource, 0, 0);
            g.Dispose();

            // Converts the GDI bitmap to a WPF image, which keeps its own copy, so the handle from
            // GetHbitmap and the bitmap are released at once.
            IntPtr hBitmap = bitmap.GetHbitmap();
            // The source rectangle and size options both use the icon's full dimensions, so the
            // image is neither cropped nor scaled.
            this.errIcon.Source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect(0, 0, iconSource.Width, iconSource.Height), BitmapSizeOptions.FromWidthAndHeight(iconSource.Width, iconSource.Height));
            // GetHbitmap creates a new GDI object each call, and the garbage collector does not
            // release it, so it must be deleted here.
            DeleteObject(hBitmap);
            bitmap.Dispose();

            if (System.Windows.Application.Current != null)
            {
                this.Owner = System.Windows.Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            }
        }

        /// <summary>
        /// Native GDI call used only to free the handle from GetHbitmap.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static MessageBoxResult Show(string msg)
        {
            var window = new RetryMessageBoxView(msg);

            window.ShowDialog();

            return window.Result;
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Retry is reported as OK, so callers test for OK to try again.
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }
    }
}
