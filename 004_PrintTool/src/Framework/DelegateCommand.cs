using System;
using System.Windows.Input;

namespace PrintTool.Framework
{
    /// <summary>
    /// ICommandインターフェースの実装クラス
    /// </summary>
    /// <remarks>
    /// 本コマンドを利用したButtonクリック時には、登録されたイベントが
    /// 発火されますが、BackgroundWokerなどの非同期呼出しをUSERコントロール
    /// 内で実装すると、例外を発生しますので、非同期で利用する場合は
    /// ViewModel内でDelegateCommandを新規インスタンス生成し、利用する。
    /// </remarks>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// 実行デリゲート
        /// </summary>
        private Action execute;

        /// <summary>
        /// 実行可能か判定デリゲート
        /// </summary>
        private Func<bool> canExecute;

        /// <summary>
        /// 実行可能状態か判定します
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored, and canExecute is called without a null check, so the
            // constructor must be given a non-null delegate.
            return this.canExecute();
        }

        /// <summary>
        /// 実行可能が状態変わるとき発火
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // WPF raises RequerySuggested on input and focus changes, so a state change made only
            // in code shows after CommandManager.InvalidateRequerySuggested.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// 指定の処理を実行
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter)
        {
            // The command parameter is ignored here too.
            this.execute();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

    }
}
