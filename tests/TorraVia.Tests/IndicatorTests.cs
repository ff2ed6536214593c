// The Indicators window (jobs 8, 9, 10) on a chart loaded from data/indicators.txt: ES in H2 bars, two a day
// (08:00, 10:00) on Fri 12.04 and Mon-Thu 12.07-12.10; the server moves the dates so that 12.10 is today
// (on a weekend the Friday before).
// Profile keys are prices in ticks of 0.25: 24000 = 6000.00, 24012 = 6003.00.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;
using SkiaSharp;
using Xunit;

namespace TorraVia.Tests;

public class IndicatorTests
{
    static readonly string Ticks = Path.Combine(AppContext.BaseDirectory, "data", "indicators.txt");
    /// <summary>
    /// Ask/bid volume at each price of today's two bars, ordered by price, in the format Profile
    /// produces.
    /// </summary>
    internal const string DayProfile = "24000:16/3 24001:0/7 24006:1/1 24007:0/31 24008:0/8 24009:35/0 24010:20/30 24011:6/36 24012:40/10";

    internal static Harness Load()
    {
        // 120-minute (H2) bars: two a day over five days gives bars 0..9, so bar index 9 is the
        // last one.
        var app = new Harness(new() { ["TimeFrame_in_Minutes"] = "120" }, Ticks);
        app.Run("select InstrumentList 9");
        app.WaitFor(p => p.IDX == 9, 3000);
        Settled(app);
        return app;
    }

    /// <summary>Waits until the chart fits its place again (the timer resizes it after the panels changed) and the time panel is placed.</summary>
    internal static void Settled(Harness app) => app.WaitFor(() => app.OnUi(p => (MainPage.Workspace.Width, p.timepanel_start_bar * MainPage.Workspace.BAR_CLUSTER_WIDTH - MainPage.Workspace.OffsetX))
        == ((int)Shown(app, "Bg", "width"), (int)Shown(app, "TimeImage", "x")), 3000);

