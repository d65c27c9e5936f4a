/*
 * Checks the clip editor view model against a real data layer: each test builds a fresh Env, adds
 * frames, and opens a ClipEditViewModel over a CommandLayer. It then selects a range through a
 * frame's Selection, runs a command, and compares what the editor shows with what storage holds.
 * Shown is the shared check: it fails unless the editor's frame ids follow the stored order and
 * are numbered from 1. It then spells the frames by the first byte of each raw image. For frames
 * made by AddFrames that byte is the frame's original position, so "012123" reads as original
 * frames 0, 1, 2, 1, 2, 3.
 */
using AnimateItMobile.Core;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.ViewModel;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class ClipEditTests
{
    /// <summary>
    /// Each call builds a new view model, so a second editor sees only what storage holds, never
    /// the state left in an earlier one.
    /// </summary>
    static ClipEditViewModel Editor(Env env, Guid project, int clip) =>
        new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);

    /// <summary>
    /// The range always starts at from and then grows to to, so from must be a valid frame index;
    /// the selection is reached through frame from, but the range it sets covers the whole editor.
    /// </summary>
    static void Select(ClipEditViewModel editor, int from, int to)
    {
        editor.Frames[from].Selection.SetSelectionTo(from);
        editor.Frames[from].Selection.ExpandRangeToInclude(to);
    }

    /// <summary>
    /// The frames shown, by raw image byte, after checking that the stored order agrees.
    /// </summary>
    static string Shown(Env env, Guid project, int clip, ClipEditViewModel editor)
    {
        // Tying the view's order to the stored order catches a view that was reordered without
        // writing, and the 1..n numbering check catches stale FrameNumber values after an insert
        // or delete.
        Assert.Equal(env.Data.GetFrameIds(project, clip), editor.Frames.Select(f => f.FrameId));
        Assert.Equal(Enumerable.Range(1, editor.Frames.Count), editor.Frames.Select(f => f.FrameNumber));
        // Concat turns each byte into its decimal text, so byte 2 becomes "2"; this reads clearly
        // only while fewer than ten frames exist.
        return string.Concat(editor.Frames.Select(f => Env.Read(f.GetRawStream())[0]));
    }

    [Fact]
    public void OpeningClipSelectsFirstFrame()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var empty = Editor(env, project, clip);
        // An empty clip shows the add-frames prompt and has nothing selected, so delete cannot
        // run.
        Assert.True(empty.AddFramesMessageVisible);
        Assert.False(empty.DeleteSelection.CanExecute(null));
        // The frames are added after the first editor is built, and only the second editor, built
        // afterwards, is expected to show them.
        env.AddFrames(project, clip, 3);

        var editor = Editor(env, project, clip);

        Assert.Equal("012", Shown(env, project, clip, editor));
        // Opening a clip that has frames selects index 0, which is what enables DeleteSelection.
        Assert.Equal(new[] { 0 }, editor.SelectedIndices);
        Assert.True(editor.DeleteSelection.CanExecute(null));
        Assert.False(editor.AddFramesMessageVisible);
    }

    [Fact]
    public void DeleteSelectionSelectsFrameInItsPlace()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 5);
        var editor = Editor(env, project, clip);
        // Selecting 3..4 of five frames and deleting leaves three frames, so the selection lands
        // on index 2, the last remaining one.
        Select(editor, 3, 4);

        editor.DeleteSelection.Execute(null);

        Assert.Equal("012", Shown(env, project, clip, editor));
        Assert.Equal(new[] { 2 }, editor.SelectedIndices);
    }

    [Fact]
    public void DuplicateSelectionInsertsCopiesAfterIt()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 4);
        var editor = Editor(env, project, clip);
        // Selecting 1..2 of "0123" and duplicating inserts the copies right after index 2, giving
        // "012123", and the selection moves onto the copies at 3 and 4.
        Select(editor, 1, 2);

        editor.DuplicateSelection.Execute(null);

        Assert.Equal("012123", Shown(env, project, clip, editor));
        Assert.Equal(new[] { 3, 4 }, editor.SelectedIndices);
    }

    [Fact]
    public void DuplicateAfterDeleteKeepsStoredOrder()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 4);
        var editor = Editor(env, project, clip);
        // After deleting frame 1 the clip reads "023"; selecting the new index 1 (original frame
        // 2) and duplicating must give "0223", so the copy is placed by the stored order and not
        // by stale view indices.
        Select(editor, 1, 1);
        editor.DeleteSelection.Execute(null);

        Select(editor, 1, 1);
        editor.DuplicateSelection.Execute(null);

        Assert.Equal("0223", Shown(env, project, clip, editor));
    }

    [Fact]
    public void DuplicateKeepsItsCueWhenTheOriginalsIsCleared()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 2);
        var editor = Editor(env, project, clip);
        // Opening selected frame 0, so both the cue and the duplicate apply to it; the copy at
        // index 1 gets a cue of its own rather than sharing the original's.
        editor.SetAudioForSelection(-8);
        editor.DuplicateSelection.Execute(null);

        Select(editor, 0, 0);
        // Clearing the original's cue must leave the copy's untouched: HasAudioCue reads false,
        // true, false, and storage keeps a single cue.
        editor.ClearAudioForSelection();

        Assert.Equal(new[] { false, true, false }, editor.Frames.Select(f => f.HasAudioCue));
        var cue = Assert.Single(env.Data.GetAudioCuesForClip(project, clip));
        // The remaining stored cue still names audio -8, and its second item is expected to be 1.
        Assert.Equal((-8, 1), (cue.Item1.clipId, cue.Item2));
    }

    [Fact]
    public void ReverseSelectionMirrorsIt()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 5);
        var editor = Editor(env, project, clip);
        // Reversing 1..4 of "01234" mirrors only that range, giving "04321", and the selection
        // stays on the same indices.
        Select(editor, 1, 4);

        editor.ReverseSelection.Execute(null);

        Assert.Equal("04321", Shown(env, project, clip, editor));
        Assert.Equal(new[] { 1, 2, 3, 4 }, editor.SelectedIndices);
        // RefreshFrames reloads from storage, so getting the same text again proves the reversal
        // was written and not only applied to the view.
        editor.RefreshFrames();
        Assert.Equal("04321", Shown(env, project, clip, editor));
    }

    [Fact]
    public void MoveFrameShiftsTheOthers()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var ids = env.AddFrames(project, clip, 4);

        // MoveFrame takes a target index: moving id0 to 2 shifts ids 1 and 2 down to give
        // [1,2,0,3]; moving id3 to 0 then gives [3,1,2,0], leaving id0 at index 3.
        env.Data.MoveFrame(project, ids[0], 2);
        Assert.Equal(new[] { ids[1], ids[2], ids[0], ids[3] }, env.Data.GetFrameIds(project, clip));
        env.Data.MoveFrame(project, ids[3], 0);
        Assert.Equal(new[] { ids[3], ids[1], ids[2], ids[0] }, env.Data.GetFrameIds(project, clip));
        Assert.Equal(3, env.Data.GetFrameIndex(project, ids[0]));
    }

    [Fact]
    public void ChromaAndBackgroundFollowTheSelection()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var ids = env.AddFrames(project, clip, 3);
        // Only frame 2 gets a blue key with tolerance 0.25 and background -3, so the test can tell
        // whose settings the chroma panel loaded.
        var blue = Env.NoKey.UpdateColor(new Color3f(0, 0, 1)).UpdateColorTolerance(0.25);
        env.Data.SetChromaConfig(project, ids[2], blue);
        env.Data.SetBackgroundImageId(project, ids[2], -3);
        var editor = Editor(env, project, clip);
        var invalidated = 0;
        // Counts the preview invalidations that the chroma edits below must raise.
        editor.InvalidatePreview.Subscribe(_ => invalidated++);

        // Selecting a single frame loads its stored chroma config and background into
        // ChromaKeyViewModel.
        Select(editor, 2, 2);
        Assert.Equal(0.25, editor.ChromaKeyViewModel.ChromaConfig.ColorTolerance);
        Assert.Equal(-3, editor.ChromaKeyViewModel.BackgroundImage);

        Select(editor, 0, 1);
        // Selecting 0..1 loads frame 0's config, so the edited config keeps frame 0's key colour
        // (0,255,0) and not frame 2's blue; the setter writes it to every selected frame.
        editor.ChromaKeyViewModel.ChromaConfig = editor.ChromaKeyViewModel.ChromaConfig.UpdateEnabled(true).UpdateGreyTolerance(0.3);
        // Index 1 in the background list is image -2, because the defaults are listed as -1 to -4.
        editor.ChromaKeyViewModel.BackgroundImages[1].ChooseImage.Execute(null);

        Assert.True(invalidated > 0);
        foreach (var id in ids.Take(2))
        {
            var config = env.Data.GetChromaConfig(project, id);
            Assert.True(config.Enabled);
            Assert.Equal(0.3, config.GreyTolerance);
            Assert.Equal(new byte[] { 0, 255, 0 }, config.KeyColor.AsBytesRGB());
            Assert.Equal(-2, env.Data.GetBackgroundImageId(project, id));
        }
        // Frame 2 was outside the selection, so its config stays disabled.
        Assert.False(env.Data.GetChromaConfig(project, ids[2]).Enabled);
    }

    [Fact]
    public void ImportedBackgroundIsListedAfterDefaults()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var editor = Editor(env, project, clip);
        // A new project lists four built-in backgrounds, -1 to -4, and stores none of its own.
        Assert.Equal(new[] { -1, -2, -3, -4 }, editor.ChromaKeyViewModel.BackgroundImages.Select(b => b.ImageId));

        // Of the three byte arrays, the second is the one the Preview scale stream returns, as the
        // later read shows.
        editor.ChromaKeyViewModel.AddBackgroundImage(new byte[] { 7 }, new byte[] { 8 }, new byte[] { 9 });

        var imported = editor.ChromaKeyViewModel.BackgroundImages.Last().ImageId;
        Assert.Equal(new[] { imported }, env.Data.GetBackgroundIds(project));
        Assert.Equal(new byte[] { 8 }, Env.Read(env.Data.GetBackgroundStream(project, imported, AnimateItMobile.Core.DataLayer.BackgroundImageScale.Preview)));
        // A newly built editor lists the import after the defaults, which shows the import was
        // stored and not only added to the view.
        Assert.Equal(new[] { -1, -2, -3, -4, imported }, Editor(env, project, clip).ChromaKeyViewModel.BackgroundImages.Select(b => b.ImageId));
    }
}
