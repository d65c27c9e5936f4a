/*
 * Shows one background image choice as a black 4:3 tile, and tapping it runs the view model's
 * ChooseImage command. Each time the row is activated, the image is cleared first. A preview-scale
 * bitmap is then fetched from the cache in the background and set back on the UI thread. That
 * bitmap is also registered with the activation's disposables, so it is released when the row
 * deactivates.
 */
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Widgets;
using ReactiveUI;
using ReactiveUI.Android.Support;
using Color = Android.Graphics.Color;
using ViewGroup = Android.Views.ViewGroup;

namespace AnimateItMobile.Droid.UI.Popups
{
    public class BackgroundItemView : RecyclerViewView<BackgroundImageViewModel>
    {
        private readonly FixedAspectRatioHorizontalFrameLayout _view;
        private readonly BackgroundCache _bgCache;

        public override View View
        {
            get { return _view; }
        }

        public ImageView ImageView { get; private set; }

        public BackgroundItemView(ViewGroup parent, BackgroundCache bgCache)
        {
            _view = new FixedAspectRatioHorizontalFrameLayout(parent.Context);
            _bgCache = bgCache;
            _view.AspectWidth = 4;
            _view.AspectHeight = 3;
            _view.SetBackgroundColor(Color.Black);

            ImageView = new ImageView(parent.Context);
            ImageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _view.AddView(ImageView);

            ImageView.Click += (s, e) => ViewModel.ChooseImage.Execute(null);

            this.WhenActivated(d =>
            {
                // Clearing first keeps a recycled row from showing the previous image while the
                // new one loads.
                ImageView.SetImageBitmap(null);
                LoadThumbAsyncThen(cachedThumb =>
                {
                    d(cachedThumb);
                    ImageView.SetImageBitmap(cachedThumb);
                });
            });
        }

        private Task LoadThumbAsyncThen(System.Action<Bitmap> whenLoaded)
        {
            // The continuation runs on the synchronization context that is current when this
            // method is called. Calling it from the UI thread is what makes SetImageBitmap legal
            // there.
            return LoadThumbAsync().ContinueWith(task =>
            {
                whenLoaded(task.Result);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private Task<Bitmap> LoadThumbAsync()
        {
            // The ImageId is read when the load starts, so it follows whichever view model the row
            // has at activation.
            return _bgCache.GetBitmapAsync(ViewModel.ImageId, BackgroundImageScale.Preview);
        }
    }
}
