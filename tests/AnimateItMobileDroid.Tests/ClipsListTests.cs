/*
 * Drives the app through AppDevice command scripts to check the clips list. It covers the upgrade
 * gate on the clips menu entry, listing and opening clips, creating a clip, reordering by drag,
 * swipe deletion with undo, play-all, background audio, and whether export and share are enabled.
 * Most tests start from ClipsOfTwo, which builds a two-clip project. They then assert on the text
 * dump that a "screen" command returns, using substrings and regexes. Each test builds its own
 * device and disposes it with using.
 */
using SkiaSharp;
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class ClipsListTests
{
    /// <summary>Paid; a project whose first clip has one frame and second clip two, shown in the clips list (opened from the second).</summary>
    static AppDevice ClipsOfTwo()
    {
        // The clips menu is behind the upgrade (see UnpaidClipsMenuReachesTheBuyPage), so the
        // purchase is made before the device starts.
        InputFiles.Buy();
        var device = new AppDevice();
        // The first clip captures one frame (Space after dismissing the capture help overlay); the
        // second captures two, each Space followed by a 300 ms wait. The script ends on the clips
        // list opened from the second clip, which later tests treat as the open clip.
        device.Do("camera " + InputFiles.Jpeg(device, "red.jpg", SKColors.Red), "tap NewProjectButton", "tap CaptureButton", "tap CaptureHelpOverlay",
            "key Space", "wait 300", "back", "tap EditorOverflowButton", "menu menu_clips", "tap NewClipButton",
            "tap CaptureButton", "key Space", "wait 300", "key Space", "wait 300", "back", "tap EditorOverflowButton", "menu menu_clips");
        // The device is returned undisposed, so each caller owns it and wraps it in using.
        return device;
    }

    [Fact]
    public void UnpaidClipsMenuReachesTheBuyPage()
    {
        using var device = new AppDevice();
        device.Do("tap NewProjectButton", "tap EditorOverflowButton");
        // Without the upgrade the clips menu opens the buy page instead of the list, and backing
        // out returns to the editor.
        Assert.Contains("activity BuyUpgradeActivity", device.Do("menu menu_clips", "screen"));
        Assert.Contains("activity ClipEditorActivity", device.Do("back", "screen"));
    }

    [Fact]
    public void ClipsAreListedAndOpenedAndANewClipOpensEmpty()
    {
        using var device = ClipsOfTwo();
        var screen = device.Do("screen");
        Assert.Contains("title=\"Clips\"", screen);
        // Each [^\[]* stops before the next bracketed index, so every thumbnail and caption must
        // sit in its own row: "1 frame" in row 0 and "2 frames" in row 1.
        Assert.Matches("ClipsListView RecyclerView items=2[^\\[]*\\[0\\][^\\[]*image=1.jpg\\s+clip_name TextView \"1 frame\"[^\\[]*\\[1\\][^\\[]*image=2.jpg\\s+clip_name TextView \"2 frames\"", screen);

        screen = device.Do("tap ClipsListView 0", "screen");
        Assert.Contains("activity ClipEditorActivity", screen);
        Assert.Contains("FramesList RecyclerView items=1", screen);

        // A new clip opens with no frames and is counted as a third entry once the list is
        // reopened.
        screen = device.Do("tap EditorOverflowButton", "menu menu_clips", "tap NewClipButton", "screen");
        Assert.Contains("FramesList RecyclerView items=0", screen);
        Assert.Contains("items=3", device.Do("tap EditorOverflowButton", "menu menu_clips", "screen"));
    }

    [Fact]
    public void DragReordersAndSwipeDeletesWithUndo()
    {
        using var device = ClipsOfTwo();
        // Dragging row 1 onto row 0 swaps the clips. The order is read after leaving and reopening
        // the list, so the move must be kept.
        device.Do("drag ClipsListView 1 0", "back");
        var screen = device.Do("tap EditorOverflowButton", "menu menu_clips", "screen");
        Assert.Matches("\\[0\\][^\\[]*\"2 frames\"[^\\[]*\\[1\\][^\\[]*\"1 frame\"", screen);

        // The swipe removes row 0, now the two-frame clip, and shows a "Clip deleted" message;
        // undo puts it back at index 0.
        screen = device.Do("swipe ClipsListView 0", "screen");
        Assert.Contains("items=1", screen);
        Assert.Contains("TextView \"Clip deleted\"", screen);
        screen = device.Do("button undo", "screen");
        Assert.Matches("items=2[^\\[]*\\[0\\][^\\[]*\"2 frames\"", screen);

        // The open clip (two frames) deleted: back opens the clip left.
        device.Do("swipe ClipsListView 0");
        screen = device.Do("back", "screen");
        Assert.Contains("activity ClipEditorActivity", screen);
        // One frame in the editor shows that the remaining one-frame clip was loaded.
        Assert.Contains("FramesList RecyclerView items=1", screen);
    }

    [Fact]
    public void PlayAllShowsTheFramesThenReturns()
    {
        using var device = ClipsOfTwo();
        var screen = device.Do("menu ClipsMenu_PlayAll", "screen");
        Assert.Contains("activity PlayAllClipsActivity", screen);
        // At the moment of the dump the player has drawn 1.jpg last. After 2.5 s it has finished
        // and is back on the clips list.
        Assert.Contains("last frame drew: 1.jpg", screen);
        Assert.Contains("activity ClipsListActivity", device.Do("wait 2500", "screen"));
    }

    [Fact]
    public void BackgroundAudioIsSetAndRemoved()
    {
        using var device = ClipsOfTwo();
        // The audio panel is absent until background audio has been chosen.
        Assert.DoesNotContain("ProjectAudioPanel", device.Do("screen"));
        Assert.Contains("activity AudioPickerActivity", device.Do("menu ClipsMenu_Audio", "screen"));
        var screen = device.Do("tap AudioClipList 3", "screen");
        Assert.Contains("ProjectAudioText TextView \"Background audio: [Music] Horror\"", screen);

        // Backing out of the picker keeps it.
        Assert.Contains("[Music] Horror\"", device.Do("menu ClipsMenu_Audio", "back", "screen"));
        // Removing hides the panel. It stays hidden after going back to the editor and reopening
        // the list.
        Assert.DoesNotContain("ProjectAudioPanel", device.Do("tap ProjectAudioRemove", "screen"));
        Assert.DoesNotContain("ProjectAudioPanel", device.Do("back", "tap EditorOverflowButton", "menu menu_clips", "screen"));
    }

    [Fact]
    public void ExportAndShareStartOnlyForAProjectWithFrames()
    {
        InputFiles.Buy();
        using (var empty = new AppDevice())
        {
            // A new project has no frames, so the menu dump lists both entries as disabled.
            var screen = empty.Do("tap NewProjectButton", "tap EditorOverflowButton", "menu menu_clips", "screen");
            Assert.Contains("ClipsMenu_Export \"Export\" disabled; ClipsMenu_Share \"Share\" disabled", screen);
        }
        using var device = ClipsOfTwo();
        Assert.Contains("android:title TextView \"Video size\"", device.Do("menu ClipsMenu_Export", "screen"));
        Assert.Contains("chooser \"Share your video\" for video/*", device.Do("back", "menu ClipsMenu_Share", "screen"));
    }
}
