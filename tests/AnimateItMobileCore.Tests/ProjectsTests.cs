/*
 * Checks the project list view model over a data layer rooted at env.Dir. It covers creating
 * projects, which are named "My Animation n", and opening them through OpenClip events that carry
 * a ClipRef. It also covers edit-mode selection and deletion, and poster frames. A second
 * DataAccessLayer opened on the same directory shows what was stored and that folders which are
 * not projects are skipped.
 */
using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class ProjectsTests
{
    [Fact]
    public void ProjectsAreCreatedListedOpenedAndDeleted()
    {
        using var env = new Env();
        var projects = new ProjectsViewModel(env.Data);
        var opened = new List<ClipRef>();
        // Each NewProject also opens the new project's first clip, so opened gains one entry per
        // creation and one more for the later open.
        projects.OpenClip.Subscribe(x => opened.Add((ClipRef)x));

        projects.NewProject.Execute(null);
        projects.NewProject.Execute(null);

        Assert.Equal(new[] { "My Animation 1", "My Animation 2" }, projects.Projects.Select(p => p.Name));
        var first = projects.Projects[0];
        Assert.Equal(first.ProjectId, opened[0].ProjectId);
        Assert.Equal(env.Data.GetClipIds(first.ProjectId)[0], opened[0].ClipId);

        // A separate DataAccessLayer on the same directory lists the same project ids, so creation
        // was written to disk.
        using (var again = new DataAccessLayer(env.Dir, true))
            Assert.Equal(projects.Projects.Select(p => p.ProjectId).OrderBy(x => x), again.GetProjectIds().OrderBy(x => x));

        first.OpenProject.Execute(null);
        // Reopening the first project opens the same first clip it opened when it was created.
        Assert.Equal(opened[0].ClipId, opened[2].ClipId);

        projects.IsInEditMode = true;
        first.IsSelected = true;
        Assert.Equal(1, projects.GetSelectedProjectCount());
        // Deleting the selected project also leaves edit mode and removes the project's folder,
        // named after the project.
        projects.DeleteSelected.Execute(null);

        Assert.Equal("My Animation 2", Assert.Single(projects.Projects).Name);
        Assert.False(projects.IsInEditMode);
        Assert.False(Directory.Exists(Path.Combine(env.Dir, "My Animation 1")));
        // Reloading from storage confirms the deletion was stored and not only removed from the
        // list.
        projects.RefreshProjects();
        Assert.Single(projects.Projects);
    }

    [Fact]
    public void LeavingEditModeClearsSelection()
    {
        using var env = new Env();
        env.Data.CreateProject();
        var projects = new ProjectsViewModel(env.Data);
        projects.IsInEditMode = true;
        projects.Projects[0].IsSelected = true;

        // Leaving edit mode clears every project's selection.
        projects.IsInEditMode = false;

        Assert.Equal(0, projects.GetSelectedProjectCount());
    }

    [Fact]
    public void OpeningProjectWithoutClipsCreatesOne()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        // Deleting the only clip leaves a project with none, so opening it must create a clip and
        // open that.
        env.Data.DeleteClip(project, clip);
        var projects = new ProjectsViewModel(env.Data);
        ClipRef opened = null;
        projects.OpenClip.Subscribe(x => opened = (ClipRef)x);

        projects.Projects[0].OpenProject.Execute(null);

        Assert.Equal(new[] { opened.ClipId }, env.Data.GetClipIds(project));
    }

    [Fact]
    public void PosterIsFirstFrameOfFirstClip()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var projects = new ProjectsViewModel(env.Data);
        // A project with no frames has no poster stream.
        Assert.Null(projects.Projects[0].GetPosterFrameStream());

        env.AddFrames(project, clip, 2);

        // Once frames exist a poster stream is returned, taken from the first clip's first frame.
        Assert.Equal(new byte[] { 2 }, Env.Read(projects.Projects[0].GetPosterFrameStream()));
    }

    [Fact]
    public void FoldersThatAreNotProjectsAreSkipped()
    {
        using var env = new Env();
        var project = env.Data.CreateProject();
        // "loose" has no database file and "broken" has an unreadable one; listing must skip both
        // instead of failing.
        Directory.CreateDirectory(Path.Combine(env.Dir, "loose"));
        var broken = Directory.CreateDirectory(Path.Combine(env.Dir, "broken")).FullName;
        File.WriteAllText(Path.Combine(broken, DataConstants.DBFile), "not a database");

        using var again = new DataAccessLayer(env.Dir, true);

        Assert.Equal(new[] { project }, again.GetProjectIds());
        // Asking for details of an unknown project id throws ArgumentException.
        Assert.Throws<ArgumentException>(() => again.GetProjectDetails(Guid.NewGuid()));
    }
}
