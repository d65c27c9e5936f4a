using System;

namespace AnimateItMobile.Core.ViewModel
{
    /// <summary>
    /// Audio playback used by the picker; clips are identified by int ids.
    /// </summary>
    public interface IPickerAudioPlayer
    {
        /// When enabled, will fire the clip ID whenever playback of the music reaches the end.
        IObservable<int> ReachedEnd { get; }

        /// Play a music file.
        void Play(int audioClipId);

        /// Stop any music.
        void StopAll();
    }
}
