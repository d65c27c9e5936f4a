/*
 * Fills a list view with audio clip rows built from a list of view models. A row layout is
 * inflated only when the list passes no recycled view; otherwise the given view is reused. Each
 * call binds a new holder to the row for its position, and the adapter keeps one holder per row
 * view, so the holder bound earlier is disposed first. Update swaps in a new list and asks the
 * view to redraw.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.UI.ListItems;
using Uri = System.Uri;

namespace AnimateItMobile.Droid.UI.Adapters
{
    public class AudioPickerAdapter : BaseAdapter<AudioClipViewModel>
    {
        readonly Context _context;
        List<AudioClipViewModel> _clips;
        /// <summary>
        /// Keyed by the row view objects the list recycles; each value is the holder now bound to
        /// that view.
        /// </summary>
        Dictionary<View, AudioItemViewHolder> _viewHolders = new Dictionary<View, AudioItemViewHolder>();

        public AudioPickerAdapter(Context context, List<AudioClipViewModel> clips)
        {
            _context = context;
            _clips = clips;
        }

        public void Update(List<AudioClipViewModel> clips)
        {
            _clips = clips;
            NotifyDataSetChanged();
        }

        public override AudioClipViewModel this[int position]
        {
            get { return _clips[position]; }
        }
        public override int Count
        {
            get { return _clips.Count; }
        }
        public override long GetItemId(int position)
        {
            // The position serves as the id, so after Update the same id can name a different
            // clip.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AudioItemViewHolder holder = null;
            Android.Views.View view = null;
            if (convertView == null)
            {
                view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.AudioClipItem, null);
                holder = new AudioItemViewHolder(view, this[position]);
            }
            else
            {
                view = convertView;
                holder = new AudioItemViewHolder(convertView, this[position]);
            }

            if (_viewHolders.ContainsKey(view))
            {
                _viewHolders[view].Dispose();
            }
            _viewHolders[view] = holder;
            return view;
        }
    }
}
