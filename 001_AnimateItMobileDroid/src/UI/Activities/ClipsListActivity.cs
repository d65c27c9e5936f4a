/*
 * Shows a project's clips as a vertical list and lets the user swipe a clip to delete it with an
 * undo option, play all clips, pick or clear background audio, and export or share the project.
 * The project arrives as Guid bytes in the "projectId" extra, and the same bytes are passed on to
 * the play-all and audio-picker screens. The screen reports back to its caller by finishing with
 * an Ok result whose "clipId" extra names the clip to open. That happens when ViewModel.OpenClip
 * emits, and also on back when ClipsViewModel.BeforeBack returns a clip id.
 */
using System;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using AnimateItMobile.Droid.ReactiveUIExtras;
using ReactiveUI;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Droid.UI.Adapters;
using AnimateItMobile.Droid.UI.Helpers;
using Android.Views;
using Android.Widget;

namespace AnimateItMobile.Droid.UI.Activities
{
	[Activity (Label = "ClipsListActivity")]
	public class ClipsListActivity : ReactiveAppCompatActivity<ClipsViewModel>
	{
		const int AudioPickerRequestId = 1;
		AnimateItMobile.Core.DataLayer.DataAccessLayer dataLayer;
		private Guid _projectId;

		public RelativeLayout ProjectAudioPanel { get; set; }
		public TextView ProjectAudioText { get; set; }
		public Android.Widget.Button ProjectAudioRemove { get; set; }
		public RecyclerView ClipsListView { get; set; }
		public Android.Support.Design.Widget.FloatingActionButton NewClipButton { get; set; }
		public Android.Support.V7.Widget.Toolbar AppToolbar { get; set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			ActivityHelpers.MakeFullscreen(Window);
			ActivityHelpers.MakeLandscape(this);
			dataLayer = ((AnimationApp)Application).DataLayer;
			// The extra must hold exactly 16 bytes, because the Guid constructor throws on a null
			// or wrong-length array.
			_projectId = new Guid(Intent.GetByteArrayExtra ("projectId"));
			// This is -1 when the caller supplies no clip id, and the value is handed as is to the
			// view model.
			var clipId = Intent.GetIntExtra ("clipId", -1);
			ViewModel = new ClipsViewModel(dataLayer, _projectId, clipId);

			SetContentView (Resource.Layout.ClipsListView);
			// This fills the view properties from the inflated layout, so it must follow
			// SetContentView and come before any use of those properties.
			this.WireUpControls ();

			AppToolbar.SetNavigationIcon (Resource.Drawable.header_back);

			AppToolbar.Title = "Clips";
			// The toolbar back arrow goes through EndActivity, the same path as the hardware back
			// button.
			AppToolbar.NavigationClick += (s, args) => EndActivity ();

			AppToolbar.InflateMenu (Resource.Menu.ClipsMenu);
			AppToolbar.Background = new ColorDrawable (AppSkuConstants.HeaderColor);

			IMenuItem export_menuitem = AppToolbar.Menu.FindItem (Resource.Id.ClipsMenu_Export);
			IMenuItem share_menuitem = AppToolbar.Menu.FindItem (Resource.Id.ClipsMenu_Share);

			// Both items are set once here from the project's duration, so a project whose
			// duration is zero gets export and share greyed out.
			export_menuitem.SetEnabled(dataLayer.GetProjectDuration(_projectId) != TimeSpan.Zero);
			share_menuitem.SetEnabled(dataLayer.GetProjectDuration(_projectId) != TimeSpan.Zero);

			AppToolbar.MenuItemClick += (s, args) => {
				switch (args.Item.ItemId) {
				case Resource.Id.ClipsMenu_PlayAll:
					ClipsPlayAllImpl();
					break;
				case Resource.Id.ClipsMenu_Audio:
					SetBackgroundMusicImpl ();
					break;
				case Resource.Id.ClipsMenu_Export:
					ExportShareHelper.Export(this, _projectId, GetProjectAspect());
					break;
				case Resource.Id.ClipsMenu_Share:
					ExportShareHelper.Share(this, dataLayer, _projectId);
					break;
				}
			};

			ClipsListView.SetAdapter(new ClipsViewAdapter(ViewModel.Clips));
			ClipsListView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

			// The callback receives DeleteImpl, so a swipe deletes through the view model and then
			// shows the undo snackbar.
			var itemTouchHelperCallback = new ClipsTouchHelperCallback(ViewModel, DeleteImpl);
			var itemTouchHelper = new ItemTouchHelper(itemTouchHelperCallback);
			itemTouchHelper.AttachToRecyclerView(ClipsListView);

			// OpenClip emits a clip id, which is cast to int and returned to the caller as this
			// screen's result.
			ViewModel.OpenClip.Subscribe (x => OpenClipImpl ((int)x));

			this.BindCommand (ViewModel, x => x.NewClip, x => x.NewClipButton);

			this.OneWayBind (ViewModel, 
				x => x.ProjectAudioText,
				x => x.ProjectAudioText.Text
			);

			ProjectAudioRemove.Click += (s, e) => ClearBackgroundMusicImpl ();

			this.OneWayBind (ViewModel, x => x.HasProjectAudio, 
				x => x.ProjectAudioPanel.Visibility,
				x => x ? ViewStates.Visible : ViewStates.Gone);
		}

