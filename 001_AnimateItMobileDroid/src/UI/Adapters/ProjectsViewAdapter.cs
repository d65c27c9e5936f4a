/*
 * Binds a reactive list of project item view models to a RecyclerView, building each row as a
 * ProjectItemView that shares one bitmap cache. When the adapter is destroyed, it also flushes
 * that cache.
 */
using Android.Support.V7.Widget;
using Android.Views;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.ListItems;
using ReactiveUI;
using ReactiveUI.Android.Support;

namespace AnimateItMobile.Droid.UI.Adapters
{
    public class ProjectsViewAdapter : ReactiveRecyclerViewAdapter<ProjectItemViewModel>
    {
        private readonly BitmapCache _bitmapCache;

        public ProjectsViewAdapter(IReadOnlyReactiveList<ProjectItemViewModel> backingList, BitmapCache bitmapCache) 
            : base(backingList)
        {
            _bitmapCache = bitmapCache;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new ReactiveRecyclerViewViewHolder<ProjectItemViewModel>(new ProjectItemView(parent, _bitmapCache));
        }

        public override void Destroy()
        {
            base.Destroy();
            // The flush comes after the base teardown, so it happens only when the whole adapter
            // is destroyed, never per row.
            _bitmapCache.Flush();
        }
    }
}