    /// <summary>A number of what "show NAME" prints, e.g. height=61.</summary>
    internal static double Shown(Harness app, string name, string key) =>
        double.Parse(Regex.Match(app.Run("show " + name), $" {key}=([-0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

    /// <summary>The market profile: price:ask/bid, by price.</summary>
    internal static string Profile(Harness app) => app.OnUi(p => string.Join(" ", Enumerable.Range(0, p.MarketProfile.prices?.Length ?? 0)
        .Where(i => p.MarketProfile.prices[i] != 0).OrderBy(i => p.MarketProfile.prices[i])
        .Select(i => $"{p.MarketProfile.prices[i]}:{p.MarketProfile.ask[i]}/{p.MarketProfile.bid[i]}")));

    /// <summary>
    /// Decodes the picture of the bar at IDX, the last one.
    /// </summary>
    static SKBitmap LastBar(Harness app) => SKBitmap.Decode(app.OnUi(p =>
        ((StreamImageSource)p.Clusters[p.ClusterINDEX(p.IDX)].Img.Source).Stream(CancellationToken.None)).GetAwaiter().GetResult());

    /// <summary>
    /// A letter a price level (15 px) of the bar's picture, top down: A where it differs from the plain one in the ask
    /// colour (green), B in the bid colour (red), else '-'; the edge rows, where a neighbour's frame reaches, left out.
    /// </summary>
    static string Marks(SKBitmap bar, SKBitmap plain)
    {
        var marks = "";
        // Only whole 15 px levels are counted, so a partial level at the bottom adds no letter.
        for (var top = 0; top + 15 <= bar.Height; top += 15)
        {
            int ask = 0, bid = 0;
            // Rows top+2 to top+12 (11 rows) are sampled, skipping two rows above and two below,
            // where a neighbour's frame can reach.
            for (var y = top + 2; y < top + 13; y++)
                for (var x = 0; x < bar.Width; x++)
                {
                    var c = bar.GetPixel(x, y);
                    if (c != plain.GetPixel(x, y)) _ = c.Green > c.Red ? ask++ : bid++;
                }
            // More than 10 changed pixels are needed. A wins only when it also outnumbers B, so
            // anti-aliased edges alone never mark a level.
            marks += ask > 10 && ask > bid ? 'A' : bid > 10 ? 'B' : '-';
        }
        return marks;
    }

    [Fact]
    public void Summary_PanelsShowTheBarsValues_AppearAndVanish()
    {
        using var app = Load();
        app.Run("tap IndicatorsButton", "tap IndicatorsMenu_Summary");
        var before = app.Picture("TimeImage");
        Assert.Equal(61, Shown(app, "TimeBg", "height")); // volume, delta, date and time rows

        app.Run("tap Indicators_CumDeltaOn", "tap Indicators_DeltaMinMaxOn", "tap Indicators_VolumesOff");
        // The cumulative delta row adds 15, the delta min/max rows add 31, and turning volumes off
        // removes 15.
        app.WaitFor(() => Shown(app, "TimeBg", "height") == 61 + 15 + 31 - 15, 3000);
        Assert.Equal(61 + 15 + 31 - 15, Shown(app, "TimeBg", "height"));
        Assert.NotEqual(before, app.Picture("TimeImage"));
        // volume, delta, cumulative delta (no reset), delta min and max, as the ticks of each bar give them
        Assert.Equal("4 -2 -2 -2 1|3 3 1 0 3|7 7 8 0 7|4 -4 4 -4 0|5 -3 1 -4 0|6 6 7 0 6|10 6 13 0 8|3 -3 10 -3 0|26 6 16 0 16|218 -14 2 -85 0",
            app.OnUi(p => string.Join("|", Enumerable.Range(0, 10).Select(i => p.Clusters[p.ClusterINDEX(i)])
                .Select(c => $"{c.total_ask + c.total_bid} {c.total_ask - c.total_bid} {c.cumdelta} {c.delta_min} {c.delta_max}"))));

        app.Run("tap Indicators_CumDeltaOff", "tap Indicators_DeltaMinMaxOff", "tap Indicators_VolumesOn");
        // Once the toggles are undone, the time panel must match the first picture byte for byte.
        app.WaitFor(() => app.Picture("TimeImage").SequenceEqual(before), 3000);
        Assert.Equal(before, app.Picture("TimeImage"));
    }

    [Fact]
    public void MarketProfile_ComputedOverThePeriod_DrawnBesideThePrices()
    {
        using var app = Load();
        app.Run("tap IndicatorsButton", "tap IndicatorsMenu_MarketProfile");
        var before = app.Picture("PricesImage");
        // 79 px for the prices plus 90 for the volume profile. The delta profile adds 60 more
        // below.
        Assert.Equal(79 + 90, Shown(app, "PricesImage", "width")); // prices and today's volume profile
        Assert.Equal(DayProfile, Profile(app));

        app.Run("tap Indicators_DeltaProfileOn", "tap Indicators_ProfileChart");
        // The Chart period also takes in the earlier days, which raises 24000 and 24001 and adds
        // 24002.
        var chartProfile = DayProfile.Replace("24000:16/3 24001:0/7", "24000:27/7 24001:6/12 24002:9/7");
        app.WaitFor(() => Shown(app, "PricesImage", "width") == 79 + 90 + 60 && Profile(app) == chartProfile, 3000);
        Assert.Equal(79 + 90 + 60, Shown(app, "PricesImage", "width"));
        Assert.Equal(chartProfile, Profile(app));
        Settled(app);

        // a tap on the time row under the 4th bar (Mon 10:00) starts the period, one under the 9th (Thu 08:00) ends it
        var (x, w) = app.OnUi(p => (-MainPage.Workspace.OffsetX + MainPage.Workspace.BAR_CLUSTER_WIDTH / 2, MainPage.Workspace.BAR_CLUSTER_WIDTH));
        app.Run($"tap TimeBg 1 {x + 3 * w} 55", $"tap TimeBg 1 {x + 8 * w} 55");
        Assert.Equal("24000:8/4 24001:1/2 24002:6/7", Profile(app));

        app.Run("pan PriceBg -30 0", "tap PriceBg", "pan PriceBg -20 0"); // drag left: a wider volume profile; after a tap, delta profile
        app.WaitFor(() => Shown(app, "PricesImage", "width") == 79 + 120 + 80, 3000);
        Assert.Equal((120, 80), app.OnUi(p => (p.VolumeProfile_width, p.DeltaProfile_width)));

        app.Run("pan PriceBg 30 0", "tap Indicators_DeltaProfileOff", "tap Indicators_ProfileDay");
        app.WaitFor(() => app.Picture("PricesImage").SequenceEqual(before), 3000);
        Assert.Equal(before, app.Picture("PricesImage"));
    }

    [Fact]
    public void Imbalance_MarksFromEachLevelsAskAndBid_RemovedAgain()
    {
        using var app = Load();
        // Captured before any imbalance is on, so every later picture is measured against it.
        var plain = LastBar(app);
        void Expect(string marks, params string[] commands)
        {
            app.Run(commands);
            app.WaitFor(() => Marks(LastBar(app), plain) == marks, 3000);
            Assert.Equal(marks, Marks(LastBar(app), plain));
        }
        // levels of the last bar, ask/bid: 40/10, 6/36, 20/30, 35/0, 0/8, 0/31, 1/1; ratio 4, major 30, minor 1
        Expect("AB-----", "tap IndicatorsButton", "tap IndicatorsMenu_Imbalance", "tap ActivateOnChartButton");
        Assert.Contains("Remove From Chart", app.Run("show ActivateOnChartButton"));
        Expect("-B-----", "text RatioValue 4.5");
        Expect("AB-----", "text RatioValue 4");
        Expect("--BA---", "tap Indicators_PriceAskAboveBid"); // the bid against the ask a price above: 30/6 and 35/8
        Expect("-----B-", "tap Indicators_ZeroSide");
        Expect("---A-B-", "tap Indicators_PriceAskEqualBid");
        Expect("AB-----", "tap Indicators_AskBidRatio");
        Expect("A------", "slide MinorSlider 7"); // the ask 6 against the bid 36 is under the minor now
        Expect("-------", "slide MajorSlider 45");

        app.Run("tap ActivateOnChartButton");
        // Turning the imbalance off must restore the bar's exact pixels, not just remove the
        // marks.
        app.WaitFor(() => LastBar(app).Bytes.SequenceEqual(plain.Bytes), 3000);
        Assert.Equal(plain.Bytes, LastBar(app).Bytes);
    }

    [Fact]
    public void TimePanelTap_StartsTheProfileAtTheBarUnderIt_WhenThePanelPictureStartsLater()
    {
        // 1-minute bars at 16:00 give enough bars that the time panel picture starts after bar 0,
        // which the next wait checks.
        using var app = new Harness(new() { ["TimeFrame_in_Minutes"] = "1" }, Harness.Ticks, "2026.12.10 16:00:00");
        app.Run("select InstrumentList 9");
        app.WaitFor(p => p.timepanel_start_bar > 0, 3000);
        Settled(app);
        Assert.True(app.OnUi(p => p.timepanel_start_bar) > 0);

        app.Run("tap TimeBg 1 600 55");
        // The bar under x = 600 is found by integer division of OffsetX + 600 by the bar width.
        // The profile must start at that bar's open time.
        Assert.Equal(app.OnUi(p => p.Clusters[p.ClusterINDEX((MainPage.Workspace.OffsetX + 600) / MainPage.Workspace.BAR_CLUSTER_WIDTH)].opentime),
            app.OnUi(p => p.MP_startdate));
    }
}

public sealed class LoadedChart : IDisposable
{
    /// <summary>
    /// One chart is loaded per test class and shared by its cases, so each case sets every value it
    /// depends on.
    /// </summary>
    public Harness App { get; } = IndicatorTests.Load();

    public void Dispose() => App.Dispose();
}

/// <summary>The rules the indicators rest on, on one loaded chart; each case sets what it depends on.</summary>
public class IndicatorRuleTests(LoadedChart chart) : IClassFixture<LoadedChart>
{
    Harness App => chart.App;

    // source 0 = ask/bid ratio, 1 = zero side; mode 0 = ask = bid (one price), 1 = ask > bid (the ask a price above);
    // level k of n (0 = the highest); major 30; result: 1 = ask imbalance, 2 = bid imbalance
    [Theory]
    [InlineData(0, 0, 4.0, 1, 40, 10, 0, 3, 7, 1, 0)] // 40/10 = 4: at the ratio
    [InlineData(0, 0, 4.0, 1, 39, 10, 0, 3, 7, 0, 0)] // 3.9
    [InlineData(0, 0, 4.5, 1, 40, 10, 0, 3, 7, 0, 0)]
    [InlineData(0, 0, 4.0, 1, 28, 7, 0, 3, 7, 0, 0)] // ask under the major
    [InlineData(0, 0, 4.0, 1, 6, 36, 0, 3, 7, 0, 2)]
    [InlineData(0, 0, 4.0, 7, 6, 36, 0, 3, 7, 0, 0)] // ask under the minor
    [InlineData(0, 0, 4.0, 1, 0, 36, 0, 3, 7, 0, 0)] // no ask: only with minor 0
    [InlineData(0, 0, 4.0, 0, 0, 36, 0, 3, 7, 0, 2)]
    [InlineData(0, 1, 4.0, 1, 0, 8, 35, 3, 7, 1, 0)] // ask above 35 against bid 8
    [InlineData(0, 1, 4.0, 1, 35, 8, 0, 3, 7, 0, 0)] // the ask at the same price does not count
    [InlineData(1, 0, 4.0, 1, 35, 0, 0, 3, 7, 1, 0)]
    [InlineData(1, 0, 4.0, 1, 35, 0, 0, 0, 7, 0, 0)] // not on the highest level
    [InlineData(1, 0, 4.0, 1, 29, 0, 0, 3, 7, 0, 0)] // under the major
    [InlineData(1, 0, 4.0, 1, 0, 31, 0, 5, 7, 0, 2)]
    [InlineData(1, 0, 4.0, 1, 0, 31, 0, 6, 7, 0, 0)] // not on the lowest level
    [InlineData(1, 1, 4.0, 1, 0, 31, 0, 6, 7, 0, 2)] // ask > bid: the lowest level too
    [InlineData(1, 1, 4.0, 1, 0, 31, 5, 3, 7, 0, 0)] // an ask above
    public void Imbalance_RatioAndVolumeThresholds(int source, int mode, double ratio, int minor, long ask, long bid, long askAbove, int k, int n, int askMark, int bidMark)
    {
        Assert.Equal((askMark, bidMark), App.OnUi(p =>
        {
            (p.Imbalance_Show_onTheChart, p.Source_Data, p.Calculatemode) = (true, source, mode);
            (p.Imbalance_Current_RatioK, p.Imbalance_CustomMinorStrike, p.Imbalance_CustomMajorStrike) = (ratio, minor, 30);
            p.Indicators_Initialize(ask, bid, askAbove, 0, k, n, 50, 0);
            // Turned off again so that the shared chart carries no imbalance display into other
            // cases.
            p.Imbalance_Show_onTheChart = false;
            return (p.imbalance_ask, p.imbalance_bid);
        }));
    }

    [Theory]
    [InlineData("Day")]
    [InlineData("Week")]
    [InlineData("Chart")]
    [InlineData("Custom")] // from the custom start hour (10) to the day's end
    public void ProfilePeriod_Bounds(string period)
    {
        var today = App.Server.Now.Date;   // the day the server puts the file's "now" on
        // Days since Monday: Sunday (0) gives 6, Wednesday (3) gives 2.
        var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        // 6000.00 traded ask/bid on the file's days 4, 7, 8, 9, 10 (10 = today)
        var week = new[] { (4, 1, 0), (7, 2, 0), (8, 0, 4), (9, 8, 0), (10, 16, 3) }.Where(d => today.AddDays(d.Item1 - 10) >= monday);
        var (start, stop, at6000) = period switch
        {
            "Day" => (today, today.AddDays(1), "24000:16/3"),
            "Week" => (monday, monday.AddDays(7), $"24000:{week.Sum(d => d.Item2)}/{week.Sum(d => d.Item3)}"),
            "Chart" => (today.AddDays(-6).AddHours(8), today.AddHours(12), "24000:27/7"),
            _ => (today.AddHours(10), today.AddDays(1), null),
        };
        // The custom start hour is entered before the period is picked, so the bounds are computed
        // from 10.
        if (period == "Custom") App.Run("tap SettingsButton", "tap SettingsMenu_MarketProfile", "text Settings_Custom_StartHour 10");
        App.Run("tap IndicatorsButton", "tap IndicatorsMenu_MarketProfile", $"tap Indicators_Profile{period}");
        App.WaitFor(() => App.OnUi(p => (p.MP_startdate, p.MP_stopdate)) == (start, stop), 3000);

        Assert.Equal((start, stop), App.OnUi(p => (p.MP_startdate, p.MP_stopdate)));
        var at = IndicatorTests.Profile(App).Split(' ').SingleOrDefault(level => level.StartsWith("24000:"));
        Assert.Equal(at6000, at);
    }

    [Theory]
    [InlineData(1, "-2,1,8,4,1,7,13,10,16,2")] // no reset: the running sum of the bars' deltas
    [InlineData(0, "-2,1,7,3,-3,3,6,3,6,-8")] // reset at each new day
    public void CumulativeDelta_DayReset(int resetNewDay, string expected)
    {
        // Both reset choices are selected in every case because the shared chart keeps whatever
        // the previous case set.
        App.Run("tap SettingsButton", "tap SettingsMenu_SummaryIndicators", "select Settings_CumDeltaResetNewWeek 1", $"select Settings_CumDeltaResetNewDay {resetNewDay}");
        string CumDelta() => App.OnUi(p => string.Join(",", Enumerable.Range(0, 10).Select(i => p.Clusters[p.ClusterINDEX(i)].cumdelta)));
        // With the day reset, the third bar opens a new day and shows its own delta, 7, rather
        // than 1 + 7 = 8.
        App.WaitFor(() => CumDelta() == expected, 3000);
        Assert.Equal(expected, CumDelta());
    }

    [Theory]
    [InlineData("Minor", "45", 30)] // minor: 0 .. the lowest major value, 30
    [InlineData("Minor", "-5", 0)]
    [InlineData("Minor", "abc", 0)]
    [InlineData("Major", "10", 30)] // major: 30 .. the largest volume at one price, 50
    [InlineData("Major", "400", 50)]
    [InlineData("Ratio", "12", 10)] // ratio: 1.5 .. 10, one decimal
    [InlineData("Ratio", "1", 1.5)]
    [InlineData("Ratio", "4.46", 4.5)]
    public void ImbalanceEntry_ClampedToItsSlidersRange(string name, string typed, double expected)
    {
        // An out-of-range or unreadable entry must move both the slider and the stored value to
        // the clamped value.
        App.Run("tap IndicatorsButton", "tap IndicatorsMenu_Imbalance", $"text {name}Value {typed}");
        Assert.Equal(expected, IndicatorTests.Shown(App, name + "Slider", "value"));
        Assert.Equal(expected, App.OnUi(p => name switch
        {
            "Minor" => p.Imbalance_CustomMinorStrike,
            "Major" => p.Imbalance_CustomMajorStrike,
            _ => p.Imbalance_Current_RatioK,
        }));
    }
}
