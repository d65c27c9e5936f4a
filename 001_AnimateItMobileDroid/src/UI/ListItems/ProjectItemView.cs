/*
 * A RecyclerView row for one project. It inflates the row layout, binds the name and selection
 * checkbox to the view model, and loads the poster frame off the UI thread. Each activation gets
 * its own LifetimeSource, which ends on deactivation; the poster bitmap is disposed when it ends,
 * and a bitmap that arrives after that is not shown. A tap opens the project, or toggles selection
 * in edit mode; a long press enters edit mode with this row selected.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.ReactiveUIExtras;
using ReactiveUI;
using ReactiveUI.Android.Support;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using TwistedOak.Util;

namespace AnimateItMobile.Droid.UI.ListItems
{
    public class ProjectItemView : RecyclerViewView<ProjectItemViewModel>
    {
        private readonly BitmapCache _bitmapCache;
        private readonly View _view;
        private readonly TextView _projectName;
        private readonly ImageView _posterFrame;
        private readonly CheckBox _selectedCheckbox;

        public override View View
        {
            get
            {
                return _view;
            }
        }

        public ProjectItemView(ViewGroup parent, BitmapCache bitmapCache)
        {
            _bitmapCache = bitmapCache;

            _view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.list_item_project, parent, false);

            _projectName = _view.FindViewById<TextView>(Resource.Id.project_name);
            _posterFrame = _view.FindViewById<ImageView>(Resource.Id.poster_frame);
            _selectedCheckbox = _view.FindViewById<CheckBox>(Resource.Id.selected_checkbox);

            // The click streams are created once and subscribed again on each activation, so
            // deactivation drops the subscriptions without rebuilding the streams.
            var viewClicked = _view.ClickObservable();
            var viewLongClicked = _view.LongClickObservable();

            this.WhenActivated(delegate(Action<IDisposable> d)
            {
                var active = new LifetimeSource();
                d(Disposable.Create(active.EndLifetime));

                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v._projectName.Text));
                // The placeholder is shown first so a reused row never shows the previous
                // project's frame while the new one loads.
                _posterFrame.SetImageResource(Resource.Drawable.placeholder);
                LoadPosterFrameAsyncThen(delegate(CachedBitmap cachedImage)
                {
                    if (cachedImage != null)
                    {
                        // The cached bitmap is tied to this activation, so it is disposed when the
                        // row is deactivated.
                        active.Lifetime.WhenDead(cachedImage.Dispose);
                        // The load may finish after deactivation; in that case the image is left
                        // as it is.
                        if (!active.Lifetime.IsDead)
                            _posterFrame.SetImageBitmap(cachedImage.AndroidBmp);
                    }
                    else
                        _posterFrame.SetImageResource(Resource.Drawable.placeholder);
                });
                d(viewClicked.Subscribe(_ =>
                    {
                        if (ViewModel.Parent.IsInEditMode)
                            ViewModel.IsSelected = !ViewModel.IsSelected;
                        else
                            ViewModel.OpenProject.Execute(null);
                    }));
                d(viewLongClicked.Subscribe(_ =>
                    {
                        // A long press while already in edit mode does nothing, so it cannot undo
                        // a selection made by tapping.
                        if (!ViewModel.Parent.IsInEditMode)
                        {
                            ViewModel.Parent.IsInEditMode = true;
                            ViewModel.IsSelected = true;
                        }
                    }));
                d(this.OneWayBind(ViewModel, vm => vm.IsSelected, v => v._selectedCheckbox.Checked));
                // Outside edit mode the checkbox is Gone rather than merely hidden, so it takes no
                // space in the row.
                d(this.OneWayBind(ViewModel, vm => vm.Parent.IsInEditMode, v => v._selectedCheckbox.Visibility, CheckboxVisibility));
            });
        }

        private static ViewStates CheckboxVisibility(bool isInEditMode)
        {
            return isInEditMode ? ViewStates.Visible : ViewStates.Gone;
        }

        private Task LoadPosterFrameAsyncThen(Action<CachedBitmap> whenLoaded)
        {
            return LoadPosterFrameAsync()
                .ContinueWith((Task<CachedBitmap> task) => whenLoaded(task.Result), TaskScheduler.FromCurrentSynchronizationContext());
        }

        private Task<CachedBitmap> LoadPosterFrameAsync()
        {
            return Task.Run(() =>
            {
                // The stream is disposed when the lambda returns, so the cache has to finish
                // reading it inside Load.
                using (var stream = ViewModel.GetPosterFrameStream())
                    return stream == null ? null : _bitmapCache.Load(stream);
            });
        }
    }
}
