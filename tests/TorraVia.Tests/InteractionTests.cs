// Chart interaction (jobs 6, 7, 13, 14, 15) on an ES chart loaded from the footprint server replacement.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Xunit;
using W = TorraVia.MainPage.Workspace;

namespace TorraVia.Tests;

/// <summary>
/// Each test builds its own Harness, drives the page with text commands ("tap", "pan", "key",
/// "move", "show", "text"), and disposes it through using. Results are read back from the static
/// Workspace (W), the page's fields and the element descriptions returned by "show".
/// </summary>
public class InteractionTests
{
    /// <summary>
    /// The tests that compare exact offsets, margins or pictures pass this moment as the clock. The
    /// drawing-tool and window tests keep the default Harness.TicksNow.
    /// </summary>
    const string AfterLastTrade = "2026.12.10 16:00:00";   // no streamed trade moves the centring or changes the last bar's rows

    /// <summary>
    /// Selects entry 9 of InstrumentList and waits for three conditions: the newest bar index IDX
    /// is positive, W.Width equals the rendered width of Bg, and BgWorkspace has children. Offsets
    /// later compared against W.Width are therefore taken after it matches the laid-out Bg. The
    /// caller owns the returned harness.
    /// </summary>
    static Harness Chart(string now = Harness.TicksNow)
    {
        var app = new Harness(null, Harness.Ticks, now);
        app.Run("select InstrumentList 9");
        Assert.True(app.WaitFor(p => p.IDX > 0 && W.Width == (int)Get<VisualElement>(p, "Bg").Width && Clusters(p).Count > 0), "chart loaded");
        return app;
    }

    /// <summary>
    /// FindByName returns object, so the cast throws InvalidCastException when the element is of
    /// another type.
    /// </summary>
    static T Get<T>(MainPage p, string name) => (T)p.FindByName(name);
    /// <summary>
    /// Both the cluster images and the images of drawn lines are children of this layout. The
    /// drawing tests use membership here to tell whether a line is on the chart.
    /// </summary>
    static IList<IView> Clusters(MainPage p) => Get<Layout>(p, "BgWorkspace").Children;
    static int OX(Harness app) => app.OnUi(_ => W.OffsetX);
    static int OY(Harness app) => app.OnUi(_ => W.OffsetY);
    /// <summary>
    /// ClusterINDEX maps the newest bar index IDX to its slot in p.Clusters. That slot's image has
    /// the bar's screen x as Margin.Left and its size follows the zoom levels.
    /// </summary>
    static Image LastBar(MainPage p) => p.Clusters[p.ClusterINDEX(p.IDX)].Img;
    /// <summary>
    /// Tests whether the newest bar's chart x, IDX * BAR_CLUSTER_WIDTH, lies strictly between
    /// OffsetX and OffsetX + Width. For example, IDX 100, a bar width of 60 and OffsetX 5000 with
    /// Width 1200 give 6000, which lies inside 5000..6200.
    /// </summary>
    static bool LastBarInView(Harness app) => app.OnUi(p => W.OffsetX < p.IDX * W.BAR_CLUSTER_WIDTH && p.IDX * W.BAR_CLUSTER_WIDTH < W.OffsetX + W.Width);

