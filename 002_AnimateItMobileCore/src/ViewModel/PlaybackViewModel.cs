/*
 * Controls playback of one clip for the UI. TogglePlay and ToggleShortPlay either stop the running
 * session or start a new PlaybackSession, from frame 0 or from near the clip's end. The session's
 * frame stream is mirrored into CurrentFrameIndex, and playback stops when the session reports the
 * end. Each start also emits through TriggerAudio the audio clips to mix from the matching time.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;
using System.Reactive.Subjects;

namespace AnimateItMobile.Core.ViewModel
{
    public class PlaybackViewModel : ReactiveObject
    {
        /// <summary>
        /// A short play covers at most this many final frames of the clip.
        /// </summary>
        public const int ShortPlayLength = 6;

        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private int _clipId;

        private PlaybackSession _playbackSession;

        private bool _isPlaying;
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { this.RaiseAndSetIfChanged(ref _isPlaying, value); }
        }

        private int _currentFrameIndex;
        public int CurrentFrameIndex
        {
            get { return _currentFrameIndex; }
            set { this.RaiseAndSetIfChanged(ref _currentFrameIndex, value); }
        }

        public ReactiveCommand<object> TogglePlay { get; private set; }
        public ReactiveCommand<object> ToggleShortPlay { get; private set; }

        private readonly Subject<System.Collections.Generic.IEnumerable<AudioPlaybackMixClip>> _triggerAudio = new Subject<System.Collections.Generic.IEnumerable<AudioPlaybackMixClip>>();
        public IObservable<System.Collections.Generic.IEnumerable<AudioPlaybackMixClip>> TriggerAudio { get { return _triggerAudio; } }

        public PlaybackViewModel(DataAccessLayer dataLayer, Guid projectId, int clipId)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            _clipId = clipId;

            this.TogglePlay = ReactiveUI.ReactiveCommand.Create();
            this.TogglePlay.Subscribe(x => this.TogglePlayImpl(false));

            this.ToggleShortPlay = ReactiveUI.ReactiveCommand.Create();
            this.ToggleShortPlay.Subscribe(x => this.TogglePlayImpl(true));
        }

        internal void SetClip(int clipId)
        {
            // Stopping first keeps the running session from continuing over the old clip's frames
            // after the id changes.
            if (IsPlaying)
            {
                Stop();
            }
            _clipId = clipId;
        }

        private void Play(bool isShort)
        {
            int[] frameIds = _dataLayer.GetFrameIds(_projectId, _clipId);
            // An empty clip starts nothing and IsPlaying stays false, so the next toggle tries
            // Play again.
            if (frameIds.Length == 0) { return; }

            var startFrame = GetStartFrame(isShort);
            var baseRate = _dataLayer.GetProjectBaseFrameRate(_projectId);
            // The audio offset matches the first frame shown; e.g. start frame 12 at 6 fps is 2
            // seconds.
            var startTime = TimeSpan.FromSeconds(startFrame/baseRate);

            _playbackSession = new PlaybackSession(_dataLayer, _projectId, frameIds, startFrame);
            // Reaching the end runs Stop, which clears IsPlaying and disposes this session.
            _playbackSession.ReachedEnd.Subscribe(x => { Stop(); });
            _playbackSession.CurrentFrame.Subscribe(x => { CurrentFrameIndex = x; });
            IsPlaying = true;

            this._triggerAudio.OnNext(AssembleAudioClips.AudioForStandaloneClip(_dataLayer, _projectId, _clipId, startTime));
        }

        private int GetStartFrame(bool isShort)
        {
            if (!isShort)
            {
                return 0;
            }
            var len = _dataLayer.GetClipFrameCount(_projectId, _clipId);
            // E.g. a 20-frame clip starts at 14, and a clip of 6 or fewer frames starts at 0.
            return Math.Max(0, len - ShortPlayLength);
        }

        private void Stop()
        {
            IsPlaying = false;
            this._playbackSession.Dispose();
        }

        private void TogglePlayImpl(bool isShort)
        {
            if (IsPlaying) { Stop(); }
            else { Play(isShort); }
        }
    }
}
