using AnimateItMobile.Core;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobileCore.Tests;

/// <summary>
/// A data layer over a fresh projects folder, with callbacks posted to the UI context run at once.
/// </summary>
sealed class Env : IDisposable
{
    class InlineContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => d(state);
    }

    readonly SynchronizationContext _oldContext = SynchronizationContext.Current;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "aim-tests-" + Guid.NewGuid());
    public readonly DataAccessLayer Data;

    public Env()
    {
        SynchronizationContext.SetSynchronizationContext(new InlineContext());
        Data = new DataAccessLayer(Dir, true);
    }

    public static readonly ChromaKeyConfig NoKey = new ChromaKeyConfig(false, new Color3f(0, 1, 0), 0.5, 0.1);

    /// <summary>
    /// A new project and its first clip.
    /// </summary>
    public (Guid project, int clip) NewProject()
    {
        var project = Data.CreateProject();
        return (project, Data.GetClipIds(project)[0]);
    }

    /// <summary>
    /// Adds frames to the clip; frame n's raw image is the byte n.
    /// </summary>
    public int[] AddFrames(Guid project, int clip, int count)
    {
        var ids = new int[count];
        for (int i = 0; i < count; i++)
        {
            ids[i] = Data.CaptureFrame(project, new[] { (byte)i }, new byte[] { 1 }, new byte[] { 2 }, DisplayTransform.Normal, -1, NoKey);
            Data.AppendFrameToClip(project, ids[i], clip);
        }
        return ids;
    }

    public static byte[] Read(Stream stream)
    {
        using (stream)
        using (var copy = new MemoryStream())
        {
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }

    public void Dispose()
    {
        Data.Dispose();
        SynchronizationContext.SetSynchronizationContext(_oldContext);
        Directory.Delete(Dir, true);
    }
}
