/*
 * Drives the clip editor by loading one clip's frames from the data layer into an observable list
 * and tracking a range selection over them. Its commands delete, duplicate, reverse or attach
 * audio to the selected frames. Each edit writes to the data layer first and then mirrors the
 * change in the list, whose change events renumber the frames. The selection loads the first
 * selected frame's chroma settings into the chroma-key view model, and edits there are pushed back
 * to every selected frame and signalled through InvalidatePreview. The project aspect ratio is
 * re-read whenever the data layer reports a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel {
  public class ClipEditViewModel : ReactiveObject {
    readonly Subject<Unit> _requestImportBackground = new Subject<Unit>();
    readonly Subject<int> _requestRecordAudio = new Subject<int>();
    readonly Subject<Unit> _invalidatePreview = new Subject<Unit>();

    readonly DataAccessLayer _dataLayer;
    readonly CommandLayer _commandLayer;

    readonly Guid _projectId;
    /// <summary>
    /// Starts at -1 so that the constructor's SetClip call differs and loads frames for any real
    /// clip id.
    /// </summary>
    int _clipId = -1;

    EditorChromaKeyViewModel _chromaKeyViewModel;
    public ChromaKeyViewModelBase ChromaKeyViewModel {
      get { return _chromaKeyViewModel; }
    }

    public IObservable<int> RequestRecordAudio {
      get { return _requestRecordAudio; }
    }

    public Subject<Unit> InvalidatePreview {
      get { return _invalidatePreview; }
    }

    readonly PlaybackViewModel _playbackViewModel;
    public PlaybackViewModel Playback {
      get { return _playbackViewModel; }
    }

    readonly ReactiveList<FrameViewModel> _frames = new ReactiveList<FrameViewModel>();
    public IReadOnlyReactiveList<FrameViewModel> Frames {
      get {return _frames;}
    }

    /*****************************************************************/
    /* Properties which the UI is bound to                           */
    /* All are ephemeral and do not directly manipulate the database */
    /*****************************************************************/

    // Commands
    public ReactiveCommand<object> Back { get; private set; }
    public ReactiveCommand<object> ShowClips { get; private set; }
    public ReactiveCommand<object> SetAudio { get; private set; }
    public ReactiveCommand<object> ClearAudio { get; private set; }
    public ReactiveCommand<object> RecordAudio { get; private set; }
    public ReactiveCommand<object> DeleteSelection { get; private set; }
    public ReactiveCommand<object> DuplicateSelection { get; private set; }
    public ReactiveCommand<object> ReverseSelection { get; private set; }

    // Frames / selection
    readonly RangeSelectionViewModel<FrameViewModel> _timelineSelection;

    /// <summary>
    /// True only when there are no frames and help is hidden; both list changes and the HelpVisible
    /// setter raise its notification.
    /// </summary>
    public bool AddFramesMessageVisible {
      get {return !_frames.Any() && !HelpVisible;}
    }

    public IEnumerable<int> SelectedIndices {
      get {return _timelineSelection.GetSelectedIndices();}
    }
    public IEnumerable<FrameViewModel> SelectedFrames {
      // ToList builds a snapshot, so callers can keep iterating while _frames is being edited.
      get {return SelectedIndices.Select(x => _frames[x]).ToList();}
    }

    SizeInt _projectAspect = new SizeInt(1,1);
    public SizeInt ProjectAspect {
      get { return _projectAspect; }
      private set { this.RaiseAndSetIfChanged(ref _projectAspect, value); }
    }

    bool _helpVisible;
    public bool HelpVisible {
      get { return _helpVisible; }
      set {
        this.RaiseAndSetIfChanged(ref _helpVisible, value);
        this.RaisePropertyChanged("AddFramesMessageVisible");
      }
    }

    public ClipEditViewModel (DataAccessLayer dataLayer, CommandLayer commandLayer, Guid projectId, int clipId) {
      _dataLayer = dataLayer;
      _commandLayer = commandLayer;
      _projectId = projectId;

      // After any change to the list, renumbers every frame from 1 so that numbers follow position
      // after inserts, removals and reorders.
      _frames.Changed.Subscribe(_ => {
          this.RaisePropertyChanged("AddFramesMessageVisible");

          // update frame numbers
          for (int i = 0; i < _frames.Count; i++)
            _frames[i].InternalSetFrameNumber(i+1);
      });

      _playbackViewModel = new PlaybackViewModel(dataLayer, projectId, clipId);
      _chromaKeyViewModel = new EditorChromaKeyViewModel(
          _dataLayer, _projectId);

      /*************************/
      /* Commands / Selections */
      /*************************/

      Back = ReactiveCommand.Create();
      ShowClips = ReactiveCommand.Create();

      // The selection must exist before the commands below, which read SelectedIndices as they
      // are built, and before SetClip, because RefreshFrames selects frame 0 through it.
      _timelineSelection = new RangeSelectionViewModel<FrameViewModel>(_frames);

      // The commands below are enabled only while something is selected. This relies on the
      // SelectedIndices notification raised by the SelectionChanged handler.
      var hasSelection = this.WhenAnyValue(
          x => x.SelectedIndices)
        .Select(x => x.Any());

      SetAudio = ReactiveCommand.Create(hasSelection);
      ClearAudio = ReactiveCommand.Create(hasSelection);

      RecordAudio = ReactiveCommand.Create(hasSelection);
      RecordAudio.Subscribe(x => RecordAudioImpl());

      DeleteSelection = ReactiveCommand.Create(hasSelection);
      DeleteSelection.Subscribe(x => DeleteSelectionImpl());

      DuplicateSelection = ReactiveCommand.Create(hasSelection);
      DuplicateSelection.Subscribe(x => DuplicateSelectionImpl());

      ReverseSelection = ReactiveCommand.Create(hasSelection);
      ReverseSelection.Subscribe(x => ReverseSelectionImpl());

      // When a loaded chroma value differs from the current one, the subscriptions below fire and
      // write it to every selected frame, so the first frame's settings reach the whole selection.
      _timelineSelection.SelectionChanged.Subscribe(_ => {
          this.RaisePropertyChanged("SelectedIndices");
          this.RaisePropertyChanged("SelectedFrames");
          var selection = SelectedFrames;
          if (selection.Any()) {
            _chromaKeyViewModel.ChromaConfig = selection.First().GetChromaConfig();
            _chromaKeyViewModel.BackgroundImage = selection.First().GetBackgroundImageId();
          }
      });

      // respond to background changes
      ChromaKeyViewModel.WhenAnyValue(vm => vm.ChromaConfig)
        .Subscribe(x => {
            // WhenAnyValue also emits the current value when subscribed. No frames are loaded at
            // that point, so this guard turns that first emission into a no-op.
            if (SelectedFrames.Any()) {
              foreach (var f in SelectedFrames)
                f.SetChromaConfig(x);
              _invalidatePreview.OnNext(Unit.Default);
            }
        });
      ChromaKeyViewModel.WhenAnyValue(vm => vm.BackgroundImage)
        .Subscribe(x => {
            if (SelectedFrames.Any()) {
              foreach (var f in SelectedFrames)
                f.SetBackgroundImageId(x);
              _invalidatePreview.OnNext(Unit.Default);
            }
        });

      // project aspect
      ProjectAspect = _dataLayer.GetProjectAspectRatio(_projectId);
      // Captured here so that aspect updates from the data layer are applied on the context that
      // was current during construction.
      var callbackContext = SynchronizationContext.Current;
      _dataLayer.ProjectAspectChanged
        .ObserveOn(callbackContext)
        .Subscribe(_ => ProjectAspect = _dataLayer.GetProjectAspectRatio(_projectId));

      // Runs last, after every subscription exists, so that RefreshFrames' selection of frame 0
      // reaches the chroma-key view model.
      SetClip(clipId);
    }

    public void ClearFrames() {
      _frames.Clear();
    }

    /// <summary>
    /// Requests recording at the earliest selected frame. The subscriber receives a list index, not
    /// a frame id.
    /// </summary>
    void RecordAudioImpl() {
      if (!SelectedIndices.Any())
        return;
      int minIndex = SelectedIndices.Min();
      _requestRecordAudio.OnNext(minIndex);
    }

    /// <summary>
    /// Attaches the cue at offset zero only to the earliest selected frame, whereas
    /// ClearAudioForSelection clears every selected frame.
    /// </summary>
    public void SetAudioForSelection(int audioClipId) {
      if (SelectedFrames.Any()) {
        int minIndex = SelectedIndices.Min();
        int actualFrameId = Frames[minIndex].FrameId;
        _dataLayer.SetFrameAudioCue(_projectId, actualFrameId, audioClipId, TimeSpan.Zero, null);
      }
    }

    public void ClearAudioForSelection() {
      foreach (var frame in SelectedFrames) {
        _dataLayer.SetFrameAudioCue(_projectId, frame.FrameId, null, TimeSpan.Zero, null);
      }
    }

    void DeleteSelectionImpl() {
      if (!SelectedIndices.Any())
        return;

      // Takes a snapshot first because each removal shifts the indices in _frames.
      FrameViewModel[] frms = SelectedFrames.ToArray();
      int minIndex = SelectedIndices.Min();

      foreach (var f in frms) {
        _dataLayer.DeleteFrame(_projectId, f.FrameId);
        _frames.Remove(f);
      }

      if (_frames.Any()) {
        // Selects the frame now at the old lowest index, or the last frame if the deletion reached
        // the end. Example: deleting indices 3 to 5 of 6 frames leaves 3 frames, so the selection
        // moves to index 2.
        _timelineSelection.SetSelectionTo(Math.Min(minIndex, _frames.Count - 1));
      }
    }

    void DuplicateSelectionImpl() {
      if (!SelectedIndices.Any())
        return;

      int[] indices = SelectedIndices.OrderBy(x => x).ToArray();
      FrameViewModel[] frms = indices.Select(x => _frames[x]).ToArray();

      // Copies go right after the last selected frame, in the original order. Example: selecting 1
      // and 2 inserts their copies at 3 and 4, and those copies become the new selection.
      // MoveFrame receives the same index, so the stored order matches the list.
      int firstInsertIndex = indices.Max() + 1;
      for (int i = 0; i < indices.Length; i++) {
        int insertIndex = firstInsertIndex + i;

        int duplicateFrameId = _dataLayer.CopyFrame(_projectId, frms[i].FrameId);
        _dataLayer.MoveFrame(_projectId, duplicateFrameId, insertIndex);
        _frames.Insert(insertIndex, new FrameViewModel(_dataLayer, _projectId, duplicateFrameId, _timelineSelection));
      }

      _timelineSelection.SetSelectionTo(firstInsertIndex);
      _timelineSelection.ExpandRangeToInclude(firstInsertIndex + indices.Length - 1);
    }

    void ReverseSelectionImpl() {
      if (!SelectedIndices.Any())
        return;

      int[] indices = SelectedIndices.OrderBy(x => x).ToArray();
      // Swaps pairs from the outside in, both in storage and in the list, and an odd middle frame
      // stays put. Removing both frames before inserting works because fromIndex is less than
      // toIndex. Example: in A B C D E, swapping 1 and 4 gives A C D, then A E C D, then A E C D
      // B.
      for (int i = 0; i < indices.Length / 2; i++) {
        int fromIndex = indices[i];
        int toIndex = indices[indices.Length - 1 - i];

        FrameViewModel from = _frames[fromIndex];
        FrameViewModel to = _frames[toIndex];

        _dataLayer.SwapFrames(_projectId, from.FrameId, to.FrameId);

        _frames.Remove(from);
        _frames.Remove(to);
        _frames.Insert(fromIndex, to);
        _frames.Insert(toIndex, from);
      }

      // Restores the selection over the same span after the reorder.
      _timelineSelection.SetSelectionTo(indices.Min());
      _timelineSelection.ExpandRangeToInclude(indices.Max());
    }

    public void SetClip(int clipId) {
      // Passing the current clip id does nothing, so frames are not reloaded.
      if (_clipId != clipId) {
        _playbackViewModel.SetClip(clipId);
        _clipId = clipId;
        RefreshFrames();
      }
    }

    public void RefreshFrames() {
      // Select is lazy, so the view models are created inside the loop after Clear. Each Add
      // raises Changed and renumbers the frames.
      var frames = _dataLayer.GetFrameIds(_projectId, _clipId).Select(CreateFrameViewModel);
      _frames.Clear();
      foreach (var fvm in frames)
        _frames.Add(fvm);
      // Gives the commands and the chroma-key panel a target frame; an empty clip selects nothing
      // here.
      if (_frames.Any())
        _timelineSelection.SetSelectionTo(0);
    }

    /// <summary>
    /// Every frame shares the editor's selection object.
    /// </summary>
    FrameViewModel CreateFrameViewModel(int frameId) {
      return new FrameViewModel(_dataLayer, _projectId, frameId, _timelineSelection);
    }
  }
}
