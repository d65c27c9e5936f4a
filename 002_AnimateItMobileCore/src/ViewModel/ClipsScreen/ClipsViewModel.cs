/*
 * Runs the clips screen of a project. It lists the project's clips, and creates, reorders and
 * deletes them through the data layer while keeping the list in the same order. It also sets or
 * clears the project's background audio. NewClip creates a clip and sends its id through OpenClip,
 * the same command that each clip item receives. BeforeBack chooses which clip to return to when
 * the screen is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.DefaultSounds;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel.ClipsScreen
{
    public class ClipsViewModel : ReactiveObject
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private readonly ReactiveList<ClipItemViewModel> _clips;
        /// <summary>
        /// The clip that was open when this screen was entered; BeforeBack checks whether it still
        /// exists.
        /// </summary>
        private int _currentActiveClip;

        public IReadOnlyReactiveList<ClipItemViewModel> Clips
        {
            get { return _clips; }
        }

        public ReactiveCommand<object> OpenClip { get; private set; }

        public ReactiveCommand<object> NewClip { get; private set; }

        public bool HasProjectAudio
        {
            // Queries storage on every read; SetAudio and ClearAudio raise its change by hand.
            get { return _dataLayer.GetProjectAudioCue(_projectId) != null; }
        }

        public string ProjectAudioText
        {
            get
            {
                AudioCue projectAudio = _dataLayer.GetProjectAudioCue(_projectId);
                if (projectAudio == null)
                    return "";
                // Negative ids resolve to built-in sound labels; other ids resolve to the names of
                // imported clips.
                string name = DefaultSoundFiles.ResolveDisplayName(_dataLayer, _projectId, projectAudio.clipId);
                return String.Format("Background audio: {0}", name);
            }
        }

        public ClipsViewModel(DataAccessLayer dataLayer, Guid projectId, int currentActiveClip)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            _currentActiveClip = currentActiveClip;

            NewClip = ReactiveCommand.Create();
            NewClip.Subscribe(x => NewClipImpl());

            OpenClip = ReactiveCommand.Create();

            _clips = new ReactiveList<ClipItemViewModel>();
            var clipIds = dataLayer.GetClipIds(projectId);
            var clipViewModels = clipIds.Select(CreateClipViewModel);
            foreach (var vm in clipViewModels)
            {
                _clips.Add(vm);
            }
        }

        /// <summary>
        /// Returns null when the active clip still exists, so the caller keeps it. If every clip
        /// was deleted, a new empty clip is created and returned so there is still one to open.
        /// Otherwise the first clip is returned.
        /// </summary>
        public int? BeforeBack()
        {
            if (_clips.Any(x => x.ClipId == _currentActiveClip))
            {
                return null;
            }
            if (_clips.Any() == false)
            {
                return _dataLayer.CreateClip(_projectId);
            }
            return _clips.First().ClipId;
        }

        public void Move(int srcIndex, int dstIndex)
        {
            // Storage is reordered first, then the list. Both indices are positions in the list
            // before the move.
            var clipId = _clips[srcIndex].ClipId;
            _dataLayer.MoveClip(_projectId, clipId, dstIndex);
            _clips.Move(srcIndex, dstIndex);
        }

        /// <summary>
        /// Deletes right away and returns an action that restores the clip. The restore creates a
        /// clip with a new id, moves the frames still stored under the old id into it, and puts it
        /// back at its old position: deleting index 2 and then restoring appends the clip and moves
        /// it back to 2.
        /// </summary>
        public Action DeleteClip(int index)
        {
            var clip = _clips[index];
            var clipId = clip.ClipId;
            _dataLayer.DeleteClip(_projectId, clipId);
            _clips.Remove(clip);
            return () =>
            {
                var newClipId = _dataLayer.CreateClip(_projectId);
                _dataLayer.ChangeAllFramesClip(_projectId, clipId, newClipId);
                _clips.Add(CreateClipViewModel(newClipId));
                Move(_clips.Count - 1, index);
            };
        }

        private void NewClipImpl()
        {
            // Opens the new clip at once by running OpenClip with its id.
            var newClipId = _dataLayer.CreateClip(_projectId);
            OpenClip.Execute(newClipId);
        }

        private ClipItemViewModel CreateClipViewModel(int clipId)
        {
            return new ClipItemViewModel(OpenClip, _dataLayer, _projectId, clipId);
        }

        public void SetAudio(int audioClipId)
        {
            // The cue always starts at offset zero.
            _dataLayer.SetProjectAudioCue(_projectId, audioClipId, TimeSpan.Zero, null);
            this.RaisePropertyChanged("HasProjectAudio");
            this.RaisePropertyChanged("ProjectAudioText");
        }

        public void ClearAudio()
        {
            _dataLayer.SetProjectAudioCue(_projectId, null, TimeSpan.Zero, null);
            this.RaisePropertyChanged("HasProjectAudio");
            this.RaisePropertyChanged("ProjectAudioText");
        }
    }
}
