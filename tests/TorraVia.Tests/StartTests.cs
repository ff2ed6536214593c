/*
 * A harness seeded with a 60-minute time frame and chart type 2 should start with H1 (index 3) and
 * list index 1 selected, auth_subscription 5 with the access-denied layout shown, the loopback
 * stream server, HelloWindow visible and the timer running.
 */
using Xunit;

namespace TorraVia.Tests;

public class StartTests
{
    [Fact]
    public void Start_AppliesSavedSettings_AsksHubAndLicence_ShowsHelloWindow()
    {
        using var app = new Harness(new() { ["TimeFrame_in_Minutes"] = "60", ["ChartType"] = "2" }, Harness.Ticks);

        Assert.Contains("selected=3 item=\"H1 (1 Hour)\"", app.Run("show TimeFrameList"));
        Assert.Contains("selected=1", app.Run("show ChartTypeList"));
        Assert.Equal(2, app.OnUi(p => p.ChartType));
        Assert.Equal(5, app.OnUi(p => p.auth_subscription));
        Assert.Contains("visible=true", app.Run("show AccessDeniedAbsoluteLayout"));
        Assert.Equal(("127.0.0.1", app.Server.StreamPort), app.OnUi(p => (p.Footprint_Server, p.Footprint_Port)));
        Assert.Contains("visible=true", app.Run("show HelloWindow"));
        Assert.True(app.OnUi(p => p.timer.IsRunning));
    }
}
