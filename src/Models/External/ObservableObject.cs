/*
 * Provides a change-notifying base class and two keyed collections for grouped lists. Subclass
 * properties route writes through SetProperty, which compares, optionally validates, stores, runs
 * a callback and only then raises PropertyChanged, so listeners see the stored value. Each
 * grouping class extends the MVVM Helpers range collection, keeps keys fixed at construction and
 * loads its items in one AddRange call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MvvmHelpers;

namespace Zalraria.Models.External
{
    // A base class for objects which we want to be observable.
	public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true only when the value was stored. For example, SetProperty(ref _count, 5)
        /// with _count already 5 returns false and raises nothing. CallerMemberName fills
        /// propertyName with the calling property's name.
        /// </summary>
        protected virtual bool SetProperty<T>(
			ref T backingStore,
			T value,
			[CallerMemberName] string propertyName = "",
			Action onChanged = null,
			Func<T, T, bool> validateValue = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            // The validator gets the old and the new value. Returning false rejects the write and
            // leaves the backing field unchanged.
            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;

            onChanged?.Invoke();

			OnPropertyChanged(propertyName);

            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }

    // An MVVM Helpers ObservableRangeCollection which has a key to group by.
    public class MvvmHelpersGrouping<TKey, TItem> : ObservableRangeCollection<TItem>
    {
        public TKey Key { get; }

        /// <summary>
        /// Hides the protected base Items so the inner list is public. Writes made directly through
        /// it raise no collection-change events.
        /// </summary>
        public new System.Collections.Generic.IList<TItem> Items => base.Items;

        public MvvmHelpersGrouping(TKey key, System.Collections.Generic.IEnumerable<TItem> items)
        {
            Key = key;
            AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }
    }

    // An MVVM Helpers ObservableRangeCollection which has a key and subkey to group by.
    public class MvvmHelpersGrouping<TKey, TSubKey, TItem> : ObservableRangeCollection<TItem>
    {
        public TKey Key { get; }

        public TSubKey SubKey { get; }

        public new System.Collections.Generic.IList<TItem> Items => base.Items;

        public MvvmHelpersGrouping(TKey key, TSubKey subkey, System.Collections.Generic.IEnumerable<TItem> items)
        {
            Key = key;
            SubKey = subkey;
            AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }
    }
}
