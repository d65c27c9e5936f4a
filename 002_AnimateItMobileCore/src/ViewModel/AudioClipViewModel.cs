/*
 * Wraps one audio clip for a picker list: the display name shows how many times the project uses
 * the clip, and one PlayClip command toggles playback. Play and stop are delegated to callbacks,
 * and IsPlaying follows the supplied observable, so the command's choice between stop and play
 * depends on that outside state.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel {
  public class AudioClipViewModel : ReactiveObject {
    public string Name { get; set;}
    public int ClipId {get; set;}
    public string BaseName {get; set;}

    public ReactiveCommand<object> PlayClip { get; private set;}

    bool _isPlaying;
    public bool IsPlaying {
      get {return _isPlaying;}
      set {this.RaiseAndSetIfChanged(ref _isPlaying, value);}
    }

    public AudioClipViewModel(
        DataAccessLayer dataLayer,
        Guid projectId, string name, int clipId,
        Action playClip, Action stop, IObservable<bool> isPlaying) {
      ClipId = clipId;
      BaseName = name;
      // The name is computed once here from the usage count at construction, and nothing in this
      // class recomputes it later.
      Name = GetDisplayName(name, clipId, dataLayer, projectId);

      PlayClip = ReactiveCommand.Create();
      PlayClip.Subscribe(_ => {
          if (IsPlaying)
            stop();
          else
            playClip();
      });

      isPlaying.Subscribe(val => IsPlaying = val);
    }
    /// <summary>
    /// Example: clip "Intro" with three uses gives "Intro (3 usages)", with one use gives "Intro (1
    /// usage)", and with zero uses gives plain "Intro".
    /// </summary>
    static string GetDisplayName(string baseName, int clipId, DataAccessLayer dataLayer, Guid projectId) {
      int numUses = dataLayer.AudioFileUsageCount(projectId, clipId);
      if (numUses == 0)
        return baseName;

      string plural = numUses == 1 ? "usage" : "usages";
      return string.Format("{0} ({1} {2})", baseName, numUses, plural);
    }
  }
}
