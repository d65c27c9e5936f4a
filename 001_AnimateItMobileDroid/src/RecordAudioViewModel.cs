/*
 * Records a voice take for one frame of a clip while the clip's frames play from that frame, lets
 * the user play the take back, and stores a kept take as that frame's audio cue. RecordingState
 * (Stopped, Recording, Playing) and HasRecording drive which commands are enabled and what the
 * Record and Play buttons say. Recording and playback are each tied to a LifetimeSource. Ending
 * that source stops the capture or the player, and Stop ends both and swaps in fresh sources. Keep
 * copies the take into the data layer, sets the cue and raises Finished. Dispose stops everything
 * and removes the take.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Audio;
using AnimateItMobile.Droid.UI.GLViewControllers;
using NAudio.Wave;
using ReactiveUI;
using TwistedOak.Util;

namespace AnimateItMobile.Droid
{
    public class RecordAudioViewModel : ReactiveObject, IPlaybackViewModel, IDisposable
    {
        /// <summary>
        /// An ended lifetime stays ended, so each source is replaced right after EndLifetime to
        /// give the next capture or playback a live one.
        /// </summary>
        private LifetimeSource recordingLifetimeSource = new LifetimeSource();
        private LifetimeSource playbackLifetimeSource = new LifetimeSource();
        private Subject<Unit> finished = new Subject<Unit>();

        private readonly DataAccessLayer dataLayer;
        private readonly Guid projectId;
        private readonly int clipId;
        private readonly int frameIndex;
        private PlaybackSession playbackSession;
        private IDisposable playbackSessionSubscription;

        private bool _hasRecording;
        private string _recordingPath;
        private AudioRecordingState _recordingState;
        private string _recordCommandText = "";
        private string _playCommandText = "";
        private int _currentFrameIndex;
        private bool isDisposed;

        public RecordAudioViewModel(DataAccessLayer dataLayer, Guid projectId, int clipId, int frameIndex)
        {
            this.dataLayer = dataLayer;
            this.projectId = projectId;
            this.clipId = clipId;
            this.frameIndex = frameIndex;
            this.ProjectAspect = dataLayer.GetProjectAspectRatio(projectId);

            // Enablement comes from HasRecording and RecordingState. Record stays enabled while
            // recording so it can act as stop, Play stays enabled while playing for the same
            // reason, and Keep needs a stopped state and a take.
            RecordOrStop = ReactiveCommand.Create(MakeButtonEnabled(RecordButtonEnabled));
            RecordOrStop.Subscribe(_ => RecordImpl());

            PlayOrStop = ReactiveCommand.Create(MakeButtonEnabled(PlayButtonEnabled));
            PlayOrStop.Subscribe(_ => PlayImpl());

            Keep = ReactiveCommand.Create(MakeButtonEnabled(KeepButtonEnabled));
            Keep.Subscribe(_ => KeepImpl());

            // Only the Recording state turns the Record label into "Stop"; the next subscription
            // does the same for Play with the Playing state.
            this.WhenAnyValue(vm => vm.RecordingState)
                .Select(RecordButtonLabel)
                .Subscribe(x => RecordCommandText = x);

            this.WhenAnyValue(vm => vm.RecordingState)
                .Select(PlayButtonLabel)
                .Subscribe(x => PlayCommandText = x);

            // frameIndex is a position in this clip's frame id list, not a frame id. Frames covers
            // only this clip.
            var frameIds = dataLayer.GetFrameIds(projectId, clipId);
            Frames = frameIds.Select(CreateFrameViewModel).ToList();
            CurrentFrameIndex = frameIndex;
        }

        private FrameViewModel CreateFrameViewModel(int frameId)
        {
            return new FrameViewModel(dataLayer, projectId, frameId, null);
        }

        public bool HasRecording
        {
            get => _hasRecording;
            private set => this.RaiseAndSetIfChanged(ref _hasRecording, value);
        }

        public string RecordingPath
        {
            get => _recordingPath;
            private set => this.RaiseAndSetIfChanged(ref _recordingPath, value);
        }

        public AudioRecordingState RecordingState
        {
            get => _recordingState;
            private set => this.RaiseAndSetIfChanged(ref _recordingState, value);
        }

        public string RecordCommandText
        {
            get => _recordCommandText;
            private set => this.RaiseAndSetIfChanged(ref _recordCommandText, value);
        }

        public string PlayCommandText
        {
            get => _playCommandText;
            private set => this.RaiseAndSetIfChanged(ref _playCommandText, value);
        }

        public int CurrentFrameIndex
        {
            get => _currentFrameIndex;
            set => this.RaiseAndSetIfChanged(ref _currentFrameIndex, value);
        }

        public IObservable<Unit> Finished => finished;

        /// <summary>
        /// Stops a recording or playback in progress, then removes the take. A take still being
        /// written is removed once its capture has ended.
        /// </summary>
        public void Dispose()
        {
            isDisposed = true;
            Stop();
            DeleteRecording();
        }

        private void DeleteRecording()
        {
            // During a recording HasRecording is still false and the path is not yet known, so
            // nothing is deleted then. RecordImpl handles that case after its await.
            if (RecordingState == AudioRecordingState.Stopped && HasRecording)
            {
                File.Delete(RecordingPath);
                RecordingPath = null;
                HasRecording = false;
            }
        }

        private void KeepImpl()
        {
            if (!HasRecording)
            {
                return;
            }

            // The clip's position among the project's clips is used only in the take's name.
            // IndexOf gives -1 if the clip is not listed.
            var clipIndex = dataLayer.GetClipIds(projectId).ToList().IndexOf(clipId);
            var frameId = dataLayer.GetFrameIds(projectId, clipId)[frameIndex];
            var name = $"Recording: clip {clipIndex}, frame {frameIndex}";
            var contentType = "recording";
            var extension = Path.GetExtension(RecordingPath);

            using (var fsInStream = new FileStream(RecordingPath, FileMode.Open, FileAccess.Read))
            {
                var fileId = dataLayer.AddAudioFile(projectId, fsInStream, name, contentType, extension);

                // The cue starts at a zero time offset, so the take begins as the frame is
                // reached.
                dataLayer.SetFrameAudioCue(projectId, frameId, fileId, TimeSpan.Zero, null);
            }

            // Finished fires only after a take is stored. With no take, KeepImpl returns without
            // signalling.
            finished.OnNext(Unit.Default);
        }

        private void StopVideoPlayback()
        {
            if (playbackSession != null)
            {
                playbackSession.Dispose();
                playbackSession = null;
            }

            // Returns the display to the frame the take is anchored to, not to the clip's first
            // frame.
            CurrentFrameIndex = frameIndex;
        }

        private void StartVideoPlayback()
        {
            var frameIds = this.dataLayer.GetFrameIds(this.projectId, this.clipId);
            
            // Playback starts at frameIndex so the take lines up with the frame it will be cued
            // on.
            playbackSession = new PlaybackSession(dataLayer, projectId, frameIds, frameIndex);
            playbackSession.CurrentFrame.Subscribe(x => CurrentFrameIndex = x);
        }

        private async void RecordImpl()
        {
            // A press while not stopped acts as the stop button.
            if (RecordingState != AudioRecordingState.Stopped)
            {
                Stop();
                return;
            }

            // A new recording replaces the previous take, whose file is deleted first.
            DeleteRecording();

            recordingLifetimeSource.EndLifetime();
            recordingLifetimeSource = new LifetimeSource();
            RecordingState = AudioRecordingState.Recording;

            StartVideoPlayback();

            // The path arrives only once the capture has finished, after Stop has ended this
            // lifetime.
            var path = await AudioCaptureSession.Start(recordingLifetimeSource.Lifetime);
            // These are set only after capture ends, so Play and Keep stay disabled for the whole
            // recording.
            RecordingPath = path;
            HasRecording = true;
            // If Dispose ran during the await, its DeleteRecording found HasRecording false and
            // did nothing, so the file is removed here instead.
            if (isDisposed)
                DeleteRecording();
        }

        private void PlayImpl()
        {
            if (RecordingState != AudioRecordingState.Stopped)
            {
                Stop();
                return;
            }

            if (!HasRecording)
            {
                return;
            }

            // Setting Playing first turns the Play label into "Stop" and disables Record and Keep.
            RecordingState = AudioRecordingState.Playing;
            // WaveFileReader parses the file as WAV, so takes must be WAV files.
            var wavStream = new WaveFileReader(RecordingPath);
            StartVideoPlayback();
            // Stop ends this lifetime to cut playback short. The callback resets the frames and
            // the state when the player reports completion.
            AndroidAudioPlayer.PlayStream(wavStream, playbackLifetimeSource.Lifetime, () =>
            {
                StopVideoPlayback();
                RecordingState = AudioRecordingState.Stopped;
            });
        }

        /// <summary>
        /// Both lifetimes are ended whichever one is active, because the same Stop serves both
        /// buttons and Dispose.
        /// </summary>
        private void Stop()
        {
            StopVideoPlayback();
            recordingLifetimeSource.EndLifetime();
            recordingLifetimeSource = new LifetimeSource();

            playbackLifetimeSource.EndLifetime();
            playbackLifetimeSource = new LifetimeSource();

            RecordingState = AudioRecordingState.Stopped;
        }

        private IObservable<bool> MakeButtonEnabled(Func<Tuple<bool,AudioRecordingState>, bool> enabledFunc)
        {
            // Item1 is HasRecording and Item2 is RecordingState. A new tuple is emitted whenever
            // either changes.
            return this.WhenAnyValue(vm => vm.HasRecording, vm => vm.RecordingState)
                .Select(enabledFunc);
        }

        private static bool PlayButtonEnabled(Tuple<bool, AudioRecordingState> stateValues)
        {
            // For example, (true, Stopped) enables Play, (false, Stopped) does not, and any tuple
            // with Playing does.
            return (stateValues.Item2 == AudioRecordingState.Stopped && stateValues.Item1) ||
                   stateValues.Item2 == AudioRecordingState.Playing;
        }

        private static bool RecordButtonEnabled(Tuple<bool, AudioRecordingState> stateValues)
        {
            return stateValues.Item2 == AudioRecordingState.Stopped ||
                   stateValues.Item2 == AudioRecordingState.Recording;
        }

        private static bool KeepButtonEnabled(Tuple<bool, AudioRecordingState> stateValues)
        {
            // Keep needs a finished take. The Recording and Playing states both disable it.
            return stateValues.Item2 == AudioRecordingState.Stopped && stateValues.Item1;
        }

        private static string PlayButtonLabel(AudioRecordingState state)
        {
            switch (state)
            {
                case AudioRecordingState.Playing:
                    return "Stop";
                default:
                    return "Play";
            }
        }

        private static string RecordButtonLabel(AudioRecordingState state)
        {
            switch (state)
            {
                case AudioRecordingState.Recording:
                    return "Stop";
                default:
                    return "Record";
            }
        }

        /// <summary>
        /// Executing a command pushes to the handlers subscribed in the constructor.
        /// </summary>
        public ReactiveCommand<object> RecordOrStop { get; private set; }
        public ReactiveCommand<object> PlayOrStop { get; private set; }
        public ReactiveCommand<object> Keep { get; private set; }
        public IReadOnlyList<FrameViewModel> Frames { get; private set; }
        public SizeInt ProjectAspect { get; private set; }
    }
}
