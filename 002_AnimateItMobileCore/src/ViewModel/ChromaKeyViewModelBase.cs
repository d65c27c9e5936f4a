/*
 * Shared state for chroma-key editing: the current key configuration, the chosen background image
 * id, and the list of backgrounds to pick from. The list starts with the built-in default images,
 * followed by the project's stored backgrounds, and grows as AddBackgroundImage imports more. Each
 * entry's ChooseImage command sets BackgroundImage to that entry's id, and observers of that
 * property react to the change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using AnimateItMobile.Core.Util;
using ReactiveUI;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.DefaultImages;

namespace AnimateItMobile.Core.ViewModel {
  public abstract class ChromaKeyViewModelBase : ReactiveObject {
    /// <summary>
    /// Default configuration, in use until another configuration is assigned.
    /// </summary>
    ChromaKeyConfig _chromaConfig = new ChromaKeyConfig(
        false,
        new Color3f(0, 1, 0),
        0.5, 0.1);
    public ChromaKeyConfig ChromaConfig {
      get { return _chromaConfig; }
      set {
        this.RaiseAndSetIfChanged(ref _chromaConfig, value);
      }
    }
    protected abstract void OnChromaConfigChanged();

    /// <summary>
    /// Starts at -1 until an image is chosen or assigned. The value is an image id, not a position
    /// in BackgroundImages.
    /// </summary>
    int _backgroundImage = -1;
    public int BackgroundImage {
      get { return _backgroundImage; }
      set {
        this.RaiseAndSetIfChanged(ref _backgroundImage, value);
      }
    }
    protected abstract void OnBackgroundImageChanged();

    readonly ReactiveList<BackgroundImageViewModel> _backgroundImages = new ReactiveList<BackgroundImageViewModel>();
    public IReadOnlyReactiveList<BackgroundImageViewModel> BackgroundImages {
      get {return _backgroundImages;}
    }
    readonly Subject<Unit> _requestImportBackground = new Subject<Unit>();
    public Subject<Unit> RequestImportBackground {
      get {return _requestImportBackground;}
    }

    readonly DataAccessLayer _dataLayer;
    readonly Guid _projectId;

    public ChromaKeyViewModelBase (DataAccessLayer dataLayer, Guid projectId) {
      _dataLayer = dataLayer;
      _projectId = projectId;

      _backgroundImages.AddRange(DefaultBackgroundImages.EnumerateImageIds().Select(MakeBackgroundImageViewModel));
      _backgroundImages.AddRange(_dataLayer.GetBackgroundIds(_projectId).Select(MakeBackgroundImageViewModel));
    }

    /// <summary>
    /// Stores the image in the project first, so the new entry carries the id the data layer
    /// assigned.
    /// </summary>
    public void AddBackgroundImage(byte[] rawJpeg, byte[] previewJpeg, byte[] thumbJpeg) {
      int imageId = _dataLayer.AddBackgroundImage(_projectId, rawJpeg, previewJpeg, thumbJpeg);
      _backgroundImages.Add(MakeBackgroundImageViewModel(imageId));
    }

    /// <summary>
    /// The closure captures id, so choosing this entry sets BackgroundImage to exactly that id.
    /// </summary>
    BackgroundImageViewModel MakeBackgroundImageViewModel(int id) {
      var bgVm = new BackgroundImageViewModel(id);
      bgVm.ChooseImage.Subscribe(x => {
            ChooseBackgroundImpl(id);
      });
      return bgVm;
    }
    void ChooseBackgroundImpl(int id) {
      BackgroundImage = id;
    }
  }
}
