using System.Collections;
using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// Keeps items under the index Add hands out, so Remove needs no search. Enumerating walks a
    /// copy, so items may be removed while it runs.
    /// </summary>
    public class IndexedInstanceTracker<T> : IEnumerable<T>
    {
        private readonly Dictionary<ulong, T> _items = new Dictionary<ulong, T>();
        private ulong _lastIndex;

        public ulong Add(T item)
        {
            _items.Add(++_lastIndex, item);
            return _lastIndex;
        }

        public void Remove(ulong index)
        {
            _items.Remove(index);
        }

        public void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new List<T>(_items.Values).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
