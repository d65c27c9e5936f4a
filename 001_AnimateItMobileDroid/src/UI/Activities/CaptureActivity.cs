/*
 * Runs the capture screen: it builds a CaptureViewModel from the app's data layer and the project
 * and clip ids in the launching intent, binds buttons and labels to that view model, and hosts a
 * GL surface whose CaptureGLViewController supplies camera frames. A capture request from the view
 * model runs CaptureImpl, which awaits a JPEG from the controller, derives preview and thumbnail
 * encodings and hands all three to StoreCapturedFrame. Button popups edit the shared
 * CameraSettings, and imported images become chroma-key backgrounds. Objects made in OnCreate are
 * released in OnDestroy.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using Android.Graphics;
using Android.Net;
using Android.Media;
using ReactiveUI;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.ViewModel.CaptureScreen;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.UI.GLViewControllers;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.UI.Popups;
using Android.Views;
using AnimateItMobile.Core.Util;

using AnimateItMobile.Droid.Widgets;
using AnimateItMobile.Droid.CameraApi;
using AnimateItMobile.Droid.Billing;

namespace AnimateItMobile.Droid.UI.Activities
{
	[Activity (Label = "CaptureActivity")]			
	public class CaptureActivity : ReactiveAppCompatActivity<CaptureViewModel>
	{
		/// <summary>
		/// Shared application data layer, also handed to the command layer, the background cache,
		/// the view model and the audio player so they all work on the same store.
		/// </summary>
		private DataAccessLayer _dataLayer;
		private CommandLayer _commandLayer;
		private Guid _projectId;
		private int _clipId;
		private BitmapCache _bitmapCache;

		private BackgroundCache _bgCache;

		public CaptureActivity()
		{
		}

		/// <summary>
		/// Holds disposables created in OnCreate; only the frame view controller is added, and it
		/// is disposed first in OnDestroy.
		/// </summary>
		private CompositeDisposable _dCreate = new CompositeDisposable();
		private PlaybackAudioPlayer _audioPlayer;
		/// <summary>
		/// Created with the activity, played on every capture and released in OnDestroy.
		/// </summary>
		private MediaActionSound _mediaActionSound = new MediaActionSound();

		private CaptureGLViewController _frameViewController;
		private CameraSettingsViewModel _cameraSettingsViewModel;

		// control fetcher created by Activity.WireUpControls extension method
		public RelativeLayout CaptureRoot { get; set; }
		public RelativeLayout CameraFeedArea { get; set; }
		public Android.Support.Design.Widget.CoordinatorLayout CaptureCoordinatorLayout { get; set; }

		public ImageButton CaptureUndo { get; set; }
		public ImageButton CaptureRedo { get; set; }
		public ImageView CapturePreviousFrame { get; set; }
		public TextView FrameCountText { get; set; }
		public TextView CentralText { get; set; }
		public Button CentralButton { get; set; }
		public ImageButton BackButton { get; set; }
		public ImageButton TimelapseButton { get; set; }
		public ImageButton CaptureSourceButton { get; set; }
		public ImageButton SourceOptionsButton { get; set; }
		public ImageButton FlipRotateButton { get; set; }
		public ImageButton LastFrameToggle { get; set; }
		public ImageButton OnionSkinningButton { get; set; }
		public ImageButton ChromaKeyButton { get; set; }
		public ImageButton CaptureButton { get; set; }
		public ImageButton ShortPlayButton { get; set; }
		public ImageButton LongPlayButton { get; set; }
		public FixedAspectRatioFrameLayout LhsRatioFrame { get; set; }
		public FixedAspectRatioFrameLayout RhsRatioFrame { get; set; }

		public ImageButton CaptureHelpButton { get; set; }
		public RelativeLayout CaptureHelpOverlay { get; set; }
		public TextView HelpFrameToggle { get; set; }
		public TextView HelpOnionSkinning { get; set; }
		public TextView HelpChromaKey { get; set; }
		public TextView HelpCapture { get; set; }
		public TextView HelpShortPlay { get; set; }
		public TextView HelpPlay { get; set; }
		public TextView HelpShowHelp { get; set; }
		public TextView HelpTimelapse { get; set; }
		public TextView HelpCaptureSourceSettings { get; set; }
		public TextView HelpUndoRedo { get; set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			Console.WriteLine("MTRACE: CaptureActivity.OnCreate");
			ActivityHelpers.MakeFullscreen(Window);
			ActivityHelpers.MakeLandscape(this);
			Window.AddFlags(WindowManagerFlags.KeepScreenOn);
			
			_bitmapCache = new BitmapCache(maxSize: 5);

			_dataLayer = ((AnimationApp)Application).DataLayer;
			// Guid(byte[]) needs exactly 16 bytes, so a missing or malformed projectId extra makes
			// OnCreate throw here.
			_projectId = new Guid(Intent.GetByteArrayExtra("projectId"));
			_clipId = Intent.GetIntExtra("clipId", -1); /* -1 means animation is new and does not exist in DB */
			_commandLayer = new CommandLayer(_dataLayer);
			_bgCache = new BackgroundCache(_dataLayer, _projectId);

			_cameraSettingsViewModel = CameraHelpers.BuildSettingsViewModel();
			// The view model must exist before the audio player, which takes ViewModel.Playback,
			// and before any of the bindings below.
			ViewModel = new CaptureViewModel(_dataLayer, _commandLayer, _projectId, _clipId, _cameraSettingsViewModel);

			_audioPlayer = new PlaybackAudioPlayer(CacheDir, ViewModel.Playback, ((AnimationApp)Application).SoundFilesMirror, _dataLayer, _projectId);
			// SetContentView must run before WireUpControls, which fills the control properties
			// from this layout.
			SetContentView (Resource.Layout.CaptureActivity);

			this.WireUpControls();

			var density = Resources.DisplayMetrics.Density;
			// Converts the pixel height to dp, truncating; for example a 112 px dimension at
			// density 2.0 gives 56 dp.
			int actionBarHeightDP = ((int)(Resources.GetDimensionPixelSize(Resource.Dimension.ActionBarHeight) / density));

			int lhsHeightMultiplier=3;
			int rhsHeightMultiplier=3;

			RhsRatioFrame.AspectWidth=1;
			RhsRatioFrame.AspectHeight=rhsHeightMultiplier;
			// The side frames are 1 wide by 3 high and capped at three action-bar heights, so 56
			// dp gives a 168 dp maximum.
			RhsRatioFrame.MaxHeightDP = rhsHeightMultiplier * actionBarHeightDP;

			LhsRatioFrame.AspectWidth=1;
			LhsRatioFrame.AspectHeight=lhsHeightMultiplier;
			LhsRatioFrame.MaxHeightDP = lhsHeightMultiplier * actionBarHeightDP;

			// Hook up the observables to the ui...

			// Bind a int/string to ui element
			this.OneWayBind(ViewModel, vm => vm.FrameCountText, v => v.FrameCountText.Text);

			this.BindCommand(ViewModel, vm => vm.Back, v => v.BackButton);

			// The toggle's pressed state is pushed straight into ShowLastFrame on each change.
			LastFrameToggle.IsPressed().Subscribe(x => ViewModel.ShowLastFrame = x);

			this.BindCommand(ViewModel, vm => vm.Capture, v => v.CaptureButton);

			this.BindCommand(ViewModel, vm => vm.Playback.TogglePlay, v => v.LongPlayButton);
			this.BindCommand(ViewModel, vm => vm.Playback.ToggleShortPlay, v => v.ShortPlayButton);
			this.OneWayBind(ViewModel, vm => vm.TimelapseCountdown, v => v.CentralText.Text);

			// Subscribe for Playback State Events, SubscribeToPlaying
			ViewModel.Playback.WhenAnyValue(x => x.IsPlaying).Subscribe(isPlaying =>
				{
					// long play button
					LongPlayButton.SetImageResource(isPlaying ? Resource.Drawable.player_stop : Resource.Drawable.player_play);
					// Both play buttons show a stop icon while playing, so either one can stop the
					// current playback.
					ShortPlayButton.SetImageResource(isPlaying ? Resource.Drawable.player_stop : Resource.Drawable.player_playhalf);
				});

			this.OneWayBind(ViewModel, vm => vm.CentralButtonText, v => v.CentralButton.Text);
			// Gone removes the button from layout entirely rather than leaving an empty gap.
			this.OneWayBind(ViewModel, vm => vm.CentralButtonVisible, v => v.CentralButton.Visibility, x => x ? ViewStates.Visible : ViewStates.Gone);
			this.BindCommand(ViewModel, vm => vm.CentralButtonAction, v => v.CentralButton);
			// After the Back command runs, the activity closes itself.
			ViewModel.Back.Subscribe(x => Finish());

			// Register Capture View
			var surfaceView = new GLES2SurfaceView(this);
			// Index 0 puts the GL surface beneath any other children of the camera feed area.
			CameraFeedArea.AddView(surfaceView, 0);

			// ShowMessage and RunOnUiThread are passed in so the controller can report errors and
			// reach the UI thread.
			_frameViewController = new CaptureGLViewController(surfaceView, ViewModel, _cameraSettingsViewModel, _bgCache, ShowMessage, RunOnUiThread);
			_dCreate.Add (_frameViewController);

			// The controller is switched active and inactive as the activity is activated and
			// deactivated.
			Activated.Subscribe(_ => _frameViewController.SetIsActive(true));
			Deactivated.Subscribe(_ => _frameViewController.SetIsActive(false));

			// Capture requests come from the view model rather than the button, so the Capture
			// command and the key handler share this path.
			ViewModel.CaptureRequested.Subscribe(x => CaptureImpl());

			ChromaKeyButton.Click += (s, ev) => 
				{
					var view = new ChromaKeyPopupView(this, ViewModel.CaptureChromaKey, _bgCache);
					PopupAlignment.ShowPopupRight(WindowManager, ChromaKeyButton, view);
				};
			OnionSkinningButton.Click += (s, ev) => 
				{
					var view = new OnionSkinningPopup(this, ViewModel.CameraSettings);
					PopupAlignment.ShowPopupRight(WindowManager, OnionSkinningButton, view);
				};
			CaptureSourceButton.Click += (s, ev) => 
				{
					// A new menu is built on each click, with the current camera checked and any
					// camera that is null disabled.
					var popup = new PopupMenu(this, CaptureSourceButton);
					this.MenuInflater.Inflate(Resource.Menu.captureSource, popup.Menu);

					var settings = ViewModel.CameraSettings;

					if (settings.ActiveCamera != null)
					{
						int targetId = settings.ActiveCamera.IsBackFacing ? Resource.Id.captureBackCam : Resource.Id.captureFrontCam;
						popup.Menu.FindItem(targetId).SetChecked(true);
					}

					popup.Menu.FindItem(Resource.Id.captureFrontCam).SetEnabled(settings.FrontCamera != null);
					popup.Menu.FindItem(Resource.Id.captureBackCam).SetEnabled(settings.BackCamera != null);

					popup.MenuItemClick += (s2, args2) =>
						{
							// Only the two camera items change the active camera; any other item
							// id is ignored.
							switch (args2.Item.ItemId)
							{
								case Resource.Id.captureBackCam:
									settings.ActiveCamera = settings.BackCamera;
									break;

								case Resource.Id.captureFrontCam:
									settings.ActiveCamera = settings.FrontCamera;
									break;
							}
						};

					popup.Show();
				};
			FlipRotateButton.Click += (s, ev) => 
				{
					FlipRotateMenu.Show(this, FlipRotateButton, MenuInflater, ViewModel.CameraSettings);
				};
			SourceOptionsButton.Click += (s, ev) => 
				{
					var view = new CaptureSourceSettingsPopup(this, ViewModel.CameraSettings);
					PopupAlignment.ShowPopupLeft(WindowManager, SourceOptionsButton, view);
				};
			TimelapseButton.Click += (s, ev) => 
				{
					var view = new TimelapsePopup(this, ViewModel.CameraSettings);
					PopupAlignment.ShowPopupAbove(WindowManager, TimelapseButton, view);
				};

			ViewModel.CaptureChromaKey.RequestImportBackground.Subscribe(_ => ImportBackground());

			// A null frame clears the thumbnail; otherwise the thumb is decoded and mirrored
			// through ScaleX and ScaleY to match the frame's display transform.
			ViewModel.WhenAnyValue(x => x.LastFrame).Subscribe(frame => 
				{
					if (null == frame)
					{
						CapturePreviousFrame.SetImageBitmap(null);
					}
					else
					{
						using (var imageStream = frame.GetThumbStream())
						{
							var bitmap = BitmapFactory.DecodeStream(imageStream);
							CapturePreviousFrame.SetImageBitmap(bitmap);
						}

						CapturePreviousFrame.ScaleX = FlipRotateHelper.GetImageScaleX(frame.GetDisplayTransform());
						CapturePreviousFrame.ScaleY = FlipRotateHelper.GetImageScaleY(frame.GetDisplayTransform());
					}
				});

			CaptureUndo.Click += (s, args) => ViewModel.Undo.Execute(null);
			CaptureRedo.Click += (s, args) => ViewModel.Redo.Execute(null);

			// Capture Help stuff
			var preferences = PreferenceManager.GetDefaultSharedPreferences(this);
			// The overlay starts visible in the layout and is hidden only once the flag has been
			// stored.
			var hasSeenHelp = preferences.GetBoolean("hasSeenHelpCapture", false);
			if (hasSeenHelp)
			{
				CaptureHelpOverlay.Visibility = ViewStates.Gone;
			}

			CaptureHelpButton.Click += (s, args) =>
				{
					CaptureHelpOverlay.Visibility = ViewStates.Visible;
				};

			// Tapping the overlay hides it and records the flag, so it no longer appears
			// automatically; Commit writes synchronously.
			CaptureHelpOverlay.Click += (s, args) =>
				{
					CaptureHelpOverlay.Visibility = ViewStates.Gone;
					var editor = preferences.Edit();
					editor.PutBoolean("hasSeenHelpCapture", true);
					editor.Commit();
				};

			// GlobalLayout fires on every layout pass, so help labels are realigned whenever the
			// buttons move or resize.
			CaptureRoot.ViewTreeObserver.GlobalLayout += (s, args) =>
				{
					AlignHelp();
				};
		}

		/// <summary>
		/// Posts to the UI thread so callers on other threads, such as the frame view controller,
		/// can raise the dialog.
		/// </summary>
		private void ShowMessage(string message)
		{
			RunOnUiThread(() =>
				{
					new AlertDialog.Builder(this)
						.SetMessage(message)
						.SetPositiveButton("Ok", (s, e) => {})
						.Show();
				});
		}

		private void AlignHelp()
		{
			// The short-play label is built from PlaybackViewModel.ShortPlayLength so it matches
			// the playback setting.
			HelpShortPlay.Text = string.Format("Play only last {0} frames", PlaybackViewModel.ShortPlayLength);

			HelpOverlayHelper.AlignTextToLeft(CaptureHelpButton, HelpShowHelp);
			HelpOverlayHelper.AlignTextBelowRightAlign(CaptureSourceButton, HelpCaptureSourceSettings);
			HelpOverlayHelper.AlignTextToRight(LastFrameToggle, HelpFrameToggle);
			HelpOverlayHelper.AlignTextToRight(OnionSkinningButton, HelpOnionSkinning);
			HelpOverlayHelper.AlignTextToRight(ChromaKeyButton, HelpChromaKey);
			HelpOverlayHelper.AlignTextToLeft(CaptureButton, HelpCapture);
			HelpOverlayHelper.AlignTextToLeft(ShortPlayButton, HelpShortPlay);
			HelpOverlayHelper.AlignTextToLeft(LongPlayButton, HelpPlay);
			HelpOverlayHelper.AlignTextAbove(TimelapseButton, HelpTimelapse);
			HelpOverlayHelper.AlignTextToLeft(CaptureUndo, HelpUndoRedo);
		}

	/// <summary>
	/// Enter and Space act as shutter keys on key down. Key up is passed to the base class and the
	/// repeats of a held key capture nothing, so each press captures exactly one frame. These keys
	/// return true, so they are consumed and never reach the focused widget.
	/// </summary>
	public override bool DispatchKeyEvent(KeyEvent e)
	{
		if (e.Action == KeyEventActions.Down)
		{
			switch (e.KeyCode)
			{
				case Keycode.Enter:
					if (e.RepeatCount == 0)
						ViewModel.Capture.Execute(null);
					return true;

				case Keycode.Space:
					if (e.RepeatCount == 0)
						ViewModel.Capture.Execute(null);
					return true;
			}
		}

		return base.DispatchKeyEvent(e);
	}

	/// <summary>
	/// Defers entirely to the base class.
	/// </summary>
	public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
	{
		return base.OnKeyDown(keyCode, e);
	}

	/// <summary>
	/// Opens the system chooser for any image type and waits for the result; request code
	/// IntentId.ImportBackground is passed to StartActivityForResultAsync. Cancelling or
	/// returning no data leaves the backgrounds unchanged.
	/// </summary>
	async void ImportBackground()
	{
		var intent = new Intent();
		intent.SetType("image/*");
		intent.SetAction(Intent.ActionGetContent);

		// The tuple carries the result code in Item1 and the returned Intent in Item2.
		var result = await this.StartActivityForResultAsync(Intent.CreateChooser(intent, "Import background"), IntentId.ImportBackground);
		if (result.Item1 == Result.Ok && null != result.Item2)
		{
			var fileUrl = result.Item2.Data;

			using (var imageStream = ContentResolver.OpenInputStream(fileUrl))
			{
				var bitmap = BitmapFactory.DecodeStream(imageStream);

				// DecodeStream returns null when the data cannot be decoded as an image, so the
				// user is told and nothing is added.
				if (null == bitmap)
				{
					ShowMessage("An error occurred opening the selected image");
					return;
				}

				// Convert to JPEG
				var jpegData = ImageHelpers.ImageAsJpeg(bitmap);
				var srcSize = new SizeInt(bitmap.Width, bitmap.Height);
				var previewData = ImageHelpers.RescaleEncode(bitmap, ImageHelpers.GetPreviewSize(srcSize));
				var thumbData = ImageHelpers.RescaleEncode(bitmap, ImageHelpers.GetThumbSize(srcSize));

				bitmap.Recycle();

				ViewModel.CaptureChromaKey.AddBackgroundImage(jpegData, previewData, thumbData);
			}
		}
	}

	async void CaptureImpl()
	{
		// The shutter sound plays before the frame is captured, as immediate feedback.
		_mediaActionSound.Play (MediaActionSoundType.ShutterClick);

		var jpegData = await _frameViewController.CaptureFrame();

		// A null result means no frame was captured, so nothing is stored.
		if (null == jpegData)
		{
			return;
		}

		var bitmap = BitmapFactory.DecodeByteArray(jpegData, 0, jpegData.Length);

		if (null == bitmap)
		{
			// JPEG bytes that cannot be decoded throw instead of storing a frame without preview
			// and thumbnail.
			throw new ApplicationException("Failed to decode JPEG data in CaptureImpl");
		}
	
		// get preview frame
		var sourceSize = new SizeInt(bitmap.Width, bitmap.Height);
		byte[] previewData = ImageHelpers.RescaleEncode(bitmap, ImageHelpers.GetPreviewSize(sourceSize));
		byte[] thumbData = ImageHelpers.RescaleEncode(bitmap, ImageHelpers.GetThumbSize(sourceSize));

		// The full JPEG plus its preview and thumbnail encodings are stored together as one frame.
		ViewModel.StoreCapturedFrame(jpegData, previewData, thumbData);

		// Recycle comes after both rescales because they read the bitmap's pixels.
		bitmap.Recycle();
	}

	protected override void OnResume ()
	{
		// Purchases are synced each time the screen resumes, before the base resume.
		BillingTasks.SyncPurchases(this);
		base.OnResume ();
	}

	protected override void OnPause()
	{
		// The view model is told about the pause before the base class handles it.
		ViewModel.Paused();

		base.OnPause();
	}

	protected override void OnDestroy()
	{
		Console.WriteLine("MTRACE: CaptureActivity.OnDestroy");
		// The controller goes first through _dCreate, then the caches are disposed and nulled and
		// the sound released, with the base call last.
		_dCreate.Dispose();
		_bitmapCache.Dispose();
		_bitmapCache = null;
		_bgCache.Dispose();
		_bgCache = null;
		_mediaActionSound.Release();
		// Call parent implementation last
		base.OnDestroy();
	}
	}
}
