/*
 * Implements INotifyPropertyChanged: RaisedPropertyChanged fires PropertyChanged with the given
 * name, or the calling member's name when omitted, and does nothing without subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SollaDex.Model.Mvvm
{
    public class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisedPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
