/*
 * Declares closed subclasses of the generic WeakEventManager, one per event source, handler and
 * argument combination. They cover command can-execute changes, property changing and changed
 * events, and collection changing and changed events.
 */
using ReactiveUI;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;

namespace AnimateItMobile.Droid.ReactiveUIExtras
{
    internal class CanExecuteChangedEventManager : WeakEventManager<ICommand, System.EventHandler, System.EventArgs> { }
    internal class PropertyChangingEventManager : WeakEventManager<ReactiveUI.INotifyPropertyChanging, ReactiveUI.PropertyChangingEventHandler, ReactiveUI.PropertyChangingEventArgs> { }
    internal class PropertyChangedEventManager : WeakEventManager<INotifyPropertyChanged, PropertyChangedEventHandler, PropertyChangedEventArgs> { }
    /// <summary>
    /// Collection-changing reuses the collection-changed handler and argument types.
    /// </summary>
    internal class CollectionChangingEventManager : WeakEventManager<INotifyCollectionChanging, NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs> { }
    internal class CollectionChangedEventManager : WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs> { }
}
