/*
 * Adapts a RecyclerViewView as a RecyclerView holder, using its Android view as the item view and
 * linking both ways.
 */
using Android.Support.V7.Widget;

namespace ReactiveUI.Android.Support
{
	public class ReactiveRecyclerViewViewHolder<TViewModel> : RecyclerView.ViewHolder
		where TViewModel : class, IReactiveObject
	{
		public RecyclerViewView<TViewModel> View { get; }

		public ReactiveRecyclerViewViewHolder(RecyclerViewView<TViewModel> reactiveView) : base(reactiveView.View)
		{
			View = reactiveView;
			View.Holder = this;
		}
	}
}
