// Stands in for Android's list widgets: adapters (BaseAdapter, ArrayAdapter), AdapterView's item events and ListView realising its visible items through GetView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	/// <summary>
	/// Turns an adapter into child views. Setting ListView.Adapter or calling NotifyDataSetChanged
	/// marks the list dirty and requests layout. OnStandInLayout then removes the old children,
	/// calls GetView for a fixed run of positions with those views handed back, and records the
	/// position each child shows.
	/// </summary>
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		/// <summary>The lists showing this adapter, told when its data changes.</summary>
		internal event Action DataSetChanged;

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			DataSetChanged?.Invoke();
		}
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }

		public override Java.Lang.Object GetItem(int position)
		{
			return this[position] as Java.Lang.Object;
		}
	}

	public class ArrayAdapter : BaseAdapter
	{
		readonly int _resource;
		readonly int _textViewResourceId;
		readonly List<object> _objects;

		public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
		{
			Context = context;
			_resource = resource;
			_textViewResourceId = textViewResourceId;
			_objects = objects.Cast<object>().ToList();
		}

		public Context Context { get; private set; }

		public override int Count {
			get { return _objects.Count; }
		}

		internal object ItemAt(int position)
		{
			return _objects[position];
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return _objects[position] as Java.Lang.Object;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		/// <summary>Inflates the item layout (unless a view is handed back) and puts the item's text into its text view.</summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
			var text = _textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(_textViewResourceId);
			if (text == null)
				throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
			text.Text = Convert.ToString(_objects[position], System.Globalization.CultureInfo.CurrentCulture);
			return view;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects)
		{
		}

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects.ToList())
		{
		}

		public new T GetItem(int position)
		{
			return (T)ItemAt(position);
		}
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		internal bool PerformItemClick(View view, int position, long id)
		{
			var handler = ItemClick;
			if (handler == null)
				return false;
			handler(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		internal bool PerformItemLongClick(View view, int position, long id)
		{
			var handler = ItemLongClick;
			if (handler == null)
				return false;
			var args = new ItemLongClickEventArgs(true, this, view, position, id);
			handler(this, args);
			return args.Handled;
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}

		public class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
	}

	public class ListView : AbsListView, AndroidStub.IStandInList
	{
		IListAdapter _adapter;
		bool _dirty;
		int _first;
		readonly List<int> _positions = new List<int>();

		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter {
			get { return _adapter; }
			set {
				if (_adapter is BaseAdapter old)
					old.DataSetChanged -= OnDataSetChanged;
				_adapter = value;
				if (_adapter is BaseAdapter adapter)
					adapter.DataSetChanged += OnDataSetChanged;
				_first = 0;
				OnDataSetChanged();
			}
		}

		void OnDataSetChanged()
		{
			_dirty = true;
			RequestLayout();
		}

		/// <summary>Asks the adapter for the visible items, handing its old item views back for reuse.</summary>
		internal override void OnStandInLayout()
		{
			if (!_dirty)
				return;
			_dirty = false;
			var scrap = Children.ToList();
			foreach (var child in scrap)
				RemoveView(child);
			_positions.Clear();
			if (_adapter == null)
				return;
			var count = _adapter.Count;
			// Android fills a list by its height; here a fixed count of ScreenPrinter.VisibleItems
			// rows is realised from _first, which is clamped so the last rows still fill the list.
			// For example, with 20 items and 5 visible, _first is at most 15.
			_first = Math.Max(0, Math.Min(_first, count - AndroidStub.ScreenPrinter.VisibleItems));
			for (int position = _first; position < count && position < _first + AndroidStub.ScreenPrinter.VisibleItems; position++) {
				View convert = null;
				if (scrap.Count > 0) {
					// Old children are handed back in order whatever the item's view type, where
					// Android reuses a view only for an item of the same type.
					convert = scrap[0];
					scrap.RemoveAt(0);
				}
				var view = _adapter.GetView(position, convert, this);
				if (view.Parent != null)
					((ViewGroup)view.Parent).RemoveView(view);
				AddView(view, view.LayoutParameters ?? new AbsListView.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
				_positions.Add(position);
			}
		}

		int AndroidStub.IStandInList.ItemCount {
			get { return _adapter == null ? 0 : _adapter.Count; }
		}

		int AndroidStub.IStandInList.PositionOf(View child)
		{
			var index = Children.IndexOf(child);
			return index < 0 || index >= _positions.Count ? -1 : _positions[index];
		}

		View AndroidStub.IStandInList.Show(int position)
		{
			var index = _positions.IndexOf(position);
			if (index >= 0 && !_dirty)
				return Children[index];
			_first = position;
			_dirty = true;
			OnStandInLayout();
			index = _positions.IndexOf(position);
			return index < 0 ? null : Children[index];
		}

		void AndroidStub.IStandInList.Tap(int position, bool longPress)
		{
			var view = ((AndroidStub.IStandInList)this).Show(position);
			var id = _adapter.GetItemId(position);
			if (longPress)
				PerformItemLongClick(view, position, id);
			else
				PerformItemClick(view, position, id);
		}
	}
}

namespace AndroidStub
{
	/// <summary>A list the console can reach into: RecyclerView, ListView.</summary>
	interface IStandInList
	{
		int ItemCount { get; }

		/// <summary>The adapter position a child item view shows, or -1.</summary>
		int PositionOf(Android.Views.View child);

		/// <summary>Scrolls the item into view and returns its view.</summary>
		Android.Views.View Show(int position);

		void Tap(int position, bool longPress);
	}
}
