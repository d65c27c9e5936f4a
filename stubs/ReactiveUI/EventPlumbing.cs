// Stands in for ReactiveUI 6's INotifyCollectionChanging and the WeakEventManager base that the app closes over its event types.
using System.Collections.Specialized;

namespace ReactiveUI
{
	public interface INotifyCollectionChanging
	{
		event NotifyCollectionChangedEventHandler CollectionChanging;
	}

	/// <summary>
	/// Base of the app's event manager classes; they add no members and none is called.
	/// </summary>
	public class WeakEventManager<TEventSource, TEventHandler, TEventArgs>
	{
	}
}
