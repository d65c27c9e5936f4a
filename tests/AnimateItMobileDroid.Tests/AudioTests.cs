/*
 * End-to-end audio tests for the Android app. Sound reads WAV files as the left channel's 16-bit
 * samples, drains what the device's speaker recorded, compares runs of samples, and builds a
 * project of captured red frames. The tests play clips in the picker, frame cues, background audio
 * and recorded takes, then check both the screen dump and the samples heard. Times are counted in
 * samples at 44100 Hz, and FrameSamples is one frame at 12 fps.
 */
using SkiaSharp;
using Xunit;

namespace AnimateItMobileDroid.Tests;

/// <summary>What the speaker played and what a sound file holds, as the left channel's 16-bit samples.</summary>
static class Sound
{
    /// <summary>
    /// Assumes the 44-byte header with the sample data right after it and the channel count at byte
    /// 22. Each step reads 2 × channels bytes and keeps only the first sample, so 1000 data bytes
    /// of stereo give 250 samples.
    /// </summary>
    public static short[] Samples(string wavPath)
    {
        var bytes = File.ReadAllBytes(wavPath);
        int channels = BitConverter.ToInt16(bytes, 22);
        var samples = new short[(bytes.Length - 44) / (2 * channels)];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = BitConverter.ToInt16(bytes, 44 + i * 2 * channels);
        return samples;
    }

    /// <summary>What the speaker played since the last call (none: empty); the speaker starts again from nothing.</summary>
    public static short[] Speaker(AppDevice device)
    {
        var path = Path.Combine(device.Folder, "speaker.wav");
        // No file means nothing was played since the last call.
        if (!File.Exists(path))
            return new short[0];
        var samples = Samples(path);
        // Deleting the file makes the next call see only what is played after this one.
        File.Delete(path);
        return samples;
    }

    /// <summary>Whether played[at..] holds source[from..] for count samples.</summary>
    public static bool Holds(short[] played, int at, short[] source, int from, int count) =>
        played.Length >= at + count && played.AsSpan(at, count).SequenceEqual(source.AsSpan(from, count));

    /// <summary>A new project of some captured red frames, back in the editor with the help dismissed.</summary>
    public static AppDevice Project(int frames)
    {
        var device = new AppDevice();
        // The camera is fed a red JPEG; tapping the help overlay dismisses it before the captures.
        device.Do("camera " + InputFiles.Jpeg(device, "red.jpg", SKColors.Red), "tap NewProjectButton", "tap CaptureButton", "tap CaptureHelpOverlay");
        for (int i = 0; i < frames; i++)
            device.Do("tap CaptureButton", "wait 300");
        device.Do("back", "tap EditorHelpOverlay");
        return device;
    }

    /// <summary>Imports the file in the audio picker open on top and chooses it as the frame's or project's audio.</summary>
    public static string ImportAndChoose(AppDevice device, string file) =>
        device.Do("menu menuItemImport", "pick " + file, "tap AudioClipList 39");
}

public class AudioTests
{
    /// <summary>
    /// 44100 / 12 is 3675 samples per frame.
    /// </summary>
    const int FrameSamples = 44100 / 12;

    [Fact]
    public void UnpaidAudioPathsReachTheBuyPage()
    {
        using var device = Sound.Project(1);
        Assert.Contains("activity BuyUpgradeActivity", device.Do("tap FramesList 0", "tap AudioButton", "menu Set Audio", "screen"));
        Assert.Contains("activity BuyUpgradeActivity", device.Do("back", "tap AudioButton", "menu Record Audio...", "screen"));
        Assert.Contains("activity BuyUpgradeActivity", device.Do("back", "tap EditorOverflowButton", "menu menu_clips", "screen"));
    }

