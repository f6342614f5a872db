using PrintTool.Framework;
using PrintTool.Models;

namespace PrintTool.ViewModels
{
    /// <summary>
    /// メイン画面のViewModel
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private readonly MainModel _Model;
        private DelegateCommand _PrintCommand;

        public MainViewModel(MainModel model)
        {
            _Model = model;
        }

        /// <summary>
        /// 印刷(アップロード)コマンド
        /// </summary>
        public DelegateCommand PrintCommand
        {
            get
            {
                if (_PrintCommand == null)
                {
                    _PrintCommand = new DelegateCommand(Print, () => !IsShutdownNow);
                }
                return _PrintCommand;
            }
        }

        /// <summary>
        /// 印刷が完了し、確認なしで終了する
        /// </summary>
        public bool IsShutdownNow { get; private set; }

        private void Print()
        {
        }
    }
}
