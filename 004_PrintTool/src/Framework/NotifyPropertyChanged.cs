/*
 * Base for bindable classes: derived setters pass the property name to OnPropertyChanged, which
 * raises PropertyChanged.
 */
using System.ComponentModel;

namespace PrintTool.Framework
{
    /// <summary>
    /// INotifyPropertyChangedの実装を提供
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更を通知
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
