/*
 * Runs the editor screen for one clip of a project. The project and clip ids come from the
 * launching intent, and the data layer, command layer, caches and view model are built from them
 * in OnCreate. The views are then bound to the view model, and button taps become view-model
 * commands or launches of other activities. Commands the view model raises (Back, ShowClips,
 * SetAudio, ClearAudio, RequestRecordAudio, RequestImportBackground) are subscribed here, and
 * results from launched activities return through OnActivityResult, keyed by request code, back
 * into the view model. OnResume, OnActivityResult and OnDestroy all rely on objects that OnCreate
 * creates.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Billing;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.UI.Adapters;
using AnimateItMobile.Droid.UI.GLViewControllers;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.UI.Popups;
using AnimateItMobile.Droid.Widgets;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Java.Lang;
using Android.Net;
using ReactiveUI;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace AnimateItMobile.Droid.UI.Activities
{
    [Activity(Label = "MainEditorActivity")]
    public class ClipEditorActivity : ReactiveAppCompatActivity<ClipEditViewModel>
    {
        /// <summary>
        /// WireUpControls in OnCreate fills these properties from the inflated layout by matching
        /// each property name to a view id, so they are null until that call.
        /// </summary>
        public RelativeLayout EditorRoot { get; set; }
        public RelativeLayout LiveFeedArea { get; set; }
        public RecyclerView FramesList { get; set; }
        public ImageButton BackButton { get; set; }
        public ImageButton EditorOverflowButton { get; set; }
        public ImageButton ChromaKeyButton { get; set; }
        public ImageButton AudioButton { get; set; }
        public ImageButton TimelineButton { get; set; }
        public ImageButton CaptureButton { get; set; }
        public ImageButton LongPlayButton { get; set; }
        public FixedAspectRatioFrameLayout LhsRatioFrame { get; set; }
        public FixedAspectRatioFrameLayout RhsRatioFrame { get; set; }
        public TextView AddFramesText { get; set; }
        public ImageButton TimelineToStart { get; set; }
        public ImageButton TimelineToEnd { get; set; }
        public ImageButton EditorHelpButton { get; set; }
        public RelativeLayout EditorHelpOverlay { get; set; }
        public TextView HelpFrameActions { get; set; }
        public TextView HelpChromaKey { get; set; }
        public TextView HelpAudio { get; set; }
        public TextView HelpCapture { get; set; }
        public TextView HelpPlay { get; set; }
        public TextView HelpShowHelp { get; set; }

        /// <summary>
        /// Reapplies the fullscreen flags to the decor view each time the window regains focus, for
        /// example after a popup or another activity held it.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (hasFocus)
            {
                ActivityHelpers.MakeFullscreen(Window.DecorView);
            }
        }

        /// <summary>
        /// OnActivityResult tells results apart only by these codes, so the three values must all
        /// differ; the third is taken from IntentId.
        /// </summary>
        const int ClipsListRequestId = 0;
        private const int AudioPickerRequestId = 1;
        private const int ImportBackgroundRequestCode = IntentId.ImportBackground;

        private DataAccessLayer _dataLayer;
        private CommandLayer _commandLayer;
        private Guid _projectId;
        private PlaybackAudioPlayer _audioPlayer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            System.Console.WriteLine("MTRACE: ClipEditorActivity.OnCreate");

            ActivityHelpers.MakeFullscreen(Window);
            ActivityHelpers.MakeLandscape(this);

            _bitmapCache = new BitmapCache(5);

            _dataLayer = ((AnimationApp)Application).DataLayer;

            // Callers must pass "projectId" as the Guid.ToByteArray form, the same form this
            // activity uses when it launches capture, clips, audio picker and record activities.
            _projectId = new Guid(Intent.GetByteArrayExtra("projectId"));
            // -1 is the value used when the launching intent carries no "clipId" extra.
            _clipId = Intent.GetIntExtra("clipId", -1);

            _commandLayer = new CommandLayer(_dataLayer);

            _bgCache = new BackgroundCache(_dataLayer, _projectId);

            // The help overlay opens by itself only the first time; the flag is written at once,
            // so later OnCreate calls find it set and leave HelpVisible alone.
            var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            var hasSeenHelp = prefs.GetBoolean("hasSeenHelpEditor", false);

            ViewModel = new ClipEditViewModel(_dataLayer, _commandLayer, _projectId, _clipId);
            if (!hasSeenHelp)
            {
                ViewModel.HelpVisible = true;
                var editor = prefs.Edit();
                editor.PutBoolean("hasSeenHelpEditor", true);
                editor.Commit();
            }

            // The layout must be inflated before WireUpControls, because the control properties
            // are looked up in it.
            SetContentView(Resource.Layout.LayoutClipEditor);
            this.WireUpControls();

            FramesList.Background = new ColorDrawable(AppSkuConstants.TimelineColor);


            var density = Resources.DisplayMetrics.Density;

            // Turns the strip height from pixels back into dp, e.g. 180 px at density 3 gives 60,
            // because MaxHeightDP below expects dp.
            var referencePreviewHeight = (int)(Resources.GetDimensionPixelSize(Resource.Dimension.clip_editor_frames_height) / density);
            var lhsHeightMultiplier = 3;
            var rhsHeightMultiplier = 2;
            // The right frame gets a 1:2 aspect and a cap of twice the strip height, the left frame
            // 1:3 and three times. For example, a 60dp strip caps them at 120dp and 180dp.
            RhsRatioFrame.AspectWidth = 1;
            RhsRatioFrame.AspectHeight = rhsHeightMultiplier;
            RhsRatioFrame.MaxHeightDP = rhsHeightMultiplier * referencePreviewHeight;

            LhsRatioFrame.AspectWidth = 1;
            LhsRatioFrame.AspectHeight = lhsHeightMultiplier;
            LhsRatioFrame.MaxHeightDP = lhsHeightMultiplier * referencePreviewHeight;

            // Gone rather than Invisible, so the hidden prompt takes no layout space.
            this.OneWayBind(ViewModel, vm => vm.AddFramesMessageVisible, v => v.AddFramesText.Visibility, x => x ? ViewStates.Visible : ViewStates.Gone);

            // A tap on the live feed opens capture only while the add-frames prompt is visible;
            // otherwise the tap does nothing.
            LiveFeedArea.Click += (s, ev) =>
            {
                if (ViewModel.AddFramesMessageVisible)
                {
                    ShowCaptureImpl();
                }
            };

            // A new popup is built on each tap, so the enabled state of export and share follows
            // the current project duration; both stay disabled while that duration is zero.
            EditorOverflowButton.Click += (s, args) =>
            {
                var popup = new PopupMenu(this, EditorOverflowButton);
                popup.MenuInflater.Inflate(Resource.Menu.ClipEditorMenu, popup.Menu);

                var clipsItem = popup.Menu.FindItem(Resource.Id.menu_clips);

                var exportItem = popup.Menu.FindItem(Resource.Id.menu_export);
                var shareItem = popup.Menu.FindItem(Resource.Id.menu_share);
                exportItem.SetEnabled(_dataLayer.GetProjectDuration(_projectId) != TimeSpan.Zero);
                shareItem.SetEnabled(_dataLayer.GetProjectDuration(_projectId) != TimeSpan.Zero);

                // PopupMenu does not show item icons unless forced, so the donut icon on the clips
                // item needs ForceShowIcon.
                if (!InAppPurchaseHelpers.GetIsUpgraded(this))
                {
                    ForceShowIcon(popup);
                    clipsItem.SetIcon(Resource.Drawable.donut);
                }

                popup.MenuItemClick += (s2, args2) =>
                {
                    switch (args2.Item.ItemId)
                    {
                        case Resource.Id.menu_settings:
                            new ProjectSettingsView(this, new ProjectSettingsViewModel(_dataLayer, _projectId));
                            break;
                        case Resource.Id.menu_clips:
                            // The clips list opens only when ShowBuyPageIfNeeded returns false.
                            if (!InAppPurchaseHelpers.ShowBuyPageIfNeeded(this, "BuyClips"))
                            {
                                ViewModel.ShowClips.Execute(null);
                            }
                            break;
                        case Resource.Id.menu_export:
                            ExportShareHelper.Export(this, _projectId, GetProjectAspect());
                            break;
                        case Resource.Id.menu_share:
                            ExportShareHelper.Share(this, _dataLayer, _projectId);
                            break;
                    }
                };
                popup.Show();
            };

            _audioPlayer = new PlaybackAudioPlayer(CacheDir, ViewModel.Playback, ((AnimationApp)Application).SoundFilesMirror, _dataLayer, _projectId);

            // The adapter reads ViewModel.Frames and shares the five-entry bitmap cache; the
            // horizontal layout manager makes the list a side-scrolling timeline.
            _framesAdapter = new FramesViewAdapter(ViewModel.Frames, _bitmapCache);
            FramesList.SetAdapter(_framesAdapter);
            FramesList.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Horizontal, false));

            this.BindCommand(ViewModel, vm => vm.Back, v => v.BackButton);

            CaptureButton.Click += (s, args) => ShowCaptureImpl();

            this.BindCommand(ViewModel, vm => vm.Playback.TogglePlay, v => v.LongPlayButton);

            // Swaps the play button icon between pause and play as IsPlaying changes, since the
            // command binding above does not change the image.
            ViewModel.Playback.WhenAnyValue(x => x.IsPlaying).Subscribe(isPlaying =>
            {
                LongPlayButton.SetImageResource(isPlaying ? Resource.Drawable.pause : Resource.Drawable.play);
            });

            // Executing these commands, whether from a binding or a popup, only reaches the Impl
            // methods through these subscriptions.
            ViewModel.Back.Subscribe(x =>
            {
                Finish();
            });

            ViewModel.ShowClips.Subscribe(x =>
            {
                ShowClipsImpl();
            });

            ViewModel.SetAudio.Subscribe(x =>
            {
                SetAudioImpl();
            });
            ViewModel.ClearAudio.Subscribe(x =>
            {
                ClearAudioImpl();
            });

            var previewView = new GLES2SurfaceView(this);
            // Inserted at child index 0 so it is drawn first, beneath the prompt text and the
            // other children of the live feed area.
            LiveFeedArea.AddView(previewView, 0);

            _frameViewController = new EditorGLViewController(previewView, ViewModel, _bgCache);
            // Added to _dCreate, so the controller is disposed in OnDestroy.
            _dCreate.Add(_frameViewController);

            ChromaKeyButton.Click += (s, ev) =>
            {
                // Chroma key settings apply to the selected frames, so with no selection only a
                // snackbar appears.
                if (!ViewModel.SelectedFrames.Any())
                {
                    Snackbar.Make(LiveFeedArea, @"No frames", Snackbar.LengthShort).Show();
                    return;
                }

                var popup = new ChromaKeyPopupView(this, ViewModel.ChromaKeyViewModel, _bgCache);
                PopupAlignment.ShowPopupRight(WindowManager, ChromaKeyButton, popup);
            };

            TimelineButton.Click += (s, ev) =>
            {
                var popup = new FrameActionsPopupView(this, ViewModel);
                PopupAlignment.ShowPopupRight(WindowManager, TimelineButton, popup);

            };

            AudioButton.Click += (s, ev) =>
            {
                // Realigns the help labels here as well as on global layout.
                AlignHelp();

                var hasSelection = ViewModel.SelectedFrames.Any();


                var popup = new PopupMenu(this, AudioButton);
                // The item ids 0, 1 and 2 equal the AudioMenuItem values, which the switch below
                // casts to match on; all three items share group 0, which is enabled only while
                // frames are selected.
                var setAudio = popup.Menu.Add(0, 0, 0, @"Set Audio");
                popup.Menu.Add(0, 1, 1, @"Clear Audio");
                var record = popup.Menu.Add(0, 2, 2, @"Record Audio...");

                popup.Menu.SetGroupEnabled(0, hasSelection);

                if (!InAppPurchaseHelpers.GetIsUpgraded(this))
                {
                    setAudio.SetIcon(Resource.Drawable.donut);
                    record.SetIcon(Resource.Drawable.donut);
                    ForceShowIcon(popup);
                }

                popup.Show();
                popup.MenuItemClick += (sender, arg) =>
                {
                    switch (arg.Item.ItemId)
                    {
                        // Set and Record go through the purchase check; Clear runs without it.
                        case (int)AudioMenuItem.Set:
                            if (!InAppPurchaseHelpers.ShowBuyPageIfNeeded(this, "BuyAudioSet"))
                            {
                                ViewModel.SetAudio.Execute(null);
                            }
                            break;
                        case (int)AudioMenuItem.Clear:
                            ViewModel.ClearAudio.Execute(null);
                            break;
                        case (int)AudioMenuItem.Record:
                            if (!InAppPurchaseHelpers.ShowBuyPageIfNeeded(this, "BuyAudioRecord"))
                            {
                                ViewModel.RecordAudio.Execute(null);
                            }
                            break;
                    }
                };
            };

            // The chroma-key view model asks for a background, which opens the system image
            // picker; its result comes back in the ImportBackgroundRequestCode branch of
            // OnActivityResult.
            ViewModel.ChromaKeyViewModel.RequestImportBackground.Subscribe(_ => ImportBackground());

            // The record request carries the starting frame index, which RecordAudioImpl forwards.
            ViewModel.RequestRecordAudio.Subscribe(RecordAudioImpl);

            TimelineToStart.Click += (s, e) => FramesList.ScrollToPosition(0);
            TimelineToEnd.Click += (s, e) =>
            {
                FramesList.ScrollToPosition(ViewModel.Frames.Count - 1);
            };

            // Redraws the GL preview whenever the view model signals a change.
            ViewModel.InvalidatePreview.Subscribe(x => _frameViewController.Invalidate());

            this.OneWayBind(ViewModel, vm => vm.HelpVisible, v => v.EditorHelpOverlay.Visibility, x => x ? ViewStates.Visible : ViewStates.Gone);
            EditorHelpButton.Click += (s, args) => ViewModel.HelpVisible = true;
            EditorHelpOverlay.Click += (s, args) => ViewModel.HelpVisible = false;
            // Button positions are known only after layout, so the help labels are realigned after
            // every global layout pass.
            EditorRoot.ViewTreeObserver.GlobalLayout += (s, args) => AlignHelp();
        }

        /// <summary>
        /// Converts the stored aspect data into the ProjectAspectRatio value that export takes.
        /// </summary>
        private ProjectAspectRatio GetProjectAspect()
        {
            return ProjectSettingsViewModel.AspectDataToView(_dataLayer.GetProjectAspectRatio(_projectId));
        }

        /// <summary>
        /// Uses Java reflection to read PopupMenu's private "mPopup" field and call its
        /// setForceShowIcon(true); if the field holds null or the method lookup gives null, it
        /// returns and leaves the icons hidden.
        /// </summary>
        private static void ForceShowIcon(PopupMenu popup)
        {

            var fMenuHelper = popup.Class.GetDeclaredField("mPopup");
            fMenuHelper.Accessible = true;
            var menuHelper = fMenuHelper.Get(popup);
            if (menuHelper == null)
            {
                return;
            }
            var setForceIcons = menuHelper.Class.GetDeclaredMethod("setForceShowIcon", new Class[] { Java.Lang.Boolean.Type });
            if (setForceIcons == null)
            {
                return;
            }
            setForceIcons.Invoke(menuHelper, true);
        }

        private void AlignHelp()
        {
            // Each help label is placed beside its button: on the left for the help, capture and
            // play buttons, on the right for the timeline, chroma key and audio buttons.
            HelpOverlayHelper.AlignTextToLeft(EditorHelpButton, HelpShowHelp);
            HelpOverlayHelper.AlignTextToRight(TimelineButton, HelpFrameActions);
            HelpOverlayHelper.AlignTextToRight(ChromaKeyButton, HelpChromaKey);
            HelpOverlayHelper.AlignTextToRight(AudioButton, HelpAudio);
            HelpOverlayHelper.AlignTextToLeft(CaptureButton, HelpCapture);
            HelpOverlayHelper.AlignTextToLeft(LongPlayButton, HelpPlay);
        }

        /// <summary>
        /// The values double as the menu item ids given to Menu.Add in the audio popup.
        /// </summary>
        private enum AudioMenuItem
        {
            Set = 0,
            Clear = 1,
            Record = 2,

        }

        /// <summary>
        /// Launches recording without waiting for a result; the frames shown are refreshed in
        /// OnResume when the user comes back.
        /// </summary>
        private void RecordAudioImpl(int startIndex)
        {
            var recordAudioActivityIntent = new Intent(this, typeof(RecordAudioActivity));
            recordAudioActivityIntent.PutExtra("projectId", _projectId.ToByteArray());
            recordAudioActivityIntent.PutExtra("clipId", _clipId);
            recordAudioActivityIntent.PutExtra("startIndex", startIndex);
            StartActivity(recordAudioActivityIntent);
        }

        private void ImportBackground()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            // Wraps a get-content request for any image type in a chooser; the picked uri comes
            // back under ImportBackgroundRequestCode.
            StartActivityForResult(Intent.CreateChooser(imageIntent, "Import background"), ImportBackgroundRequestCode);
        }

        private string GetToolbarText()
        {
            var clipsList = _dataLayer.GetClipIds(_projectId);
            var projectName = _dataLayer.GetProjectDetails(_projectId).Name;
            var index = Array.IndexOf(clipsList, _clipId);
            var count = clipsList.Length;
            // The index is zero-based, so the clip at index 1 of three gives "Clip 2 of 3"; a clip
            // id not in the list gives index -1 and so "Clip 0 of 3".
            return string.Format("{0} - Clip {1} of {2}", projectName, index + 1, count);
        }


        private void ClearAudioImpl()
        {
            ViewModel.ClearAudioForSelection();
        }

        private void SetAudioImpl()
        {
            var intent = new Intent(this, typeof(AudioPickerActivity));
            intent.PutExtra("projectId", _projectId.ToByteArray());
            // The picker's answer is read back in the AudioPickerRequestId branch of
            // OnActivityResult.
            StartActivityForResult(intent, AudioPickerRequestId);
        }

        private void ScrollToLastFrame()
        {
            FramesList.ScrollToPosition(ViewModel.Frames.Count - 1);
        }

        /// <summary>
        /// Holds what OnCreate created that must be disposed together in OnDestroy.
        /// </summary>
        CompositeDisposable _dCreate = new CompositeDisposable();
        private int _clipId;
        private BitmapCache _bitmapCache;
        private BackgroundCache _bgCache;
        protected override void OnDestroy()
        {
            System.Console.WriteLine("MTRACE: ClipEditorActivity.OnDestroy");
            // The GL controller, which was given _bgCache, is disposed before that cache is
            // disposed below.
            _dCreate.Dispose();
            ViewModel.ClearFrames();

            _bitmapCache.Dispose();
            _bitmapCache = null;

            _bgCache.Dispose();
            _bgCache = null;

            base.OnDestroy();
        }

        EditorGLViewController _frameViewController;
        FramesViewAdapter _framesAdapter;

        protected override void OnResume()
        {
            base.OnResume();

            // Reloads frames on each resume, so frames added by the capture or record activities
            // show on return.
            ViewModel.RefreshFrames();

            BillingTasks.SyncPurchases(this);
        }

        private void ShowCaptureImpl()
        {
            var capture = new Intent(this, typeof(CaptureActivity));
            capture.PutExtra("projectId", _projectId.ToByteArray());
            capture.PutExtra("clipId", _clipId);
            // Started without a result; new frames are picked up by RefreshFrames in OnResume.
            StartActivity(capture);
        }

        private void ShowClipsImpl()
        {
            var clipslist = new Intent(this, typeof(ClipsListActivity));
            clipslist.PutExtra("projectId", _projectId.ToByteArray());
            clipslist.PutExtra("clipId", _clipId);

            // The current clip id is passed along, and a chosen clip comes back under
            // ClipsListRequestId.
            StartActivityForResult(clipslist, ClipsListRequestId);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The branches are tried in order by request code; the clips and audio branches need
            // only non-null data, while the import branch also needs Result.Ok.
            if (requestCode == ClipsListRequestId && data != null)
            {
                // changed the clip on the list
                int clip = data.GetIntExtra("clipId", -1);
                // -1 means the returned intent named no clip, so the current clip stays.
                if (clip != -1)
                {
                    _clipId = clip;
                    ViewModel.SetClip(clip);
                }
            }
            else if (requestCode == AudioPickerRequestId && data != null)
            {
                // Reads the extra under the key "selectdClip", with 0 when the key is absent.
                var selectedClipNum = data.GetIntExtra("selectdClip", 0);
                ViewModel.SetAudioForSelection(selectedClipNum);
            }
            else if (requestCode == ImportBackgroundRequestCode && data != null && resultCode == Result.Ok)
            {
                var uri = data.Data;
                // The using block closes the stream on both paths, including when decoding fails.
                using (var readStream = ContentResolver.OpenInputStream(uri))
                {
                    var image = BitmapFactory.DecodeStream(readStream);
                    // DecodeStream returns null for data it cannot decode, which gets a message
                    // instead of an exception.
                    if (image == null)
                    {
                        ShowMessage(@"An error occurred opening the selected image");
                    }
                    else
                    {
                        // Three encodings are made from the one decoded bitmap: the full JPEG,
                        // then a preview and a thumbnail rescaled to sizes derived from the
                        // original width and height.
                        var originalByteArray = ImageHelpers.ImageAsJpeg(image);
                        var size = new SizeInt(image.Width, image.Height);

                        var previewSize = ImageHelpers.GetPreviewSize(size);
                        var previewByteArray = ImageHelpers.RescaleEncode(image, previewSize);

                        var thumbSize = ImageHelpers.GetThumbSize(size);
                        var thumbByteArray = ImageHelpers.RescaleEncode(image, thumbSize);

                        // Frees the bitmap's pixels only after all three encodings, since each one
                        // reads from it.
                        image.Recycle();

                        ViewModel.ChromaKeyViewModel.AddBackgroundImage(originalByteArray, previewByteArray, thumbByteArray);
                    }
                }
            }
        }

        private void ShowMessage(string message)
        {
            // Posts the dialog through RunOnUiThread, so it can be called from any thread; the Ok
            // button only dismisses.
            RunOnUiThread(() =>
                new Android.App.AlertDialog.Builder(this).SetMessage(message).
                SetPositiveButton("Ok", (s, e) => { }).Show());
        }
    }
}
