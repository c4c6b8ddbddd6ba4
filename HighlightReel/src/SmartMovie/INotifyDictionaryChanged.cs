/*
 * Defines the change-notification contract for keyed collections: an interface with a
 * DictionaryChanged event, the generic handler delegate whose arguments carry the action, key, old
 * value and new value, the set of actions reported, and a settings-specific handler taking
 * SettingsChangedEventArgs.
 */
namespace SmartMovie
{
    //---------------------------------------------------------------------
    // SettingsChangedEventHandler
    //---------------------------------------------------------------------
    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);


    //-------------------------------------------------------------------------
    // INotifyDictionaryChanged<TKey, TValue>
    //-------------------------------------------------------------------------
    public interface INotifyDictionaryChanged<TKey, TValue>
    {
        /// <summary>
        /// Settings handles this event on its dictionaries by marking that scope modified, saving
        /// when auto-save is on, then raising SettingsChanged.
        /// </summary>
        event NotifyDictionaryChangedEventHandler<TKey, TValue> DictionaryChanged;
    }

    //-------------------------------------------------------------------------
    // NotifyDictionaryChangedAction
    //-------------------------------------------------------------------------
    public enum NotifyDictionaryChangedAction
    {
        /// <summary>
        /// Settings copies the action unchanged into SettingsChangedEventArgs.
        /// </summary>
        Add,        ///< Add item
        Remove,     ///< Remove item
        Replace,    ///< Replace Item
        Reset,      ///< Reset all
    }

    //-------------------------------------------------------------------------
    // NotifyDictionaryChangedEventHandler<TKey, TValue>
    //-------------------------------------------------------------------------
    public delegate void NotifyDictionaryChangedEventHandler<TKey, TValue>(object sender, NotifyDictionaryChangedEventArgs<TKey, TValue> e);
}