		AnimateItMobile.Core.ViewModel.ProjectAspectRatio GetProjectAspect() {
			return AnimateItMobile.Core.ViewModel.ProjectSettingsViewModel.AspectDataToView (dataLayer.GetProjectAspectRatio (_projectId));
		}
				
		void ClipsPlayAllImpl()
		{
			Android.Content.Intent intent = new Android.Content.Intent (this, typeof (PlayAllClipsActivity));
			intent.PutExtra ("projectId", _projectId.ToByteArray ());
			StartActivity (intent);
		}

		async void SetBackgroundMusicImpl() 
		{
			Android.Content.Intent intent = new Android.Content.Intent (this, typeof (AudioPickerActivity));
			intent.PutExtra ("projectId", _projectId.ToByteArray());
			// The pair's Item2 is the Intent returned by the picker, and it is null when the
			// picker sends no data, so in that case the audio stays unchanged.
			var pickData = await this.StartActivityForResultAsync (intent, AudioPickerRequestId);
			if (pickData.Item2 != null) {
				// A missing extra gives clip id 0.
				var clipId = pickData.Item2.GetIntExtra ("selectdClip", 0);
				ViewModel.SetAudio (clipId);
			}
		}

		void ClearBackgroundMusicImpl() 
		{
			ViewModel.ClearAudio ();
		}

		public override void OnBackPressed ()
		{
			EndActivity ();
		}



		void EndActivity ()
		{
			// BeforeBack returns a nullable clip id. With null, the activity finishes without
			// setting a result; otherwise leaving reports that clip exactly as if it had been
			// opened.
			var newClip = ViewModel.BeforeBack ();
			if (newClip == null) {
				Finish ();
			} else {
				OpenClipImpl (newClip.Value);
			}
		}

		void DeleteImpl(int index) {
			// DeleteClip removes the clip and returns a delegate that restores it, and the
			// snackbar's undo action calls that delegate.
			var undo = ViewModel.DeleteClip (index);

			// The snackbar's length is indefinite, so the undo action stays until dismissed or
			// replaced.
			Android.Support.Design.Widget.Snackbar.Make(ClipsListView, "Clip deleted", Android.Support.Design.Widget.Snackbar.LengthIndefinite)
						.SetAction("undo", (view) => undo())
						.Show();
		}

		void OpenClipImpl(int clipId)
		{
			Intent clipIntent = new Intent();
			clipIntent.PutExtra ("clipId", clipId);
			// The caller reads the chosen clip from the "clipId" extra of this Ok result.
			SetResult(Result.Ok, clipIntent);
			Finish ();
		}
	}
}
