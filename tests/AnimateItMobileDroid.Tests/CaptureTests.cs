/*
 * Tests the capture screen end to end through an AppDevice, feeding it generated input. InputFiles
 * writes small JPEG pictures for the camera and chooser and a WAV tone, and can record the
 * full-version purchase. Most tests start from OpenCapture, which points the camera at a red
 * picture, creates a project and opens capture with its help overlay dismissed. They then send
 * tap, key, wait and screen commands and match the returned screen text. Two tests instead call
 * camera code directly on the device's UI context to check focus areas and captures from the
 * preview feed.
 */
using Android.Hardware;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Droid.CameraApi;
using SkiaSharp;
using Xamarin.InAppBilling;
using Xunit;

namespace AnimateItMobileDroid.Tests;

/// <summary>Input the device's camera, chooser and microphone get: small files made in the device folder.</summary>
static class InputFiles
{
    /// <summary>
    /// Writes a 160 by 120 picture filled with one colour, as JPEG at quality 85, into the device
    /// folder and returns the full path that camera and pick commands take.
    /// </summary>
    public static string Jpeg(AppDevice device, string name, SKColor colour)
    {
        var path = Path.Combine(device.Folder, name);
        using var bitmap = new SKBitmap(160, 120);
        bitmap.Erase(colour);
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 85);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    /// <summary>A 16-bit mono 44.1 kHz sine tone.</summary>
    public static string Wav(AppDevice device, string name, double seconds)
    {
        var path = Path.Combine(device.Folder, name);
        // The sample count is 44100 a second times the length, truncated: 0.5 s gives 22050
        // samples of two bytes each.
        int samples = (int)(44100 * seconds);
        using var w = new BinaryWriter(File.Create(path));
        // Standard RIFF/WAVE header. The RIFF size counts the 36 header bytes after it plus the
        // data, so 0.5 s gives 36 + 44100 = 44136.
        w.Write("RIFF"u8); w.Write(36 + samples * 2); w.Write("WAVEfmt "u8);
        // The fmt chunk is 16 bytes long: format 1 (PCM), one channel, 44100 samples and 88200
        // bytes a second, and 2-byte blocks, as 16-bit mono requires.
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
        w.Write("data"u8); w.Write(samples * 2);
        // A 440 Hz sine at amplitude 8000, well inside the 16-bit range, so the cast to short
        // never overflows.
        for (int i = 0; i < samples; i++)
            w.Write((short)(8000 * Math.Sin(i * 2 * Math.PI * 440 / 44100)));
        return path;
    }

    /// <summary>
    /// Records the full-version purchase; it must run before the AppDevice is created, as
    /// PaidFourKCapturesAStillPicture does.
    /// </summary>
    public static void Buy() => InAppBillingTestHooks.RecordPurchase(AnimateItMobile.Droid.Billing.BillingTasks.FullVersionProductID);
}

public class CaptureTests
{
    /// <summary>A new project's capture screen, help overlay dismissed, the camera seeing a red picture.</summary>
    static AppDevice OpenCapture()
    {
        var device = new AppDevice();
        // The camera gets its picture first, so the preview already shows red.jpg when capture
        // opens. Tapping the overlay closes the help that opens on the first visit.
        device.Do("camera " + InputFiles.Jpeg(device, "red.jpg", SKColors.Red), "tap NewProjectButton", "tap CaptureButton", "tap CaptureHelpOverlay");
        return device;
    }

    [Fact]
    public void CapturesByButtonEnterAndSpaceWithShutterAndUndoRedo()
    {
        using var device = OpenCapture();
        var screen = device.Do("screen");
        Assert.Contains("camera preview: red.jpg (back camera)", screen);
        Assert.Contains("\"0 frames\"", screen);

        // Three captures, one each by the button, Enter and Space, spaced 300 ms apart.
        screen = device.Do("tap CaptureButton", "wait 300", "key Enter", "wait 300", "key Space", "wait 300", "screen");
        Assert.Contains("\"3 frames\"", screen);
        Assert.Contains("CapturePreviousFrame ImageView image=3.jpg", screen);
        // Each capture is expected to play the shutter into the device's speaker.wav, so three of
        // them must leave it longer than 6000 bytes.
        Assert.True(new FileInfo(Path.Combine(device.Folder, "speaker.wav")).Length > 3 * 2000, "shutter sounds");

        // Two undos leave one frame and one redo restores the second; the previous-frame image
        // follows the newest kept frame each time.
        screen = device.Do("tap CaptureUndo", "tap CaptureUndo", "screen");
        Assert.Contains("\"1 frame\"", screen);
        Assert.Contains("image=1.jpg", screen);
        screen = device.Do("tap CaptureRedo", "screen");
        Assert.Contains("\"2 frames\"", screen);
        Assert.Contains("image=2.jpg", screen);

        // Back in the editor, the timeline holds the kept frames.
        Assert.Contains("FramesList RecyclerView items=2", device.Do("back", "screen"));
    }