    [Fact]
    public void Navigate_PanArrowsCentreNavPanelAndAutoMode_MoveAndRedrawTheVisibleBars()
    {
        using var app = Chart(AfterLastTrade);
        var (ox, bcw, width) = app.OnUi(_ => (W.OffsetX, W.BAR_CLUSTER_WIDTH, W.Width));

        // Dragging the workspace 300 px to the right lowers OffsetX by exactly 300. The newest
        // bar's Margin.Left must then equal its chart x minus the new offset, which shows the bars
        // were repositioned. AutoMode becomes visible once the view is moved by hand.
        app.Run("pan BgWorkspace 300 0");
        Assert.Equal(ox - 300, OX(app));
        Assert.Equal(app.OnUi(p => p.IDX * bcw - W.OffsetX), app.OnUi(p => LastBar(p).Margin.Left));
        Assert.True(app.Visible("AutoMode"));

        // ArrowLeft jumps to the first bar at OffsetX 0, and ArrowRight from there moves one
        // screen width, to exactly W.Width.
        app.Run("tap ArrowLeft");
        Assert.Equal(0, OX(app));
        app.Run("tap ArrowRight");
        Assert.Equal(width, OX(app));

        // A 150 px downward drag lowers OffsetY by 150, and CenterChart restores the value read
        // before the drag.
        var centred = OY(app);
        app.Run("pan BgWorkspace 0 150");
        Assert.Equal(centred - 150, OY(app));
        app.Run("tap CenterChart");
        Assert.Equal(centred, OY(app));

        // On the navigation panel a drag is scaled to a quarter of a bar width per pixel. Dragging
        // -8 px therefore moves 8 * bcw / 4, so a bar width of 60 takes OffsetX from W.Width down
        // by 120.
        app.Run("pan NavPanel -8 0");
        Assert.Equal(width - 8 * bcw / 4, OX(app));

        // Tapping AutoMode hides the button and brings the newest bar back into view.
        app.Run("tap AutoMode");
        Assert.False(app.Visible("AutoMode"));
        Assert.True(LastBarInView(app));

        // After a tap on NavPanel, a 30 px upward drag makes NavBg 66 high. W.NavPanelHeight and
        // the NavImage height end at 63, three below it, and are awaited rather than read at once.
        app.Run("tap NavPanel", "pan NavPanel 0 -30");
        Assert.Contains("height=66", app.Run("show NavBg"));
        Assert.True(app.WaitFor(p => W.NavPanelHeight == 63 && Get<Image>(p, "NavImage").HeightRequest == 63), "navigation panel resized");
    }

    [Fact]
    public void Zoom_ButtonsAndDoubleTaps_SetTheLevelsAndRedrawTheClusters()
    {
        using var app = Chart(AfterLastTrade);
        // These are the newest bar image's sizes at the default levels. Later steps compare
        // against them.
        var (width, height) = app.OnUi(p => (LastBar(p).WidthRequest, LastBar(p).HeightRequest));

        // WidthOut raises the width level from 20 to 21 and widens the bar image by 2 px. A double
        // tap on the label (tap count 2) puts the level back to 20 and the width back to its
        // original value.
        app.Run("tap WidthOut");
        Assert.Equal("21", app.Text("WidthLevel_Label"));
        Assert.Equal(width + 2, app.OnUi(p => LastBar(p).WidthRequest));
        app.Run("tap WidthLevel_Label 2");
        Assert.Equal("20", app.Text("WidthLevel_Label"));
        Assert.Equal(width, app.OnUi(p => LastBar(p).WidthRequest));

        // HeightOut raises the height level from 7 to 8 and makes the image taller. After two
        // HeightIn taps and a double tap on the label, the level is 7 again with 15 px price rows.
        app.Run("tap HeightOut");
        Assert.Equal("8", app.Text("HeightLevel_Label"));
        Assert.True(app.OnUi(p => LastBar(p).HeightRequest) > height);
        app.Run("tap HeightIn", "tap HeightIn", "tap HeightLevel_Label 2");
        Assert.Equal("7", app.Text("HeightLevel_Label"));
        Assert.Equal(15, app.OnUi(_ => W.PRICE_HEIGHT));

        // A font change replaces the image source object, so the check compares references with
        // NotSame rather than pixels.
        var picture = app.OnUi(p => LastBar(p).Source);
        app.Run("tap FontOut");
        Assert.Equal("15", app.Text("FontLevel_Label"));
        Assert.NotSame(picture, app.OnUi(p => LastBar(p).Source));
        app.Run("tap FontIn", "tap FontIn", "tap FontLevel_Label 2");
        Assert.Equal("14", app.Text("FontLevel_Label"));

        var rows = app.OnUi(p => LastBar(p).HeightRequest);
        // ZoomIn raises the tick multiplier, so two ZoomIn taps and one ZoomOut leave it at 2. The
        // tick size then becomes 2 × 0.25 = 0.5, which groups prices into fewer rows and shortens
        // the image. A double tap on the label resets it to x1.
        app.Run("tap ZoomIn", "tap ZoomIn", "tap ZoomOut");
        Assert.Equal("Tick x 2", app.Text("TickMultiplier_Label"));
        Assert.Equal(0.5, app.OnUi(p => p.ticksize));
        Assert.True(app.OnUi(p => LastBar(p).HeightRequest) < rows);
        app.Run("tap TickMultiplier_Label 2");
        Assert.Equal("Tick x 1", app.Text("TickMultiplier_Label"));
        Assert.Equal(0.25, app.OnUi(p => p.ticksize));
    }

