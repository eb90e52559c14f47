/*
 * A base for view models whose SetProperty assigns a backing field and sends a notification only
 * when the value really changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel;
using AppHostServices = Boardmaker.AppHostServices;

namespace Boardmaker.AppHostServices.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses object.Equals, so value types are boxed and null-to-null counts as unchanged. It
        /// returns whether a change was made.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (!Equals(field, newValue))
            {
                field = newValue;
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // Handlers run on the main thread, possibly after this method has returned.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            });
        }
    }
}