    [Fact]
    public void PickerPlaysAnImportedClipReportsItsEndAndStopEndsIt()
    {
        InputFiles.Buy();
        using var device = Sound.Project(1);
        // Four seconds, longer than the console's longest wait (3 s) for the device to settle.
        var tone = InputFiles.Wav(device, "tone.wav", 4);
        device.Do("tap FramesList 0", "tap AudioButton", "menu Set Audio", "menu menuItemImport", "pick " + tone);
        // Drains what was played before, so the next read holds only this play.
        Sound.Speaker(device);

        Assert.Contains("audio_play ImageButton image=media_stop\n        audio_name TextView \"tone.wav\"", device.Do("tap AudioClipList 39 audio_play", "screen"));
        // 4200 ms outlasts the 4 s tone, so playback must have ended by itself and the button is
        // back to play.
        var screen = device.Do("wait 4200", "screen");
        Assert.Contains("audio_play ImageButton image=media_play\n        audio_name TextView \"tone.wav\"", screen);
        var played = Sound.Speaker(device);
        // Four seconds at 44100 Hz is 176400 samples, exactly the tone's length.
        Assert.Equal(4 * 44100, played.Length);
        Assert.True(Sound.Holds(played, 0, Sound.Samples(tone), 0, 4 * 44100));

        // Tapping play and then stop at once cuts the tone short.
        screen = device.Do("tap AudioClipList 39 audio_play", "tap AudioClipList 39 audio_play", "screen");
        Assert.Contains("audio_play ImageButton image=media_play\n        audio_name TextView \"tone.wav\"", screen);
        var stoppedAt = Sound.Speaker(device).Length;
        device.Do("wait 600");
        Assert.InRange(stoppedAt, 1, 4 * 44100 - 1);
        // After a further 600 ms nothing more reached the speaker, so stop really ended the sound.
        Assert.Empty(Sound.Speaker(device));
    }

    [Fact]
    public void FrameCuePlaysAtItsFrameTimeAndIsEnteredPartWayFromALaterStart()
    {
        InputFiles.Buy();
        using var device = Sound.Project(8);
        // Two seconds, so a play that a busy machine ends late still cuts the cue.
        var tone = Sound.Samples(InputFiles.Wav(device, "tone.wav", 2));
        device.Do("tap FramesList 1", "tap AudioButton", "menu Set Audio");
        Sound.ImportAndChoose(device, Path.Combine(device.Folder, "tone.wav"));
        Sound.Speaker(device);

        // From frame 0: silence for one frame, then the cue, cut when the 8 frames have played.
        device.Do("tap LongPlayButton", "wait 300");
        var played = Sound.Speaker(device);
        // Taking one sample before the first non-zero one as the start, the ±1 window around
        // FrameSamples (3675) allows for the cue's first sample being zero.
        int start = Array.FindIndex(played, s => s != 0) - 1;
        Assert.InRange(start, FrameSamples - 2, FrameSamples + 1);
        Assert.True(Sound.Holds(played, start, tone, 0, 20000));
        // Eight frames are 29400 samples, far shorter than the tone's 88200, so playback must cut
        // the cue before it ends.
        Assert.InRange(played.Length, start + 20000, start + tone.Length - 1);

        // The capture screen's short play starts at frame 2, one frame into the cue.
        device.Do("tap CaptureButton", "tap ShortPlayButton", "wait 300");
        played = Sound.Speaker(device);
        // Short play starts at frame 2, one frame into frame 1's cue, so the speaker's first
        // samples match the tone from about FrameSamples on.
        Assert.Contains(new[] { -1, 0, 1 }, d => Sound.Holds(played, 0, tone, FrameSamples + d, 5000));
    }

    [Fact]
    public void FloatCueStartingOnAMixReadBoundaryIsHeardAtItsTime()
    {
        InputFiles.Buy();
        using var device = Sound.Project(2);
        // Half a second of a tone as 32-bit float mono, read as an mp3 is.
        var path = Path.Combine(device.Folder, "float.wav");
        // A standard WAV header written by hand: format 3 (IEEE float), one channel, 44100 Hz, 4
        // bytes per sample and 32 bits. The data is 22050 samples, half a second, of a
        // 0.25-amplitude 440 Hz sine; the RIFF size is 36 plus the data size.
        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write("RIFF"u8); w.Write(36 + 22050 * 4); w.Write("WAVEfmt "u8);
            w.Write(16); w.Write((short)3); w.Write((short)1); w.Write(44100); w.Write(44100 * 4); w.Write((short)4); w.Write((short)32);
            w.Write("data"u8); w.Write(22050 * 4);
            for (int i = 0; i < 22050; i++)
                w.Write((float)(0.25 * Math.Sin(i * 2 * Math.PI * 440 / 44100)));
        }
        // Dragging the frame-rate slider to 0 sets 1 fps.
        device.Do("tap EditorOverflowButton", "menu menu_settings", "progress FrameRateSlider 0", "back");
        device.Do("tap FramesList 1", "tap AudioButton", "menu Set Audio");
        Sound.ImportAndChoose(device, path);
        Sound.Speaker(device);