    [Fact]
    public void DrawingTools_LinesArePlacedWhereTappedAndRemoved()
    {
        using var app = Chart();

        // The second HorizLine tap cancels the armed tool, so the tap at (200, 300) places
        // nothing.
        app.Run("tap HorizLine", "tap HorizLine", "tap BgWorkspace 1 200 300");   // a cancelled tool places nothing
        Assert.Empty(app.OnUi(p => p.MyObjects));
        app.Run("tap HorizLine");
        // While a tool is armed, imgobj reports source=stream. Once the line is placed, it reports
        // none.
        Assert.Contains("source=stream", app.Run("show imgobj"));
        app.Run("tap BgWorkspace 1 200 300");   // the tap moves the pointer there first, as a mouse does
        var line = app.OnUi(p => p.MyObjects.Single());
        // Type 10 is the horizontal line and 20 the vertical one. The colour-cycling test shows
        // that repeated taps step these to 11 and 12, or 21 and 22.
        Assert.Equal(10, line.type);
        Assert.Contains("source=none", app.Run("show imgobj"));
        Assert.True(app.OnUi(p => Clusters(p).Contains(line.Img)));
        // The line's top edge lies no more than one price row above the tap's y of 300, so the
        // line sits on the row containing the tap.
        Assert.InRange(300 - line.Img.Margin.Top, 0, app.OnUi(_ => W.PRICE_HEIGHT));

        app.Run("tap VertLine", "tap BgWorkspace 1 500 100");
        var vertical = app.OnUi(p => p.MyObjects.Single(o => o.type == 20));
        Assert.True(app.OnUi(p => Clusters(p).Contains(vertical.Img)));
        // Likewise, the vertical line's left edge lies within one bar width left of the tap's x of
        // 500.
        Assert.InRange(500 - vertical.Img.Margin.Left, 0, app.OnUi(_ => W.BAR_CLUSTER_WIDTH));

        // Two RemoveLine taps cancel the removal tool, so both lines stay. Arming it once and
        // tapping the horizontal line's point deletes that line and removes its image from
        // BgWorkspace, leaving only type 20.
        app.Run("tap RemoveLine", "tap RemoveLine", "tap BgWorkspace 1 200 300");
        Assert.Equal(2, app.OnUi(p => p.MyObjects.Length));
        app.Run("tap RemoveLine", "tap BgWorkspace 1 200 300");
        Assert.Equal(20, app.OnUi(p => p.MyObjects.Single().type));
        Assert.False(app.OnUi(p => Clusters(p).Contains(line.Img)));

        // Key A arms the horizontal-line tool, the same state a HorizLine tap sets.
        app.Run("key A");
        Assert.True(app.OnUi(p => p.horzline_process));
    }

