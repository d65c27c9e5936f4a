/*
 * Plays every clip of a project full screen on an OpenGL ES 2 surface that is created in code and
 * added to the layout's video area. The background cache, the playback controller and the Finished
 * subscription are all collected in _dCreate and disposed together in OnDestroy. Playback starts
 * after a fixed delay, and the activity closes itself when the view model signals Finished.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using ReactiveUI;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Droid.UI.GLViewControllers;
using System.Threading.Tasks;
using AnimateItMobile.Droid.UI.Helpers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AnimateItMobile.Droid.Widgets;

namespace AnimateItMobile.Droid.UI.Activities
{
	[Activity (Label = "PlayAllClipsActivity")]			
	public class PlayAllClipsActivity : ReactiveAppCompatActivity<PlayAllClipsViewModel>
	{
		AnimateItMobile.Core.DataLayer.DataAccessLayer _dataLayer;
		/// <summary>
		/// This owns the disposables created in OnCreate, so they share the activity's lifetime.
		/// </summary>
		CompositeDisposable _dCreate = new CompositeDisposable();
		BackgroundCache _bgCache;
		Guid _projectId;

		public RelativeLayout PlayAllClipsVideoArea { get; set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			ActivityHelpers.MakeFullscreen(Window);
			ActivityHelpers.MakeLandscape(this);
			_dataLayer = ((AnimationApp)Application).DataLayer;
			_projectId = new Guid(Intent.GetByteArrayExtra ("projectId"));
			ViewModel = new PlayAllClipsViewModel(_dataLayer, _projectId, ((AnimationApp)Application).SoundFilesMirror);

			SetContentView(Resource.Layout.PlayAllClips);
			this.WireUpControls ();

			_bgCache = new BackgroundCache(_dataLayer, _projectId);
			_dCreate.Add(_bgCache);

			var playbackSurface = new GLES2SurfaceView (this);
			PlayAllClipsVideoArea.AddView (playbackSurface);
			
			_dCreate.Add(new PlaybackGLViewController(playbackSurface, ViewModel, _bgCache));

			_dCreate.Add(ViewModel.Finished.Subscribe(_ => {
				this.Finish();
			}));

			TriggerPlayback ();
		}

		protected override void OnResume ()
		{
			base.OnResume ();
		}

		/// <summary>
		/// OnCreate calls this without awaiting it. The context is captured before the await, while
		/// still on the UI thread, so that Post can run StartVideoPlayback back on that thread
		/// after a 1200 ms wait.
		/// </summary>
		public async Task TriggerPlayback ()
		{
			var ctx = SynchronizationContext.Current;

			// OpenGL won't initialize in time, so we have to wait before starting playback
			await Task.Delay (1200);

			ctx.Post (_ => ViewModel.StartVideoPlayback (), null);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			// Disposing releases the cache and the controller and stops listening to Finished.
			_dCreate.Dispose ();
		}

		public override void Finish ()
		{
			base.Finish ();
		}
	}
}