        // At 1 fps frame 2 starts at 1 s, where one of the mix's reads ends.
        device.Do("tap LongPlayButton", "wait 300");
        var played = Sound.Speaker(device);
        // At 1 fps frame 1 starts at 1 s, which is 44100 samples, within ±1 allowing for a zero
        // first sample.
        Assert.InRange(Array.FindIndex(played, s => s != 0) - 1, 44100 - 2, 44100 + 1);
        // An amplitude of 0.25 peaks near 8192 in 16 bits, so a peak above 4000 means the cue is
        // heard and not lost at the read boundary.
        Assert.True(played.Skip(44100).Take(20000).Max(s => Math.Abs((int)s)) > 4000, "the cue is heard");
    }

    [Fact]
    public void PlayAllPlaysTheProjectsBackgroundAudio()
    {
        InputFiles.Buy();
        using var device = Sound.Project(3);
        // 0.144 s of a 440 Hz tone, mono mp3 at 16000 Hz: 6350 samples at the speaker's 44100 Hz.
        var mp3 = Path.Combine(device.Folder, "tone.mp3");
        // Writes the embedded mp3 bytes to a file so they can be imported like any picked file.
        File.WriteAllBytes(mp3, Convert.FromBase64String(Mp3Tone));
        device.Do("tap EditorOverflowButton", "menu menu_clips", "menu ClipsMenu_Audio");
        var screen = Sound.ImportAndChoose(device, mp3) + device.Do("screen");
        Assert.Contains("ProjectAudioText TextView \"Background audio: tone.mp3\"", screen);
        Sound.Speaker(device);

        Assert.Contains("activity PlayAllClipsActivity", device.Do("menu ClipsMenu_PlayAll", "screen"));
        // Three frames at 12 fps last 0.25 s, so after 1500 ms play-all has ended and returned to
        // the clips list.
        Assert.Contains("activity ClipsListActivity", device.Do("wait 1500", "screen"));
        var played = Sound.Speaker(device);
        // The background audio is cut at its own end, about 6350 samples, not at the frames' end.
        Assert.InRange(played.Length, 6300, 6400);
        Assert.True(played.Skip(2000).Take(3000).Max(s => Math.Abs((int)s)) > 4000, "the tone is heard");
    }

    [Fact]
    public void TakeRecordedWhileTheClipPlaysPlaysBackAndIsKeptAsTheFramesCue()
    {
        InputFiles.Buy();
        using var device = Sound.Project(3);
        // The 0.3 s WAV is later fed to the microphone and is what the take should hold.
        var mic = Sound.Samples(InputFiles.Wav(device, "mic.wav", 0.3));
        var screen = device.Do("tap FramesList 1", "tap AudioButton", "menu Record Audio...", "screen");
        Assert.Contains("last frame drew: 2.jpg", screen);
        // Keep stays disabled until something has been recorded.
        Assert.Contains("RecordAudioKeep Button \"Keep\" disabled", screen);
        Sound.Speaker(device);

        Assert.Contains("RecordAudioRecord Button \"Stop\"", device.Do("mic " + Path.Combine(device.Folder, "mic.wav"), "tap RecordAudioRecord", "screen"));
        screen = device.Do("tap RecordAudioRecord", "screen");
        Assert.Contains("RecordAudioPlay Button \"Play\"\n", screen);
        // Recording and stopping play nothing on the speaker.
        Assert.Empty(Sound.Speaker(device));

        // The take begins with what the microphone heard, after a 20 ms fade in.
        screen = device.Do("tap RecordAudioPlay", "screen");
        // Record is disabled while the take plays.
        Assert.Contains("RecordAudioRecord Button \"Record\" disabled", screen);
        device.Do("tap RecordAudioPlay");
        // 900 samples cover the 20 ms fade in (882 samples), so the rest of the take must match
        // the microphone input sample for sample.
        Assert.True(Sound.Holds(Sound.Speaker(device), 900, mic, 900, mic.Length - 900));

        screen = device.Do("tap RecordAudioKeep", "screen");
        Assert.Contains("activity ClipEditorActivity", screen);
        // The frame in the editor now shows the small sound picture that marks a cue.
        Assert.Contains("image=2.jpg\n            - ImageView background=soundpic_small", screen);
        device.Do("tap LongPlayButton", "wait 300");
        var played = Sound.Speaker(device);
        // The kept cue starts at frame 1, which is FrameSamples in, plus the 900 samples skipped
        // for the fade.
        Assert.Contains(new[] { -1, 0 }, d => Sound.Holds(played, FrameSamples + d + 900, mic, 900, 2000));
    }

    [Fact]
    public void LeavingWhileRecordingOrPlayingStopsAndRemovesTheTake()
    {
        InputFiles.Buy();
        using var device = Sound.Project(2);
        var cache = Path.Combine(device.Folder, "data", "cache");
        device.Do("mic " + InputFiles.Wav(device, "mic.wav", 0.3), "tap AudioButton", "menu Record Audio...", "tap RecordAudioRecord", "back", "wait 300");
        // Leaving while recording removes the capture file from the app's cache.
        Assert.Empty(Directory.GetFiles(cache, "audioCapture*"));

        var screen = device.Do("tap AudioButton", "menu Record Audio...", "tap RecordAudioRecord", "tap RecordAudioRecord", "tap RecordAudioPlay", "screen");
        // The take is playing, so leaving now must also stop it and remove the file.
        Assert.Contains("RecordAudioPlay Button \"Stop\"", screen);
        device.Do("back", "wait 300");
        Assert.Empty(Directory.GetFiles(cache, "audioCapture*"));
    }

    /// <summary>
    /// Base64 bytes of the mp3 that PlayAllPlaysTheProjectsBackgroundAudio writes out and imports.
    /// </summary>
    const string Mp3Tone = "//M4xAAVQIaMF1gQAH/clDluW5bO2duW5bvv+5DDFSMsfFBOYRmMYKGXERUSIWIzh3IcllgWHAwMDAwfeIAQBDLh/lN3L9IY4DfpDHAb+GOn3ZQEwffD4IHMBn+7p/y4Ph88BCDCCAAAAMiU//M4xAoXqT6cV5ugAAv//BoAnr7x+/phRecMzAw0OMUwKKHki4DxINjofCBhlIKAzQDCOg341IEOcOcUf8ipATIvE1/5iXSZMi8Xv/zEul0yLxeR/gqIgqCrP8sFQVER4NKAAAARiSD/P5////M4xAoWeHY+Xd4wAEDlLmj7yGASAcYDoKxg3gIGDcFmYoBpZwsFUHsycIZM5RRjOCemIYP+YAIbZgxANgYBFbS1pdAI6Tvfs/mGotTbY9nejM///6v6vqo6/6fR3//9MxEBBjJDzRMTR0DW//M4xA8WKHogANf6ZH8wEcDWMCMBqTBYxOQyBjFsNFLGaDBJgW8yfFA30oUzNOsyzDAw4AsFBEJACv6BJiZy9nvu7N3/Vs8dHp/0v/Zlr/s/kr3UxRVS/X/8rWELpjwUULmMiG7/mA5Abxgb//M4xBUU8HogANf6ZCDZmDvCaRkvd7gagIM8GFBhHJq2sZwliBmqfhlKF5hgAwOBtAYrtiD+Ruw37+/b0fd/mff///v+1W3e/vu/qoAAABbBQJKB/9/7r/u2hwEgFwQAAYBwGAYDaYM4TpiE//M4xCAVsGpGX14YAJRZshhXnVUVgYxwZhgWBaGGcMgFgrjBWAYBwAjG2Txs8D+orX91f7sqh///+n0oT+/+rxTcv7YAIBI44448wwD+IoI7vtCvjaFYBCQoBlzQAKHlGJYXjTx92H3CDY40//M4xCge+bKdlZuYAAC0gyEIMDZQ5UT14WiCIh04hOQ4gxDTH4zwpQcgho4y6UlGxj+Q8miCFAuk+tFSkl/zpsThw1L52irX/6RokxuiBAZZ/wGGwSAYbBL/+gPDjSHmkQHL/+GjolCUZPMi//M4xAsQSHX8H8wYAAiKnBEApZKwNhGjOVy57TkxdaMhMBo8JTolBWIoi/9Z2JatnK+Hbfw6sFqzvLed899Z3iJ/9KpMQU1FMy4xMDCqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqqq";
}
