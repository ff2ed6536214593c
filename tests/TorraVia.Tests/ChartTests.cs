// Jobs 3-5 (load a chart, live updates, history and calendar) against the footprint server replacement
// on data/chart.txt, whose comments give each bar's volumes; then the rules of the answer and stream parsing.
using System.Globalization;
using Xunit;

namespace TorraVia.Tests;

public class ChartTests
{
    static readonly string Ticks = Path.Combine(AppContext.BaseDirectory, "data", "chart.txt");
    const string Live = "2026.12.10 10:03:53";   // 4 s before the first streamed trade
    const string Later = "2026.12.10 10:30:00";  // every trade is history

    /// <summary>
    /// The timeframe preference is in minutes.
    /// </summary>
    static Harness Start(string now, string timeframe = "1") => new(new() { ["TimeFrame_in_Minutes"] = timeframe }, Ticks, now);

    // ES (or another instrument) loaded when every trade is history, once the stream's first snapshot is in, so that no snapshot comes after what a test does
    static Harness LoadedWithFirstSnapshot(int instrument = 9)
    {
        var app = Start(Later);
        app.Run("select InstrumentList " + instrument);
        // Within 3000 ms, a nonzero dynamic_close on the last bar shows the first snapshot has
        // arrived.
        Assert.True(app.WaitFor(p => p.Clusters[p.ClusterINDEX(p.IDX)].dynamic_close != 0, 3000), "the stream's first snapshot");
        return app;
    }

    // the bars in chart order: "HH:mm price:ask/bid ..." joined by "; "
    static string Bars(MainPage p) => string.Join("; ", Enumerable.Range(0, p.IDX + 1).Select(i => Bar(p, i)));

    static string Bar(MainPage p, int position)
    {
        var c = p.Clusters[p.ClusterINDEX(position)];
        // A zero price marks an unused level slot, and null prices give a bar with no levels.
        var levels = Enumerable.Range(0, c.prices?.Length ?? 0).Where(k => c.prices[k] != 0)
            .Select(k => string.Create(CultureInfo.InvariantCulture, $" {c.prices[k]}:{c.ask[k]}/{c.bid[k]}"));
        return c.opentime.ToString("HH:mm", CultureInfo.InvariantCulture) + string.Concat(levels);
    }

    static string LastBar(MainPage p) => Bar(p, p.IDX);

