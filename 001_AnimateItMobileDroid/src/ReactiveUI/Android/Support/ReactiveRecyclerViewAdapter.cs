/*
 * RecyclerView adapter that follows a reactive read-only list, turning each collection change into
 * the matching item-level notification so only affected rows are redrawn. Binding sets the view
 * model on the RecyclerViewView held by each view holder, and attach and detach events are
 * forwarded to that view to start and stop its activation. Destroy ends the subscription, swaps in
 * an empty list and asks for a full refresh. Creating view holders is left to subclasses, which
 * must return ReactiveRecyclerViewViewHolder instances for the casts here to succeed.
 */
using System;
using Android.Support.V7.Widget;

namespace ReactiveUI.Android.Support
{
    public abstract class ReactiveRecyclerViewAdapter<TViewModel> : RecyclerView.Adapter
        where TViewModel : class, IReactiveObject
    {
        private IReadOnlyReactiveList<TViewModel> list;
        private System.IDisposable _inner;

        protected ReactiveRecyclerViewAdapter(IReadOnlyReactiveList<TViewModel> backingList)
        {
            list = backingList;
            // The subscription is kept in _inner so Destroy can end it.
            _inner = list.Changed.Subscribe(x =>
            {
                switch (x.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        // Three items added at index 5 notify insertions at 5, 6 and 7.
                        for (int i = x.NewStartingIndex; i < x.NewStartingIndex + x.NewItems.Count; i++)
                            NotifyItemInserted(i);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        for (int i = x.OldStartingIndex; i < x.OldStartingIndex + x.OldItems.Count; i++)
                            NotifyItemRemoved(i);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        // Each moved item pairs its old index with its new one at the same offset;
                        // three items moved from 2 to 6 notify 2 to 6, 3 to 7 and 4 to 8.
                        for (int i = 0; i < x.NewItems.Count; i++)
                            NotifyItemMoved(x.OldStartingIndex + i, x.NewStartingIndex + i);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                        for (int i = x.OldStartingIndex; i < x.OldStartingIndex + x.OldItems.Count; i++)
                            NotifyItemChanged(i);
                        break;
                    default:
                        // Reset, and any other action, falls back to a full refresh.
                        NotifyDataSetChanged();
                        break;
                }
            });
        }

        public virtual void Destroy()
        {
            // The exchange leaves an empty disposable behind, so a second Destroy disposes nothing
            // and the subscription is ended once.
            System.Threading.Interlocked.Exchange(ref _inner, System.Reactive.Disposables.Disposable.Empty).Dispose();
            // The empty list makes ItemCount 0 before the refresh is requested.
            list = new ReactiveList<TViewModel>();
            NotifyDataSetChanged();
        }

        #region implemented abstract members of Adapter

        /// <summary>
        /// The view model is set from the list at the same position that the adapter reports.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ReactiveRecyclerViewViewHolder<TViewModel>)holder).View.ViewModel = list[position];
        }

        public override void OnViewAttachedToWindow(Java.Lang.Object holder)
        {
            base.OnViewAttachedToWindow(holder);
            ((ReactiveRecyclerViewViewHolder<TViewModel>)holder).View.OnAttached();
        }

        public override void OnViewDetachedFromWindow(Java.Lang.Object holder)
        {
            base.OnViewDetachedFromWindow(holder);
            ((ReactiveRecyclerViewViewHolder<TViewModel>)holder).View.OnDetached();
        }

        public override int ItemCount
        {
            get { return list.Count; }
        }

        #endregion

    }
}
