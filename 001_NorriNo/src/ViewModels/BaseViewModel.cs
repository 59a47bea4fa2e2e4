/*
 * Root of the view models. SetProperty stores a value and raises PropertyChanged only when the
 * value differs under Object.Equals, with the property name filled in by CallerMemberName. SetBusy
 * and ClearBusy form a simple guard: SetBusy returns false while the flag is already set, so a
 * second action can back out until ClearBusy runs. ShowMessage awaits an alert and then calls an
 * optional callback.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorriNo.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool busy = false;

        protected bool SetBusy()
        {
            if (busy)
            {
                return false;
            }
            busy = true;
            return true;
        }

        protected void ClearBusy()
        {
            busy = false;
        }

        /// <summary>
        /// Returns true only when the stored value changed and the event was raised.
        /// </summary>
        protected bool SetProperty<T>(
            ref T storage,
            T value,
            [CallerMemberName] string propertyName = null)
        {
            if (Object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected async Task ShowMessage(
            Page page,
            string title,
            string message,
            string buttonText,
            Action afterHideCallback)
        {
            await page.DisplayAlert(title, message, buttonText);
            afterHideCallback?.Invoke();
        }
    }
}
