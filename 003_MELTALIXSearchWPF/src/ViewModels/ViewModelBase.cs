/*
 * Base class for the view models. OnPropertyChanged raises PropertyChanged with this object as the
 * sender and does nothing when no one listens, and Dispose is empty unless overridden.
 */
using System;
using System.ComponentModel;

namespace MELTALIX.Search.WPF.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
        }
    }
}
