/*
 * Fires a capture callback once per interval and reports the time left until the next capture. It
 * does this by checking the clock every 50 ms rather than by using the interval as a timer period.
 * All callbacks run on the supplied synchronization context, and disposing the object stops the
 * polling.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel {
  public class CaptureTimer : IDisposable {
    private bool isDisposed = false;

    static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(50);

    readonly TimeSpan _captureInterval;
    readonly IDisposable _timerSubscription;
    readonly Action _onCaptureTick;
    readonly Action<TimeSpan> _updateRemaining;
    readonly SynchronizationContext _callbackContext;
    DateTime _lastCaptureTick;

    public CaptureTimer(
        TimeSpan captureInterval,
        Action onCaptureTick,
        Action<TimeSpan> updateRemaining,
        SynchronizationContext callbackContext) {
      _captureInterval = captureInterval;
      _onCaptureTick = onCaptureTick;
      _updateRemaining = updateRemaining;
      _callbackContext = callbackContext;

      _lastCaptureTick = DateTime.UtcNow;
      _timerSubscription = Observable.Timer(TimeSpan.Zero, PollInterval)
        .ObserveOn(callbackContext)
        .Subscribe(Tick);
    }

    void Tick(long ticks) {
      TimeSpan sinceLastCapture = DateTime.UtcNow - _lastCaptureTick;
      // Catches up on missed intervals, advancing by whole intervals so captures stay on a fixed
      // grid. Example: with a 2 s interval and a poll at 4.05 s, it fires at 2 and 4, then reports
      // 1.95 s remaining. Because the comparison is strict, a poll landing exactly on a boundary
      // does not fire.
      while (sinceLastCapture > _captureInterval) {
        _onCaptureTick();
        _lastCaptureTick += _captureInterval;
        sinceLastCapture = DateTime.UtcNow - _lastCaptureTick;
      }
      _updateRemaining(_captureInterval - sinceLastCapture);
    }

    public void Dispose() {
      if (!isDisposed) {
        isDisposed = true;
        _timerSubscription.Dispose();
      }
    }
  }
}
