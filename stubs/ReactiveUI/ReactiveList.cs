// Stands in for ReactiveUI 6's ReactiveList<T>, IReadOnlyReactiveList<T> and IReactiveNotifyCollectionChanged<T>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace ReactiveUI
{
	public interface IReactiveNotifyCollectionChanged<out T>
	{
		/// <summary>
		/// One event after each change of the list.
		/// </summary>
		IObservable<NotifyCollectionChangedEventArgs> Changed { get; }
	}

	public interface IReadOnlyReactiveList<out T> : IReadOnlyList<T>, IReactiveNotifyCollectionChanged<T>
	{
	}

	public class ReactiveList<T> : IReadOnlyReactiveList<T>
	{
		readonly List<T> _items = new List<T>();
		readonly Subject<NotifyCollectionChangedEventArgs> _changed = new Subject<NotifyCollectionChangedEventArgs>();
		int _suppressed;

		public IObservable<NotifyCollectionChangedEventArgs> Changed {
			get { return _changed; }
		}

		public int Count {
			get { return _items.Count; }
		}

		public T this[int index] {
			get { return _items[index]; }
		}

		public void Add(T item)
		{
			Insert(_items.Count, item);
		}

		public void AddRange(IEnumerable<T> items)
		{
			var added = items.ToList();
			var start = _items.Count;
			_items.AddRange(added);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, start));
		}

		public void Insert(int index, T item)
		{
			_items.Insert(index, item);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		public bool Remove(T item)
		{
			var index = _items.IndexOf(item);
			if (index < 0)
				return false;
			_items.RemoveAt(index);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
			return true;
		}

		public void Move(int oldIndex, int newIndex)
		{
			var item = _items[oldIndex];
			_items.RemoveAt(oldIndex);
			_items.Insert(newIndex, item);
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
		}

		public void Clear()
		{
			_items.Clear();
			Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Until the returned handle is disposed no change is raised; then one Reset stands for
		/// them all.
		/// </summary>
		public IDisposable SuppressChangeNotifications()
		{
			_suppressed++;
			return Disposable.Create(() => {
				_suppressed--;
				Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			});
		}

		void Raise(NotifyCollectionChangedEventArgs args)
		{
			if (_suppressed == 0)
				_changed.OnNext(args);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
