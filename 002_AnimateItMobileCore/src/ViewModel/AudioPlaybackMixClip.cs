/*
 * Plain data holder for one clip placed in a playback mix: which clip, where in the clip to start,
 * an optional duration limit, where it starts on the timeline, and its volume.
 */
using System;

namespace AnimateItMobile.Core.ViewModel {
  public class AudioPlaybackMixClip{
    public int ClipId;
    public TimeSpan ClipStartOffset;
    public TimeSpan? MaxDuration;
    public TimeSpan TimelineStart;
    public float Volume;

    public AudioPlaybackMixClip(
        int clipId,
        TimeSpan clipStartOffset,
        TimeSpan? maxDuration,
        TimeSpan timelineStart,
        float volume) {
      ClipId = clipId;
      ClipStartOffset = clipStartOffset;
      MaxDuration = maxDuration;
      TimelineStart = timelineStart;
      Volume=volume;
    }
  }
}
