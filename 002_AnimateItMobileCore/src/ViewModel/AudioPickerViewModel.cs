using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.DefaultSounds;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel {
  /// <summary>
  /// The audio clips a project can choose from: the built-in sounds, then the clips imported into
  /// the project. At most one clip plays at a time. Clips is rebuilt after every change, so a
  /// list read before a change does not show it.
  /// </summary>
  public class AudioPickerViewModel : ReactiveObject {
    readonly DataAccessLayer _dataLayer;
    readonly Guid _projectId;
    readonly IPickerAudioPlayer _player;

    // The id of the clip that is playing, or null.
    readonly BehaviorSubject<int?> _playingClip = new BehaviorSubject<int?>(null);

    List<AudioClipViewModel> _clips;
    public IReadOnlyList<AudioClipViewModel> Clips {
      get { return _clips; }
    }

    public AudioPickerViewModel(DataAccessLayer dataLayer, Guid projectId, IPickerAudioPlayer player) {
      _dataLayer = dataLayer;
      _projectId = projectId;
      _player = player;

      // The player reports the end from its own thread; the clip's state changes where the view
      // model was made.
      var callbackContext = SynchronizationContext.Current;
      var reachedEnd = callbackContext == null ? player.ReachedEnd : player.ReachedEnd.ObserveOn(callbackContext);
      reachedEnd.Subscribe(clipId => {
          if (_playingClip.Value == clipId)
            _playingClip.OnNext(null);
      });

      RefreshClips();
    }

    /// <summary>
    /// Deletes the imported clip at index, with its file and every cue that uses it.
    /// </summary>
    public void DeleteClip(int index) {
      var clipId = _clips[index].ClipId;
      if (_playingClip.Value == clipId)
        StopAll();
      _dataLayer.DeleteAudioFile(_projectId, clipId);
      RefreshClips();
    }

    public void RenameClip(int index, string name) {
      _dataLayer.UpdateAudioDisplayName(_projectId, _clips[index].ClipId, name);
      RefreshClips();
    }

    /// <summary>
    /// Copies the stream into the project as a new clip shown as displayName; its file is named
    /// from title and extension.
    /// </summary>
    public void ImportFile(Stream stream, string displayName, string title, string extension) {
      _dataLayer.AddAudioFile(_projectId, stream, displayName, title, extension);
      RefreshClips();
    }

    public void StopAll() {
      _player.StopAll();
      _playingClip.OnNext(null);
    }

    void Play(int clipId) {
      _player.Play(clipId);
      _playingClip.OnNext(clipId);
    }

    void RefreshClips() {
      var builtIn = DefaultSoundFiles.Sounds.Values
        .Select(sound => MakeClip(sound.DisplayName, sound.Id));
      var imported = _dataLayer.GetImportedAudioIds(_projectId)
        .Select(id => MakeClip(_dataLayer.GetAudioDisplayName(_projectId, id), id));
      _clips = builtIn.Concat(imported).ToList();
    }

    AudioClipViewModel MakeClip(string name, int clipId) {
      return new AudioClipViewModel(
          _dataLayer, _projectId, name, clipId,
          () => Play(clipId), StopAll, _playingClip.Select(playing => playing == clipId));
    }
  }
}
