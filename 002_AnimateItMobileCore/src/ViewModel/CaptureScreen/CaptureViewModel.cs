/*
 * Runs the capture screen for one clip of one project. It loads the clip's frames, offers capture,
 * undo and redo commands, and manages an optional time-lapse timer. Capture does not take a
 * picture itself: it raises CaptureRequested, and StoreCapturedFrame stores the resulting JPEG
 * bytes and appends the frame through the undo buffer. The clip's last frame is published as the
 * onion-skin overlay. The camera preview's opacity is worked out from that overlay, ShowLastFrame
 * and the camera transparency setting, so UpdateOnionSkinFrame must run after every change to the
 * clip's frames.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel.CaptureScreen
{
    public class CaptureViewModel : ReactiveObject
    {
        /// <summary>
        /// Lowest camera-preview opacity while a frame is overlaid; transparency is mapped into the
        /// range 0.5 to 1.0.
        /// </summary>
        private const float MinCameraOpacity = 0.5f;
        private readonly DataAccessLayer _dataLayer;
        private readonly CommandLayer _commandLayer;
        private readonly Guid _projectId;
        private int _clipId = -1;
        private readonly Subject<Unit> _captureRequested = new Subject<Unit>();
        private readonly Subject<Unit> _captureComplete = new Subject<Unit>();
        private readonly UndoRedoBuffer _undoRedo = new UndoRedoBuffer();
        private readonly PlaybackViewModel _playbackViewModel;
        private bool _showLastFrame;
        private readonly ReactiveList<FrameViewModel> _frames = new ReactiveList<FrameViewModel>();
        private bool _centralButtonVisible;
        private readonly CameraSettingsViewModel _cameraSettings;
        private float _effectiveCameraOpacity = 1.0f;
        private CaptureTimer _currentCaptureTimer;
        private string _timelapseCountdown = "";
        private string _centralButtonText = "";
        private SizeInt _projectAspect = new SizeInt(1, 1);
        /// <summary>
        /// Holds the frame currently overlaid, or null when the clip is empty. UpdateCameraOpacity
        /// reads its current Value.
        /// </summary>
        private BehaviorSubject<FrameViewModel> _onionSkinFrame = new BehaviorSubject<FrameViewModel>(null);

        public ReactiveCommand<object> Undo { get; private set; }

        public ReactiveCommand<object> Redo { get; private set; }

        public PlaybackViewModel Playback
        {
            get { return _playbackViewModel; }
        }

        public ReactiveCommand<object> Back { get; private set; }

        public ReactiveCommand<object> ToggleOnionSkin { get; private set; }

        public ReactiveCommand<object> Capture { get; private set; }

        public ReactiveCommand<object> CentralButtonAction { get; private set; }

        public IObservable<Unit> CaptureRequested
        {
            get { return _captureRequested; }
        }

        public IObservable<Unit> CaptureComplete
        {
            get { return _captureComplete; }
        }

        public IReadOnlyReactiveList<FrameViewModel> Frames
        {
            get { return _frames; }
        }

        public bool ShowLastFrame
        {
            get { return _showLastFrame; }
            set
            {
                this.RaiseAndSetIfChanged(ref _showLastFrame, value);
                // Runs even when the value did not change, so the opacity is always recomputed
                // from current state.
                UpdateCameraOpacity();
            }
        }

        public float EffectiveCameraOpacity
        {
            get { return _effectiveCameraOpacity; }
            private set { this.RaiseAndSetIfChanged(ref _effectiveCameraOpacity, value); }
        }

        public string TimelapseCountdown
        {
            get { return _timelapseCountdown; }
            private set { this.RaiseAndSetIfChanged(ref _timelapseCountdown, value); }
        }

        public string CentralButtonText
        {
            get { return _centralButtonText; }
            private set { this.RaiseAndSetIfChanged(ref _centralButtonText, value); }
        }

        public bool CentralButtonVisible
        {
            get { return _centralButtonVisible; }
            private set { this.RaiseAndSetIfChanged(ref _centralButtonVisible, value); }
        }

        public SizeInt ProjectAspect
        {
            get { return _projectAspect; }
            private set { this.RaiseAndSetIfChanged(ref _projectAspect, value); }
        }

        /// <summary>
        /// Computed on every read. Adding to _frames does not notify this property, so
        /// StoreCapturedFrame raises the change by hand.
        /// </summary>
        public string FrameCountText
        {
            get
            {
                if (_frames.Count == 1)
                    return "1 frame";
                return String.Format("{0} frames", _frames.Count);
            }
        }

        public FrameViewModel LastFrame
        {
            get { return _frames.Any() ? _frames.Last() : null; }
        }

        public IObservable<FrameViewModel> OnionSkinFrame
        {
            // Consecutive equal values are filtered out, so repeated nulls for an empty clip reach
            // subscribers only once.
            get { return _onionSkinFrame.DistinctUntilChanged(); }
        }

        public CameraSettingsViewModel CameraSettings
        {
            get { return _cameraSettings; }
        }

        public ChromaKeyViewModelBase CaptureChromaKey { get; private set; }

        public CaptureViewModel(DataAccessLayer dataLayer, CommandLayer commandLayer, Guid projectId, int clipId, CameraSettingsViewModel cameraSettings)
        {
            this._dataLayer = dataLayer;
            this._commandLayer = commandLayer;
            this._projectId = projectId;
            this._clipId = clipId;
            this._cameraSettings = cameraSettings;
            // Recomputes the opacity as soon as the user moves the transparency setting.
            cameraSettings.WhenAnyValue(x => x.CameraTransparency).Subscribe(x => { UpdateCameraOpacity(); });
            this._playbackViewModel = new PlaybackViewModel(dataLayer, projectId, clipId);
            CaptureChromaKey = new CaptureChromaKeyViewModel(_dataLayer, _projectId);

            CentralButtonAction = ReactiveCommand.Create();
            CentralButtonAction.Subscribe(x => CentralButtonActionImpl());
            Back = ReactiveCommand.Create();
            ToggleOnionSkin = ReactiveCommand.Create();
            Capture = ReactiveCommand.Create();
            Capture.Subscribe(x => CaptureImpl());
            // Undo and Redo are enabled only while the buffer reports that it has something to
            // undo or redo.
            Undo = ReactiveCommand.Create(_undoRedo.CanUndoObservable);
            Undo.Subscribe(_ => _undoRedo.Undo());
            Redo = ReactiveCommand.Create(_undoRedo.CanRedoObservable);
            Redo.Subscribe(_ => _undoRedo.Redo());

            ProjectAspect = _dataLayer.GetProjectAspectRatio(_projectId);
            // Data-layer notifications are moved onto the context that built this view model
            // before ProjectAspect is changed, so bound views are updated from that context.
            var callbackContext = SynchronizationContext.Current;
            _dataLayer.ProjectAspectChanged.ObserveOn(callbackContext).Subscribe(_ =>
            {
                ProjectAspect = _dataLayer.GetProjectAspectRatio(_projectId);
            });

            // Frames are read from storage once here; after that, _frames is changed only by
            // StoreCapturedFrame's actions.
            var frames = _dataLayer.GetFrameIds(_projectId, _clipId).Select(CreateFrameViewModel);
            _frames.Clear();
            foreach (var frame in frames)
            {
                _frames.Add(frame);
            }
            _playbackViewModel.SetClip(clipId);
            // Also sets the first camera opacity, because the overlay decides which formula
            // applies.
            UpdateOnionSkinFrame();
        }

        public void Paused()
        {
            // Stops any running time lapse so it does not keep requesting captures while the
            // screen is paused.
            StopTimelapse();
        }

        private void CentralButtonActionImpl()
        {
            // The central button is shown only while a time lapse runs, so its only job is to stop
            // the timer.
            if (_currentCaptureTimer != null)
            {
                StopTimelapse();
            }
        }

        private void CaptureImpl()
        {
            // Delay index 0 means capture right away: one request, and any running time lapse is
            // cancelled first.
            if (_cameraSettings.TimelapseDelayIndex == 0)
            {
                if (_currentCaptureTimer != null)
                {
                    StopTimelapse();
                }
                _captureRequested.OnNext(Unit.Default);
            }
            else
            {
                // When a delay is chosen, Capture works as a toggle: it starts a timer if none is
                // running and stops the one that is.
                if (_currentCaptureTimer == null)
                {
                    CentralButtonText = "Stop time lapse";
                    CentralButtonVisible = true;
                    // The selected stop is read as a number of seconds; a stop of 5 requests a
                    // capture every five seconds.
                    var interval = _cameraSettings.TimelapseStops[_cameraSettings.TimelapseDelayIndex];
                    _currentCaptureTimer = new CaptureTimer(TimeSpan.FromSeconds(interval), () =>
                    {
                        _captureRequested.OnNext(Unit.Default);
                    }, remaining =>
                    {
                        // Rounded up so that the display never shows 0 while time remains: 2.3 s
                        // left shows "3".
                        TimelapseCountdown = String.Format("{0}", (int) Math.Ceiling(remaining.TotalSeconds));
                    }, SynchronizationContext.Current);
                }
                else
                {
                    StopTimelapse();
                }
            }
        }

        private void StopTimelapse()
        {
            // Does nothing when no timer runs, so callers may call it without checking first.
            if (_currentCaptureTimer != null)
            {
                _currentCaptureTimer.Dispose();
                _currentCaptureTimer = null;
                TimelapseCountdown = "";
                CentralButtonText = "";
                CentralButtonVisible = false;
            }
        }

        private void UpdateOnionSkinFrame()
        {
            // Reads the clip's frame ids from storage again instead of using _frames, and takes
            // the last stored id as the overlay.
            var frameIds = _dataLayer.GetFrameIds(_projectId, _clipId);
            if (!frameIds.Any())
            {
                this._onionSkinFrame.OnNext(null);
            }
            else
            {
                this._onionSkinFrame.OnNext(CreateFrameViewModel(frameIds.Last()));
            }
            UpdateCameraOpacity();
        }

        private void UpdateCameraOpacity()
        {
            // No frame to overlay: the clip has no frames.
            if (_onionSkinFrame.Value == null)
            {
                EffectiveCameraOpacity = 1.0f;
            }
            else
            {
                if (ShowLastFrame)
                {
                    // The last frame is shown in place of the camera, so the preview is hidden
                    // completely.
                    EffectiveCameraOpacity = 0.0f;
                }
                else
                {
                    // Transparency is a percentage. For example, 40 gives value 0.6, then 0.6 ×
                    // 0.5 + 0.5 = 0.8; 0 gives 1.0 and 100 gives 0.5.
                    var value = 1.0f - (_cameraSettings.CameraTransparency / 100.0f);
                    EffectiveCameraOpacity = value * MinCameraOpacity + MinCameraOpacity;
                }
            }
        }

        private FrameViewModel CreateFrameViewModel(int frameId)
        {
            return new FrameViewModel(_dataLayer, _projectId, frameId, null);
        }

        /// <summary>
        /// The frame is stored once, outside undo/redo; only adding it to the clip is undoable.
        /// Undo deletes the frame, which DeleteFrame only takes out of the clip, so redo appends the
        /// same id again.
        /// </summary>
        public void StoreCapturedFrame(byte[] rawJpeg, byte[] previewJpeg, byte[] thumbJpeg)
        {
            // Stores the images together with the capture orientation and the current chroma-key
            // background and settings, and returns the new frame's id.
            var newFrameId = _dataLayer.CaptureFrame(_projectId, rawJpeg, previewJpeg,
                thumbJpeg, _cameraSettings.CaptureOrientation, CaptureChromaKey.BackgroundImage, CaptureChromaKey.ChromaConfig);
            // Shared by both actions, so undo removes the view model that was created by the last
            // append.
            FrameViewModel frameViewModel = null;
            _undoRedo.Execute(() =>
            {
                _dataLayer.AppendFrameToClip(_projectId, newFrameId, _clipId);
                frameViewModel = CreateFrameViewModel(newFrameId);
                _frames.Add(frameViewModel);
                this.RaisePropertyChanged("FrameCountText");
                this.RaisePropertyChanged("LastFrame");
                // Raised after both an append and its undo, so listeners are told of any change in
                // the frame list.
                _captureComplete.OnNext(Unit.Default);
                // Called last, after storage and the list have changed, so the overlay and the
                // opacity follow the new last frame.
                UpdateOnionSkinFrame();
            }, () =>
            {
                _dataLayer.DeleteFrame(_projectId, newFrameId);
                _frames.Remove(frameViewModel);
                this.RaisePropertyChanged("FrameCountText");
                this.RaisePropertyChanged("LastFrame");
                _captureComplete.OnNext(Unit.Default);
                UpdateOnionSkinFrame();
            });
        }
    }
}
