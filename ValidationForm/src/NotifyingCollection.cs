/*
 * An ObservableCollection that forwards each member's PropertyChanged as one ItemPropertyChanged
 * event, carrying the item, the collection and the original arguments. Items must enter through
 * the notifying add and insert methods to be tracked, and leave through RemoveNotifyingItem to be
 * unhooked. ReOrder sorts the list in place with Move calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ValidationForm
{
    internal class NotifyingCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event Action<T, NotifyingCollection<T>, PropertyChangedEventArgs> ItemPropertyChanged;

        /// <summary>
        /// The dictionary maps each tracked item to the exact delegate attached to it, so removal
        /// can detach that same delegate. Keys follow the item's own equality.
        /// </summary>
        Dictionary<T, PropertyChangedEventHandler> _eventHandlers;

        public NotifyingCollection()
        {
            _eventHandlers = new Dictionary<T, PropertyChangedEventHandler>();
        }

        public void AddNotifyingItem(T item)
        {
            PropertyChangedEventHandler d = (a, b) => ItemPropertyChanged?.Invoke(item, this, b);
            // Dictionary.Add throws on a duplicate item before it is put in the list or the
            // handler is attached.
            _eventHandlers.Add(item, d);
            base.Add(item);
            item.PropertyChanged += d;
        }

        public void AddNotifyingItems(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                AddNotifyingItem(item);
            }
        }

        public void InsertNotifyingItem(int index, T item)
        {
            PropertyChangedEventHandler d = (a, b) => ItemPropertyChanged?.Invoke(item, this, b);
            _eventHandlers.Add(item, d);
            base.Insert(index, item);
            item.PropertyChanged += d;
        }

        public void InsertNotifyingItems(int index, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // The index is advanced after each insert, so the items keep their input order.
                // For example, inserting x and y at 2 places them at 2 and 3.
                InsertNotifyingItem(index++, item);
            }
        }

        public void RemoveNotifyingItem(T item)
        {
            // Items that were never added through the notifying methods are ignored here. Such
            // items are left in the list.
            if (_eventHandlers.ContainsKey(item))
            {
                item.PropertyChanged -= _eventHandlers[item];
                _eventHandlers.Remove(item);
                base.Remove(item);
            }
        }

        /// <summary>
        /// OrderBy is stable, so items with equal keys keep their current relative order. For
        /// example, [c,a,b] with keys a=1, b=2, c=3: a moves from 1 to 0, giving [a,c,b]; then b
        /// moves from 2 to 1, giving [a,b,c]; c is already last.
        /// </summary>
        public void ReOrder(Func<T, int> orderfunc)
        {
            var orderlist = this.OrderBy(orderfunc).ToList();

            for (int i = 0; i < orderlist.Count(); i++)
            {
                this.Move(this.IndexOf(orderlist[i]), i);
            }
        }
    }
}