    [Fact]
    public void Keyboard_EveryKeyDoesItsAction()
    {
        using var app = Chart(AfterLastTrade);
        // These values are captured before any zoom key changes them, since the offset checks
        // below are built from them.
        var (bcw, ph, width, idx) = app.OnUi(p => (W.BAR_CLUSTER_WIDTH, W.PRICE_HEIGHT, W.Width, p.IDX));

        // Lower-case l opens HelloWindow and upper-case L closes it. A toggles the line tool on
        // and then off again.
        app.Run("key l");
        Assert.True(app.Visible("HelloWindow"));
        app.Run("key L");
        Assert.False(app.Visible("HelloWindow"));
        app.Run("key I");
        Assert.True(app.Visible("IndicatorsWindow"));
        app.Run("key A");
        Assert.Contains("source=stream", app.Run("show imgobj"));
        app.Run("key A");
        Assert.Contains("source=none", app.Run("show imgobj"));

        // Q jumps to the first bar and leaves auto mode, and E returns to it. Z moves back by two
        // bar widths and C undoes that. S lowers OffsetY by four price rows and X undoes that.
        app.Run("key Q");
        Assert.Equal(0, OX(app));
        Assert.True(app.Visible("AutoMode"));
        app.Run("key E");
        Assert.False(app.Visible("AutoMode"));
        Assert.True(LastBarInView(app));
        var ox = OX(app);
        app.Run("key Z");
        Assert.Equal(ox - 2 * bcw, OX(app));
        app.Run("key C");
        Assert.Equal(ox, OX(app));
        var oy = OY(app);
        app.Run("key S");
        Assert.Equal(oy - 4 * ph, OY(app));
        app.Run("key X");
        Assert.Equal(oy, OY(app));

        // Each key's target comes straight after the previous one: < and , go to OffsetX 0, while
        // > and . go to W.Width.
        foreach (var (key, offset) in new[] { ("<", 0), (">", width), (",", 0), (".", width), (",", 0) })
        {
            app.Run("key " + key);
            Assert.Equal(offset, OX(app));
        }
        // Starting from OffsetX 0, K moves forward by min(32, IDX) bars. With IDX 500 and a bar
        // width of 40, that gives 32 × 40 = 1280.
        app.Run("key K");
        Assert.Equal(Math.Min(32, idx) * bcw, OX(app));

        // Starting from level 20, each - or _ lowers the width level by one, and + or = raises it.
        // For the tick multiplier, / raises it while * and ? lower it.
        foreach (var (key, level) in new[] { ("-", "19"), ("_", "18"), ("+", "19"), ("=", "20") })
        {
            app.Run("key " + key);
            Assert.Equal(level, app.Text("WidthLevel_Label"));
        }
        foreach (var (key, level) in new[] { ("/", "Tick x 2"), ("*", "Tick x 1"), ("/", "Tick x 2"), ("?", "Tick x 1") })
        {
            app.Run("key " + key);
            Assert.Equal(level, app.Text("TickMultiplier_Label"));
        }
        // Backslash sets width 17, height 6 and font 13. W.Height then ends one more than the Bg
        // height, and the test waits for that.
        app.Run("key \\");
        Assert.Equal(("17", "6", "13"), (app.Text("WidthLevel_Label"), app.Text("HeightLevel_Label"), app.Text("FontLevel_Label")));
        Assert.True(app.WaitFor(p => W.Height == (int)Get<VisualElement>(p, "Bg").Height + 1), "the timer fits the chart to the shorter time panel");

        app.Run("tap CenterChart");
        var (centred, prices, bar) = (OY(app), app.Picture("PricesImage"), app.OnUi(p => LastBar(p).Margin));
        // The space key is quoted so it survives as a command argument. After a 90 px drag, it
        // restores the centred OffsetY, the prices picture and the newest bar's margin exactly.
        app.Run("pan BgWorkspace 0 90", "key \" \"");
        Assert.Equal(centred, OY(app));
        Assert.Equal(prices, app.Picture("PricesImage"));
        Assert.Equal(bar, app.OnUi(p => LastBar(p).Margin));

        // V, D and M flip three booleans. [ and ] switch two 0/1 fields, which 1 - x expresses: 0
        // becomes 1 and 1 becomes 0. The KeyboardCommand text is empty afterwards.
        var before = app.OnUi(p => (p.VolumeProfile_Show_onTheChart, p.DeltaProfile_Show_onTheChart, p.Imbalance_Show_onTheChart, p.Summary_CumDelta, p.Summary_DeltaMinMax));
        app.Run("key V", "key D", "key M", "key [", "key ]");
        var after = app.OnUi(p => (p.VolumeProfile_Show_onTheChart, p.DeltaProfile_Show_onTheChart, p.Imbalance_Show_onTheChart, p.Summary_CumDelta, p.Summary_DeltaMinMax));
        Assert.Equal((!before.Item1, !before.Item2, !before.Item3, 1 - before.Item4, 1 - before.Item5), after);
        Assert.Equal("", app.Text("KeyboardCommand"));
    }

