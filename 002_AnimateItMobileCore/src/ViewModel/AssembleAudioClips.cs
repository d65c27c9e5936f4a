using System;
using System.Collections.Generic;
using System.Linq;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobile.Core.ViewModel
{
    /// <summary>
    /// Turns the stored audio cues into mix clips on a playback timeline that begins at startTime.
    /// A frame's cue starts at its frame's time; a cue that started before startTime is entered
    /// part way, and one that already ended is left out.
    /// </summary>
    public static class AssembleAudioClips
    {
        private const float Volume = 1.0f;

        public static IEnumerable<AudioPlaybackMixClip> AudioForStandaloneClip(DataAccessLayer dataLayer, Guid projectId, int clipId, TimeSpan startTime)
        {
            var result = new List<AudioPlaybackMixClip>();
            AddClipCues(result, dataLayer, projectId, clipId, 0, dataLayer.GetProjectBaseFrameRate(projectId), startTime);
            return result;
        }

        /// <summary>
        /// The clips follow one another in order, and the project's own cue runs from time zero.
        /// </summary>
        public static IEnumerable<AudioPlaybackMixClip> AudioForProject(DataAccessLayer dataLayer, Guid projectId, TimeSpan startTime)
        {
            var result = new List<AudioPlaybackMixClip>();
            var frameRate = dataLayer.GetProjectBaseFrameRate(projectId);
            AddCue(result, dataLayer.GetProjectAudioCue(projectId), TimeSpan.Zero, startTime);
            var framesBefore = 0;
            foreach (var clipId in dataLayer.GetClipIds(projectId))
            {
                AddClipCues(result, dataLayer, projectId, clipId, framesBefore, frameRate, startTime);
                framesBefore += dataLayer.GetClipFrameCount(projectId, clipId);
            }
            return result;
        }

        private static void AddClipCues(List<AudioPlaybackMixClip> result, DataAccessLayer dataLayer, Guid projectId, int clipId, int framesBefore, float frameRate, TimeSpan startTime)
        {
            foreach (var cue in dataLayer.GetAudioCuesForClip(projectId, clipId))
                AddCue(result, cue.Item1, TimeSpan.FromSeconds((framesBefore + cue.Item2) / frameRate), startTime);
        }

        private static void AddCue(List<AudioPlaybackMixClip> result, AudioCue cue, TimeSpan cueTime, TimeSpan startTime)
        {
            if (cue == null)
                return;
            var offset = TimeSpan.FromTicks(cue.trimStart);
            TimeSpan? duration = cue.trimDuration.HasValue ? TimeSpan.FromTicks(cue.trimDuration.Value) : (TimeSpan?)null;
            var timelineStart = cueTime - startTime;
            if (timelineStart < TimeSpan.Zero)
            {
                // Entered part way: skip what was due before startTime.
                offset -= timelineStart;
                duration += timelineStart;
                timelineStart = TimeSpan.Zero;
                if (duration <= TimeSpan.Zero)
                    return;
            }
            result.Add(new AudioPlaybackMixClip(cue.clipId, offset, duration, timelineStart, Volume));
        }
    }
}
