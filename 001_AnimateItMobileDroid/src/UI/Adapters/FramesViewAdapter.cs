/*
 * Binds a reactive list of frame view models to a RecyclerView. The base adapter tracks the list,
 * and this class builds each row as a FrameItemView.
 */
using Android.Support.V7.Widget;
using Android.Views;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.ListItems;
using ReactiveUI;
using ReactiveUI.Android.Support;

namespace AnimateItMobile.Droid.UI.Adapters
{
    public class FramesViewAdapter : ReactiveRecyclerViewAdapter<FrameViewModel>
    {
        /// <summary>
        /// The same cache instance is handed to every row this adapter creates.
        /// </summary>
        private readonly BitmapCache _bitmapCache;

        public FramesViewAdapter(IReadOnlyReactiveList<FrameViewModel> backingList, BitmapCache bitmapCache) 
            : base(backingList)
        {
            _bitmapCache = bitmapCache;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ReactiveRecyclerViewViewHolder<FrameViewModel>(new FrameItemView(parent, _bitmapCache));
        }
    }
}