    [Fact]
    public void Windows_AboutHowToStart_DragByTitleBar_Close_AlertOk()
    {
        using var app = Chart();

        // Logo shows the navigation layout with BasicAbout. About_HowToStart replaces it with
        // HowToUseTorraVia.
        app.Run("tap Logo");
        Assert.True(app.Visible("MyNavigationLayout") && app.Visible("BasicAbout"));
        app.Run("tap About_HowToStart");
        Assert.True(app.Visible("HowToUseTorraVia"));
        Assert.False(app.Visible("BasicAbout"));

        // For each window: open it, drag its title bar by (40, 25) so the margin moves by the same
        // amount, then close it.
        foreach (var (open, name, window) in Windows)
        {
            app.Run("tap " + open);
            var m = app.OnUi(p => Get<View>(p, window).Margin);
            app.Run($"pan {name}TitleBar 40 25");
            Assert.Equal((m.Left + 40, m.Top + 25), app.OnUi(p => (Get<View>(p, window).Margin.Left, Get<View>(p, window).Margin.Top)));
            app.Run($"tap {name}Close");
            Assert.False(app.Visible(window));
        }

        // The value 999 lies outside the 1..120 range that SettingsTests checks for this entry, so
        // an alert appears and AlertOkButton hides it.
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", "text Settings_ChartCellWidthZoom 999");
        Assert.True(app.Visible("AlertDisplay"));
        app.Run("tap AlertOkButton");
        Assert.False(app.Visible("AlertDisplay"));
    }

    /// <summary>
    /// Each entry gives the control that opens a window, the prefix of its TitleBar and Close
    /// controls, and the window element's name.
    /// </summary>
    static readonly (string Open, string Name, string Window)[] Windows =
    [
        ("Logo", "Navigation", "MyNavigationLayout"), ("AccountButton", "Authorizer", "AuthorizerWindow"),
        ("IndicatorsButton", "Indicators", "IndicatorsWindow"), ("SettingsButton", "Settings", "SettingsWindow"),
    ];

    // ---- the bounds the jobs rest on

    [Theory]
    [InlineData("WidthIn", "WidthOut", "WidthLevel_Label", 1, 120)]
    [InlineData("HeightIn", "HeightOut", "HeightLevel_Label", 1, 60)]
    [InlineData("FontIn", "FontOut", "FontLevel_Label", 1, 80)]
    [InlineData("ZoomOut", "ZoomIn", "TickMultiplier_Label", 1, 1000)]
    public void ZoomLevel_StepsByTenAboveThirty_AndStopsAtItsLimits(string less, string more, string label, int min, int max)
    {
        using var app = Chart();
        // Set and Level pick the Workspace field from the label's first letter: W, H, F, or else
        // TickMultiplier. The discard and return 0 are there because the switch and OnUi both need
        // a value.
        void Set(int level) => app.OnUi(p =>
        {
            _ = label[0] switch { 'W' => W.HorizontZoom = level, 'H' => W.VerticalZoom = level, 'F' => W.FontSize = level, _ => W.TickMultiplier = level };
            return 0;
        });
        int Level() => app.OnUi(_ => label[0] switch { 'W' => W.HorizontZoom, 'H' => W.VerticalZoom, 'F' => W.FontSize, _ => W.TickMultiplier });

        // Stepping below the minimum leaves the level at the minimum.
        Set(min);
        app.Run("tap " + less);
        Assert.Equal(min, Level());
        // Above the coarse threshold, steps grow. At 30 for width, height and font, a step is 10,
        // so 30 goes to 40 and back. At 100 for the tick multiplier, a step is 50, so 100 goes to
        // 150 and back. For the multiplier, "less" is ZoomOut.
        var coarse = label[0] == 'T' ? 100 : 30;
        Set(coarse);
        app.Run("tap " + more);
        Assert.Equal(label[0] == 'T' ? 150 : 40, Level());
        app.Run("tap " + less);
        Assert.Equal(coarse, Level());
        // Stepping past the maximum leaves the level at the maximum.
        Set(max);
        app.Run("tap " + more);
        Assert.Equal(max, Level());
    }

