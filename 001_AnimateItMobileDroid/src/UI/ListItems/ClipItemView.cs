/*
 * Inflates one clip list row and, on each activation, binds the clip name and the open command to
 * it. It then decodes the poster frame on a background thread and shows it on the UI thread. A
 * LifetimeSource, ended when the row deactivates, tells the late callback whether the row is still
 * active and owns the bitmap's disposal.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using ReactiveUI;
using ReactiveUI.Android.Support;
using TwistedOak.Util;

namespace AnimateItMobile.Droid.UI.ListItems
{
	public class ClipItemView : RecyclerViewView<ClipItemViewModel>
	{
		private readonly View _view;

		public override View View
		{
			get { return _view; }
		}

		public TextView ClipName { get; set; }

		public ImageView ClipPosterFrame { get; set; }

		public ClipItemView(ViewGroup parent)
		{
			_view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout._ClipItemView, parent, false);
			ClipName = _view.FindViewById<TextView>(Resource.Id.clip_name);
			ClipPosterFrame = _view.FindViewById<ImageView>(Resource.Id.clip_posterframe);

			this.WhenActivated(
				d =>
				{
					d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.ClipName.Text));
					d(this.BindCommand(ViewModel, vm => vm.OpenClip, v => v.View));

					// The placeholder covers the row until the poster arrives, so a reused row
					// does not show its old image meanwhile.
					ClipPosterFrame.SetImageResource(Resource.Drawable.icon_noclipselected);

					var active = new LifetimeSource();
					// Registering EndLifetime with the activation disposables means deactivation
					// kills the lifetime checked below.
					d(System.Reactive.Disposables.Disposable.Create(active.EndLifetime));

					LoadPosterFrameAsyncThen(cachedImage =>
					{
						// A poster loaded after deactivation is dropped, so a recycled view never
						// shows another clip's poster.
						if (active.Lifetime.IsDead)
						{
							cachedImage?.Dispose();
							return;
						}

						if (cachedImage != null)
						{
							// The bitmap is freed when this activation ends, not when a later one
							// does.
							active.Lifetime.WhenDead(cachedImage.Dispose);
							ClipPosterFrame.SetImageBitmap(cachedImage.AndroidBmp);
						}
						else
						{
							ClipPosterFrame.SetImageResource(Resource.Drawable.icon_noclipselected);
						}
					});
				});
		}

		private Task LoadPosterFrameAsyncThen(Action<CachedBitmap> whenLoaded)
		{
			// The continuation runs on the context captured at call time, the UI thread when
			// called from activation; task.Result rethrows if decoding failed.
			return LoadPosterFrameAsync().ContinueWith(
				task => whenLoaded(task.Result),
				System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		private Task<CachedBitmap> LoadPosterFrameAsync()
		{
			return System.Threading.Tasks.Task.Run(
				() =>
				{
					// A null stream gives a null result, which the callback turns into the
					// placeholder.
					using (var thumbStream = this.ViewModel.GetPosterFrameStream())
					{
						if (thumbStream == null)
							return null;
						return CachedBitmap.NoCache(BitmapFactory.DecodeStream(thumbStream));
					}
				});
		}
	}
}
