// Stands in for the support library's RecyclerView, its Adapter, ViewHolder and LinearLayoutManager: a holder realised per visible item, following the adapter's Notify calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
	public class RecyclerView : ViewGroup, AndroidStub.IStandInList
	{
		Adapter _adapter;
		LayoutManager _layout;
		readonly List<ViewHolder> _holders = new List<ViewHolder>();
		readonly List<ViewHolder> _pool = new List<ViewHolder>();
		int _first;
		bool _dirty;

		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>Set by ItemTouchHelper.AttachToRecyclerView.</summary>
		internal Helper.ItemTouchHelper TouchHelper { get; set; }

		/// <summary>Drops the old adapter's holders at once, then lays out the new adapter's items.</summary>
		public virtual void SetAdapter(Adapter adapter)
		{
			if (_adapter != null) {
				foreach (var holder in _holders.ToArray())
					Release(holder);
				_pool.Clear();
				_adapter.Recyclers.Remove(this);
			}
			_adapter = adapter;
			if (_adapter != null)
				_adapter.Recyclers.Add(this);
			_first = 0;
			MarkDirty();
		}

		public virtual void SetLayoutManager(LayoutManager layout)
		{
			_layout = layout;
			MarkDirty();
		}

		/// <summary>Scrolls so the item shows; a position outside the list is ignored.</summary>
		public virtual void ScrollToPosition(int position)
		{
			if (_adapter == null || position < 0 || position >= _adapter.ItemCount)
				return;
			// At most ScreenPrinter.VisibleItems items are treated as showing, whatever the view's
			// size; the support library's layout manager realises as many items as fit.
			if (position < _first || position >= _first + AndroidStub.ScreenPrinter.VisibleItems)
				_first = position < _first ? position : position - AndroidStub.ScreenPrinter.VisibleItems + 1;
			MarkDirty();
		}

		void MarkDirty()
		{
			_dirty = true;
			RequestLayout();
		}

		// ---- adapter notifications: holders keep their items, their positions follow.

		internal void ItemsInserted(int position, int count)
		{
			foreach (var holder in _holders.Where(h => h.Position >= position))
				holder.Position += count;
			MarkDirty();
		}

		internal void ItemsRemoved(int position, int count)
		{
			foreach (var holder in _holders.ToArray()) {
				if (holder.Position >= position + count)
					holder.Position -= count;
				else if (holder.Position >= position)
					Release(holder);
			}
			MarkDirty();
		}

		internal void ItemMoved(int from, int to)
		{
			foreach (var holder in _holders) {
				if (holder.Position == from)
					holder.Position = to;
				else if (from < to && holder.Position > from && holder.Position <= to)
					holder.Position--;
				else if (from > to && holder.Position >= to && holder.Position < from)
					holder.Position++;
			}
			MarkDirty();
		}

		internal void ItemsChanged(int position, int count)
		{
			foreach (var holder in _holders.Where(h => h.Position >= position && h.Position < position + count))
				holder.NeedsBind = true;
			MarkDirty();
		}

		internal void DataSetChanged()
		{
			foreach (var holder in _holders)
				holder.NeedsBind = true;
			MarkDirty();
		}

		/// <summary>Takes a holder's view out of the list and keeps the holder for reuse.</summary>
		void Release(ViewHolder holder)
		{
			_holders.Remove(holder);
			holder.Position = -1;
			RemoveView(holder.ItemView);
			if (AttachInfo != null && holder.Attached) {
				holder.Attached = false;
				_adapter.OnViewDetachedFromWindow(holder);
			}
			_pool.Add(holder);
		}

		/// <summary>Realises a holder for every visible item: binds new and changed ones, attaches them in order.</summary>
		internal override void OnStandInLayout()
		{
			if (!_dirty || _adapter == null || _layout == null || AttachInfo == null)
				return;
			_dirty = false;
			var count = _adapter.ItemCount;
			var visible = AndroidStub.ScreenPrinter.VisibleItems;
			_first = Math.Max(0, Math.Min(_first, count - visible));
			var end = Math.Min(count, _first + visible);
			foreach (var holder in _holders.ToArray())
				if (holder.Position < _first || holder.Position >= end || holder.NeedsBind)
					Release(holder);
			for (int position = _first; position < end; position++) {
				if (_holders.Any(h => h.Position == position))
					continue;
				var holder = _pool.FirstOrDefault();
				if (holder != null)
					_pool.Remove(holder);
				else
					holder = _adapter.OnCreateViewHolder(this, 0);
				holder.Position = position;
				holder.NeedsBind = false;
				_adapter.OnBindViewHolder(holder, position);
				_holders.Add(holder);
			}
			_holders.Sort((a, b) => a.Position.CompareTo(b.Position));
			for (int i = 0; i < _holders.Count; i++) {
				var holder = _holders[i];
				if (holder.ItemView.Parent == null)
					AddView(holder.ItemView, i);
				if (!holder.Attached) {
					holder.Attached = true;
					_adapter.OnViewAttachedToWindow(holder);
				}
			}
			var order = _holders.Select(h => h.ItemView).ToList();
			Children.Sort((a, b) => order.IndexOf(a).CompareTo(order.IndexOf(b)));
		}

		protected override void OnDetachedFromWindow()
		{
			foreach (var holder in _holders.Where(h => h.Attached)) {
				holder.Attached = false;
				_adapter.OnViewDetachedFromWindow(holder);
			}
			_dirty = true;
		}

		protected override void OnAttachedToWindow()
		{
			MarkDirty();
		}

		internal ViewHolder HolderAt(int position)
		{
			((AndroidStub.IStandInList)this).Show(position);
			return _holders.FirstOrDefault(h => h.Position == position);
		}

		internal bool IsVertical {
			get { return !(_layout is LinearLayoutManager l) || l.Orientation == LinearLayoutManager.Vertical; }
		}

		int AndroidStub.IStandInList.ItemCount {
			get { return _adapter == null ? 0 : _adapter.ItemCount; }
		}

		int AndroidStub.IStandInList.PositionOf(View child)
		{
			var holder = _holders.FirstOrDefault(h => h.ItemView == child);
			return holder == null ? -1 : holder.Position;
		}

		View AndroidStub.IStandInList.Show(int position)
		{
			ScrollToPosition(position);
			OnStandInLayout();
			var holder = _holders.FirstOrDefault(h => h.Position == position);
			return holder == null ? null : holder.ItemView;
		}

		void AndroidStub.IStandInList.Tap(int position, bool longPress)
		{
			var view = ((AndroidStub.IStandInList)this).Show(position);
			if (view == null)
				return;
			if (longPress)
				view.PerformLongClick();
			else
				ClickTarget(view).PerformClick();
		}

		/// <summary>A tap on the item lands on the item, or, when only a child listens for clicks, on that child.</summary>
		static View ClickTarget(View view)
		{
			if (view.HasClickHandler || !(view is ViewGroup group))
				return view;
			foreach (var child in group.Children) {
				var target = ClickTarget(child);
				if (target.HasClickHandler)
					return target;
			}
			return view;
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> Recyclers = new List<RecyclerView>();

			public abstract int ItemCount { get; }

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public virtual void OnViewAttachedToWindow(Java.Lang.Object holder)
			{
			}

			public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
			{
			}

			void Tell(Action<RecyclerView> change)
			{
				var loop = AndroidStub.Host.Loop;
				// A notification raised off the host loop is re-posted to the loop here. The
				// support library dispatches it at once on the calling thread.
				if (loop != null && !loop.IsCurrent) {
					loop.Enqueue(() => Tell(change));
					return;
				}
				foreach (var recycler in Recyclers.ToArray())
					change(recycler);
			}

			public void NotifyDataSetChanged() { Tell(r => r.DataSetChanged()); }
			public void NotifyItemInserted(int position) { Tell(r => r.ItemsInserted(position, 1)); }
			public void NotifyItemRemoved(int position) { Tell(r => r.ItemsRemoved(position, 1)); }
			public void NotifyItemMoved(int fromPosition, int toPosition) { Tell(r => r.ItemMoved(fromPosition, toPosition)); }
			public void NotifyItemChanged(int position) { Tell(r => r.ItemsChanged(position, 1)); }
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				if (itemView == null)
					throw new ArgumentException("itemView may not be null");
				ItemView = itemView;
				Position = -1;
			}

			public View ItemView { get; private set; }

			/// <summary>The item's position in the adapter, or -1 once removed.</summary>
			public int AdapterPosition {
				get { return Position; }
			}

			internal int Position { get; set; }
			internal bool NeedsBind { get; set; }
			internal bool Attached { get; set; }
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		/// <summary>
		/// reverseLayout is ignored here; the support library's LinearLayoutManager lays items out
		/// from the end when it is true.
		/// </summary>
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
		{
			Orientation = orientation;
		}

		public int Orientation { get; private set; }
	}
}
