/*
 * Represents one project in the project list, holding its name as read at construction, its
 * edit-mode selection flag and its parent list. Opening the project executes the shared open-clip
 * command with a ClipRef for the project's first clip, and creates a clip first when the project
 * has none.
 */
using System;
using System.IO;
using System.Linq;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel
{
    public class ProjectItemViewModel : ReactiveObject
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private readonly ReactiveCommand<object> _openClip;

        public ReactiveCommand<object> OpenProject { get; private set; }

        public string Name { get; private set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { this.RaiseAndSetIfChanged(ref _isSelected, value); }
        }

        public Guid ProjectId { get { return _projectId; } }
        public ProjectsViewModel Parent { get; private set; }

        public ProjectItemViewModel(ReactiveCommand<object> openClip, DataAccessLayer dataLayer, Guid projectId, ProjectsViewModel parent)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            this._openClip = openClip;
            Parent = parent;

            var details = _dataLayer.GetProjectDetails(projectId);
            // Read once, so later renames are not shown here.
            this.Name = details.Name;

            this.OpenProject = ReactiveUI.ReactiveCommand.Create();
            this.OpenProject.Subscribe(OpenProjectImpl);
        }

        public Stream GetPosterFrameStream()
        {
            return _dataLayer.GetProjectPosterImage(_projectId);
        }

        private void OpenProjectImpl(object arg)
        {
            var clipIds = _dataLayer.GetClipIds(_projectId);
            // An empty project gets a new clip from the data layer, so there is always a clip to
            // open.
            if (!clipIds.Any())
            {
                var clipId = _dataLayer.CreateClip(_projectId);
                _openClip.Execute(new ClipRef(_projectId, clipId));
            }
            else
            {
                // Otherwise the first id the data layer lists is opened.
                _openClip.Execute(new ClipRef(_projectId, clipIds.First()));
            }
        }
    }
}
