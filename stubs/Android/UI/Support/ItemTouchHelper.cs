// Stands in for the support library's ItemTouchHelper: the console's drag and swipe on a RecyclerView's items go to its callback.
using System;

namespace Android.Support.V7.Widget.Helper
{
	public class ItemTouchHelper : Java.Lang.Object
	{
		public const int Up = 1;
		public const int Down = 2;
		public const int Left = 4;
		public const int Right = 8;
		public const int Start = 16;
		public const int End = 32;
		public const int ActionStateIdle = 0;
		public const int ActionStateSwipe = 1;
		public const int ActionStateDrag = 2;

		readonly Callback _callback;

		public ItemTouchHelper(Callback callback)
		{
			_callback = callback;
		}

		public void AttachToRecyclerView(RecyclerView recyclerView)
		{
			// Only records this helper on the RecyclerView; the support library's
			// AttachToRecyclerView also adds an item decoration and a touch listener so that real
			// gestures drive the helper.
			recyclerView.TouchHelper = this;
		}

		/// <summary>Long-press drags the item at `from` over its neighbours until it reaches `to`; null or what stopped it.</summary>
		internal string Drag(RecyclerView recyclerView, int from, int to)
		{
			if (!_callback.IsLongPressDragEnabled)
				return "dragging is not enabled";
			var holder = recyclerView.HolderAt(from);
			if (holder == null)
				return "no item " + from;
			var dragFlags = (_callback.GetMovementFlags(recyclerView, holder) >> (ActionStateDrag * 8)) & 0xff;
			var towardsEnd = to > from;
			var needed = recyclerView.IsVertical ? (towardsEnd ? Down : Up) : (towardsEnd ? (Right | End) : (Left | Start));
			if ((dragFlags & needed) == 0)
				return "the item cannot be dragged that way";
			// Each step calls only the callback's OnMove; the support library's helper also calls
			// OnSelectedChanged when a drag starts, OnMoved after each accepted move and ClearView
			// when the drag ends.
			while (holder.AdapterPosition != to && holder.AdapterPosition >= 0) {
				var target = recyclerView.HolderAt(holder.AdapterPosition + (towardsEnd ? 1 : -1));
				if (target == null || !_callback.OnMove(recyclerView, holder, target))
					break;
			}
			return null;
		}

		/// <summary>Swipes the item away towards the end (or start); null or what stopped it.</summary>
		internal string Swipe(RecyclerView recyclerView, int position)
		{
			if (!_callback.IsItemViewSwipeEnabled)
				return "swiping is not enabled";
			var holder = recyclerView.HolderAt(position);
			if (holder == null)
				return "no item " + position;
			var swipeFlags = (_callback.GetMovementFlags(recyclerView, holder) >> (ActionStateSwipe * 8)) & 0xff;
			foreach (var direction in new[] { End, Start, Right, Left, Down, Up }) {
				if ((swipeFlags & direction) != 0) {
					_callback.OnSwiped(holder, direction);
					return null;
				}
			}
			return "the item cannot be swiped";
		}

		public abstract class Callback : Java.Lang.Object
		{
			public virtual bool IsLongPressDragEnabled {
				get { return true; }
			}

			public virtual bool IsItemViewSwipeEnabled {
				get { return true; }
			}

			public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

			public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

			public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

			public static int MakeMovementFlags(int dragFlags, int swipeFlags)
			{
				return MakeFlag(ActionStateIdle, swipeFlags | dragFlags) | MakeFlag(ActionStateSwipe, swipeFlags) | MakeFlag(ActionStateDrag, dragFlags);
			}

			public static int MakeFlag(int actionState, int directions)
			{
				return directions << (actionState * 8);
			}
		}
	}
}
