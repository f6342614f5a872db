/*
 * Holds the InitializeSettingModel given at construction and exposes it to the view; it cannot be
 * replaced from outside.
 */
using PrintTool.Framework;
using PrintTool.Models;

namespace PrintTool.ViewModels
{
    /// <summary>
    /// 初期設定のViewModel
    /// </summary>
    public class InitializeSettingViewModel : ViewModelBase
    {
        public InitializeSettingViewModel(InitializeSettingModel model)
        {
            Model = model;
        }

        public InitializeSettingModel Model { get; private set; }
    }
}
