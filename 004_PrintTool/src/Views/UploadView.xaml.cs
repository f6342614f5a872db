/*
 * Shows upload progress for an UploadViewModel in a dialog owned by the active window, and refuses
 * to close until IsCompleted is true.
 */
using PrintTool.ViewModels;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace PrintTool.Views
{
    /// <summary>
    /// UploadView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UploadView : Window
    {
        bool _IsCompleted = false;
        /// <summary>
        /// Must be set to true before Close is called, or the Closing handler cancels the close.
        /// </summary>
        public bool IsCompleted { get => _IsCompleted; set => _IsCompleted = value; }

        public UploadView(UploadViewModel vm)
        {
            this.DataContext = vm;
            this.InitializeComponent();
            this.Closing += UploadView_Closing;

            if (Application.Current != null)
                this.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);

            // Dispatcher.Invoke moves the progress update onto the UI thread and blocks the
            // raising thread until it runs.
            vm.Model.ProgressChanged += (s, e) => { this.Dispatcher.Invoke(() => this.progressBar.Value = vm.Progress); };
        }

        private void UploadView_Closing(object sender, CancelEventArgs e)
        {
            // Before completion every close is cancelled, and the cancel command is also run when
            // it can execute.
            if (this.DataContext is UploadViewModel vm && IsCompleted == false)
            {
                if (vm.CancelCommand.CanExecute(null))
                { vm.CancelCommand.Execute(null); e.Cancel = true; }
                else
                    e.Cancel = true;
            }
        }
    }
}
