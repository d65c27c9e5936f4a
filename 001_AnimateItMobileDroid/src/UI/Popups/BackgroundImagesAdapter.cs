/*
 * Binds the reactive list of background image view models to a RecyclerView. It builds each row as
 * a BackgroundItemView and hands every row the same background cache, from which the rows load
 * their preview bitmaps.
 */
using Android.Support.V7.Widget;
using Android.Views;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using ReactiveUI.Android.Support;
using ViewGroup = Android.Views.ViewGroup;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class BackgroundImagesAdapter : ReactiveRecyclerViewAdapter<BackgroundImageViewModel>
    {
        /// <summary>
        /// This cache is passed on to each row and is not used here otherwise.
        /// </summary>
        private BackgroundCache _bgCache;

        public BackgroundImagesAdapter(IReadOnlyReactiveList<BackgroundImageViewModel> backingList, BackgroundCache bgCache) 
            : base(backingList)
        {
            _bgCache = bgCache;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ReactiveRecyclerViewViewHolder<BackgroundImageViewModel>(
                    new BackgroundItemView(parent, _bgCache));
        }
    }
}
