using AndroidStub;

namespace AnimateItMobileDroid.Tests;

/// <summary>The app started on the stand-in device, in a fresh device folder, driven by console commands.</summary>
sealed class AppDevice : IDisposable
{
    readonly DeviceHost _host;

    public string Folder { get; }

    public AppDevice()
    {
        Folder = Path.Combine(Path.GetTempPath(), "animateit-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("ANIMATEIT_DEVICE_DIR", Folder);
        _host = DeviceHost.Start(typeof(AnimateItMobile.Droid.AnimationApp).Assembly);
    }

    /// <summary>Runs the commands in order and returns their answers.</summary>
    public string Do(params string[] commands) => string.Concat(commands.Select(_host.Execute));

    public void Dispose()
    {
        _host.Dispose();
        Xamarin.InAppBilling.InAppBillingTestHooks.ForgetPurchases();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
