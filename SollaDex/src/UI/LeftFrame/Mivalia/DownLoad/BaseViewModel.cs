/*
 * Base for view models that raise WPF change notifications by property name and offer an empty,
 * overridable Dispose for subclasses to release resources.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows;

namespace SollaDex.UI.LeftFrame.Mivalia.DownLoad
{
    /// <summary>
    /// 基础ViewModel类
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 属性改变
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 引发属性改变
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is read once and skipped when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
