/*
 * Defines the five change actions, a handler signature taking the sender and event data, and an
 * interface whose implementers raise CollectionChanged with them.
 */
namespace SmartMovie
{
    /** Application side collection changed action */
    public enum NotifyBraverenCollectionChangedAction
    {
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4
    }

    public delegate void NotifyBraverenCollectionChangedEventHandler(object sender, NotifyBraverenCollectionChangedEventArgs e);

    public interface INotifyBraverenCollectionChanged
    {
        event NotifyBraverenCollectionChangedEventHandler CollectionChanged;
    }
}
