using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.ObjectModel;

namespace PRIBEREN.ViewModels.Extensions
{
    public class RangeObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suppressNotification;
        public RangeObservableCollection() { }
        public RangeObservableCollection(List<T> list) : base(list) { }
        public RangeObservableCollection(IEnumerable<T> collection) : base(collection){}
        /// <summary>
        /// While a bulk change is under way, notifications for single items are dropped.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suppressNotification) base.OnCollectionChanged(e);
        }
        //This method adds a range of items to the collection. It does this by suppressing the notification that would normally be raised when an item is added to the collection. This is because we want to raise a single notification that the collection has changed, rather than a notification for each item added. The notification is then raised manually at the end of the method.
        public void AddRange(IEnumerable<T> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            // The list is enumerated more than once, so a lazy sequence is evaluated again each
            // time.
            if (list.Count() <= 0) return;
            _suppressNotification = true;
            foreach (T item in list) Add(item);
            _suppressNotification = false;
            // A single Reset notification covers all the items.
            NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            OnCollectionChanged(args);
        }

        public void RemoveRange(IEnumerable<T> list)
        {
            if (list == null) throw new ArgumentNullException("list");
            if (list.Count() <= 0) return;

            _suppressNotification = true;
            List<T> removeErr = new List<T>(list);
            foreach (T item in list)
                if (!Remove(item)) removeErr.Remove(item);

            _suppressNotification = false;
            if (removeErr.Count > 0)
            {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                OnCollectionChanged(args);
            }
        }
    }
}
