/*
 * Presents one clip in a clip list. It labels the clip with its frame count, serves the clip's
 * poster image from the data layer, and forwards its own open command to a shared command along
 * with the clip id.
 */
using System;
using System.IO;
using AnimateItMobile.Core.DataLayer;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel.ClipsScreen
{
    public class ClipItemViewModel : ReactiveObject
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;

        public ReactiveCommand<object> OpenClip { get; private set; }

        public string Name { get; private set; }
        public int ClipId { get; private set; }

        public ClipItemViewModel(ReactiveCommand<object> openClip, DataAccessLayer dataLayer, Guid projectId, int clipId)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            this.ClipId = clipId;

            this.OpenClip = ReactiveUI.ReactiveCommand.Create();
            // Any parameter this command receives is ignored, and the shared command always gets
            // this item's clip id.
            this.OpenClip.Subscribe(x => openClip.Execute(clipId));

            var frameCount = dataLayer.GetClipFrameCount(projectId, clipId);
            // Computed once here, so the label does not follow later frame edits; a count of 1
            // gives "1 frame", and 0 or 2 give "0 frames" or "2 frames".
            Name = frameCount + ((frameCount == 1) ? " frame" : " frames");
        }

        public Stream GetPosterFrameStream()
        {
            return _dataLayer.GetClipPosterImage(_projectId, this.ClipId);
        }
    }
}
