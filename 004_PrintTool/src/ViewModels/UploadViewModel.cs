/*
 * Exposes the progress of a file upload to a WPF dialog by combining the UploadModel's transferred
 * byte count with the transfer size and cancel flag held on the shared RestAPINPS instance. Each
 * ProgressChanged event from the model re-notifies the size text, the percentage and the cancel
 * command. The percentage scale keeps its last tenth for the polling step that follows the
 * transfer.
 */
using PrintTool.Framework;
using PrintTool.Models;
using PrintTool.Utilities;
using System.Windows.Input;

namespace PrintTool.ViewModels
{
    public class UploadViewModel : ViewModelBase
    {
        /// <summary>
        /// Percentage shown once all bytes are sent; the remaining 10 points are reached only when
        /// the model reports polling completed.
        /// </summary>
        private const int TRANS_COMPLETE_PROGRESS = 90;
        private UploadModel _Model;
        private DelegateCommand _CancelCommand;

        public UploadViewModel(UploadModel model)
        {
            Model = model;
            // Clears any cancel flag left on the shared instance by an earlier upload, so the
            // Cancel button starts enabled.
            RestAPINPS.Instance.IsCanceled = false;
        }

        public UploadModel Model
        {
            set {
                _Model = value;
                if (value != null)
                {
                    _Model.ProgressChanged += (s, a) =>
                    {
                        OnPropertyChanged("TransferedSize");
                        OnPropertyChanged("Progress");
                        OnPropertyChanged("CancelCommand");
                    };
                }
            }
            get { return _Model; }
        }

        public string FileName
        {
            get { return RestAPI.Instance.PrintTitle; }
        }

        public int Progress
        {
            get {
                // A zero file size returns 0 and so avoids dividing by zero.
                if (_Model == null || RestAPINPS.Instance.TransferFileSize == 0)
                {
                    return 0;
                }
                if (_Model.PollingCompleted)
                {
                    return 100;
                }
                // Scales bytes sent onto 0–90, with the multiplication done in long arithmetic.
                // Example: 50 MB sent of a 100 MB file gives 50*90/100 = 45.
                var Progress = (int)(_Model.TransferedSize * (long)TRANS_COMPLETE_PROGRESS / RestAPINPS.Instance.TransferFileSize);
                if (Progress >= TRANS_COMPLETE_PROGRESS)
                {
                    // Asks WPF to re-run CanExecute, so Cancel greys out once the transfer part is
                    // done.
                    CommandManager.InvalidateRequerySuggested();
                }
                return Progress;
            }
        }

        public string TransferedSize
        {
            get {
                if (_Model == null)
                {
                    return "";
                }
                // Bytes are divided by 1048576 and shown with one decimal; for example, 5242880
                // gives "5.0 MB".
                return (_Model.TransferedSize / (1048576.0f)).ToString("F1") + " MB";
            }
        }

        public DelegateCommand CancelCommand
        {
            get
            {
                // Built once and then reused; it is enabled only while no cancel has been
                // requested and progress is below 90.
                if (_CancelCommand == null)
                {
                    _CancelCommand = new DelegateCommand(
                        () =>
                        {
                            RestAPINPS.Instance.Cancel();
                        },
                        () =>
                        {
                            if (RestAPINPS.Instance.IsCanceled ||
                                Progress >= TRANS_COMPLETE_PROGRESS)
                            {
                                return false;
                            }
                            return true;
                        }
                    );
                }
                return _CancelCommand;
            }
        }
    }
}
