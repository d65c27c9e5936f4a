/*
 * Builds a frame thumbnail tile entirely in code. A black 4:3 frame holds a relative layout with
 * the image, an audio-cue icon at bottom right, the frame number at bottom left and a yellow
 * selection border on top. On each activation it clears the old image and loads the thumbnail
 * through the shared BitmapCache off the UI thread. It also follows the frame number, the audio
 * cue and the selection state. A click sets the selection to this row's adapter position, and a
 * long click extends the range to it. Subscriptions and the thumbnail are released on
 * deactivation.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.Widgets;
using ReactiveUI.Android.Support;
using ReactiveUI;
using System.Threading.Tasks;

namespace AnimateItMobile.Droid.UI.ListItems
{
	public class FrameItemView : RecyclerViewView<FrameViewModel>
	{
		public override View View
		{
			get { return _view; }
		}

		private readonly BitmapCache _bitmapCache;

		private readonly FixedAspectRatioHorizontalFrameLayout _view;
		private readonly LinearLayout _selectedBorder;
		private readonly ImageView _audioHighlight;
		private readonly TextView _frameNumber;

		public FrameItemView(ViewGroup parent, BitmapCache bitmapCache)
		{
			_bitmapCache = bitmapCache;

			_view = new FixedAspectRatioHorizontalFrameLayout(parent.Context);
			_view.AspectWidth = 4;
			_view.AspectHeight = 3;
			_view.SetBackgroundColor(Color.Black);

			// The container for the thumb, yellow border, audiocue indievator, and frame number
			var container = new RelativeLayout(parent.Context);
			_view.AddView(container);

			// Border
			_selectedBorder = new LinearLayout(parent.Context);
			var border = new GradientDrawable();
			border.SetCornerRadius(2);
			border.SetStroke(3, Color.Yellow);
			border.SetColor(Android.Graphics.Color.Transparent.ToArgb());
			_selectedBorder.Background = border;
			_selectedBorder.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			_selectedBorder.Visibility = ViewStates.Invisible;


			// The image
			var imageView = new ImageView(parent.Context);
			imageView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			container.AddView(imageView);

			// Audio Cue Highlight
			_audioHighlight = new ImageView(parent.Context);
			_audioHighlight.SetBackgroundResource(Resource.Drawable.soundpic_small);
			// Sizes are in pixels: a 50 by 50 icon.
			var audioCueLayoutParams = new RelativeLayout.LayoutParams(50, 50);
			audioCueLayoutParams.AddRule(LayoutRules.AlignParentRight);
			audioCueLayoutParams.AddRule(LayoutRules.AlignParentBottom);
			_audioHighlight.LayoutParameters = audioCueLayoutParams;
			_audioHighlight.Visibility = ViewStates.Invisible;

			container.AddView(_audioHighlight);

			// Frame number
			_frameNumber = new TextView(parent.Context);
			var frameNumberLayoutParams = new RelativeLayout.LayoutParams(50, 50);
			frameNumberLayoutParams.AddRule(LayoutRules.AlignParentLeft);
			frameNumberLayoutParams.AddRule(LayoutRules.AlignParentBottom);
			frameNumberLayoutParams.LeftMargin = 8;
			_frameNumber.LayoutParameters = frameNumberLayoutParams;
			_frameNumber.SetTextColor(Color.White);
			_frameNumber.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			container.AddView(_frameNumber);

			// Added last so the border draws above the image and both labels.
			container.AddView(_selectedBorder);

			// The observables are created once here, and each activation subscribes to them and
			// drops its own subscriptions.
			var viewClicked = _view.ClickObservable();
			var viewLongClicked = _view.LongClickObservable();


			this.WhenActivated(
				d =>
				{
					// In case are being re-activated...
					imageView.SetImageBitmap(null);

					d(this.WhenAnyValue(x => x.ViewModel.FrameNumber)
						.Subscribe(x => _frameNumber.Text = x.ToString()));

					// The thumbnail goes in here, so it is released on deactivation along with the
					// subscriptions, or at once if it is loaded after deactivation.
					var thumb = new SerialDisposable();
					d(thumb);
					LoadThumbAsyncThen(cachedThumb =>
						{
							// Assigning first hands ownership to the SerialDisposable, which
							// disposes the thumbnail at once if already disposed, so the check
							// only skips touching the view.
							thumb.Disposable = cachedThumb;
							if (thumb.IsDisposed)
								return;
							imageView.SetImageBitmap(cachedThumb.AndroidBmp);
							// Scale follows the view model's display transform, applied per axis.
							imageView.ScaleX = Helpers.FlipRotateHelper.GetImageScaleX(ViewModel.GetDisplayTransform());
							imageView.ScaleY = Helpers.FlipRotateHelper.GetImageScaleY(ViewModel.GetDisplayTransform());
						});

					d(this.WhenAnyValue(x => x.ViewModel.HasAudioCue)
						.Subscribe(x => _audioHighlight.Visibility = x ? ViewStates.Visible : ViewStates.Invisible));

					// The position is passed as a function, so the current adapter position is
					// read when needed rather than fixed at activation.
					d(ViewModel.Selection.IsSelected(() => this.Holder.AdapterPosition)
						.Subscribe(SetIsSelected));

					// AdapterPosition is read at click time, so a moved row selects where it now
					// is.
					d(viewClicked.Subscribe(_ => ViewModel.Selection.SetSelectionTo(this.Holder.AdapterPosition)));
					d(viewLongClicked.Subscribe(_ => ViewModel.Selection.ExpandRangeToInclude(this.Holder.AdapterPosition)));
				});
		}

		public void SetIsSelected(bool isSelected)
		{
			_selectedBorder.Visibility = isSelected ? ViewStates.Visible : ViewStates.Invisible;
		}

		private Task LoadThumbAsyncThen(Action<CachedBitmap> whenLoaded)
		{
			// The continuation runs on the context captured at call time, the UI thread when
			// called from activation; task.Result rethrows if loading failed.
			return LoadThumbAsync().ContinueWith(
					task => whenLoaded(task.Result),
					System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		private Task<CachedBitmap> LoadThumbAsync()
		{
			return System.Threading.Tasks.Task.Run(
					() =>
					{
						// The stream is disposed as soon as Load returns, so Load must finish
						// reading it; ViewModel is read here on the background thread.
						using (var thumbStream = this.ViewModel.GetThumbStream())
						{
							return _bitmapCache.Load(thumbStream);
						}
					});
		}
	}
}
