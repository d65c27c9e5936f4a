/*
 * Checks video export and share by running the app on AppDevice and reading back the file it
 * writes under sdcard/Movies. That file is line-based text: a "track" line lists encoder settings,
 * and each "sample" line carries a track number, a time in microseconds and base64 data. Samples
 * parses those lines, Names turns a video sample's data into the image names it drew, and Audio
 * pulls one channel out of the audio samples. The tests cover the free export's preamble, the
 * resolution gate, cancelling both export and share, sharing through a content URI, and where the
 * cues of a paid two-clip export land in the audio.
 */
using System.Text;
using SkiaSharp;
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class ExportTests
{
    /// <summary>The samples of track 0 (video) or 1 (audio) of the stand-in muxer's file: time and data.</summary>
    static List<(long Time, byte[] Data)> Samples(string path, int track) =>
        File.ReadLines(path).Select(l => l.Split(' ')).Where(p => p[0] == "sample" && p[1] == track.ToString())
            .Select(p => (long.Parse(p[2]), Convert.FromBase64String(p.Length > 5 ? p[5] : ""))).ToList();

    /// <summary>
    /// Trim drops surrounding whitespace so the text compares exactly with names such as "1.jpg".
    /// </summary>
    static string Names(byte[] videoSample) => Encoding.UTF8.GetString(videoSample).Trim();

    /// <summary>The audio track's left channel.</summary>
    static short[] Audio(string path)
    {
        // Payloads are joined in file order. Every 4 bytes hold one frame of two 16-bit channels,
        // so reading at i * 4 takes the first channel. A tail shorter than 4 bytes is dropped by
        // the integer division.
        var pcm = Samples(path, 1).SelectMany(s => s.Data).ToArray();
        return Enumerable.Range(0, pcm.Length / 4).Select(i => BitConverter.ToInt16(pcm, i * 4)).ToArray();
    }

    static string[] Movies(AppDevice device)
    {
        // A missing Movies folder means nothing was exported, so an empty array is returned
        // instead of throwing.
        var dir = Path.Combine(device.Folder, "sdcard", "Movies");
        return Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0];
    }

    [Fact]
    public void FreeExportHoldsThePreambleThenEachFrameAtTheFrameRate()
    {
        using var device = Sound.Project(3);
        var screen = device.Do("tap EditorOverflowButton", "menu menu_export", "item 0", "screen");
        Assert.Contains("ExportText TextView \"Export complete\"", screen);
        Assert.Contains("ExportProgress ProgressBar progress=100/100", screen);
        var file = Assert.Single(Movies(device));
        Assert.Contains("track 0 bitrate=691200 color-format=2130708361 frame-rate=12 height=360 i-frame-interval=1 mime=video/avc width=640", File.ReadAllText(file));

        // 50 watermark frames at 12.5 fps, then the project's frames at 12 fps.
        var video = Samples(file, 0);
        // 50 preamble samples plus the project's 3 frames give 53.
        Assert.Equal(53, video.Count);
        // At 12.5 fps each step is 1,000,000 / 12.5 = 80000 µs, so the preamble ends at 50 × 80000
        // = 4,000,000 µs.
        Assert.Equal(Enumerable.Range(0, 50).Select(i => i * 80000L), video.Take(50).Select(s => s.Time));
        Assert.DoesNotContain(video.Take(50), s => Names(s.Data).Contains(".jpg"));
        Assert.Equal(new[] { "1.jpg", "2.jpg", "3.jpg" }, video.Skip(50).Select(s => Names(s.Data)));
        // Project frames step by 1,000,000 / 12 ≈ 83333.3 µs, truncated: 4,083,333 and 4,166,666.
        Assert.Equal(new[] { 4000000L, 4083333, 4166666 }, video.Skip(50).Select(s => s.Time));
        // At 44100 samples per second (11025 per 0.25 s in the paid test), 4 s of preamble plus
        // 3/12 s of frames is 4.25 s, or 187425 samples. The range allows a few samples of
        // rounding.
        Assert.InRange(Audio(file).Length, 187420, 187430);

        Assert.Contains("activity ClipEditorActivity", device.Do("button OK", "screen"));
        // Exactly one media store entry exists, holding content URI, file path and mime type
        // separated by tabs.
        Assert.Equal("content://media/external/video/media/1\t" + file + "\tvideo/mp4\n", File.ReadAllText(Path.Combine(device.Folder, "media-store.txt")));

        // Above 1080 is behind the upgrade.
        Assert.Contains("activity BuyUpgradeActivity", device.Do("tap EditorOverflowButton", "menu menu_export", "item 4", "screen"));
        // Still one file, because the gated size went to the buy page instead of exporting.
        Assert.Single(Movies(device));
    }

    [Fact]
    public void CancelPartWayLeavesNoFile()
    {
        using var device = new AppDevice();
        // A noisy scene and 256 frames make the export outlast the console's wait for the device to settle.
        var noise = Path.Combine(device.Folder, "noise.jpg");
        using (var bitmap = new SKBitmap(1920, 1080)) {
            // The fixed seed gives the same noise on every run. OR-ing with 0xFF000000 sets the
            // top byte, the alpha, so every pixel is opaque.
            var random = new Random(1);
            for (int y = 0; y < 1080; y++)
                for (int x = 0; x < 1920; x++)
                    bitmap.SetPixel(x, y, new SKColor((uint)random.Next() | 0xFF000000));
            using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95);
            File.WriteAllBytes(noise, data.ToArray());
        }
        device.Do("camera " + noise, "tap NewProjectButton", "tap CaptureButton", "tap CaptureHelpOverlay", "tap CaptureButton", "wait 300", "back", "tap EditorHelpOverlay");
        // Each pass taps frame 0 and long-taps frame n - 1, the last of the n frames present, then
        // duplicates them. Passes for n = 1, 2, 4 … 128 grow the clip to 2, 4 … 256 frames.
        for (int n = 1; n < 256; n *= 2)
            device.Do("tap FramesList 0", "longtap FramesList " + (n - 1), "tap TimelineButton", "tap ButtonFrameActionDuplicate");

        // Item 3 is allowed without the upgrade: the dump shows "Exporting video", not the buy
        // page.
        var screen = device.Do("tap EditorOverflowButton", "menu menu_export", "item 3", "screen");
        Assert.Contains("ExportText TextView \"Exporting video\"", screen);
        screen = device.Do("button Cancel", "screen");
        Assert.Contains("ExportText TextView \"Export cancelled\"", screen);
        Assert.DoesNotContain("progress=100/100", screen);
        Assert.Empty(Movies(device));
        Assert.Contains("activity ClipEditorActivity", device.Do("button OK", "screen"));

        // Share: cancelling the preparation closes it and sends nothing.
        screen = device.Do("tap EditorOverflowButton", "menu menu_share", "pick Mail", "item 3", "button Cancel", "wait 500", "screen");
        Assert.Contains("activity ClipEditorActivity", screen);
        Assert.DoesNotContain("sent to", screen);
        Assert.Empty(Movies(device));
        // No media store file either, so nothing was registered.
        Assert.False(File.Exists(Path.Combine(device.Folder, "media-store.txt")));
    }

    [Fact]
    public void SharePreparesTheFileAndSendsItsUriToTheChosenApp()
    {
        using var device = Sound.Project(2);
        Assert.Contains("chooser \"Share your video\"", device.Do("tap EditorOverflowButton", "menu menu_share", "screen"));
        var answer = device.Do("pick Mail", "item 0", "screen");
        Assert.Contains("sent to Mail: Intent { act=android.intent.action.SEND typ=video/* cmp=Mail SUBJECT=\"My Animation 1\" TITLE=\"My Animation 1\" STREAM=content://media/external/video/media/1 }", answer);
        Assert.Contains("activity ClipEditorActivity", answer);
        var file = Assert.Single(Movies(device));
        // 52 video samples: the 50-sample preamble plus 2 frames.
        Assert.Equal(52, Samples(file, 0).Count);
        Assert.StartsWith("content://media/external/video/media/1\t" + file + "\t", File.ReadAllText(Path.Combine(device.Folder, "media-store.txt")));
    }

    [Fact]
    public void PaidExportOfTwoClipsWithCuesHasAudioCoveringTheProjectAndNoPreamble()
    {
        // With the upgrade there is no preamble, and sizes above 1080 are allowed.
        InputFiles.Buy();
        using var device = Sound.Project(2);
        // The 0.2 s tone is shorter than the 0.25 s gap before the second cue, so silence between
        // the cues can be checked.
        var tonePath = InputFiles.Wav(device, "tone.wav", 0.2);
        var tone = Sound.Samples(tonePath);
        device.Do("tap FramesList 0", "tap AudioButton", "menu Set Audio");
        Sound.ImportAndChoose(device, tonePath);
        device.Do("tap EditorOverflowButton", "menu menu_clips", "tap NewClipButton", "camera " + InputFiles.Jpeg(device, "blue.jpg", SKColors.Blue),
            "tap CaptureButton", "tap CaptureButton", "wait 300", "tap CaptureButton", "wait 300", "back",
            "tap FramesList 1", "tap AudioButton", "menu Set Audio", "tap AudioClipList 39");

        // Above 1080 with the upgrade.
        Assert.Contains("ExportText TextView \"Export complete\"", device.Do("tap EditorOverflowButton", "menu menu_export", "item 4", "screen"));
        var file = Assert.Single(Movies(device));
        Assert.Contains("height=2160 i-frame-interval=1 mime=video/avc width=3840", File.ReadAllText(file));
        var video = Samples(file, 0);
        Assert.Equal(new[] { "1.jpg", "2.jpg", "3.jpg", "4.jpg" }, video.Select(s => Names(s.Data)));
        // No preamble: frames start at 0 and step by 83333 µs.
        Assert.Equal(new[] { 0L, 83333, 166666, 250000 }, video.Select(s => s.Time));

        // The first clip's cue at 0 s, the second clip's second frame's at 0.25 s, cut at the project's end (4 frames, 1/3 s).
        var audio = Audio(file);
        // 4 frames at 12 fps last 1/3 s, which is 14700 samples at 44100 Hz.
        Assert.InRange(audio.Length, 14695, 14701);
        Assert.True(Sound.Holds(audio, 0, tone, 0, tone.Length));
        // After the tone, every sample up to two short of 11025 must be zero.
        Assert.All(audio.Skip(tone.Length).Take(11025 - tone.Length - 2), s => Assert.Equal(0, s));
        // The second cue is at 0.25 s, sample 11025, allowing one sample either way. Only 3600
        // samples are compared, which fits within the 3675 left before the cut at 14700.
        Assert.Contains(new[] { -1, 0, 1 }, d => Sound.Holds(audio, 11025 + d, tone, 0, 3600));
    }
}
