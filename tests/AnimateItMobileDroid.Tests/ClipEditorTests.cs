/*
 * Tests the clip editor through an AppDevice: the frame timeline and its selection, frame actions,
 * project settings and play, upgrade-gated features, chroma key, audio and the first-run help.
 * Capture and EditorWithFrames build a project with captured frames. Timeline and Preview turn
 * screen text into short strings to compare. Two tests use BackgroundCache and BitmapCache
 * directly, outside any device.
 */
using System.Text.RegularExpressions;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Droid;
using AnimateItMobile.Droid.Billing;
using SkiaSharp;
using Xamarin.InAppBilling;
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class ClipEditorTests
{
    /// <summary>From the editor: captures n frames of what the camera sees and comes back.</summary>
    internal static void Capture(AppDevice device, int n)
    {
        // Opens capture, presses Space n times and goes back. All the answers are joined, so an
        // error from any command fails the test.
        var answers = device.Do("tap CaptureButton") + string.Concat(Enumerable.Range(0, n).Select(_ => device.Do("key Space"))) + device.Do("back");
        Assert.DoesNotContain("error", answers);
    }

    /// <summary>A new project with n frames, its editor open, the first-run help closed.</summary>
    internal static AppDevice EditorWithFrames(int n, bool paid = false)
    {
        // The purchase is recorded before the AppDevice is created, so the app starts upgraded.
        if (paid)
            InAppBillingTestHooks.RecordPurchase(BillingTasks.FullVersionProductID);
        var device = new AppDevice();
        // The new project's editor opens with its help overlay, which is tapped away before
        // capturing.
        device.Do("tap NewProjectButton", "tap EditorHelpOverlay");
        Capture(device, n);
        return device;
    }

    /// <summary>The timeline as image names: "1* 2 3+a" is frame 1.jpg selected, 3.jpg with an audio cue.</summary>
    internal static string Timeline(string screen)
    {
        // Takes the text between the FramesList line and the TimelineToEnd line, which holds the
        // timeline's items as the screen lists them.
        var list = Regex.Match(screen, @"FramesList RecyclerView.*?\n(.*?)\n\s+TimelineToEnd", RegexOptions.Singleline).Groups[1].Value;
        // Splits at each indented [n] marker and keeps only parts that show an image. An item with
        // '- LinearLayout', image=2.jpg and soundpic_small becomes 2*+a, the LinearLayout being
        // read as selected.
        return string.Join(" ", Regex.Split(list, @"\n\s+\[\d+\]").Where(x => x.Contains("image=")).Select(item =>
            Regex.Match(item, @"image=(\w+)\.jpg").Groups[1].Value
            + (item.Contains("- LinearLayout") ? "*" : "")
            + (item.Contains("soundpic_small") ? "+a" : "")));
    }

    /// <summary>
    /// Everything after 'last frame drew' on its line: ': 1.jpg' for a frame, ' nothing' when no
    /// frame is selected.
    /// </summary>
    static string Preview(string screen) => Regex.Match(screen, "last frame drew(.*)").Groups[1].Value;

    [Fact]
    public void TimelineNumbersFramesTapSelectsLongPressExtendsAndPreviewFollows()
    {
        using var device = EditorWithFrames(3);
        var screen = device.Do("screen");
        Assert.Equal("1* 2 3", Timeline(screen));
        Assert.Contains("TextView \"3\"", screen);
        Assert.Equal(": 1.jpg", Preview(screen));

        // A tap moves the selection; a long tap then extends it to the tapped frame while the
        // preview stays on the first selected one.
        screen = device.Do("tap FramesList 1", "screen");
        Assert.Equal("1 2* 3", Timeline(screen));
        Assert.Equal(": 2.jpg", Preview(screen));

        screen = device.Do("longtap FramesList 2", "screen");
        Assert.Equal("1 2* 3*", Timeline(screen));
        Assert.Equal(": 2.jpg", Preview(screen));
    }

    [Fact]
    public void FrameActionsDuplicateReverseAndDeleteTheSelection()
    {
        using var device = EditorWithFrames(3);
        // Duplicating frame 2 inserts the copy right after it and selects the copy, and the popup
        // closes.
        var screen = device.Do("tap FramesList 1", "tap TimelineButton", "tap ButtonFrameActionDuplicate", "screen");
        Assert.DoesNotContain("popup FrameActionsPopupView", screen);
        Assert.Equal("1 2 2* 3", Timeline(screen));

        // Tapping 0 and long-tapping 3 selects all four. Reverse flips their order and keeps them
        // selected, and the preview shows the new first frame, 3.jpg.
        screen = device.Do("tap FramesList 0", "longtap FramesList 3", "tap TimelineButton", "tap ButtonFrameActionReverse", "screen");
        Assert.Equal("3* 2* 2* 1*", Timeline(screen));
        Assert.Equal(": 3.jpg", Preview(screen));

        // Deleting the selected first frame selects the frame that moves into its place.
        screen = device.Do("tap FramesList 0", "tap TimelineButton", "tap ButtonFrameActionDelete", "screen");
        Assert.Equal("2* 2 1", Timeline(screen));
        Assert.Equal(": 2.jpg", Preview(screen));

        // Deleting every frame leaves nothing selected: the add-frames hint, an empty preview, the actions disabled.
        screen = device.Do("longtap FramesList 2", "tap TimelineButton", "tap ButtonFrameActionDelete", "tap TimelineButton", "screen");
        Assert.Contains("AddFramesText", screen);
        Assert.Equal(" nothing", Preview(screen));
        Assert.Contains("ButtonFrameActionDelete Button \"Delete\" disabled", screen);
    }

    [Fact]
    public void SettingsAreSavedOnDismissAndPlayRunsAtTheirFrameRate()
    {
        using var device = EditorWithFrames(3);
        // The frame rate slider at 0 gives 1 fps, so three frames last three seconds, shown as
        // 0:00:03.
        var screen = device.Do("tap EditorOverflowButton", "menu menu_settings", "text NameEditText Dance",
            "progress FrameRateSlider 0", "check RadioAspectSettings4by3", "screen");
        Assert.Contains("FrameRateDisplay TextView \"1 fps\"", screen);
        Assert.Contains("3 frames\\n 0:00:03", screen);

        // Back dismisses the dialog, and dismissing saves.
        device.Do("back", "back");
        Assert.Contains("project_name TextView \"Dance\"", device.Do("screen"));
        // Reopening the project from the list shows the saved aspect ratio and frame rate.
        screen = device.Do("tap ProjectsListView 0", "tap EditorOverflowButton", "menu menu_settings", "screen");
        Assert.Contains("RadioAspectSettings4by3 RadioButton checked", screen);
        Assert.Contains("FrameRateSlider SeekBar progress=0/100", screen);

        // Ten frames at 1 fps play for longer than two commands settle (3 s each while playing);
        // the preview follows the playing frame.
        device.Do("button OK");
        // OK closes the settings; seven more captures make ten frames.
        Capture(device, 7);
        screen = device.Do("tap LongPlayButton", "screen");
        // While playing, the preview has left the first frame; stopping returns it to 1.jpg.
        Assert.Contains("LongPlayButton ImageButton image=pause", screen);
        Assert.NotEqual(": 1.jpg", Preview(screen));
        screen = device.Do("tap LongPlayButton", "screen");
        Assert.Contains("LongPlayButton ImageButton image=play", screen);
        Assert.Equal(": 1.jpg", Preview(screen));
    }

    [Fact]
    public void GatedActionsReachTheBuyPageWhenUnpaid()
    {
        using var device = EditorWithFrames(1);
        var screen = device.Do("tap AudioButton", "screen");
        // The donut icon marks the gated items. Each opens the buy page, and back then reopens the
        // audio menu for the next one.
        Assert.Contains("popup menu [0 \"Set Audio\" icon=donut; 1 \"Clear Audio\"; 2 \"Record Audio...\" icon=donut]", screen);
        foreach (var item in new[] { "Set Audio", "Record Audio..." })
        {
            Assert.Contains("activity BuyUpgradeActivity", device.Do("menu " + item, "screen"));
            device.Do("back", "tap AudioButton");
        }
        // Clear Audio is not gated, so the editor stays open.
        Assert.Contains("activity ClipEditorActivity", device.Do("menu Clear Audio", "screen"));

        // Turning chroma key on shows the buy page and leaves it off.
        Assert.Contains("activity BuyUpgradeActivity", device.Do("tap ChromaKeyButton", "check chromaEnabledCheck", "screen"));
        Assert.Contains("chromaEnabledCheck CheckBox unchecked", device.Do("back", "screen"));

        screen = device.Do("back", "tap EditorOverflowButton", "screen");
        // Clips is gated, while export and share stay open to unpaid users, showing the video size
        // dialog and the share chooser.
        Assert.Contains("menu_clips \"Clips\" icon=donut", screen);
        Assert.Contains("activity BuyUpgradeActivity", device.Do("menu menu_clips", "screen"));
        Assert.Contains("\"Video size\"", device.Do("back", "tap EditorOverflowButton", "menu menu_export", "screen"));
        Assert.Contains("chooser \"Share your video\"", device.Do("back", "tap EditorOverflowButton", "menu menu_share", "screen"));
    }

    [Fact]
    public void ChromaKeySettingsFollowTheSelectedFrameAndBackgroundsImport()
    {
        using var device = EditorWithFrames(2);
        // Frame 0 gets blue mode and tolerance 29, while frame 1 still shows green and 50.
        // Returning to frame 0 shows its own values, so the settings are kept per frame.
        device.Do("tap ChromaKeyButton", "check chromaModeBlueRadio", "progress chromaColorToleranceBar 29", "back");
        var screen = device.Do("tap FramesList 1", "tap ChromaKeyButton", "screen");
        Assert.Contains("chromaModeGreenRadio RadioButton checked", screen);
        Assert.Contains("chromaColorToleranceBar SeekBar progress=50/100", screen);
        screen = device.Do("back", "tap FramesList 0", "tap ChromaKeyButton", "screen");
        Assert.Contains("chromaModeBlueRadio RadioButton checked", screen);
        Assert.Contains("chromaColorToleranceBar SeekBar progress=29/100", screen);

        File.WriteAllText(Path.Combine(device.Folder, "note.jpg"), "not an image");
        // A text file with a .jpg name fails to open, and the list keeps its four items.
        screen = device.Do("tap chromaImportButton", "pick " + Path.Combine(device.Folder, "note.jpg"), "screen");
        Assert.Contains("An error occurred opening the selected image", screen);
        Assert.Contains("chromaBackgroundImageList RecyclerView items=4", screen);
        // A frame of its own is a picture to import.
        var picture = Directory.GetFiles(device.Folder, "1.jpg", SearchOption.AllDirectories).First(x => x.Contains("raw"));
        screen = device.Do("button Ok", "tap chromaImportButton", "pick " + picture, "screen");
        Assert.Contains("chromaBackgroundImageList RecyclerView items=5", screen);
    }

    [Fact]
    public void BackgroundCacheIsDisposedAfterALoadFailed()
    {
        // A fresh directory under the temp folder for each run, deleted once the data layer is
        // disposed.
        var dir = Path.Combine(Path.GetTempPath(), "animateit-bg-" + Guid.NewGuid().ToString("N"));
        using (var data = new DataAccessLayer(dir, true))
        {
            var cache = new BackgroundCache(data, data.CreateProject());
            // Index -1 loads a bitmap while 99 fails. Dispose is then called on the cache whose
            // load failed, and the test passes if that call does not throw.
            Assert.NotNull(cache.GetBitmapAsync(-1, BackgroundImageScale.Preview).Result);
            Assert.ThrowsAny<Exception>(() => cache.GetBitmapAsync(99, BackgroundImageScale.Preview).Wait());
            cache.Dispose();
        }
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ThumbnailGivenBackTwiceIsLentToOneHolderOnly()
    {
        using var bitmap = new SKBitmap(16, 12);
        var jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 85).ToArray();
        var cache = new BitmapCache(5);
        var thumb = cache.Load(new MemoryStream(jpeg));
        // Giving the thumbnail back twice must not leave its bitmap in the cache twice, so the
        // next two loads have to get different Android bitmaps.
        thumb.Dispose();
        thumb.Dispose();
        Assert.NotSame(cache.Load(new MemoryStream(jpeg)).AndroidBmp, cache.Load(new MemoryStream(jpeg)).AndroidBmp);
    }

    [Fact]
    public void PaidChromaKeyDrawsTheChosenBackground()
    {
        using var device = EditorWithFrames(1, paid: true);
        // Once paid, chroma key turns on with no upgrade image and background 2 is chosen; the
        // preview then draws a 64x36 bitmap before the frame.
        var screen = device.Do("tap ChromaKeyButton", "check chromaEnabledCheck", "tap chromaBackgroundImageList 2", "screen");
        Assert.Contains("chromaEnabledCheck CheckBox checked", screen);
        Assert.DoesNotContain("chroma_upgrade", screen);
        Assert.Equal(": 64x36 bitmap, 1.jpg", Preview(screen));
    }

    [Fact]
    public void PaidAudioIsSetMarkedRecordedAndCleared()
    {
        using var device = EditorWithFrames(2, paid: true);
        // Frame 2 is selected before Set Audio opens the picker, and picking clip 3 brings the
        // editor back.
        var screen = device.Do("tap FramesList 1", "tap AudioButton", "menu Set Audio", "screen");
        Assert.Contains("activity AudioPickerActivity", screen);
        // Coming back selects the first frame again; the cue went on the frame chosen before.
        Assert.Equal("1* 2+a", Timeline(device.Do("tap AudioClipList 3", "screen")));
        Assert.Contains("activity RecordAudioActivity", device.Do("tap AudioButton", "menu Record Audio...", "screen"));
        // Clear Audio on the selected second frame removes its cue, and the paid Clips item opens
        // the clips list instead of the buy page.
        Assert.Equal("1 2*", Timeline(device.Do("back", "tap FramesList 1", "tap AudioButton", "menu Clear Audio", "screen")));
        Assert.Contains("activity ClipsListActivity", device.Do("tap EditorOverflowButton", "menu menu_clips", "screen"));
    }

    [Fact]
    public void HelpShowsOnFirstOpenAndAnEmptyClipOffersCapture()
    {
        using var device = new AppDevice();
        // On a new project's first open, the help overlay hides the add-frames hint. Dismissing it
        // shows the hint, and the help button reopens the overlay.
        var screen = device.Do("tap NewProjectButton", "screen");
        Assert.Contains("EditorHelpOverlay", screen);
        Assert.DoesNotContain("AddFramesText", screen);
        screen = device.Do("tap EditorHelpOverlay", "screen");
        Assert.DoesNotContain("EditorHelpOverlay", screen);
        Assert.Contains("AddFramesText", screen);
        Assert.Contains("EditorHelpOverlay", device.Do("tap EditorHelpButton", "screen"));

        // With nothing to act on: chroma key says so, the audio and export items are disabled.
        screen = device.Do("tap EditorHelpOverlay", "tap ChromaKeyButton", "tap AudioButton", "screen");
        Assert.Contains("\"No frames\"", screen);
        Assert.Contains("1 \"Clear Audio\" disabled", screen);
        screen = device.Do("back", "tap EditorOverflowButton", "screen");
        Assert.Contains("menu_export \"Export\" disabled", screen);
        // Tapping the live feed area of an empty clip opens capture.
        Assert.Contains("activity CaptureActivity", device.Do("back", "tap LiveFeedArea", "screen"));

        // The help opens by itself only once.
        Assert.DoesNotContain("EditorHelpOverlay", device.Do("back", "back", "tap ProjectsListView 0", "screen"));
    }
}
