/*
 * Plays every frame of a project, clip after clip, together with the project's assembled audio,
 * and exposes the frame being shown through CurrentFrameIndex. The constructor flattens all clips'
 * frame ids into one array and builds one FrameViewModel per id, so Frames and the playback
 * session share the same ordering. StartVideoPlayback opens a PlaybackSession at index 0 and an
 * AudioSession from time zero. When the session reaches its end, both are disposed, the index
 * returns to 0 and Finished fires. StopVideoPlayback can also be called directly to end playback
 * early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Audio;
using AnimateItMobile.Droid.UI.GLViewControllers;
using ReactiveUI;

namespace AnimateItMobile.Droid
{
    public class PlayAllClipsViewModel : ReactiveObject, IPlaybackViewModel
    {
        private readonly DataAccessLayer dataLayer;
        private readonly Guid projectId;
        private readonly int[] allFrameIds;
        private readonly Subject<IEnumerable<AudioPlaybackMixClip>> _triggerAudio = new Subject<IEnumerable<AudioPlaybackMixClip>>();
        private PlaybackSession playbackSession;
        private IDisposable playbackSessionSubscription;
        private AudioSession _audioSession;

        public PlayAllClipsViewModel(DataAccessLayer dataLayer, Guid projectId, SoundFilesMirror sfm)
        {
            this.dataLayer = dataLayer;
            this.projectId = projectId;
            _sfm = sfm;
            this.ProjectAspect = dataLayer.GetProjectAspectRatio(projectId);
            // ToArray runs the lazy iterator once. Enumerating GetAllFrameIds again would query
            // the data layer anew.
            this.allFrameIds = GetAllFrameIds().ToArray();
            this.Frames = allFrameIds.Select(CreateFrameViewModel).ToList();
            this.CurrentFrameIndex = 0;
        }

        /// <summary>
        /// Yields ids clip by clip, in the order GetClipIds returns them. For example, clips with
        /// frames 1, 2 and 5 give the sequence 1, 2, 5, so index 2 is the first frame of the second
        /// clip.
        /// </summary>
        private IEnumerable<int> GetAllFrameIds()
        {
            var clipIds = dataLayer.GetClipIds(projectId);
            foreach (var clipId in clipIds)
            {
                var frameIds = dataLayer.GetFrameIds(projectId, clipId);
                foreach (var frameId in frameIds)
                {
                    yield return frameId;
                }
            }
        }

        private FrameViewModel CreateFrameViewModel(int frameId)
        {
            return new FrameViewModel(dataLayer, projectId, frameId, null);
        }

        public IObservable<IEnumerable<AudioPlaybackMixClip>> TriggerAudio => _triggerAudio;

        private int _currentFrameIndex;
        public int CurrentFrameIndex
        {
            get => _currentFrameIndex;
            set => this.RaiseAndSetIfChanged(ref _currentFrameIndex, value);
        }

        public IReadOnlyList<FrameViewModel> Frames { get; private set; }
        public SizeInt ProjectAspect { get; private set; }

        private Subject<Unit> finished = new Subject<Unit>();
        public IObservable<Unit> Finished => finished;
        private SoundFilesMirror _sfm;

        public void StopVideoPlayback()
        {
            // The null checks mean a second call only resets the index.
            if (playbackSession != null)
            {
                playbackSession.Dispose();
                playbackSession = null;
            }

            if (_audioSession != null)
            {
                _audioSession.Dispose();
                _audioSession = null;
            }

            CurrentFrameIndex = 0;
        }

        public void StartVideoPlayback()
        {
            playbackSession = new PlaybackSession(dataLayer, projectId, this.allFrameIds, 0);
            // Values from the session go straight into CurrentFrameIndex, whose setter raises
            // change notification for the view.
            playbackSession.CurrentFrame.Subscribe(x => CurrentFrameIndex = x);
            var clips = AssembleAudioClips.AudioForProject(dataLayer, projectId, TimeSpan.Zero);
            _audioSession = new AudioSession(clips, _sfm, dataLayer, projectId, null);
            _audioSession.Play();
            // StopVideoPlayback runs before Finished is signalled, so observers see both sessions
            // released and the index back at 0.
            playbackSession.ReachedEnd.Subscribe(_ => { StopVideoPlayback(); finished.OnNext(Unit.Default); });
        }
    }
}