    [Fact]
    public void OnionSkinFollowsTransparencyAndPressShowsLastFrameAlone()
    {
        using var device = OpenCapture();
        // After one capture of red the camera switches to a blue picture, so the saved 1.jpg and
        // the live view differ and the draw order can be read.
        device.Do("tap CaptureButton", "wait 300", "camera " + InputFiles.Jpeg(device, "blue.jpg", SKColors.Blue), "wait 300");
        // Transparency 0: the camera is opaque, so the onion skin is not drawn.
        Assert.Contains("last frame drew: camera preview: blue.jpg", device.Do("screen"));

        // Transparency 60 of 100 makes the camera see-through, so the last frame is drawn first
        // and the camera preview over it.
        var screen = device.Do("tap OnionSkinningButton", "progress CaptureSource_OnionSkin 60", "screen");
        Assert.Contains("CaptureSource_OnionSkin SeekBar progress=60/100", screen);
        Assert.Contains("last frame drew: 1.jpg, camera preview: blue.jpg", device.Do("back", "wait 300", "screen"));

        // Holding LastFrameToggle draws the last frame alone, the newline showing nothing is drawn
        // after it; releasing brings the camera back on top.
        Assert.Contains("last frame drew: 1.jpg\n", device.Do("press LastFrameToggle", "wait 300", "screen"));
        Assert.Contains("last frame drew: 1.jpg, camera preview", device.Do("release LastFrameToggle", "wait 300", "screen"));
    }

    [Fact]
    public void TimeLapseCountsDownCapturesAndStops()
    {
        using var device = OpenCapture();
        // Progress 1 on the interval bar shows as a 1 s time lapse.
        var screen = device.Do("tap TimelapseButton", "progress CaptureTimelapsePercentBar 1", "screen");
        Assert.Contains("\"Time lapse: 1s\"", screen);

        screen = device.Do("back", "tap CaptureButton", "screen");
        Assert.Contains("CentralButton Button \"Stop time lapse\"", screen);
        // The countdown may read 0 or 1 depending on when the screen is taken, and a frame must
        // already have been captured when it starts.
        Assert.Matches("CentralText TextView \"[01]\"", screen);
        Assert.DoesNotContain("\"0 frames\"", screen);

        screen = device.Do("tap CentralButton", "screen");
        Assert.DoesNotContain("CentralButton", screen);
        Assert.Contains("CentralText TextView \"\"", screen);
        // The count read after stopping must still show 1.5 s later, so no capture happens once
        // stopped; the pattern accepts both frame and frames.
        var count = System.Text.RegularExpressions.Regex.Match(screen, "\"(\\d+) frames?\"").Groups[1].Value;
        Assert.Contains("\"" + count + " frame", device.Do("wait 1500", "screen"));
    }

    [Fact]
    public void CameraChoiceLocksAndTapToFocusReachTheCamera()
    {
        using var device = OpenCapture();
        // The three lock boxes in source options reach the camera, whose preview text lists them
        // after the camera name.
        var screen = device.Do("tap SourceOptionsButton", "check CaptureSource_LockExposureCheck", "check CaptureSource_LockAutofocusCheck",
            "check CaptureSource_LockAutoWhiteBalanceCheck", "back", "wait 300", "screen");
        Assert.Contains("(back camera, exposure locked, focus locked, white balance locked)", screen);

        // Switching camera resets the locks.
        screen = device.Do("tap CaptureSourceButton", "menu captureFrontCam", "wait 300", "tap CaptureSourceButton", "screen");
        Assert.Contains("captureFrontCam \"Front camera\" checked", screen);
        Assert.Contains("camera preview: red.jpg (front camera)", screen);
        Assert.Contains("CaptureSource_LockExposureCheck CheckBox unchecked", device.Do("back", "tap SourceOptionsButton", "screen"));

        // A tap on the live view focuses there: on a focus area, not the camera's default centre.
        screen = device.Do("back", "tap GLES2SurfaceView", "wait 300", "screen");
        // The coordinates may be negative, as camera focus areas span -1000 to 1000 on each axis.
        Assert.Matches(@"front camera, focused at -?\d+,-?\d+\)", screen);
    }

