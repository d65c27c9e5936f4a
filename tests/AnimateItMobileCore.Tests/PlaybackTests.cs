/*
 * Checks timed playback and how audio cues become a mix. PlaybackViewModel advances
 * CurrentFrameIndex at the project frame rate, and its toggles start and stop playback.
 * AssembleAudioClips turns frame and project cues into AudioPlaybackMixClip entries, each with a
 * timeline start, an offset into the source, an optional maximum duration and a volume. Frame is
 * one frame at the default 12 fps, and every expected time is built from it; AssertMix compares
 * times in milliseconds to three decimal places.
 */
using System.Reactive.Linq;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.ViewModel;
using ReactiveUI;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class PlaybackTests
{
    /// <summary>
    /// 1/12f is a float, so Frame is not exactly a twelfth of a second, and that is one reason
    /// AssertMix rounds.
    /// </summary>
    static readonly TimeSpan Frame = TimeSpan.FromSeconds(1 / 12f);

    /// <summary>
    /// trimStart skips into the audio; a null duration stores no limit, which shows up as a null
    /// MaxDuration in the mix.
    /// </summary>
    static void Cue(Env env, Guid project, int frame, int audio, double trimStart = 0, double? duration = null) =>
        env.Data.SetFrameAudioCue(project, frame, audio, TimeSpan.FromSeconds(trimStart), duration.HasValue ? TimeSpan.FromSeconds(duration.Value) : null);

    static void AssertMix(AudioPlaybackMixClip mix, int clip, TimeSpan timelineStart, TimeSpan offset, TimeSpan? duration)
    {
        Assert.Equal(clip, mix.ClipId);
        Assert.Equal(timelineStart.TotalMilliseconds, mix.TimelineStart.TotalMilliseconds, 3);
        Assert.Equal(offset.TotalMilliseconds, mix.ClipStartOffset.TotalMilliseconds, 3);
        Assert.Equal(duration?.TotalMilliseconds, mix.MaxDuration?.TotalMilliseconds);
        Assert.Equal(1f, mix.Volume);
    }

    [Fact]
    public void PlaybackRunsThroughFramesAtFrameRate()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 10);
        env.Data.SetProjectBaseFrameRate(project, 30);
        var playback = new PlaybackViewModel(env.Data, project, clip);
        var frames = new List<int>();
        // Skip(1) drops the value WhenAnyValue emits on subscribing, so only the indices reached
        // during playback are recorded.
        playback.WhenAnyValue(x => x.CurrentFrameIndex).Skip(1).Subscribe(frames.Add);
        var watch = System.Diagnostics.Stopwatch.StartNew();

        // Short play of ten frames at 30 fps starts part way, so the first index seen is at least
        // 4, playback takes at least five frames' time, and it ends at 9 in rising order.
        playback.ToggleShortPlay.Execute(null);
        Assert.True(playback.IsPlaying);
        // Playback must stop by itself at the clip's end within 10 seconds.
        Assert.True(SpinWait.SpinUntil(() => !playback.IsPlaying, 10000));

        Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(5 / 30.0), watch.Elapsed.ToString());
        Assert.True(frames.First() >= 4);
        Assert.Equal(9, frames.Last());
        Assert.Equal(frames.OrderBy(x => x), frames);
    }

    [Fact]
    public void TogglingStopsPlaybackAndEmptyClipDoesNotPlay()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var playback = new PlaybackViewModel(env.Data, project, clip);
        // A clip with no frames does not start playing.
        playback.TogglePlay.Execute(null);
        Assert.False(playback.IsPlaying);

        env.AddFrames(project, clip, 2);
        // At 0.1 fps the next frame is ten seconds away, so playback is surely still running when
        // it is toggled off.
        env.Data.SetProjectBaseFrameRate(project, 0.1f);
        playback.TogglePlay.Execute(null);
        Assert.True(playback.IsPlaying);
        playback.TogglePlay.Execute(null);
        Assert.False(playback.IsPlaying);
    }

    [Fact]
    public void ShortPlayStartsAudioPartWay()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var frames = env.AddFrames(project, clip, 10);
        // Short play of these ten frames starts at frame 4. The cue on frame 1 lasts 0.2 s, about
        // 2.4 frames, so it has ended by then and is left out. The cue on frame 2 is entered two
        // frames in, at 0.5 s plus 2 frames. The cue on frame 6 starts 2 frames into the play.
        Cue(env, project, frames[1], -5, 2, 0.2);
        Cue(env, project, frames[2], -6, 0.5);
        Cue(env, project, frames[6], -7, 0, 3);
        var playback = new PlaybackViewModel(env.Data, project, clip);
        AudioPlaybackMixClip[] mix = null;
        playback.TriggerAudio.Subscribe(x => mix = x.ToArray());

        playback.ToggleShortPlay.Execute(null);
        // The second toggle stops playback; the mix was already captured when play started.
        playback.TogglePlay.Execute(null);

        Assert.Equal(2, mix.Length);
        AssertMix(mix[0], -6, TimeSpan.Zero, TimeSpan.FromSeconds(0.5) + 2 * Frame, null);
        AssertMix(mix[1], -7, 2 * Frame, TimeSpan.Zero, TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void ProjectAudioFollowsClipsInOrder()
    {
        using var env = new Env();
        var (project, first) = env.NewProject();
        var second = env.Data.CreateClip(project);
        env.AddFrames(project, first, 3);
        var frames = env.AddFrames(project, second, 2);
        // The first clip has three frames, so frame 1 of the second clip sits at timeline 4
        // frames, with its own 0.25 s trim and 1 s limit.
        Cue(env, project, frames[1], -1000, 0.25, 1);
        // Project audio starts at timeline 0, with its 1 s trim as the offset and no duration
        // limit.
        env.Data.SetProjectAudioCue(project, -5, TimeSpan.FromSeconds(1), null);

        var mix = AssembleAudioClips.AudioForProject(env.Data, project, TimeSpan.Zero).ToArray();
        AssertMix(mix[0], -5, TimeSpan.Zero, TimeSpan.FromSeconds(1), null);
        AssertMix(mix[1], -1000, 4 * Frame, TimeSpan.FromSeconds(0.25), TimeSpan.FromSeconds(1));

        // With the second clip moved first, its cue sits at frame 1. Starting the mix one frame in
        // puts that cue at timeline 0 and adds Frame to the project audio's offset.
        env.Data.MoveClip(project, second, 0);
        mix = AssembleAudioClips.AudioForProject(env.Data, project, Frame).ToArray();
        AssertMix(mix[0], -5, TimeSpan.Zero, TimeSpan.FromSeconds(1) + Frame, null);
        AssertMix(mix[1], -1000, TimeSpan.Zero, TimeSpan.FromSeconds(0.25), TimeSpan.FromSeconds(1));
    }

    [Fact]
    public void CueFollowsItsFrameWhenFramesAreReversed()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var frames = env.AddFrames(project, clip, 4);
        Cue(env, project, frames[0], -9);
        var editor = new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);
        // Opening selected frame 0, so extending to 3 selects all four frames for the reversal.
        editor.Frames[0].Selection.ExpandRangeToInclude(3);

        editor.ReverseSelection.Execute(null);

        var mix = AssembleAudioClips.AudioForStandaloneClip(env.Data, project, clip, TimeSpan.Zero).Single();
        // The cue moves with its frame from index 0 to index 3, so it starts three frames into the
        // clip.
        AssertMix(mix, -9, 3 * Frame, TimeSpan.Zero, null);
        Assert.True(editor.Frames[3].HasAudioCue);
    }
}
