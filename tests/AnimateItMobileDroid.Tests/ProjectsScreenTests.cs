/*
 * Checks the projects screen through AppDevice scripts. It covers creating a project and returning
 * to the list, poster thumbnails, multi-select deletion with confirmation, and the about, send-log
 * and report-problem menu entries. Matches joins capture group 1 of every regex match in a screen
 * dump into one space-separated string, so a test can compare the list's per-row values in order.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AnimateItMobileDroid.Tests;

public class ProjectsScreenTests
{
    /// <summary>
    /// Values come in the order they appear in the dump; with no match the result is an empty
    /// string.
    /// </summary>
    static string Matches(string screen, string pattern) =>
        string.Join(" ", Regex.Matches(screen, pattern).Select(m => m.Groups[1].Value));

    [Fact]
    public void NewProjectOpensTheEditorAndBackListsIt()
    {
        using var device = new AppDevice();
        Assert.Contains("activity ProjectsActivity", device.Do("screen"));
        device.Do("tap NewProjectButton");
        Assert.Contains("activity ClipEditorActivity", device.Do("screen"));
        device.Do("back");
        var screen = device.Do("screen");
        Assert.Contains("activity ProjectsActivity", screen);
        // After back, the list holds the one project just made.
        Assert.Contains("items=1", screen);
    }

    [Fact]
    public void ProjectsShowTheirPostersAndOpenInTheEditor()
    {
        using var device = ClipEditorTests.EditorWithFrames(1);
        // A second, empty project is added, so the list holds one project with a frame and one
        // without; the one without shows a placeholder poster.
        var screen = device.Do("back", "tap NewProjectButton", "back", "screen");
        Assert.Equal("1.jpg placeholder", Matches(screen, @"poster_frame ImageView image=(\S+)"));
        screen = device.Do("tap ProjectsListView 0", "screen");
        Assert.Contains("activity ClipEditorActivity", screen);
        Assert.Equal("1*", ClipEditorTests.Timeline(screen));
    }

    [Fact]
    public void LongPressSelectsTapTogglesDeleteAsksAndBackLeavesSelection()
    {
        using var device = new AppDevice();
        device.Do("tap NewProjectButton", "back", "tap NewProjectButton", "back");
        // A long press enters selection mode with row 0 checked and replaces the new project
        // button with a delete action.
        var screen = device.Do("longtap ProjectsListView 0", "screen");
        Assert.Equal("checked unchecked", Matches(screen, @"selected_checkbox CheckBox (\w+)"));
        Assert.Contains("ToolbarMenuItemDelete \"Delete\"", screen);
        Assert.DoesNotContain("NewProjectButton", screen);

        // Taps toggle: row 1 turns on and row 0 off, leaving one project selected, which the
        // dialog's count reflects.
        screen = device.Do("tap ProjectsListView 1", "tap ProjectsListView 0", "menu ToolbarMenuItemDelete", "screen");
        Assert.Equal("unchecked checked", Matches(screen, @"selected_checkbox CheckBox (\w+)"));
        Assert.Contains("\"Are you sure you want to delete the 1 selected project?\"", screen);
        // Cancel deletes nothing; both projects remain.
        Assert.Contains("items=2", device.Do("button Cancel", "screen"));
        screen = device.Do("menu ToolbarMenuItemDelete", "button Delete", "screen");
        // Confirming removes the selected row, leaving only "My Animation 1".
        Assert.Equal("My Animation 1", Matches(screen, "project_name TextView \"(.*?)\""));

        // Back in selection mode only leaves the mode and stays on the projects screen.
        screen = device.Do("longtap ProjectsListView 0", "back", "screen");
        Assert.Contains("activity ProjectsActivity", screen);
        Assert.DoesNotContain("selected_checkbox", screen);
        Assert.Contains("NewProjectButton", screen);

        // Delete with nothing selected leaves selection mode and asks nothing.
        screen = device.Do("longtap ProjectsListView 0", "tap ProjectsListView 0", "menu ToolbarMenuItemDelete", "screen");
        Assert.DoesNotContain("dialog", screen);
        Assert.Contains("NewProjectButton", screen);
        Assert.Contains("items=1", screen);
    }

    [Fact]
    public void AboutSendLogAndReportProblem()
    {
        using var device = new AppDevice();
        Assert.Contains("aboutVersion TextView \"Version 1.0 (1)", device.Do("menu AboutClipabookItem", "screen"));
        Assert.DoesNotContain("dialog", device.Do("button OK", "screen"));

        var sent = device.Do("menu ToolbarMenuSendLog", "pick Mail");
        Assert.Contains("SUBJECT=\"Log from Animate It\"", sent);
        var file = Regex.Match(sent, @"STREAM=file://(\S+)").Groups[1].Value;
        Assert.Contains("Screen size is", File.ReadAllText(file));

        sent = device.Do("menu ToolbarMenuReportProblem", "pick Mail");
        Assert.Contains("EMAIL=[support@vendor.example] SUBJECT=\"Problem with Animate It\"", sent);
        // The problem report carries no attachment.
        Assert.DoesNotContain("STREAM", sent);
        // Cancelling the chooser returns to the projects screen.
        Assert.Contains("activity ProjectsActivity", device.Do("menu ToolbarMenuSendLog", "cancel", "screen"));
    }
}