    [Theory]
    [InlineData("pan BgWorkspace -100000 0", "last")]
    [InlineData("pan NavPanel 100000 0", "last")]
    [InlineData("pan NavPanel -100000 0", "first")]
    [InlineData("pan BgWorkspace 0 100000", "top")]
    [InlineData("pan BgWorkspace 0 -100000", "bottom")]
    public void Navigation_NeverGoesPastTheFirstOrLastBar(string drag, string edge)
    {
        using var app = Chart();
        // A 100000 px drag overshoots in every case. The offset must land exactly on the edge: the
        // newest bar's x, 0, a top OffsetY of 2, or PricePanelHeight - Height at the bottom.
        app.Run(drag);
        var (offset, limit) = app.OnUi(p => edge switch
        {
            "last" => (W.OffsetX, p.IDX * W.BAR_CLUSTER_WIDTH),
            "first" => (W.OffsetX, 0),
            "top" => (W.OffsetY, 2),
            _ => (W.OffsetY, W.PricePanelHeight - W.Height),
        });
        Assert.Equal(limit, offset);
    }

    [Theory]
    [InlineData(5000, 35)]
    [InlineData(-5000, 36)]
    public void NavPanelResize_StaysAtLeast35High_AndNeverCoversTheChart(int drag, int height)
    {
        using var app = Chart();
        // A 5000 px downward drag stops at the 35 px minimum. An upward one ends at 36 instead of
        // growing over the chart. The trailing space keeps 35 from matching 350.
        app.Run("tap NavPanel", $"pan NavPanel 0 {drag}");
        Assert.Contains($"height={height} ", app.Run("show NavBg"));
    }

    [Theory]
    [InlineData("HorizLine", 10)]
    [InlineData("VertLine", 20)]
    public void LineTool_TappingTheSameLineAgainCyclesItsColourThenRemovesIt(string tool, int first)
    {
        using var app = Chart();
        // Tapping the same point four times places the line, moves it through two more colour
        // types, and then deletes it. MyObjects can be null once empty, so it is replaced with an
        // empty array. "move" positions the pointer before each tap.
        foreach (var type in new[] { first, first + 1, first + 2, -1 })
        {
            app.Run("tap " + tool, "move BgWorkspace 300 200", "tap BgWorkspace 1 300 200");
            Assert.Equal(type == -1 ? Array.Empty<int>() : new[] { type }, app.OnUi(p => (p.MyObjects ?? Array.Empty<CustomObjects>()).Select(o => o.type).ToArray()));
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    public void WindowDrag_IsClampedToTheChartArea(int index)
    {
        // No chart is loaded here, so only the window layout matters.
        using var app = new Harness(null, Harness.Ticks);
        var (open, name, window) = Windows[index];
        // Dragging far up and left clamps the margin to 0,0. Dragging far down and right clamps it
        // to the Bg size minus 32 on each axis, so a 1280×720 Bg gives 1248,688.
        app.Run("tap " + open, $"pan {name}TitleBar -5000 -5000");
        Assert.Contains(" margin=0,0,", app.Run("show " + window));
        app.Run($"pan {name}TitleBar 5000 5000");
        var (right, bottom) = app.OnUi(p => (Get<VisualElement>(p, "Bg").Width - 32, Get<VisualElement>(p, "Bg").Height - 32));
        Assert.Contains($" margin={right},{bottom},", app.Run("show " + window));
    }
}
