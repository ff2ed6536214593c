using Xunit;

namespace TorraVia.Tests;

public class StartTests
{
    [Fact]
    public void Start_AppliesSavedSettings_DeniesAccess_ShowsHelloWindow()
    {
        using var app = new Harness(new() { ["TimeFrame_in_Minutes"] = "60", ["ChartType"] = "2" });

        Assert.Contains("selected=3 item=\"H1 (1 Hour)\"", app.Run("show TimeFrameList"));
        Assert.Contains("selected=1", app.Run("show ChartTypeList"));
        Assert.Contains("visible=true", app.Run("show AccessDeniedAbsoluteLayout"));
        Assert.Contains("visible=true", app.Run("show HelloWindow"));
        Assert.Equal(2, app.OnUi(p => p.ChartType));
    }
}
