/*
 * Checks the clips screen view model. Project builds clips holding 1..n frames, so the first
 * character of each clip's name ("1 frame", "2 frames") is its original position plus one. Shown
 * checks that the listed clips follow the stored order and then spells those digits, so moves,
 * deletions and restores are verified in both view and storage. BeforeBack gives the clip to
 * return to on leaving: null when the open clip still exists, another clip when it was deleted,
 * and a newly created clip when none are left.
 */
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class ClipsTests
{
    /// <summary>
    /// A project whose clips 0..count-1 hold 1..count frames, so a clip's name tells which it is.
    /// </summary>
    static (Guid project, int[] clips) Project(Env env, int count)
    {
        var (project, first) = env.NewProject();
        var clips = new int[count];
        for (int i = 0; i < count; i++)
        {
            // The first clip comes with the project; the others are created, so every clip's
            // stored position matches i.
            clips[i] = i == 0 ? first : env.Data.CreateClip(project);
            env.AddFrames(project, clips[i], i + 1);
        }
        return (project, clips);
    }

    static string Shown(Env env, Guid project, ClipsViewModel vm)
    {
        Assert.Equal(env.Data.GetClipIds(project), vm.Clips.Select(c => c.ClipId));
        // Name[0] is the first digit of the frame count, which identifies the clip only while
        // there are fewer than ten.
        return string.Join(",", vm.Clips.Select(c => c.Name[0]));
    }

    [Fact]
    public void ClipsAreListedOpenedAndCreated()
    {
        using var env = new Env();
        var (project, clips) = Project(env, 2);
        // The third argument is the clip currently open, and BeforeBack's result depends on
        // whether it still exists.
        var vm = new ClipsViewModel(env.Data, project, clips[1]);
        var opened = new List<object>();
        vm.OpenClip.Subscribe(opened.Add);

        Assert.Equal(new[] { "1 frame", "2 frames" }, vm.Clips.Select(c => c.Name));
        vm.Clips[1].OpenClip.Execute(null);
        // NewClip creates and opens a third clip, yet the listed Clips still holds two afterwards.
        vm.NewClip.Execute(null);

        Assert.Equal(clips[1], opened[0]);
        Assert.Equal(env.Data.GetClipIds(project).Last(), opened[1]);
        Assert.Equal(3, env.Data.GetClipIds(project).Length);
        Assert.Equal(2, vm.Clips.Count);
        // The open clip still exists, so BeforeBack asks for no change.
        Assert.Null(vm.BeforeBack());
    }

    [Fact]
    public void ClipsMoveInListAndStorage()
    {
        using var env = new Env();
        var (project, clips) = Project(env, 4);
        var vm = new ClipsViewModel(env.Data, project, clips[0]);

        // Move(0,2) on "1,2,3,4" gives "2,3,1,4"; Move(3,0) then brings 4 to the front, giving
        // "4,2,3,1".
        vm.Move(0, 2);
        Assert.Equal("2,3,1,4", Shown(env, project, vm));
        vm.Move(3, 0);
        Assert.Equal("4,2,3,1", Shown(env, project, vm));
    }

    [Fact]
    public void DeletedClipIsRestoredWithItsFramesInPlace()
    {
        using var env = new Env();
        var (project, clips) = Project(env, 3);
        var vm = new ClipsViewModel(env.Data, project, clips[1]);

        // DeleteClip returns an action that undoes the delete; because the deleted clip was the
        // open one, BeforeBack now points to clips[0].
        var restore = vm.DeleteClip(1);
        Assert.Equal("1,3", Shown(env, project, vm));
        Assert.Equal(clips[0], vm.BeforeBack());

        restore();
        Assert.Equal("1,2,3", Shown(env, project, vm));
        // The restored clip returns to index 1 and keeps both of its frames.
        Assert.Equal(2, env.Data.GetClipFrameCount(project, vm.Clips[1].ClipId));
    }

    [Fact]
    public void MovingAfterDeleteKeepsStoredOrder()
    {
        using var env = new Env();
        var (project, clips) = Project(env, 4);
        var vm = new ClipsViewModel(env.Data, project, clips[0]);
        // After the delete the list reads "1,3,4", and moves index the shortened list: Move(0,1)
        // gives "3,1,4" and Move(2,0) gives "4,3,1".
        vm.DeleteClip(1);

        vm.Move(0, 1);
        Assert.Equal("3,1,4", Shown(env, project, vm));
        vm.Move(2, 0);
        Assert.Equal("4,3,1", Shown(env, project, vm));
    }

    [Fact]
    public void LeavingWithNoClipsLeftCreatesOne()
    {
        using var env = new Env();
        var (project, clips) = Project(env, 1);
        var vm = new ClipsViewModel(env.Data, project, clips[0]);
        vm.DeleteClip(0);

        // With the only clip deleted, BeforeBack creates a clip and returns its id, which is then
        // the only id stored.
        var next = vm.BeforeBack();

        Assert.Equal(new[] { next.Value }, env.Data.GetClipIds(project));
    }
}
