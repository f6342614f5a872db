/*
 * Shows the version window, owned by the active application window; one button opens the home page
 * built from the protocol and host on RestAPINPS, and the other closes the window.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using PrintTool.Utilities;
using System;

namespace PrintTool.Views
{
    public partial class VersionView : Window
    {
        public VersionView()
        {
            InitializeComponent();

            if (Application.Current != null)
            {
                this.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            }
        }

        private void HomePageButton_Click(Object sender, EventArgs e)
        {
            // Joins the protocol and host with "://" and hands the result to the default handler.
            Process.Start(RestAPINPS.Instance.Protocols + "://" + RestAPINPS.Instance.HomePage);
        }

        private void CancelButton_Click(Object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