    [Fact]
    public void FocusAreaOfATapAtAnEdgeLiesAgainstIt()
    {
        using var device = new AppDevice();
        Android.Graphics.Rect far = null, near = null;
        // Send runs the camera work synchronously on the UI context, and the two rectangles come
        // back to the test thread through the captured locals.
        AndroidStub.Device.UiContext.Send(_ =>
        {
            var camera = Camera.Open(0);
            var parameters = camera.GetParameters();
            // A tap at the far corner of a 1920 by 1080 view gives a 300-wide area that ends at
            // the 1000 limit rather than extending past it.
            CameraHelpers.SetAutofocusParameters(parameters, 1919, 1079, 1920, 1080);
            far = parameters.FocusAreas[0].Rect;
            // At the origin corner, the same 300-wide area starts at -1000, the opposite edge.
            CameraHelpers.SetAutofocusParameters(parameters, 0, 0, 1920, 1080);
            near = parameters.FocusAreas[0].Rect;
            camera.Release();
        }, null);
        Assert.Equal((700, 700, 1000, 1000), (far.Left, far.Top, far.Right, far.Bottom));
        Assert.Equal((-1000, -1000, -700, -700), (near.Left, near.Top, near.Right, near.Bottom));
    }

    [Fact]
    public void FlipRotateTurnsCapturedFramesAndMenuShowsTheChoice()
    {
        using var device = OpenCapture();
        var screen = device.Do("tap FlipRotateButton", "screen");
        Assert.Contains("FlipRotateMenu_None \"Normal\" checked", screen);
        // Rotate 180 turns the captured frame, which shows as scale -1,-1 on the previous-frame
        // image; flip horizontal later gives -1,1 for frame 2.
        device.Do("menu FlipRotateMenu_Rotate180", "tap CaptureButton", "wait 300");
        Assert.Contains("CapturePreviousFrame ImageView image=1.jpg scale=-1,-1", device.Do("screen"));
        Assert.Contains("FlipRotateMenu_Rotate180 \"Rotate 180°\" checked", device.Do("tap FlipRotateButton", "screen"));
        device.Do("menu FlipRotateMenu_FlipHorizontal", "tap CaptureButton", "wait 300");
        Assert.Contains("image=2.jpg scale=-1,1", device.Do("screen"));
    }

    [Fact]
    public void UnpaidFourKAndChromaKeyReachTheBuyPageAndStayOff()
    {
        using var device = OpenCapture();
        // Unpaid, the 4K option carries a lock image. Checking it, or chroma key, opens the buy
        // page instead of turning the feature on, and coming back finds the box unchecked.
        Assert.Contains("CaptureSource_Enable4kUpgrade ImageView image=lock_image", device.Do("tap SourceOptionsButton", "screen"));
        Assert.Contains("activity BuyUpgradeActivity", device.Do("check CaptureSource_Enable4kCheck", "screen"));
        Assert.Contains("CaptureSource_Enable4kCheck CheckBox unchecked", device.Do("back", "screen"));

        device.Do("back", "tap ChromaKeyButton");
        Assert.Contains("activity BuyUpgradeActivity", device.Do("check chromaEnabledCheck", "screen"));
        Assert.Contains("chromaEnabledCheck CheckBox unchecked", device.Do("back", "screen"));
    }

    [Fact]
    public void PaidFourKCapturesAStillPicture()
    {
        InputFiles.Buy();
        using var device = OpenCapture();
        // With the purchase recorded the lock is gone and 4K stays checked; the capture then gets
        // a full second before the frame count is read.
        var screen = device.Do("tap SourceOptionsButton", "check CaptureSource_Enable4kCheck", "screen");
        Assert.Contains("CaptureSource_Enable4kCheck CheckBox checked", screen);
        Assert.DoesNotContain("Enable4kUpgrade", screen);
        device.Do("back", "tap CaptureButton", "wait 1000");
        Assert.Contains("\"1 frame\"", device.Do("screen"));
    }

