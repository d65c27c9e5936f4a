/*
 * Screen for recording audio against a clip. It reads the project id, clip id and start index from
 * the launching intent, builds a RecordAudioViewModel over the shared data layer, and hosts a GL
 * playback surface driven by that view model. Record, play and keep buttons are bound to
 * view-model commands, with their labels following the view model. The activity finishes when the
 * view model signals Finished. Disposables created in OnCreate are collected in _dCreate and
 * released together in OnDestroy.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using AnimateItMobile.Core;
using System;
using System.Reactive.Disposables;
using AnimateItMobile.Droid.UI.Helpers;
using AnimateItMobile.Droid.ReactiveUIExtras;
using AnimateItMobile.Droid.Widgets;
using AnimateItMobile.Droid.UI.GLViewControllers;
using ReactiveUI;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.CommandInterface;
using System.Reactive;

namespace AnimateItMobile.Droid.UI.Activities {
    [Activity(Label = "RecordAudioActivity")]
    public class RecordAudioActivity : ReactiveAppCompatActivity<RecordAudioViewModel> {

        public RelativeLayout RecordAudioVideoArea {
            get; set;
        }
        public Button RecordAudioRecord {
            get; set;
        }
        public Button RecordAudioPlay {
            get; set;
        }
        public Button RecordAudioKeep {
            get; set;
        }

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            ActivityHelpers.MakeFullscreen(this.Window);
            this.MakeLandscape();
            _dataLayer = ((AnimationApp)this.Application).DataLayer;

            // A missing projectId extra gives a null array, and the Guid constructor then throws.
            // A missing clipId becomes -1, and a missing startIndex becomes 0.
            this._projectId = new Guid(this.Intent.GetByteArrayExtra("projectId"));
            this._clipId = this.Intent.GetIntExtra("clipId", -1);
            this._startIndex = this.Intent.GetIntExtra("startIndex", 0);
            this._commandLayer = new CommandLayer(this._dataLayer);
            ViewModel = new RecordAudioViewModel(this._dataLayer, this._projectId, this._clipId, this._startIndex);
            SetContentView(Resource.Layout.RecordingCameraView);
            this.WireUpControls();

            //Control stuff
            this._bgCache = new BackgroundCache(this._dataLayer, this._projectId);
            // The background cache is shared with the playback controller and is disposed with it
            // through _dCreate.
            this._dCreate.Add(this._bgCache);

            GLES2SurfaceView playbackSurface = new GLES2SurfaceView(this);
            RecordAudioVideoArea.AddView(playbackSurface);
            //Playback
            _dCreate.Add(new PlaybackGLViewController(playbackSurface, ViewModel, _bgCache));

            //Recording Button
            this.BindCommand(ViewModel, vm => vm.RecordOrStop, v => v.RecordAudioRecord);
            this.BindCommand(ViewModel, vm => vm.PlayOrStop, v => v.RecordAudioPlay);
            this.BindCommand(ViewModel, vm => vm.Keep, v => v.RecordAudioKeep);

            this.OneWayBind(ViewModel, vm => vm.RecordCommandText, v => v.RecordAudioRecord.Text);

            this.OneWayBind(ViewModel, vm => vm.PlayCommandText, v => v.RecordAudioPlay.Text);

            // Finish also disposes the view model, so Finished both closes the activity and
            // releases its view model.
            ViewModel.Finished.Subscribe(_ => {
                this.Finish();
            });
        }

        /// <summary>
        /// Holds the disposables made in OnCreate so OnDestroy can release them in one call.
        /// </summary>
        CompositeDisposable _dCreate = new CompositeDisposable();
        DataAccessLayer _dataLayer;
        CommandLayer _commandLayer;
        BackgroundCache _bgCache;
        Guid _projectId;
        int _clipId;
        int _startIndex;

        protected override void OnDestroy() {
            base.OnDestroy();
            this._dCreate.Dispose();
        }

        /// <summary>
        /// The view model is disposed right after base.Finish, whether Finish is reached from
        /// Finished or from elsewhere.
        /// </summary>
        public override void Finish() {
            base.Finish();
            ViewModel.Dispose();
        }
    }
}