    // saves an image the way a user does and gives the PNG's width and height
    static (int, int) SavePng(Harness app, string name)
    {
        var png = app.Picture(name);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        // IHDR width and height are big-endian at bytes 16-19 and 20-23: an 8-byte signature, a
        // 4-byte length, then "IHDR".
        return ((png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19], (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
    }

    // the host's name of a bar's cluster image: BgWorkspace/N
    static string ClusterImage(Harness app, int position) => app.OnUi(p =>
    {
        var image = p.Clusters[p.ClusterINDEX(position)].Img;
        // This is the index among the layout's children, which the host's LAYOUT/N names use.
        return "BgWorkspace/" + ((Microsoft.Maui.Controls.Layout)image.Parent).Children.IndexOf(image);
    });

    [Fact]
    public void Load_InstrumentTimeframeAndChartType_DrawTheTicksVolumes()
    {
        using var app = Start(Later, "15");

        app.Run("tap Hello_ES");
        // Each level sums the 1-minute bars. For example, 6000.25 gives ask 0+4+0+3 = 7 and bid
        // 2+2+7+0 = 11.
        Assert.Equal("10:00 6000.75:8/0 6000.5:11/5 6000.25:7/11 6000:5/1", app.OnUi(Bars));
        Assert.Equal(10, app.OnUi(p => p.last_loaded.Hour));   // where the poll goes on from, with one bar too

        app.Run("select TimeFrameList 0");
        Assert.Equal("10:00 6000.25:0/2 6000:3/1; 10:01 6000.5:5/0 6000.25:4/2; 10:02 6000.5:0/1 6000.25:0/7 6000:2/0; "
            + "10:03 6000.5:6/4 6000.25:3/0; 10:04 6000.75:8/0", app.OnUi(Bars));
        Assert.Equal(6000.75, app.OnUi(p => p.CURRENT_PRICE));
        // The height is 3 levels times 15, plus 1, which is 46.
        Assert.Equal((81, 3 * 15 + 1), SavePng(app, ClusterImage(app, 2)));   // 10:02: three price cells
        foreach (var panel in new[] { "PricesImage", "TimeImage", "NavImage" })
            Assert.True(SavePng(app, panel) is ( > 1, > 1), panel);

        app.Run("select ChartTypeList 2");   // ask | bid: double width
        // The width is 160 + 1 against 80 + 1 for one column.
        Assert.Equal((161, 3 * 15 + 1), SavePng(app, ClusterImage(app, 2)));

        // The ask | bid chart type stays, so the width stays 161, and two levels give 31.
        app.Run("select InstrumentList 17");
        Assert.Equal("10:00 4210:5/0 4209.9:0/3", app.OnUi(Bars));
        Assert.Equal((161, 2 * 15 + 1), SavePng(app, ClusterImage(app, 0)));
    }

    [Fact]
    public void Live_StreamAddsToTheLastBarAndOpensTheNext_PollMerges()
    {
        using var app = Start(Live);

        app.Run("select InstrumentList 9");
        // At Live, the 10:03 bids are not yet traded; the stream brings them about 4 s later.
        Assert.Equal("10:03 6000.5:6/0 6000.25:3/0", app.OnUi(LastBar));

        Assert.True(app.WaitFor(p => LastBar(p) == "10:03 6000.5:6/4 6000.25:3/0", 6000), app.OnUi(LastBar));
        app.WaitFor(p => p.IDX == 4 && LastBar(p) == "10:04 6000.75:8/0" && p.CURRENT_PRICE == 6000.75, 6000);   // the stream thread opens the bar, then fills it
        Assert.Equal((4, "10:04 6000.75:8/0", 6000.75), app.OnUi(p => (p.IDX, LastBar(p), p.CURRENT_PRICE)));
        Assert.True(app.WaitFor(p => p.Clusters[p.ClusterINDEX(4)].need_regenerate_img == 0, 1000));

        // the 19-second poll asks for the bars from the last one loaded and merges them without counting twice
        Assert.True(app.WaitFor(p => p.last_loaded.Minute == 4, 22000));
        // The first two bars are skipped. The merged values equal those loaded at once, so nothing
        // is counted twice.
        Assert.Equal("10:02 6000.5:0/1 6000.25:0/7 6000:2/0; 10:03 6000.5:6/4 6000.25:3/0; 10:04 6000.75:8/0",
            app.OnUi(p => string.Join("; ", Bars(p).Split("; ")[2..])));
    }

    [Fact]
    public void History_PanningPastTheFirstBarPrependsTheDayBefore_LiveBarStillRedrawn()
    {
        using var app = Start(Live);
        app.Run("select InstrumentList 9");

        app.Run("pan BgWorkspace 400 0");
        // The 4 bars from 10:00 to 10:03 plus 2 bars of the day before give IDX 5.
        Assert.True(app.WaitFor(p => p.IDX == 5, 3000));
        Assert.Equal("15:00 5990:2/1; 15:01 5990.25:0/6; 10:00 6000.25:0/2 6000:3/1", app.OnUi(p => string.Join("; ", Bars(p).Split("; ")[..3])));
        Assert.Equal(-1, app.OnUi(p => (p.Clusters[p.ClusterINDEX(0)].opentime.Date - p.Clusters[p.ClusterINDEX(5)].opentime.Date).Days));
        Assert.True(app.OnUi(p => p.Clusters[p.ClusterINDEX(1)].visible));

        // a streamed trade after that still redraws the last bar (before the next minute opens a bar)
        Assert.True(app.WaitFor(p => LastBar(p) == "10:03 6000.5:6/4 6000.25:3/0", 6000), app.OnUi(LastBar));
        Assert.True(app.WaitFor(p => p.Clusters[p.ClusterINDEX(p.IDX)].need_regenerate_img == 0, 1000));
        // The streamed trade joined the existing bar and added none.
        Assert.Equal(5, app.OnUi(p => p.IDX));
    }

    [Fact]
    public void Calendar_LoadShowsTheChartFromTheChosenDate()
    {
        using var app = Start(Later);
        app.Run("select InstrumentList 9");
        var day = app.Server.Now.Date.AddDays(-7);   // the tick file's 2026.12.03, a week before "now"

        app.Run("tap CalendarToggle");
        Assert.Contains("visible=true", app.Run("show CalendarObject"));
        app.Run("tap CalendarToday");
        Assert.Equal(DateTime.Today, app.OnUi(p => p.Calendar_SelectedDate.Date));
        // The years picker starts at 2022, and months count from 0.
        app.Run($"select Calendar_Years {day.Year - 2022}", $"select Calendar_Months {day.Month - 1}");
        var first = new DateTime(day.Year, day.Month, 1).AddDays(-1);
        // Monday counts as 1 and Sunday as 7. With 2026.12.01 a Tuesday, this gives 2026.11.30, so
        // 2026.12.03 is cell 3.
        first = first.AddDays(1 - (first.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)first.DayOfWeek));   // the Monday the grid starts on
        int cell = (day - first).Days;
        // Rows and columns are 1-based: cell 3 is Calendar_1_4.
        app.Run($"tap Calendar_{cell / 7 + 1}_{cell % 7 + 1}");
        Assert.Equal(day, app.OnUi(p => p.Calendar_SelectedDate.Date));

        app.Run("tap CalendarLoad");
        Assert.Contains("visible=false", app.Run("show CalendarObject"));
        Assert.Equal("09:30 6010:5/0 6009.75:0/4; 09:31 6010.25:2/0", app.OnUi(Bars));
        Assert.Equal(day, app.OnUi(p => p.Clusters[p.ClusterINDEX(0)].opentime.Date));
    }

    /// <summary>
    /// Levels are price:ask:bid, as "6000.25:3/0" in the expected bars shows.
    /// </summary>
    const string Bar1000 = "ES#2026.12.10 10:00:00;6000.00;6000.25;6000.00;6000.25;0;-2;3#6000.25:3:0;6000.00:0:2;\n";

    [Theory]
    [InlineData("ES 0.25 TMS 0\n", "", 0.25)]                                             // an instrument without trades: header only
    [InlineData("ES 0.25 TMS 0\n" + Bar1000, "10:00 6000.25:3/0 6000:0/2", 0.25)]
    [InlineData("NQ 0.25 TMS 0\n" + Bar1000, "", 0)]                                     // another instrument's answer
    [InlineData("ES 0.25 TMS\n" + Bar1000, "", 0)]                                       // header of three fields
    [InlineData("ES 0.25 TMS 0", "", 0)]                                                   // no line end
    [InlineData("ES 0.25 TMS 0\n\nno bar\nES#2026.12.10 10:01:00;6000.00;6000.25\n" + Bar1000, "10:00 6000.25:3/0 6000:0/2", 0.25)]
    [InlineData("ES 0.25 TMS 0\n//!Closed\n//today\nExp 2027.01.01\n" + Bar1000, "10:00 6000.25:3/0 6000:0/2", 0.25)]
    [InlineData("ES 0.25 TMS 0\nES#2026.12.10 10:00:00;6000.00;6000.25;6000.00;6000.25\n", "10:00", 0.25)]   // no levels
    [InlineData("ES 0.5 TMS 0\n*ES#2026.12.10 10:00:00;6000.00;6000.00;6000.00;6000.00#6000.00:1:0;\n", "", 0.5)]  // only the forming minute
    public void Answer_OnlyWellFormedBarsOfTheInstrumentAreLoaded(string answer, string bars, double tickSize)
    {
        using var app = LoadedWithFirstSnapshot();

        // Resetting first means only this answer's bars are counted.
        app.OnUi(p => { p.ResetChartData(); return p.GetData(answer); });

        Assert.Equal(bars, app.OnUi(Bars));
        // The tick size comes from the header's second field, and it stays 0 when the header is
        // refused.
        Assert.Equal(tickSize, MainPage.Workspace.TickSize);
    }

    [Theory]
    [InlineData("{id}:ES:{d}100400;6000.75;6000.75|6000.75;10;1|", 5, "10:04 6000.75:10/1")]
    [InlineData("{id}:ES:{d}100400;6000.75;6000.75|6000.75;8;0|", 5, "10:04 6000.75:8/0")]      // the same snapshot again
    [InlineData("{id}:ES:{d}100400;6000.75;6000.5|6000.5;0;2", 5, "10:04 6000.75:8/0 6000.5:0/2")]
    [InlineData("CDPF9999:ES:{d}100400;6000.75;6000.75|6000.75;10;1|", 5, "10:04 6000.75:8/0")]  // another client's
    [InlineData("{id}:GC:{d}100400;6000.75;6000.75|6000.75;10;1|", 5, "10:04 6000.75:8/0")]      // another instrument's
    [InlineData("{id}:ES:{d}1004;6000.75;6000.75|6000.75;10;1|", 5, "10:04 6000.75:8/0")]        // a bad time
    [InlineData("{id}:ES:{d}100300;6000.5;6000.5|6000.5;9;9|", 5, "10:04 6000.75:8/0")]          // an earlier minute
    [InlineData("{id}:ES:{d}100500;6001.00;6001.00|6001.00;3;0|", 6, "10:05 6001:3/0")]
    [InlineData("{id}:ES:{d}100700;6001.00;6001.00|6001.00;3;0|", 6, "10:07 6001:3/0")]          // after quiet minutes
    public void Stream_MessageAddsToTheLastBarOrOpensItsOwn(string message, int bars, string lastBar)
    {
        using var app = LoadedWithFirstSnapshot();

        app.OnUi(p =>
        {
            // Each message is aimed at this client and at the date of the last loaded bar.
            p.GetFootprint(message.Replace("{id}", p.evralor_client).Replace("{d}", p.Clusters[p.ClusterINDEX(p.IDX)].opentime.ToString("yyyyMMdd")));
            return 0;
        });

        Assert.Equal(bars, app.OnUi(p => p.IDX + 1));
        // Snapshots are cumulative, so 10/1 replaces the loaded 8/0 instead of adding to 18/1.
        Assert.Equal(lastBar, app.OnUi(LastBar));
    }

    [Fact]
    public void Stream_ReversedInstrument_KeepsTheLiveCloseReversed()
    {
        using var app = LoadedWithFirstSnapshot(2);   // 6C, reversed to USD/CAD by default

        // The live close from the stream must equal the loaded close, and both are reversed.
        Assert.Equal((1.39958, 1.39958), app.OnUi(p => (p.Clusters[p.ClusterINDEX(p.IDX)].close, p.Clusters[p.ClusterINDEX(p.IDX)].dynamic_close)));
    }
}