    [Fact]
    public void BackgroundImportAddsTheImageAndABadFileShowsAMessage()
    {
        using var device = OpenCapture();
        // The background list starts with four items, and a picked JPEG becomes a fifth at index
        // 4.
        Assert.Contains("chromaBackgroundImageList RecyclerView items=4", device.Do("tap ChromaKeyButton", "screen"));
        Assert.Contains("chooser \"Import background\" for image/*", device.Do("tap chromaImportButton", "screen"));
        var screen = device.Do("pick " + InputFiles.Jpeg(device, "bg.jpg", SKColors.Yellow), "wait 300", "screen");
        Assert.Contains("items=5", screen);
        Assert.Contains("[4] - FixedAspectRatioHorizontalFrameLayout", screen);

        // A text file named .jpg is picked but fails to load: a message shows, and the list still
        // has five items after Ok.
        var notImage = Path.Combine(device.Folder, "notes.jpg");
        File.WriteAllText(notImage, "not a picture");
        screen = device.Do("tap chromaImportButton", "pick " + notImage, "wait 300", "screen");
        Assert.Contains("An error occurred opening the selected image", screen);
        Assert.Contains("items=5", device.Do("button Ok", "screen"));
    }

    [Fact]
    public void TwoFeedCapturesBeforeTheNextPreviewFrameEachGetAFrame()
    {
        using var device = new AppDevice();
        // Both captures are requested in one UI-context call right after the preview starts,
        // before the next preview frame can arrive. Each must still finish within 5 s with bytes
        // that decode as an image.
        Task<byte[]>[] captures = null;
        Camera camera = null;
        AndroidStub.Device.UiContext.Send(_ =>
        {
            camera = Camera.Open(0);
            camera.StartPreview();
            var parameters = camera.GetParameters();
            var size = new SizeInt(parameters.PreviewSize.Width, parameters.PreviewSize.Height);
            // The 0 and 1 only produce two identical calls; the lambda ignores them.
            captures = new[] { 0, 1 }.Select(_ => CameraImageCapture.CaptureFromFeed(camera, 0, size, parameters.PreviewFormat, null, 95)).ToArray();
        }, null);

        Assert.True(Task.WaitAll(captures, 5000), "both captures end");
        Assert.All(captures, c => Assert.NotNull(SKBitmap.Decode(c.Result)));
        // The camera is released only after both capture tasks have ended.
        camera.Release();
    }

    [Fact]
    public void ShortAndLongPlayRunAndStop()
    {
        using var device = OpenCapture();
        // One frame a second, so a play of ten frames outlasts the console's settling (3 s a command while it plays).
        device.Do("back", "tap EditorOverflowButton", "menu menu_settings", "progress FrameRateSlider 0", "back", "tap CaptureButton");
        for (int i = 0; i < 10; i++)
            device.Do("key Space", "wait 200");

        // During long play the button shows stop and only a saved frame is drawn, with no camera
        // after it; a second tap brings the camera preview back.
        var screen = device.Do("tap LongPlayButton", "screen");
        Assert.Contains("LongPlayButton ImageButton image=player_stop", screen);
        Assert.Matches(@"last frame drew: \d+\.jpg\n", screen);
        screen = device.Do("tap LongPlayButton", "screen");
        Assert.Contains("LongPlayButton ImageButton image=player_play", screen);
        Assert.Contains("last frame drew: camera preview: red.jpg", screen);

        // A short play is the last six frames, six seconds here: it ends on its own after the two 3 s answers.
        Assert.Contains("ShortPlayButton ImageButton image=player_stop", device.Do("tap ShortPlayButton", "screen"));
        // Two seconds after the tap the short play has ended by itself, and the button is back to
        // its half-play image.
        Assert.Contains("ShortPlayButton ImageButton image=player_playhalf", device.Do("wait 2000", "screen"));
    }

    [Fact]
    public void HelpOverlayShowsUntilDismissedOnceThenOnRequest()
    {
        using var device = new AppDevice();
        // A fresh device opens capture for the first time, so the overlay shows unasked. After one
        // dismissal a later visit skips it, and the help button brings it back.
        var screen = device.Do("tap NewProjectButton", "tap CaptureButton", "screen");
        Assert.Contains("CaptureHelpOverlay RelativeLayout", screen);
        Assert.Contains("HelpShortPlay TextView \"Play only last 6 frames\"", screen);
        screen = device.Do("tap CaptureHelpOverlay", "back", "tap CaptureButton", "screen");
        Assert.DoesNotContain("CaptureHelpOverlay", screen);
        Assert.Contains("CaptureHelpOverlay RelativeLayout", device.Do("tap CaptureHelpButton", "screen"));
    }
}
