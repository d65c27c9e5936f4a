/*
 * Lets the clips list reorder items by long-press drag and remove them by swiping. Drags move the
 * clip in the view model at once, while swipes only report the position to requestDelete.
 */
using System;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using AnimateItMobile.Core.ViewModel.ClipsScreen;

namespace AnimateItMobile.Droid.UI.Helpers
{
	public class ClipsTouchHelperCallback : ItemTouchHelper.Callback
	{
		private readonly ClipsViewModel _viewModel;
		private readonly Action<int> _requestDelete;

		public ClipsTouchHelperCallback (ClipsViewModel viewModel, Action<int> requestDelete)
		{
			_viewModel = viewModel;
			_requestDelete = requestDelete;
		}

		public override bool IsLongPressDragEnabled {
			get {
				return true;
			}
		}

		public override bool IsItemViewSwipeEnabled {
			get {
				return true;
			}
		}

		public override int GetMovementFlags (RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
		{
			var dragFlags = ItemTouchHelper.Up | ItemTouchHelper.Down;
			// Start and End follow layout direction, so a swipe either way triggers OnSwiped.
			var swipeFlags = ItemTouchHelper.Start | ItemTouchHelper.End;
			return MakeMovementFlags (dragFlags, swipeFlags);
		}

		public override bool OnMove (RecyclerView recyclerView, RecyclerView.ViewHolder source, RecyclerView.ViewHolder target)
		{
			_viewModel.Move (source.AdapterPosition, target.AdapterPosition);
			// Returning true tells ItemTouchHelper the move was accepted, so dragging continues
			// from the new position.
			return true;
		}

		public override void OnSwiped (RecyclerView.ViewHolder viewHolder, int direction)
		{
			_requestDelete (viewHolder.AdapterPosition);
		}
	}
}
