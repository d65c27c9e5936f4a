/*
 * UI tests that drive the Android app through AppDevice, which takes scripted steps such as tap,
 * menu, pick, scroll, longtap, item, text, button and wait, and returns a text dump of the screen
 * for "screen". Each test matches strings in that dump. Together they cover the audio picker:
 * unpaid users reach the buy page, built-in sounds are listed before the imported clip, use counts
 * appear after a clip is chosen, clips play and stop, and only imported clips can be renamed or
 * deleted.
 */
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class AudioPickerTests
{
    /// <summary>Paid; the audio picker opened for a new project's background audio, with a tone of the given length imported (item 39).</summary>
    static AppDevice PickerWithTone(double seconds)
    {
        InputFiles.Buy();
        var device = new AppDevice();
        // The import lands after the built-in sounds at index 39, so the picker is scrolled there.
        device.Do("tap NewProjectButton", "tap EditorOverflowButton", "menu menu_clips", "menu ClipsMenu_Audio",
            "menu menuItemImport", "pick " + InputFiles.Wav(device, "tone.wav", seconds), "scroll AudioClipList 39");
        return device;
    }

    [Fact]
    public void UnpaidSetAudioReachesTheBuyPage()
    {
        using var device = new AppDevice();
        // Captures one frame, returns to the editor and opens frame 0's audio menu without having
        // paid.
        device.Do("tap NewProjectButton", "tap CaptureButton", "key Space", "wait 300", "back", "tap FramesList 0", "tap AudioButton");
        Assert.Contains("activity BuyUpgradeActivity", device.Do("menu Set Audio", "screen"));
    }

    [Fact]
    public void ListsBuiltInSoundsAndImportedClipsWithUseCounts()
    {
        using var device = PickerWithTone(0.5);
        var screen = device.Do("screen");
        Assert.Contains("title=\"Choose audio clip\"", screen);
        // Forty items: the built-in sounds fill 0 to 38 and the import is 39.
        Assert.Contains("AudioClipList ListView items=40", screen);
        Assert.Contains("[38] - LinearLayout", screen);
        Assert.Contains("audio_name TextView \"tone.wav\"", screen);
        Assert.Contains("\"[Music] Comical Banjo\"", device.Do("scroll AudioClipList 0", "screen"));

        // Choosing it makes it the project's background audio: one use.
        Assert.Contains("\"Background audio: tone.wav\"", device.Do("tap AudioClipList 39", "screen"));
        screen = device.Do("menu ClipsMenu_Audio", "scroll AudioClipList 39", "screen");
        // The count appears once the clip has been chosen as the background audio.
        Assert.Contains("audio_name TextView \"tone.wav (1 usage)\"", screen);
    }

    [Fact]
    public void PlaysAndStopsAClip()
    {
        using var device = PickerWithTone(4);
        var speaker = Path.Combine(device.Folder, "speaker.wav");
        var screen = device.Do("tap AudioClipList 39 audio_play", "screen");
        // While playing, the row's button shows the stop image next to the clip's name.
        Assert.Matches("audio_play ImageButton image=media_stop\\s+audio_name TextView \"tone.wav\"", screen);
        // Splitting at "[39]" keeps only the text from row 39 onward, so the play image found
        // belongs to that row.
        Assert.Contains("image=media_play", device.Do("tap AudioClipList 39 audio_play", "screen").Split("[39]")[1]);
        var played = new FileInfo(speaker).Length;
        // The speaker file holds a 44-byte header and then audio, so more than 44100 bytes past
        // the header means the tone was played.
        Assert.True(played > 44 + 44100, "the tone reached the speaker");

        // A built-in sound (a short placeholder) stops by itself at its end.
        screen = device.Do("scroll AudioClipList 0", "tap AudioClipList 0 audio_play", "wait 1000", "screen");
        Assert.DoesNotContain("media_stop", screen);
        // The speaker file grows again, so the built-in sound reached it too.
        Assert.True(new FileInfo(speaker).Length > played);
    }

    [Fact]
    public void ImportedClipIsRenamedAndDeletedButABuiltInOneIsNot()
    {
        using var device = PickerWithTone(0.5);
        // A long tap on a built-in sound opens no action dialog.
        Assert.DoesNotContain("dialog", device.Do("scroll AudioClipList 0", "longtap AudioClipList 0", "screen"));
        // A cancelled import leaves the list at 40 items.
        Assert.Contains("items=40", device.Do("menu menuItemImport", "cancel", "screen"));

        var screen = device.Do("longtap AudioClipList 39", "screen");
        Assert.Contains("android:title TextView \"Action\"", screen);
        screen = device.Do("item 0", "screen");
        Assert.Contains("EditText \"tone.wav\"", screen);
        // Cancelling the rename dialog keeps the old name.
        screen = device.Do("text EditText My tone", "button Cancel", "scroll AudioClipList 39", "screen");
        Assert.Contains("audio_name TextView \"tone.wav\"", screen);

        screen = device.Do("longtap AudioClipList 39", "item 0", "text EditText My tone", "button Ok", "scroll AudioClipList 39", "screen");
        Assert.Contains("audio_name TextView \"My tone\"", screen);

        screen = device.Do("longtap AudioClipList 39", "item 1", "screen");
        // Deleting the import drops the list to 39 items and its name disappears.
        Assert.Contains("items=39", screen);
        Assert.DoesNotContain("My tone", screen);
    }
}
