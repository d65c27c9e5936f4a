/*
 * Tests the capture screen's view model against a real data layer in a temporary folder. Each test
 * builds an Env, which installs a synchronization context that runs posted callbacks at once, so
 * subscriptions fire before the next line. The tests check stored frames and their settings, undo
 * and redo of captures, camera opacity, camera switching and time-lapse capture.
 * StoreCapturedFrame stands in for the camera, taking raw, preview and thumbnail bytes directly.
 */
using AnimateItMobile.Core;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.ViewModel.CaptureScreen;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class CaptureTests
{
    /// <summary>
    /// Builds a capture view model for one clip. When no camera settings are given, it uses a front
    /// camera made with false and a back camera made with true.
    /// </summary>
    static CaptureViewModel Capture(Env env, Guid project, int clip, CameraSettingsViewModel camera = null)
    {
        camera ??= new CameraSettingsViewModel(new CameraViewModel(false), new CameraViewModel(true));
        return new CaptureViewModel(env.Data, new CommandLayer(env.Data), project, clip, camera);
    }

    [Fact]
    public void CapturedFrameKeepsItsThreeImagesAndSettings()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var capture = Capture(env, project, clip);
        // Settings are changed before the capture so the test can check that the stored frame
        // keeps them.
        capture.CameraSettings.CaptureOrientation = DisplayTransform.Rotate180;
        capture.CaptureChromaKey.BackgroundImage = -2;
        // The key colour is pure blue (0, 0, 1), which should come back as the bytes 0, 0, 255.
        capture.CaptureChromaKey.ChromaConfig = Env.NoKey.UpdateEnabled(true).UpdateColor(new Color3f(0, 0, 1));
        var completed = 0;
        // The count rises during the StoreCapturedFrame call only because Env's context runs
        // posted callbacks inline.
        capture.CaptureComplete.Subscribe(_ => completed++);

        capture.StoreCapturedFrame(new byte[] { 10, 11 }, new byte[] { 20 }, new byte[] { 30 });

        Assert.Equal(1, completed);
        Assert.Equal("1 frame", capture.FrameCountText);
        var frame = capture.LastFrame;
        Assert.Equal(new[] { frame.FrameId }, env.Data.GetFrameIds(project, clip));
        Assert.Equal(new byte[] { 10, 11 }, Env.Read(frame.GetRawStream()));
        Assert.Equal(new byte[] { 20 }, Env.Read(frame.GetPreviewStream()));
        Assert.Equal(new byte[] { 30 }, Env.Read(frame.GetThumbStream()));
        Assert.Equal(DisplayTransform.Rotate180, frame.GetDisplayTransform());
        Assert.Equal(-2, frame.GetBackgroundImageId());
        Assert.True(frame.GetChromaConfig().Enabled);
        Assert.Equal(new byte[] { 0, 0, 255 }, frame.GetChromaConfig().KeyColor.AsBytesRGB());
    }

    [Fact]
    public void CaptureCanBeUndoneAndRedone()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var capture = Capture(env, project, clip);
        FrameViewModel onion = null;
        // The onion skin follows the latest frame and becomes null once no frames are left.
        capture.OnionSkinFrame.Subscribe(x => onion = x);
        Assert.False(capture.Undo.CanExecute(null));

        capture.StoreCapturedFrame(new byte[] { 1 }, new byte[] { 1 }, new byte[] { 1 });
        capture.StoreCapturedFrame(new byte[] { 2 }, new byte[] { 2 }, new byte[] { 2 });
        var second = capture.LastFrame.FrameId;
        Assert.True(capture.Undo.CanExecute(null));
        Assert.Equal(second, onion.FrameId);

        // Undo removes the frame from the stored clip, not just from the view model's list.
        capture.Undo.Execute(null);
        Assert.Equal("1 frame", capture.FrameCountText);
        Assert.Single(env.Data.GetFrameIds(project, clip));
        Assert.NotEqual(second, onion.FrameId);
        Assert.True(capture.Redo.CanExecute(null));

        capture.Redo.Execute(null);
        Assert.Equal(2, capture.Frames.Count);
        Assert.Equal(second, env.Data.GetFrameIds(project, clip).Last());
        Assert.False(capture.Redo.CanExecute(null));

        // After two undos the clip is empty again, and Undo has nothing left to act on.
        capture.Undo.Execute(null);
        capture.Undo.Execute(null);
        Assert.Null(onion);
        Assert.False(capture.Undo.CanExecute(null));
        Assert.Empty(env.Data.GetFrameIds(project, clip));
    }

    [Fact]
    public void NewCaptureDropsRedoHistory()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var capture = Capture(env, project, clip);
        capture.StoreCapturedFrame(new byte[] { 1 }, new byte[] { 1 }, new byte[] { 1 });
        capture.Undo.Execute(null);

        // A fresh capture after an undo must clear the undone frame from the redo stack.
        capture.StoreCapturedFrame(new byte[] { 2 }, new byte[] { 2 }, new byte[] { 2 });

        Assert.False(capture.Redo.CanExecute(null));
        Assert.Equal(new byte[] { 2 }, Env.Read(capture.LastFrame.GetRawStream()));
    }

    [Fact]
    public void CameraOpacityFollowsTransparencyAndLastFrame()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var capture = Capture(env, project, clip);
        capture.StoreCapturedFrame(new byte[] { 1 }, new byte[] { 1 }, new byte[] { 1 });

        // The test expects a transparency of 40 to give an opacity of 0.8, within four decimal
        // places. Showing the last frame then drives the opacity to 0.
        capture.CameraSettings.CameraTransparency = 40;
        Assert.Equal(0.8f, capture.EffectiveCameraOpacity, 4);
        capture.ShowLastFrame = true;
        Assert.Equal(0f, capture.EffectiveCameraOpacity);
    }

    [Fact]
    public void SwitchingCameraResetsItsSettings()
    {
        var back = new CameraViewModel(true);
        var camera = new CameraSettingsViewModel(new CameraViewModel(false), back);
        // Camera settings built this way start on the back camera.
        Assert.Same(back, camera.ActiveCamera);
        camera.LockExposure = true;
        camera.TimelapseDelayIndex = 6;
        // Delay index 6 is expected to read as a ten-second time lapse.
        Assert.Equal("Time lapse: 10s", camera.TimelapseText);

        // Selecting the camera that is already active keeps its settings.
        camera.ActiveCamera = back;
        Assert.True(camera.LockExposure);
        camera.ActiveCamera = camera.FrontCamera;

        Assert.False(camera.LockExposure);
        Assert.Equal("Time lapse: off", camera.TimelapseText);
    }

    [Fact]
    public void TimeLapseCapturesUntilStopped()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        // The front camera is null, so only the back camera exists. Delay index 1 turns time lapse
        // on.
        var camera = new CameraSettingsViewModel(null, new CameraViewModel(true)) { TimelapseDelayIndex = 1 };
        var capture = Capture(env, project, clip, camera);
        var requests = 0;
        // Requests arrive on a timer rather than the test thread, so the count is raised with
        // Interlocked.
        capture.CaptureRequested.Subscribe(_ => Interlocked.Increment(ref requests));

        capture.Capture.Execute(null);
        Assert.True(capture.CentralButtonVisible);
        // Waits up to ten seconds for the first timed request.
        Assert.True(SpinWait.SpinUntil(() => requests > 0, 10000));
        capture.CentralButtonAction.Execute(null);
        var seen = requests;
        // Waits a little over a second so that any request after the stop would show up as a
        // higher count.
        Thread.Sleep(1100);

        Assert.Equal(seen, requests);
        Assert.False(capture.CentralButtonVisible);
    }
}
