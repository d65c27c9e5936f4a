/*
 * Drives clip playback by wall-clock time. A stopwatch measures elapsed time, and a 30 ms timer
 * observed on the constructing thread's synchronization context converts it into a frame index at
 * the project's base frame rate. Indices go out through CurrentFrame, and ReachedEnd fires once
 * playback passes the last frame. Dispose stops the clock and the timer and completes both
 * streams.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobile.Core.ViewModel
{
    public class PlaybackSession : IDisposable
    {
        private readonly DataAccessLayer _dataLayer;
        private readonly Guid _projectId;
        private readonly int[] _frameIds;
        private readonly int _totalClipFrames;
        private readonly int _startFrame;
        private readonly float _frameRate;

        private readonly Subject<int> _currentFrame = new Subject<int>();
        public IObservable<int> CurrentFrame { get { return _currentFrame; } }

        private readonly Subject<System.Reactive.Unit> _reachedEnd = new Subject<System.Reactive.Unit>();
        public IObservable<System.Reactive.Unit> ReachedEnd { get { return _reachedEnd; } }

        private readonly Stopwatch _elapsedTime;
        private readonly IDisposable _pollTimerSubscription;

        private int _currentFrameIndex;
        private bool isDisposed;

        public PlaybackSession(DataAccessLayer dataLayer, Guid projectId, int[] frameIds, int startFrame)
        {
            _dataLayer = dataLayer;
            _projectId = projectId;
            _frameRate = dataLayer.GetProjectBaseFrameRate(projectId);
            _totalClipFrames = frameIds.Length;
            _startFrame = startFrame;
            _elapsedTime = new Stopwatch();
            _currentFrameIndex = _startFrame;

            _frameIds = frameIds;

            // With no frames the stopwatch and timer never start, so neither stream emits until
            // Dispose completes them.
            if (_totalClipFrames > 0)
            {
                _elapsedTime.Start();

                // The first tick is immediate, so the start frame is published right away.
                _pollTimerSubscription = Observable
                    .Timer(TimeSpan.Zero, PollInterval)
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(PollTimerTick);
            }
        }

        public void Dispose()
        {
            isDisposed = true;
            _elapsedTime.Stop();
            _pollTimerSubscription?.Dispose();

            _reachedEnd.OnCompleted();
            _currentFrame.OnCompleted();
        }

        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(30);

        private void PollTimerTick(long state)
        {
            // Ignores ticks that were already queued on the context when Dispose ran.
            if (isDisposed) { return; }

            // The frame comes from elapsed time rather than tick count, so slow ticks skip frames
            // instead of slowing playback; e.g. at 12 fps, start 4 and 0.5 s elapsed gives 6 + 4 =
            // 10.
            int curFrame = (int) (_elapsedTime.Elapsed.TotalSeconds*_frameRate) + _startFrame;
            // Past the end the index is clamped to the last frame and ReachedEnd fires again on
            // every tick until the session is disposed.
            if (curFrame >= _totalClipFrames)
            {
                _currentFrameIndex = _totalClipFrames - 1;
                _currentFrame.OnNext(_currentFrameIndex);
                _reachedEnd.OnNext(System.Reactive.Unit.Default);
            }
            else
            {
                _currentFrameIndex = curFrame;
                _currentFrame.OnNext(curFrame);
            }
        }
    }
}
