/*
 * Binds one audio clip row. It shows the clip name once and runs the view model's PlayClip command
 * on each click of the play button. It swaps the button image between stop and play as IsPlaying
 * changes. Both subscriptions sit in one CompositeDisposable, released by Dispose.
 */
using System;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.ReactiveUIExtras;
using ReactiveUI;
using System.Reactive.Disposables;

namespace AnimateItMobile.Droid.UI.ListItems
{
	public class AudioItemViewHolder : IDisposable
	{
		public TextView AudioClipName {get;private set;}
		public ImageButton AudioClipPlay { get; private set; }
		CompositeDisposable _disposables;

		public AudioItemViewHolder(View view, AudioClipViewModel viewModel)
		{
			_disposables = new CompositeDisposable ();
			AudioClipName = view.FindViewById<TextView> (Resource.Id.audio_name);
			AudioClipPlay = view.FindViewById<ImageButton> (Resource.Id.audio_play);
			// The play button stays out of focus handling but still takes clicks.
			AudioClipPlay.Focusable = false;
			AudioClipPlay.FocusableInTouchMode = false;
			AudioClipPlay.Clickable = true;
			AudioClipName.Text = viewModel.Name;
			_disposables.Add (AudioClipPlay
				.ClickObservable ()
				.Subscribe (_ => viewModel.PlayClip.Execute (null)));
			_disposables.Add (viewModel.WhenAnyValue (vm => vm.IsPlaying).Subscribe (isPlaying => AudioClipPlay.SetImageResource (isPlaying ? Resource.Drawable.media_stop : Resource.Drawable.media_play)));
		}

		public void Dispose ()
		{
			_disposables.Dispose ();
		}
	}
}
