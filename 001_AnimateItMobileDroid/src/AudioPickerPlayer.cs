/*
 * Previews one audio clip at a time for a picker. Play stops any current session, builds a
 * one-clip mix that starts at the clip's beginning at full volume with no length limit, and starts
 * an AudioSession for it. When that session signals its end, the clip id is published on
 * ReachedEnd. StopAll disposes the current session.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using TwistedOak.Util;
using AnimateItMobile.Droid.Audio;


namespace AnimateItMobile.Droid
{
    public class AudioPickerPlayer : IPickerAudioPlayer
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private readonly SoundFilesMirror _sfm;
        private readonly Subject<int> _reachedEnd = new Subject<int>();
        public IObservable<int> ReachedEnd { get { return _reachedEnd; } }

        private AudioSession _session = null;

        public AudioPickerPlayer(DataAccessLayer dataLayer, Guid projectId, SoundFilesMirror sfm)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            _sfm = sfm;
        }

        public void Play(int audioClipId)
        {
            // Disposing the previous session first means a new Play never overlaps an older one.
            StopAll();

            var mix = new AudioPlaybackMixClip(audioClipId, 
                                               clipStartOffset:TimeSpan.Zero, 
                                               maxDuration:null, 
                                               timelineStart:TimeSpan.Zero, 
                                               volume:1.0f);
            // The callback captures audioClipId, so ReachedEnd subscribers learn which clip
            // finished.
            _session = new AudioSession(new[] { mix }, _sfm, _dataLayer, _projectId, () => _reachedEnd.OnNext(audioClipId));
            _session.Play();
        }

        public void StopAll()
        {
            if (_session != null)
            {
                _session.Dispose();
                // Clearing the field makes repeated StopAll calls do nothing.
                _session = null;
            }
        }
    }
}
