/*
 * Holds camera-capture settings for the UI: the active camera, lock toggles, capture orientation,
 * transparency, 4K, and a time-lapse delay picked from a fixed table. Capability flags come from a
 * CameraCapabilities object that SetCurrentCaps swaps in. Because the three Supports properties
 * have no backing fields, SetCurrentCaps raises their change notifications by name. Switching the
 * active camera resets orientation, locks and time lapse to their defaults.
 */
using System.Reactive.Subjects;
using System.Reactive.Linq;
using ReactiveUI;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Core.ViewModel {
  public class CameraCapabilities {
    public bool SupportsLockExposure {get; private set;}
    public bool SupportsLockAutofocus {get; private set;}
    public bool SupportsLockAutoWhiteBalance {get; private set;}

    public CameraCapabilities(bool supportsLockExposure, bool supportsLockAutofocus,bool supportsLockAutoWhiteBalance) {
      SupportsLockExposure = supportsLockExposure;
      SupportsLockAutofocus = supportsLockAutofocus;
      SupportsLockAutoWhiteBalance = supportsLockAutoWhiteBalance;
    }
  }

  public class CameraViewModel {
    public bool IsBackFacing {get; private set;}

    public object Tag {get; set;}

    public CameraViewModel(bool isBackFacing) {
      IsBackFacing=isBackFacing;
    }
  }

  public class CameraSettingsViewModel : ReactiveObject {

    CameraViewModel _frontCamera, _backCamera;
    CameraCapabilities _currentCaps;
    public CameraSettingsViewModel(CameraViewModel frontCamera, CameraViewModel backCamera) {
      _frontCamera = frontCamera;
      _backCamera=backCamera;
      // Starts with every capability off, so the Supports properties have an object to read before
      // SetCurrentCaps is first called.
      _currentCaps = new CameraCapabilities(false, false, false);
      // Prefers the back camera. If both cameras are null, ActiveCamera stays null and
      // CameraChanged does not run, because null equals the current value.
      if(_backCamera != null)
        ActiveCamera = _backCamera;
      else
        ActiveCamera = _frontCamera;
    }

    /// <summary>
    /// Runs only when the active camera actually changes. Each setter raises its own notification
    /// only if its value differs.
    /// </summary>
    void CameraChanged() {
      CaptureOrientation = DisplayTransform.Normal;
      LockExposure = false;
      LockAutofocus = false;
      LockAutoWhiteBalance = false;
      TimelapseDelayIndex = 0;
    }

    /// <summary>
    /// Delays in seconds, indexed by TimelapseDelayIndex. The table has 17 entries, so valid
    /// indices are 0 to 16, and entry 0 means time lapse is off.
    /// </summary>
    public readonly int[] TimelapseStops = new int[] {
      0,
      1, 2, 3, 4, 5,
      10, 15, 20, 25, 30, 35, 40, 45, 50, 55,
      60};

    int _timelapseDelayIndex;
    /// <summary>
    /// Also raises TimelapseText, since that text is derived from the index.
    /// </summary>
    public int TimelapseDelayIndex {
      get {return _timelapseDelayIndex;}
      set {
        this.RaiseAndSetIfChanged(ref _timelapseDelayIndex, value);
        this.RaisePropertyChanged("TimelapseText");
      }
    }
    /// <summary>
    /// Example: index 6 reads 10 and shows "Time lapse: 10s", while index 0 reads 0 and shows "Time
    /// lapse: off".
    /// </summary>
    public string TimelapseText {
      get {
        int delaySeconds = TimelapseStops[TimelapseDelayIndex];
        bool isOff = delaySeconds == 0;
        return string.Format("Time lapse: {0}", isOff ? "off" : delaySeconds + "s");
      }
    }

    public void SetCurrentCaps(CameraCapabilities caps) {
      _currentCaps = caps;
      this.RaisePropertyChanged("SupportsLockExposure");
      this.RaisePropertyChanged("SupportsLockAutofocus");
      this.RaisePropertyChanged("SupportsLockAutoWhiteBalance");
    }

    float _cameraTransparency;
    public float CameraTransparency {
      get {return _cameraTransparency;}
      set {this.RaiseAndSetIfChanged(ref _cameraTransparency, value);}
    }

    public CameraViewModel FrontCamera {get {return _frontCamera;}}
    public CameraViewModel BackCamera {get {return _backCamera;}}
    CameraViewModel _activeCamera;
    public CameraViewModel ActiveCamera {
      get {return _activeCamera;}
      set {
        // This check keeps CameraChanged from resetting the settings when the same camera is
        // assigned again.
        if(value != _activeCamera) {
          this.RaiseAndSetIfChanged(ref _activeCamera, value);
          CameraChanged();
        }
      }
    }

    DisplayTransform _captureOrientation;
    public DisplayTransform CaptureOrientation {
      get {return _captureOrientation;}
      set {this.RaiseAndSetIfChanged(ref _captureOrientation, value);}
    }

    bool _lockExposure;
    public bool LockExposure {
      get {return _lockExposure;}
      set {this.RaiseAndSetIfChanged(ref _lockExposure, value);}
    }
    public bool SupportsLockExposure {get {return _currentCaps.SupportsLockExposure;}}

    bool _lockAutofocus;
    public bool LockAutofocus {
      get {return _lockAutofocus;}
      set {this.RaiseAndSetIfChanged(ref _lockAutofocus, value);}
    }
    public bool SupportsLockAutofocus {get {return _currentCaps.SupportsLockAutofocus;}}

    bool _lockAutoWhiteBalance;
    public bool LockAutoWhiteBalance {
      get { return _lockAutoWhiteBalance;}
      set {this.RaiseAndSetIfChanged(ref _lockAutoWhiteBalance, value);}
    }
    public bool SupportsLockAutoWhiteBalance {get { return _currentCaps.SupportsLockAutoWhiteBalance;}}

    bool _enable4k;
    public bool Enable4k {
      get {return _enable4k; }
      set {this.RaiseAndSetIfChanged(ref _enable4k, value);}
    }
  }
}
