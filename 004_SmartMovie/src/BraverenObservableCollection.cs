using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartMovie
{
    /// <summary>
    /// The changed items of one collection change, with the index they start at.
    /// </summary>
    public class NotifyBraverenCollectionChangedEventArgs
    {
        public NotifyBraverenCollectionChangedEventArgs(NotifyBraverenCollectionChangedAction action, IList items, int startingIndex)
        {
            Action = action;
            Items = items;
            StartingIndex = startingIndex;
        }

        public NotifyBraverenCollectionChangedAction Action { get; private set; }
        public IList Items { get; private set; }
        public int StartingIndex { get; private set; }
    }

    /// <summary>
    /// A list that reports each change, a range added or removed as one change.
    /// </summary>
    public class BraverenObservableCollection<T> : Collection<T>, INotifyBraverenCollectionChanged
    {
        public event NotifyBraverenCollectionChangedEventHandler CollectionChanged;

        public void AddRange(IEnumerable<T> items)
        {
            List<T> added = new List<T>(items);
            int index = Count;
            foreach (T item in added)
            {
                Items.Add(item);
            }
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Add, added, index);
        }

        public void RemoveRange(int startIndex, int count)
        {
            List<T> removed = new List<T>();
            for (int i = 0; i < count; i++)
            {
                removed.Add(Items[startIndex]);
                Items.RemoveAt(startIndex);
            }
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, removed, startIndex);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Add, new List<T> { item }, index);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, new List<T> { item }, index);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Replace, new List<T> { item }, index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Reset, new List<T>(), -1);
        }

        private void OnCollectionChanged(NotifyBraverenCollectionChangedAction action, IList items, int index)
        {
            CollectionChanged?.Invoke(this, new NotifyBraverenCollectionChangedEventArgs(action, items, index));
        }
    }

    /// <summary>
    /// Compares doubles with a tolerance of a few units in the last place.
    /// </summary>
    public static class DoubleUtil
    {
        private const double DBL_EPSILON = 2.2204460492503131e-016;

        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }
            double eps = (System.Math.Abs(value1) + System.Math.Abs(value2) + 10.0) * DBL_EPSILON;
            double delta = value1 - value2;
            return (-eps < delta) && (eps > delta);
        }

        public static bool LessThan(double value1, double value2)
        {
            return (value1 < value2) && !AreClose(value1, value2);
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return (value1 < value2) || AreClose(value1, value2);
        }
    }
}
