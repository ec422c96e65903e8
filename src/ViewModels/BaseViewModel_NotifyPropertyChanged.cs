/*
 * Supplies a reusable INotifyPropertyChanged base for view models. Derived classes write values
 * through SetProperty, which compares them with the type's default equality comparer, stores only
 * real changes, runs the optional callback and then raises PropertyChanged with the calling
 * property's name.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zalraria.ViewModels
{
    // Base implementation: https://docs.microsoft.com/en-us/xamarin/xamarin-forms/data-binding/mvvm#the-view-model
    // INotifyPropertyChanged implementation: https://docs.microsoft.com/en-us/xamarin/xamarin-forms/data-binding/basebindable#propertychanged-event
    public class BaseViewModel_NotifyPropertyChanged : INotifyPropertyChanged
    {
        public BaseViewModel_NotifyPropertyChanged()
        {
        }

        /// <summary>
        /// Returns true only when the value differed and was stored. The callback runs before
        /// listeners are notified.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the delegate to a local keeps a handler that another thread removes after
            // the null check from causing a null invocation.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
