using System.Runtime.Remoting;
using System.Runtime.Remoting.Contexts;
using System.Windows;

namespace PrintTool.Framework
{
    /// <summary>
    /// ViewModelの自動プロパティ通知の基礎を提供
    /// </summary>
    public class ViewModelBase : NotifyPropertyChanged
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ViewModelBase() { }
    }
}
