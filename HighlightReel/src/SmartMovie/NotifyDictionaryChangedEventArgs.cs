/*
 * Carries one dictionary change to event handlers: the kind of change, the key it hit, and the
 * values before and after, all settable after construction.
 */
using System;

namespace SmartMovie
{
    public class NotifyDictionaryChangedEventArgs<TKey, TValue> : EventArgs
    {
        public NotifyDictionaryChangedAction Action { get; set; }
        public TKey Key { get; set; }
        public TValue OldValue { get; set; }
        public TValue NewValue { get; set; }

        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            Action = action;
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
