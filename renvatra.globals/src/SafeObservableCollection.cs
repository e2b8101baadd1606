using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;

namespace RENVATRA
{
    public class SafeObservableCollection<T> : ObservableCollection<T>
    {
        //============================================================
        // Constructor
        //============================================================
        public SafeObservableCollection() : base() { }
        public SafeObservableCollection(IEnumerable<T> collection) : base(collection) { }
        public SafeObservableCollection(List<T> list) : base(list) { }

        //============================================================
        // CollectionChanged
        //============================================================
        // Event handlers attached to the base CollectionChanged event
        // (such as the WPF UI) are notified on the same thread that
        // makes the change. This is normaly fine, however if the event
        // handler is a WPF UI object bound to this collection, it will
        // cause an invalid thread exception since only the thread that
        // owns the UI objects may access or modify them.
        // In order to alter the UI safely, this subclass overrides the
        // event invokation, and iterates the subscribers, and checks to
        // see if any of them are a WPF/UI object (by checking to see if
        // the subscriber is a DispatcherObject). If they are, we know
        // that we need to access it from the main UI thread so we invoke
        // the handler from that thread rather than the current one.
        public override event NotifyCollectionChangedEventHandler CollectionChanged;
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // BlockReentrancy makes any change attempted from a handler during this notification
            // throw, including one made from a UI thread while this call waits on Invoke.
            using (BlockReentrancy())
            {
                NotifyCollectionChangedEventHandler eventHandler = CollectionChanged;
                // With no subscribers, the collection raises nothing; the base class's own
                // handlers are bypassed because this event is overridden.
                if (eventHandler == null) return;

                // The handlers are snapshotted so each can be sent to its own thread; a handler
                // added or removed during dispatch does not affect this round.
                Delegate[] delegates = eventHandler.GetInvocationList();
                // Walk thru invocation list
                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    System.Windows.Threading.DispatcherObject dispatcherObject = handler.Target as System.Windows.Threading.DispatcherObject;
                    // If the subscriber is a DispatcherObject and different thread
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                    {
                        // Invoke handler in the target dispatcher's thread
                        dispatcherObject.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, handler, this, e);
                    }
                    else // Execute handler as is
                        handler(this, e);
                }
            }
        }
    }
}
