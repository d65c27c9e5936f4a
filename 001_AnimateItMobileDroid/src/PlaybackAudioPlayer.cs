/*
 * Plays audio for a PlaybackViewModel by reacting to it rather than being called. Each
 * TriggerAudio batch replaces the current AudioSession with a new one that plays those clips, and
 * IsPlaying turning false disposes that session. At most one session is held at a time.
 */
using System;
using System.IO;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Droid.Audio;
using ReactiveUI;

namespace AnimateItMobile.Droid
{
    public class PlaybackAudioPlayer
    {
        private readonly PlaybackViewModel _viewModel;
        private AudioSession _audioSession;
        private SoundFilesMirror _sfm;
        private DataAccessLayer _dataLayer;
        private Guid _projectId;

        public PlaybackAudioPlayer(Java.IO.File cacheDir, PlaybackViewModel viewModel, SoundFilesMirror sfm,
            DataAccessLayer dataLayer, Guid projectId)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            this._viewModel = viewModel;
            this._sfm = sfm;
            // WhenAnyValue also emits the current value on subscribing. If no session exists yet,
            // StopAll does nothing.
            viewModel.WhenAnyValue(x => x.IsPlaying).Subscribe(isPlaying =>
            {
                if (!isPlaying)
                {
                    StopAll();
                }
            });

            viewModel.TriggerAudio.Subscribe(PlayAudio);
        }

        private void PlayAudio(System.Collections.Generic.IEnumerable<AudioPlaybackMixClip> clips)
        {
            // Disposing the previous session first keeps earlier clips from playing on over the
            // new batch.
            StopAll();
            this._audioSession = new AudioSession(clips, _sfm, _dataLayer, _projectId, null);
            _audioSession.Play();
        }

        private void StopAll()
        {
            if (_audioSession != null)
            {
                _audioSession.Dispose();
                _audioSession = null;
            }
        }

        private static void CopyToFile(Stream src, Java.IO.File dst)
        {
            using (var fs = new FileStream(dst.AbsolutePath, FileMode.Truncate, FileAccess.ReadWrite))
            {
                src.CopyTo(fs);
            }
        }
    }
}
