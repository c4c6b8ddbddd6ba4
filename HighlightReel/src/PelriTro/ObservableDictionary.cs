using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SmartMovie;

namespace PelriTro
{
    /// <summary>
    /// A dictionary which is serializable and has change notifications
    /// </summary>
    [Serializable]
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyDictionaryChanged<TKey, TValue>
    {
        /// <summary>
        /// Creates the dictionary from serialized data
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ObservableDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Instantiates a new instance of the ObservableDictionary class
        /// </summary>
        public ObservableDictionary() { }

        /// <summary>
        /// An event that is raised when the dictionary changes
        /// </summary>
        [NonSerialized]
        public NotifyDictionaryChangedEventHandler<TKey, TValue> m_DictionaryChanged;

        /// <summary>
        /// Surfaces the change handler of the dictionary as an event
        /// </summary>
        public event NotifyDictionaryChangedEventHandler<TKey, TValue> DictionaryChanged
        {
            // Handlers go into a field marked NonSerialized, so a deserialized dictionary starts
            // with no listeners and they must subscribe again.
            add { m_DictionaryChanged += value; }
            remove { m_DictionaryChanged -= value; }
        }

        /// <summary>
        /// Locally intercepts the call to notify any listeners for Clear
        /// </summary>
        public new void Clear()
        {
            // These members hide rather than override, so calls made through a Dictionary or
            // IDictionary reference skip the notification.
            base.Clear();
            // Reset is raised even when the dictionary was already empty, and carries only default
            // key and values.
            OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Reset, default(TKey), default(TValue), default(TValue)));
        }

        /// <summary>
        /// Locally intercepts the call to notify any listeners for Add
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public new void Add(TKey key, TValue value)
        {
            // A duplicate key makes base.Add throw before this point, so no event is raised for
            // it.
            base.Add(key, value);
            OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Add, key, value, value));
        }

        /// <summary>
        /// Locally intercepts the call to notify any listeners for remove
        /// </summary>
        /// <param name="key"></param>
        public new bool Remove(TKey key)
        {
            // only fire the event if the key actually exists in the dictionary
            bool removed = base.Remove(key);
            if (removed)
            {
                // The removed value is not reported; both value arguments are default.
                OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Remove, key, default(TValue), default(TValue)));
            }   
            return removed;
        }

        /// <summary>
        /// Locally intercepts the set indexer and notifies any listeners
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public new TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException here, as in the base dictionary.
                return base[key];
            }
            set
            {
                TValue oldItem;
                // Is an update
                if (this.TryGetValue(key, out oldItem))
                {
                    // An existing key passes its old value and then the new one, so listeners can
                    // see both.
                    base[key] = value;
                    OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Replace, key, oldItem, value));
                }
                // Is an add
                else
                {
                    // A new key is added directly through the base, so this event fires once, not
                    // twice through the hidden Add.
                    base.Add(key, value);
                    OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Add, key, value, value));
                }
            }
        }

        /// <summary>
        /// Raises OnDictionaryChanged event with the supplied arguments
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<TKey, TValue> e)
        {
            // The sender argument is ignored; listeners always receive this dictionary as the
            // sender.
            if (m_DictionaryChanged != null) { m_DictionaryChanged(this, e); }
        }
    }
}
