/*
 * Wraps one frame of a project for the UI, reading and writing its chroma key settings, background
 * image, display transform and image streams through the data layer by project and frame id. Every
 * accessor queries the data layer on each call instead of caching. When built on a thread with a
 * synchronization context, it listens for audio cue changes to this exact frame and raises
 * HasAudioCue on that context.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using ReactiveUI;

using AnimateItMobile.Core.DataLayer;
using System.Threading;

namespace AnimateItMobile.Core.ViewModel
{
	public class FrameViewModel : ReactiveObject
	{
		private readonly DataAccessLayer _dataLayer;
		private readonly Guid _projectId;
		private readonly int _frameId;
		private readonly RangeSelectionViewModel<FrameViewModel> _selection;

		public int FrameNumber { get; private set; }

		public FrameViewModel(DataAccessLayer dataLayer, Guid projectId, int frameId, RangeSelectionViewModel<FrameViewModel> selection)
		{
			_dataLayer = dataLayer;
			_projectId = projectId;
			_frameId = frameId;
			_selection = selection;

            // With no context at construction no subscription is made, so this instance never
            // raises HasAudioCue change notifications.
            var syncContext = SynchronizationContext.Current;
            if (syncContext != null)
            {
                _dataLayer.FrameAudioCueChanged
                    .ObserveOn(syncContext)
                    .Where(x => x.Item1.Equals(projectId) && x.Item2 == frameId)
                    .Subscribe(x => { this.RaisePropertyChanged("HasAudioCue"); });
            }
		}

		/// <summary>
		/// FrameNumber has a private setter that raises nothing, so this method is the path that
		/// also raises the change notification.
		/// </summary>
		public void InternalSetFrameNumber(int value)
		{
			FrameNumber = value;
			this.RaisePropertyChanged("FrameNumber");
		}

		public int FrameId
		{
			get { return _frameId; }
		}

		public RangeSelectionViewModel<FrameViewModel> Selection
		{
			get { return _selection; }
		}

		public bool HasAudioCue
		{
			// True when the data layer returns any cue for this frame, and it is read again on
			// each access.
			get { return _dataLayer.GetFrameAudioCue(_projectId, _frameId) != null; }
		}

		// Get the display transform for the frame
		public DisplayTransform GetDisplayTransform()
		{
			return _dataLayer.GetFrameDisplayTransform(_projectId, _frameId);
		}

		public ChromaKeyConfig GetChromaConfig()
		{
			return _dataLayer.GetChromaConfig(_projectId, _frameId);
		}

		public void SetChromaConfig(ChromaKeyConfig chromaConfig)
		{
			_dataLayer.SetChromaConfig(_projectId, _frameId, chromaConfig);
		}

		public int GetBackgroundImageId()
		{
			return _dataLayer.GetBackgroundImageId(_projectId, _frameId);
		}

		public void SetBackgroundImageId(int imageId)
		{
			_dataLayer.SetBackgroundImageId(_projectId, _frameId, imageId);
		}

		public Stream GetThumbStream()
		{
			return _dataLayer.GetFrameThumb(_projectId, _frameId);
		}

		public Stream GetPreviewStream()
		{
			return _dataLayer.GetFramePreview(_projectId, _frameId);
		}

		public Stream GetRawStream()
		{
			return _dataLayer.GetFrameRaw(_projectId, _frameId);
		}
	}
}
