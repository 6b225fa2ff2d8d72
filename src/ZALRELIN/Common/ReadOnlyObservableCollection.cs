/*
 * Wraps an ObservableCollection as a read-only list. The constructor subscribes to the source's
 * collection and property change events, and the handlers re-raise them through this wrapper's own
 * events with the wrapper as sender. Those events are protected, so outside code can subscribe
 * only by casting to an interface. Adding and removing handlers is lock-free through
 * CompareExchange loops. The source holds delegates to this wrapper and nothing here unsubscribes
 * them, so the wrapper stays reachable as long as the source does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALRELIN.Common
{
    public class ReadOnlyObservableCollection<T> : ReadOnlyCollection<T>, INotifyCollectionChanged, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Items is the wrapped source list itself, so changes to the source show through this
        /// view. A null list makes the ReadOnlyCollection base constructor throw
        /// ArgumentNullException.
        /// </summary>
        public ReadOnlyObservableCollection(ObservableCollection<T> list)
            : base((IList<T>)list)
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)Items).CollectionChanged += HandleCollectionChanged;
            ((System.ComponentModel.INotifyPropertyChanged)Items).PropertyChanged += HandlePropertyChanged;
        }


        /// <summary>
        /// NonSerialized keeps subscribers out of any serialized form of the wrapper.
        /// </summary>
        [NonSerialized]
        NotifyCollectionChangedEventHandler collectionChanged;
        protected event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // The loop reads the current delegate, combines it with the new handler and stores the
            // result only if the field still holds what was read; otherwise it retries. Example:
            // two threads adding A and B both read null. The first stores A, the second's exchange
            // fails because the field is now A, so it rereads and stores A+B.
            add
            {
                NotifyCollectionChangedEventHandler orig;
                NotifyCollectionChangedEventHandler comb;
                do
                {
                    orig = collectionChanged;
                    comb = (NotifyCollectionChangedEventHandler)Delegate.Combine(orig, value);
                }
                while (orig != System.Threading.Interlocked.CompareExchange(ref collectionChanged, comb, orig));
            }

            // Delegate.Remove drops the last matching entry. Removing a handler that is not
            // subscribed leaves the field unchanged.
            remove
            {
                NotifyCollectionChangedEventHandler orig;
                NotifyCollectionChangedEventHandler rem;
                do
                {
                    orig = collectionChanged;
                    rem = (NotifyCollectionChangedEventHandler)Delegate.Remove(orig, value);
                }
                while (orig != System.Threading.Interlocked.CompareExchange(ref collectionChanged, rem, orig));
            }
        }

        [NonSerialized]
        System.ComponentModel.PropertyChangedEventHandler propertyChanged;
        protected event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                System.ComponentModel.PropertyChangedEventHandler orig;
                System.ComponentModel.PropertyChangedEventHandler comb;
                do
                {
                    orig = propertyChanged;
                    comb = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Combine(orig, value);
                }
                while (orig != System.Threading.Interlocked.CompareExchange(ref propertyChanged, comb, orig));
            }

            remove
            {
                System.ComponentModel.PropertyChangedEventHandler orig;
                System.ComponentModel.PropertyChangedEventHandler rem;
                do
                {
                    orig = propertyChanged;
                    rem = (System.ComponentModel.PropertyChangedEventHandler)Delegate.Remove(orig, value);
                }
                while (orig != System.Threading.Interlocked.CompareExchange(ref propertyChanged, rem, orig));
            }
        }

        /// <summary>
        /// Explicit implementations route interface subscriptions into the protected events, so
        /// subscription and removal share the same atomic loops.
        /// </summary>
        event NotifyCollectionChangedEventHandler INotifyCollectionChanged.CollectionChanged
        {
            add { CollectionChanged += value; }
            remove { CollectionChanged -= value; }
        }

        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }

        /// <summary>
        /// The source's sender is replaced by this wrapper, so handlers never see the mutable
        /// source.
        /// </summary>
        void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            OnCollectionChanged(args);
        }

        void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            OnPropertyChanged(args);
        }

        /// <summary>
        /// Subclasses can override this to intercept changes; an override that skips the base call
        /// stops the event.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // The field is copied to a local so a handler removed between the null check and the
            // call cannot cause a null invocation.
            NotifyCollectionChangedEventHandler eh = collectionChanged;
            if (eh != null)
                eh(this, args);
        }

        protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            System.ComponentModel.PropertyChangedEventHandler eh = propertyChanged;
            if (eh != null)
                eh(this, args);
        }
    }
}
