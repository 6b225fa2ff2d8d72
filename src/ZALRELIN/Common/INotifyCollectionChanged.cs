/*
 * A separate collection-change contract: an interface with one event, the kinds of change, and a
 * handler delegate taking the sender and NotifyCollectionChangedEventArgs.
 */
namespace ZALRELIN.Common
{
    public interface INotifyCollectionChanged
    {
        event NotifyCollectionChangedEventHandler CollectionChanged;
    }

    public enum NotifyCollectionChangedAction
    {
        Add,
        Remove,
        Replace,
        Move,
        Reset
    }

    public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
