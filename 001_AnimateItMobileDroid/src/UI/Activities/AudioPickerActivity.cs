/*
 * Shows a project's audio clips in a list. Tapping a clip returns its id to the calling activity,
 * and a long press offers rename or delete. The toolbar menu imports a new clip from another app.
 * OnCreate builds the view model from the application's data layer, the project id passed in the
 * intent, and a player, then wires the toolbar and list events. The adapter holds its own list
 * taken from ViewModel.Clips.ToList(), so each change made through the view model is followed by
 * RefreshList to push a fresh copy.
 */
using System;
using System.IO;
using System.Linq;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.UI.Adapters;
using AnimateItMobile.Droid.UI.Helpers;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ReactiveUI;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace AnimateItMobile.Droid.UI.Activities
{
    [Activity(Label = "AudioPickerActivity")]
    public class AudioPickerActivity : ReactiveActivity<AudioPickerViewModel>
    {
        private const int ImportAudioIntent = 100;

        /// <summary>
        /// Member order matters: ShowClipActionPicker casts the tapped item's index straight to
        /// this enum, so it must line up with the actions array.
        /// </summary>
        private enum ClipAction
        {
            Rename,
            Delete
        }

        /// <summary>
        /// Labels for the action dialog. Index 0 becomes ClipAction.Rename and index 1 becomes
        /// ClipAction.Delete.
        /// </summary>
        private string[] actions = {"Rename", "Delete"};

        public ListView AudioClipList { get; set; }
        public Toolbar AppToolbar { get; set; }

        private AudioPickerAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActivityHelpers.MakeFullscreen(Window);
            this.MakeLandscape();

            var dataLayer = ((AnimationApp) Application).DataLayer;
            // The caller passes the project id as a byte array. Guid's constructor throws unless
            // it gets exactly 16 bytes.
            var targetProject = new Guid(Intent.GetByteArrayExtra("projectId"));
            var audioPlayer = new AudioPickerPlayer(dataLayer, targetProject, ((AnimationApp) Application).SoundFilesMirror);

            ViewModel = new AudioPickerViewModel(dataLayer, targetProject, audioPlayer);

            SetContentView(Resource.Layout.activity_audio_picker);
            // Fills AudioClipList and AppToolbar from the inflated layout, so it has to come after
            // SetContentView.
            this.WireUpControls();

            AppToolbar.InflateMenu(Resource.Menu.menu_audio_picker);
            AppToolbar.Background = new ColorDrawable(AppSkuConstants.HeaderColor);
            AppToolbar.SetNavigationIcon(Resource.Drawable.ic_action_arrow_left);
            AppToolbar.Title = "Choose audio clip";

            AppToolbar.NavigationClick += (s, args) =>
            {
                Finish();
            };

            AppToolbar.MenuItemClick += (s, args) =>
            {
                if (args.Item.ItemId == Resource.Id.menuItemImport)
                    ImportAudioImpl();
            };

            this.adapter = new AudioPickerAdapter(this, ViewModel.Clips.ToList());
            AudioClipList.Adapter = this.adapter;
            AudioClipList.ItemClick += (s, e) =>
            {
                // The adapter and ViewModel.Clips share positions only because RefreshList
                // replaces the adapter's copy after every rename, delete or import.
                var clipId = this.adapter[e.Position].ClipId;
                var result = new Intent();
                // The caller must read the result back with this exact key.
                result.PutExtra("selectdClip", clipId);
                SetResult(Result.Ok, result);
                Finish();
            };
            AudioClipList.ItemLongClick += (s, e) =>
            {
                var index = e.Position;

                // The action menu appears only for clips whose ClipId is zero or more.
                // Long-pressing any other clip does nothing.
                if(ViewModel.Clips.ElementAt(index).ClipId >= 0)
                    ShowClipActionPicker(action =>
                    {
                        switch (action)
                        {
                            case ClipAction.Rename:
                                RenameClipImpl(index);
                                break;
                            case ClipAction.Delete:
                                ViewModel.DeleteClip(index);
                                RefreshList();
                                break;
                        }
                    });
            };
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Stops any clip still playing once the screen loses the foreground.
            ViewModel.StopAll();
        }

        private void RenameClipImpl(int index)
        {
            var clip = ViewModel.Clips.ElementAt(index);
            // The dialog opens with the clip's current base name filled in.
            ShowClipRename(clip.BaseName, newName =>
            {
                ViewModel.RenameClip(index, newName);
                RefreshList();
            });
        }

        private void ShowClipActionPicker(Action<ClipAction> actionPicked)
        {
            new AlertDialog.Builder(this)
                .SetTitle("Action")
                .SetItems(this.actions, (s, args) =>
                {
                    // Which is the position of the tapped label in actions. For example, 1 is cast
                    // to ClipAction.Delete.
                    actionPicked((ClipAction) args.Which);
                }).Show();
        }

        private void ShowClipRename(string oldName, Action<string> onNewName)
        {
            var editor = new EditText(this);
            editor.Text = oldName;

            new AlertDialog.Builder(this)
                .SetTitle("Rename audio clip")
                .SetView(editor)
                .SetPositiveButton("Ok", (s, args) =>
                {
                    // The text goes through unchecked, so an empty or unchanged name still reaches
                    // RenameClip.
                    onNewName(editor.Text);
                })
                .SetNegativeButton("Cancel", (s, args) =>
                {
                    // do nothing
                })
                .Show();
        }

        private async void ImportAudioImpl()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.SetType("audio/*");
            intent.SetAction(Intent.ActionGetContent);

            var response = await StartActivityForResultAsync(Intent.CreateChooser(intent, "Import audio clip"), ImportAudioIntent);

            var resultIntent = response.Item2;
            // If no result intent comes back, nothing is imported and the list stays as it is.
            if (resultIntent != null)
            {
                var uri = resultIntent.Data;

                // The provider query, the stream read and the import all run on the UI thread.
                RunOnUiThread(() =>
                {
                    var displayName = GetDisplayName(ContentResolver, uri);

                    // For the display name "song.mp3", title becomes "song" and ext becomes
                    // ".mp3", and the full name goes to ImportFile as well.
                    var title = System.IO.Path.GetFileNameWithoutExtension(displayName);
                    var ext = System.IO.Path.GetExtension(displayName);

                    // The stream is disposed as soon as ImportFile returns, so ImportFile has to
                    // finish reading it before then.
                    using (var stream = ContentResolver.OpenInputStream(uri))
                    {
                        ViewModel.ImportFile(stream, displayName, title, ext);
                    }
                    RefreshList();
                });
            }
        }

        private void RefreshList()
        {
            this.adapter.Update(ViewModel.Clips.ToList());
        }

        /// <summary>
        /// Gets a file name for a picked URI. A content URI asks the provider for its display-name
        /// column and takes the first row. Any other scheme uses the last segment of the URI path.
        /// </summary>
        private static string GetDisplayName(ContentResolver contentResolver, Android.Net.Uri uri)
        {
            if (uri.Scheme == "content")
            {
                var displayNameProj = Android.Provider.MediaStore.Audio.AudioColumns.DisplayName;

                var projection = new[] { displayNameProj };
                
                ICursor cursor = contentResolver.Query(uri, projection, null, null, null);

                // A provider returning no row or no cursor is treated as an error, which would end
                // the import with an exception. The cursor is closed either way.
                try
                {
                    if (cursor != null && cursor.Count != 0)
                    {
                        int cindex = cursor.GetColumnIndexOrThrow(displayNameProj);

                        cursor.MoveToFirst();
                        return cursor.GetString(cindex);
                    }
                    else
                        throw new InvalidOperationException();
                }
                finally
                {
                    cursor?.Close();
                }
            }
            else
                return System.IO.Path.GetFileName(uri.Path);
        }
    }
}
