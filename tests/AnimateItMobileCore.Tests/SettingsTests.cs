/*
 * Checks project settings and the command layer's undo. ProjectSettingsViewModel holds edits to
 * name, frame-rate slider percent and aspect, and writes them only on CommitChanges, at which
 * point an open editor sees the new aspect. CommandLayer runs data changes as undoable commands,
 * where BeginGroup and EndGroup make several commands one undo step. The last test checks the
 * shared range selection that editor frames expose.
 */
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.Util;
using AnimateItMobile.Core.ViewModel;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class SettingsTests
{
    [Fact]
    public void ProjectSettingsAreCommitted()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 10);
        // The editor is opened before the settings so the test can show that a committed aspect
        // reaches an editor that is already open.
        var editor = new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);
        var settings = new ProjectSettingsViewModel(env.Data, project);
        Assert.Equal("My Animation 1", settings.ProjectName);
        Assert.Equal("12 fps", settings.FpsText);
        Assert.Equal(ProjectAspectRatio.Wide, settings.ProjectAspect);

        // The dialog's two-way bindings set these, as here, through reflection.
        typeof(ProjectSettingsViewModel).GetProperty("ProjectName").SetValue(settings, "Moon");
        // Setting 50% gives a rate of 16 fps, and the percent is then reported as 51. The limits
        // test shows 0% gives 1 fps and 100% gives 30 fps.
        typeof(ProjectSettingsViewModel).GetProperty("FpsPercent").SetValue(settings, 50);
        settings.ProjectAspect = ProjectAspectRatio.Standard;
        Assert.Equal(51, settings.FpsPercent);
        Assert.Equal("16 fps", settings.FpsText);
        // The duration follows the pending rate: 10 frames at 16 fps is 0.625 s, shown as
        // 0:00:00.6.
        Assert.Equal("Project length:\n 10 frames\n 0:00:00.6", settings.DurationText);
        // Nothing is stored before CommitChanges.
        Assert.Equal("My Animation 1", env.Data.GetProjectDetails(project).Name);

        settings.CommitChanges();

        Assert.Equal("Moon", env.Data.GetProjectDetails(project).Name);
        Assert.Equal(16f, env.Data.GetProjectBaseFrameRate(project));
        // Standard maps to 4:3, where the default Wide maps to 16:9 as the undo test shows.
        Assert.Equal(new SizeInt(4, 3), editor.ProjectAspect);
        Assert.Equal(ProjectAspectRatio.Standard, new ProjectSettingsViewModel(env.Data, project).ProjectAspect);
        // An enum value outside the defined aspects throws ApplicationException.
        Assert.Throws<ApplicationException>(() => ProjectSettingsViewModel.AspectViewToData((ProjectAspectRatio)7));
    }

    [Fact]
    public void FrameRateStaysWithinLimits()
    {
        using var env = new Env();
        var (project, _) = env.NewProject();
        env.Data.SetProjectBaseFrameRate(project, 60);
        var settings = new ProjectSettingsViewModel(env.Data, project);
        // A stored rate of 60 fps is shown at the slider's 100% as 30 fps.
        Assert.Equal(100, settings.FpsPercent);
        Assert.Equal("30 fps", settings.FpsText);

        typeof(ProjectSettingsViewModel).GetProperty("FpsPercent").SetValue(settings, 0);
        Assert.Equal("1 fps", settings.FpsText);
    }

    [Fact]
    public void CommandLayerUndoesSingleCommandsAndGroups()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var commands = new CommandLayer(env.Data);
        // A command outside a group is an undo step of its own.
        commands.SetProjectName(project, "A");

        // The three commands between BeginGroup and EndGroup make a single undo step.
        commands.BeginGroup();
        commands.SetProjectName(project, "B");
        commands.SetProjectBaseFrameRate(project, 24);
        commands.SetProjectAspectRatio(project, new SizeInt(4, 3));
        commands.EndGroup();
        Assert.Equal("B", env.Data.GetProjectDetails(project).Name);

        // One Undo reverts the whole group: name A, 12 fps, 16:9.
        commands.Undo();
        Assert.Equal("A", env.Data.GetProjectDetails(project).Name);
        Assert.Equal(12f, env.Data.GetProjectBaseFrameRate(project));
        Assert.Equal(new SizeInt(16, 9), env.Data.GetProjectAspectRatio(project));

        commands.Undo();
        Assert.Equal("My Animation 1", env.Data.GetProjectDetails(project).Name);
        // This Undo follows the only two steps taken, which were already undone; it must not
        // throw, and the name stays "My Animation 1".
        commands.Undo();

        // Undo inside a group undoes it so far; a command after that is its own undo step.
        commands.BeginGroup();
        commands.SetProjectName(project, "C");
        commands.Undo();
        commands.SetProjectName(project, "D");
        commands.EndGroup();
        // C was already undone inside the group, so this Undo removes D and restores the original
        // name.
        commands.Undo();
        Assert.Equal("My Animation 1", env.Data.GetProjectDetails(project).Name);
    }

    [Fact]
    public void CommandLayerFrameCommandsUndo()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var commands = new CommandLayer(env.Data);
        // Capturing a and copying it twice gives [a,b,c]; moving c to 0 gives [c,a,b].
        var a = commands.CaptureFrame(project, clip, new byte[] { 1 }, new byte[] { 1 }, new byte[] { 1 }, default, -1, Env.NoKey);
        var b = commands.CopyFrame(project, a);
        var c = commands.CopyFrame(project, a);
        commands.MoveFrame(project, c, 0);
        Assert.Equal(new[] { c, a, b }, env.Data.GetFrameIds(project, clip));

        commands.DeleteFrame(project, a);
        Assert.Equal(new[] { c, b }, env.Data.GetFrameIds(project, clip));
        // Each Undo reverts one command in reverse order: the delete, the move, two copies, then
        // the capture, after which the clip is empty.
        commands.Undo();
        Assert.Equal(new[] { c, a, b }, env.Data.GetFrameIds(project, clip));
        commands.Undo();
        Assert.Equal(new[] { a, b, c }, env.Data.GetFrameIds(project, clip));
        commands.Undo();
        commands.Undo();
        commands.Undo();
        Assert.Empty(env.Data.GetFrameIds(project, clip));
    }

    [Fact]
    public void RangeSelectionTracksTapsAndLongPresses()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 5);
        var editor = new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);
        var selection = editor.Frames[0].Selection;
        var third = new List<bool>();
        // IsSelected reports changes for index 3 only: false at open, true when 2..4 is selected,
        // false after clearing, true when 3 alone is selected, and false after ClearFrames.
        selection.IsSelected(() => 3).Subscribe(third.Add);
        var changes = 0;
        selection.SelectionChanged.Subscribe(_ => changes++);

        selection.SetSelectionTo(2);
        // Setting the same single selection again changes nothing, so changes counts 3: set to 2,
        // expand to 4, expand to 1.
        selection.SetSelectionTo(2);
        selection.ExpandRangeToInclude(4);
        selection.ExpandRangeToInclude(1);
        Assert.Equal(new[] { 1, 2, 3, 4 }, editor.SelectedIndices);
        Assert.Equal(3, changes);

        selection.ClearSelection();
        Assert.False(editor.DeleteSelection.CanExecute(null));
        // Expanding an empty selection selects just that index.
        selection.ExpandRangeToInclude(3);
        Assert.Equal(new[] { 3 }, editor.SelectedIndices);

        editor.ClearFrames();
        Assert.Empty(editor.SelectedIndices);
        Assert.Equal(new[] { false, true, false, true, false }, third);
    }
}
