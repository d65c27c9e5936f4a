using Xunit;

namespace AnimateItMobileDroid.Tests;

public class ProjectsScreenTests
{
    [Fact]
    public void NewProjectOpensTheEditorAndBackListsIt()
    {
        using var device = new AppDevice();
        Assert.Contains("activity ProjectsActivity", device.Do("screen"));
        device.Do("tap NewProjectButton");
        Assert.Contains("activity ClipEditorActivity", device.Do("screen"));
        device.Do("back");
        var screen = device.Do("screen");
        Assert.Contains("activity ProjectsActivity", screen);
        Assert.Contains("items=1", screen);
    }
}
