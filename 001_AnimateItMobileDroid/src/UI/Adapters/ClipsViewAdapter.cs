/*
 * Binds a reactive list of clip item view models to a RecyclerView. The base adapter follows list
 * changes and hands each row its view model, while this class only builds each row as a
 * ClipItemView inside a reactive view holder.
 */
using Android.Support.V7.Widget;
using Android.Views;
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using AnimateItMobile.Droid.UI.ListItems;
using ReactiveUI;
using ReactiveUI.Android.Support;

namespace AnimateItMobile.Droid.UI.Adapters
{
    public class ClipsViewAdapter : ReactiveRecyclerViewAdapter<ClipItemViewModel>
    {
        public ClipsViewAdapter(IReadOnlyReactiveList<ClipItemViewModel> backingList) 
            : base(backingList)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ReactiveRecyclerViewViewHolder<ClipItemViewModel>(new ClipItemView(parent));
        }
    }
}
