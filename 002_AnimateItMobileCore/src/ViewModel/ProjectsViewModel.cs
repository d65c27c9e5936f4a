/*
 * Holds the project items for the projects screen, along with its commands. Items share this view
 * model's OpenClip command, which this class executes but never subscribes to, so opening or
 * creating a project surfaces as an OpenClip execution with a ClipRef. NewProject creates a
 * project and opens it at once, and DeleteSelected removes selected projects from both the data
 * layer and the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel
{
    public class ProjectsViewModel : ReactiveObject
    {
        private readonly DataAccessLayer _dataLayer;

        private readonly ReactiveList<ProjectItemViewModel> _projects;
        public IReadOnlyReactiveList<ProjectItemViewModel> Projects { get { return _projects; } }

        public ReactiveCommand<object> OpenClip { get; private set; }
        public ReactiveCommand<object> NewProject { get; private set; }
        public ReactiveCommand<object> DeleteSelected { get; private set; }

        private bool _isInEditMode;
        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                this.RaiseAndSetIfChanged(ref _isInEditMode, value);
                // Leaving edit mode deselects every project, so no selection carries into the next
                // edit session.
                if (!_isInEditMode)
                {
                    foreach (var p in _projects)
                    {
                        p.IsSelected = false;
                    }
                }
            }
        }


        public ProjectsViewModel(DataAccessLayer dataLayer)
        {
            _dataLayer = dataLayer;

            this.OpenClip = ReactiveUI.ReactiveCommand.Create();

            this.NewProject = ReactiveUI.ReactiveCommand.Create();
            this.NewProject.Subscribe(x => this.NewProjectImpl());

            this.DeleteSelected = ReactiveUI.ReactiveCommand.Create();
            this.DeleteSelected.Subscribe(x => DeleteSelectedImpl());

            _projects = new ReactiveList<ProjectItemViewModel>();

            RefreshProjects();
        }

        public void RefreshProjects()
        {
            // Select is lazy, so each item view model is built during the loop below, inside the
            // suppression block.
            var projectItems = _dataLayer.GetProjectIds().Select(CreateProjectViewModel);
            // Notifications are held back while the list is cleared and refilled, rather than
            // raised for each item.
            using (_projects.SuppressChangeNotifications())
            {
                _projects.Clear();
                foreach (var p in projectItems)
                {
                    _projects.Add(p);
                }
            }
        }

        public int GetSelectedProjectCount()
        {
            return _projects.Where(x => x.IsSelected).Count();
        }

        private void NewProjectImpl()
        {
            var projectId = _dataLayer.CreateProject();
            var viewModel = new ProjectItemViewModel(OpenClip, _dataLayer, projectId, this);
            this._projects.Add(viewModel);

            // First throws if the new project has no clip; otherwise the new project opens on that
            // clip.
            var clipId = _dataLayer.GetClipIds(projectId).First();
            OpenClip.Execute(new ClipRef(projectId, clipId));
        }

        private void DeleteSelectedImpl()
        {
            // ToList snapshots the selection, because removing items from the list while
            // enumerating it would fail.
            foreach (var p in _projects.Where(x => x.IsSelected).ToList())
            {
                _dataLayer.DeleteProject(p.ProjectId);
                _projects.Remove(p);
            }
            // Leaving edit mode through the setter also clears any leftover selection.
            this.IsInEditMode = false;
        }

        private ProjectItemViewModel CreateProjectViewModel(Guid projectId)
        {
            return new ProjectItemViewModel(OpenClip, _dataLayer, projectId, this);
        }
    }
}
