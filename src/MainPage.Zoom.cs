/*
 * Handles navigation and zoom for the cluster chart on MainPage. It pages the view sideways, jumps
 * to the first bar, and changes three scales: the price step through TickMultiplier, the bar width
 * through HorizontZoom, and the row height through VerticalZoom. It also stacks the summary rows
 * of the time panel and renders a small bitmap tip showing a market profile's start and stop. All
 * of these methods share the Workspace offsets, IDX (the last cluster index, -1 when there are no
 * clusters), ticksize and Online_Interactive. Each zoom method picks an anchor bar, applies the
 * new scale, regenerates the clusters and re-centres OffsetX/OffsetY on that bar before redrawing.
 * Moving off the last bar turns Online_Interactive off and makes AutoMode visible.
 */
using Microsoft.Maui.Graphics.Skia;
using Color = Microsoft.Maui.Graphics.Color;
using RectF = Microsoft.Maui.Graphics.RectF;

namespace TorraVia;

public partial class MainPage : ContentPage {
    /// <summary>
    /// An enabled row is PRICE_HEIGHT + 1 tall; the min/max row is twice that, and a disabled row
    /// is 0. The time row is always present. Example with PRICE_HEIGHT 16 and only volume and delta
    /// on: the heights are 17, 17, 0, 0, 0, 17, the Y positions are 0, 16, 32, 32, 32, 32, and
    /// TimePanelHeight is 49.
    /// </summary>
    public void Recalculate_Summary_Coordinates() {
        VolumeIndicator_Height = Summary_Volume == 1 ? Workspace.PRICE_HEIGHT + 1 : 0;
        DeltaIndicator_Height = Summary_Delta == 1 ? Workspace.PRICE_HEIGHT + 1 : 0;
        CumDeltaIndicator_Height = Summary_CumDelta == 1 ? Workspace.PRICE_HEIGHT + 1 : 0;
        MinMaxIndicator_Height = Summary_DeltaMinMax == 1 ? Workspace.PRICE_HEIGHT * 2 + 2 : 0;
        DateIndicator_Height = Summary_Date == 1 ? Workspace.PRICE_HEIGHT + 1 : 0;
        TimeIndicator_Height = Workspace.PRICE_HEIGHT + 1;

        VolumeIndicator_Yposition = 0;
        // Each row starts at the previous row's height minus one, so neighbouring rows overlap by
        // one pixel and share a border line. A zero-height row adds nothing, so the next enabled
        // row takes the same Y.
        DeltaIndicator_Yposition = VolumeIndicator_Yposition + (VolumeIndicator_Height > 0 ? VolumeIndicator_Height - 1 : 0);
        CumDeltaIndicator_Yposition = DeltaIndicator_Yposition + (DeltaIndicator_Height > 0 ? DeltaIndicator_Height - 1 : 0);
        MinMaxIndicator_Yposition = CumDeltaIndicator_Yposition + (CumDeltaIndicator_Height > 0 ? CumDeltaIndicator_Height - 1 : 0);
        DateIndicator_Yposition = MinMaxIndicator_Yposition + (MinMaxIndicator_Height > 0 ? MinMaxIndicator_Height - 1 : 0);
        TimeIndicator_Yposition = DateIndicator_Yposition + (DateIndicator_Height > 0 ? DateIndicator_Height - 1 : 0);

        // The panel ends at the bottom edge of the time row, which is always the last row in the
        // stack.
        Workspace.TimePanelHeight = TimeIndicator_Yposition + TimeIndicator_Height;
    }

    /// <summary>
    /// Builds a 300-pixel-wide strip with horizontal separators at y 3, 18 and 33. Dates go in the
    /// upper band and times in the lower band. A box of DEFAULT_BAR_CLUSTER_WIDTH starting at x 20
    /// holds the start time, and a box of the same width ending at x 270 holds the stop time.
    /// Returns without touching MarketProfileTip when there are no clusters.
    /// </summary>
    public void MarketProfilePoint_Tip() {
        if (IDX == -1) {
            return;
        }
        // Each following marker column is inset by ex more at both ends, so the vertical lines
        // shrink column by column. On the left, x 21 spans 20 to 31 and x 22 spans 22 to 29,
        // forming a wedge that narrows to the right.
        const int ex = 2;
        // The canvas is 301 by 37, so the coordinates 300 and 36 used below still fall inside it.
        SkiaBitmapExportContext bmp = new(301, 37, 1, 72, true, true);
        ICanvas canvas = bmp.Canvas;
        FillRectangle(ref canvas, 0, 0, 300, 36, Workspace.BackgroundColor_TimePanel);
        LineHorizontal(ref canvas, 0, 3, 300, 3, Workspace.Separators_TimePanel, 0, 0);
        LineHorizontal(ref canvas, 0, 18, 300, 18, Workspace.Separators_TimePanel, 0, 0);
        LineHorizontal(ref canvas, 0, 33, 300, 33, Workspace.Separators_TimePanel, 0, 0);
        // The time text is placed at each box's midpoint x: 20 + W/2 on the left and 270 - W/2 on
        // the right.
        Rectangle(ref canvas, 270 - DEFAULT_BAR_CLUSTER_WIDTH, 18, 270, 33, Workspace.Separators_TimePanel);
        Rectangle(ref canvas, 20, 18, 20 + DEFAULT_BAR_CLUSTER_WIDTH, 33, Workspace.Separators_TimePanel);
        string startTimeStr = MP_startdate.ToString("HH:mm");
        string startDateStr = MP_startdate.ToString("dd.MM.yyyy");
        TextOut(ref canvas, CalibriBold, startDateStr, 24, 10, 17, Workspace.FontColor_TimePanel);
        TextOut(ref canvas, CalibriBold, startTimeStr, 20 + DEFAULT_BAR_CLUSTER_WIDTH / 2, 25, 24, Workspace.FontColor_TimePanel);
        LineVertical(ref canvas, 20, 3, 20, 18, Workspace.Separators_TimePanel, IW_Width, IW_Height);
        LineVertical(ref canvas, 21, 18 + ex, 21, 33 - ex, ProfilePointer_Color, 0, 0);
        LineVertical(ref canvas, 22, 18 + ex * 2, 22, 33 - ex * 2, ProfilePointer_Color, 0, 0);
        LineVertical(ref canvas, 23, 18 + ex * 3, 23, 33 - ex * 3, ProfilePointer_Color, 0, 0);
        LineVertical(ref canvas, 24, 18 + ex * 4, 24, 33 - ex * 4, ProfilePointer_Color, 0, 0);
        string stopTimeStr = MP_stopdate.ToString("HH:mm");
        string stopDateStr = MP_stopdate.ToString("dd.MM.yyyy");
        // The two dates are compared as formatted day strings. When start and stop fall on the
        // same calendar day, only the start date is shown. The stop time is drawn in either case.
        if (stopDateStr != startDateStr) {
            LineVertical(ref canvas, 270 - DEFAULT_BAR_CLUSTER_WIDTH, 3, 270 - DEFAULT_BAR_CLUSTER_WIDTH, 18, Workspace.Separators_TimePanel, 0, 0);
            TextOut(ref canvas, CalibriBold, stopDateStr, 274 - DEFAULT_BAR_CLUSTER_WIDTH, 10, 17, Workspace.FontColor_TimePanel);
        }
        TextOut(ref canvas, CalibriBold, stopTimeStr, 270 - DEFAULT_BAR_CLUSTER_WIDTH / 2, 25, 24, Workspace.FontColor_TimePanel);
        // When the stop is later than the last cluster's open time, the wedge sits at x 272–275,
        // just past the right box's edge. Otherwise it sits just inside the box's left edge at 270
        // - W. In both places the shortest line is on the left, so the wedge narrows to the left.
        if (MP_stopdate > Clusters[ClusterINDEX(IDX)].opentime) {
            LineVertical(ref canvas, 272, 18 + ex * 4, 272, 33 - ex * 4, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 273, 18 + ex * 3, 273, 33 - ex * 3, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 274, 18 + ex * 2, 274, 33 - ex * 2, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 275, 18 + ex, 275, 33 - ex, ProfilePointer_Color, 0, 0);
        }
        else {
            LineVertical(ref canvas, 272 - DEFAULT_BAR_CLUSTER_WIDTH, 18 + ex * 4, 272 - DEFAULT_BAR_CLUSTER_WIDTH, 33 - ex * 4, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 273 - DEFAULT_BAR_CLUSTER_WIDTH, 18 + ex * 3, 273 - DEFAULT_BAR_CLUSTER_WIDTH, 33 - ex * 3, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 274 - DEFAULT_BAR_CLUSTER_WIDTH, 18 + ex * 2, 274 - DEFAULT_BAR_CLUSTER_WIDTH, 33 - ex * 2, ProfilePointer_Color, 0, 0);
            LineVertical(ref canvas, 275 - DEFAULT_BAR_CLUSTER_WIDTH, 18 + ex, 275 - DEFAULT_BAR_CLUSTER_WIDTH, 33 - ex, ProfilePointer_Color, 0, 0);
        }
        // Replaces the stored tip bitmap before IndiMarketProfilePoint_Tip runs.
        MarketProfileTip = bmp;

        IndiMarketProfilePoint_Tip();
    }

    /// <summary>
    /// The ticksize guard prevents a division by zero in the OffsetY formula. The view is moved to
    /// x 0, and the vertical offset centres one tick above cluster 0's close. Example: HighestPrice
    /// 105.00, close 100.00, ticksize 0.25 gives (5.00 + 0.25) / 0.25 = 21 rows. With PRICE_HEIGHT
    /// 16 and Height 600, OffsetY is 21 × 16 − 300 = 36.
    /// </summary>
    public void ToFirstBar() {
        if (ticksize == 0) {
            return;
        }
        int npoint = 0;
        Workspace.OffsetX = 0;
        Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close + ticksize, DigitsAfterComa) / ticksize) - Workspace.Height / 2);
        Workspace.OffsetNavIDX = npoint;
        if (Workspace.OffsetNavIDX < 0) {
            Workspace.OffsetNavIDX = 0;
        }
        ReDrawChart(1);
        // Showing the first bar leaves the live edge, so automatic following is switched off.
        AutoMode.IsVisible = true;
        Online_Interactive = false;
    }

    /// <summary>
    /// Moves the view one screen width to the left. A positive offset smaller than one width is
    /// first raised to exactly one width, so the step lands on 0 and still redraws. Example: Width
    /// 800 and OffsetX 300 become 800, then 0. When the offset is already 0 or negative, it is set
    /// to 0 and LoadHistory is raised, with no redraw here.
    /// </summary>
    public void Shift_PageUP() {
        if (ticksize == 0) {
            return;
        }
        if ((Workspace.OffsetX - Workspace.Width < 0) && Workspace.OffsetX > 0) {
            Workspace.OffsetX = Workspace.Width;
        }
        if ((Workspace.OffsetX - Workspace.Width) >= 0) {
            Workspace.OffsetX -= Workspace.Width;
            // The vertical offset must be recomputed for the new middle bar before the redraw, or
            // the chart keeps the old price level.
            PointToMiddleBar();
            ReDrawChart(0);
        }
        else {
            Workspace.OffsetX = 0;
            LoadHistory = true;
        }
        AutoMode.IsVisible = true;
        Online_Interactive = false;
    }

    /// <summary>
    /// The anchor is the bar under the screen centre, capped at IDX. Example: OffsetX 1000, Width
    /// 800 and BAR_CLUSTER_WIDTH 40 give (1000 + 400) / 40 = 35. This method sets OffsetY only;
    /// callers do the redraw.
    /// </summary>
    public void PointToMiddleBar() {
        if (ticksize == 0) {
            return;
        }
        if (IDX == -1) {
            return;
        }
        int npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
        if (npoint > IDX) {
            npoint = IDX;
        }

        PricePanel(1);
        // Unlike ToFirstBar, no extra tick is added, so the bar's close itself is centred.
        Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);

        // Online mode is left on only when the centred bar is the last one.
        if (npoint != IDX) {
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
    }

    /// <summary>
    /// Moves right by shift pixels, or by one width when shift is 0 or negative, but only while the
    /// view's right edge is still left of the last bar's x. The offset is clamped to IDX ×
    /// BAR_CLUSTER_WIDTH. Example: with IDX 100 and width 40 the limit is 4000, so shift 2000 from
    /// 2500 gives 4000.
    /// </summary>
    public void Shift_PageDown(int shift = 0) {
        if (ticksize == 0) {
            return;
        }

        if (IDX == -1) {
            return;
        }

        if ((Workspace.OffsetX + Workspace.Width) < IDX * Workspace.BAR_CLUSTER_WIDTH) {
            Workspace.OffsetX += shift > 0 ? shift : Workspace.Width;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH;
            }
            PointToMiddleBar();
            ReDrawChart(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
    }

    /// <summary>
    /// Makes the price step coarser while TickMultiplier is below 1000. It adds 1 below 30, 10 from
    /// 30 to 99, and 50 from 100. Passing use_current skips the step and rebuilds the chart at the
    /// current multiplier.
    /// </summary>
    public void PressDown(bool use_current = false) {
        if (Workspace.TickMultiplier < 1000) {
            if (!use_current) {
                if (Workspace.TickMultiplier < 30)
                    Workspace.TickMultiplier = Workspace.TickMultiplier + 1;
                else if (Workspace.TickMultiplier >= 100)
                    Workspace.TickMultiplier = Workspace.TickMultiplier + 50;
                else
                    Workspace.TickMultiplier = Workspace.TickMultiplier + 10;
            }

            // The anchor defaults to the centre bar. When the last bar lies strictly inside the
            // view and online mode is on, the last bar is used instead so the live edge stays on
            // screen.
            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            // The label is updated before the guards, so it shows the new multiplier even when
            // there is no data. The changed multiplier is also kept when the method returns early.
            if (TickMultiplier_Label != null) {
                TickMultiplier_Label.Text = "Tick x " + Workspace.TickMultiplier;
            }

            // A zero row height or zero ticksize would break the offset arithmetic, and IDX −1
            // means there are no clusters to rebuild.
            if (Workspace.PRICE_HEIGHT == 0) {
                return;
            }
            if (ticksize == 0) {
                return;
            }

            if (IDX == -1) {
                return;
            }

            // Example: a base TickSize of 0.25 with multiplier 4 gives a ticksize of 1.00, rounded
            // to DigitsAfterComa.
            ticksize = NormalizeDouble(Workspace.TickSize * Workspace.TickMultiplier, DigitsAfterComa);
            // The clusters and both profiles are rebuilt at the new step before the background and
            // price panel are drawn from them.
            RegenerateClusters(0, IDX);
            RecalculateLastLoadedProfile();
            RecalculateMarketProfile();
            DrawBG();

            PricePanel(1);

            // Centres the anchor bar horizontally and floors the offset at 0. Example: npoint 50,
            // width 40 and Width 800 give 2000 − 400 = 1600.
            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            // The row count changes with ticksize, so OffsetY must be recomputed from the anchor
            // bar's close.
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);

            ReDrawChart(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }

    /// <summary>
    /// Mirror of PressDown for a finer step. It subtracts 50 above 100, 10 above 30, and 1
    /// otherwise. No step is taken at 1, so the multiplier never drops below 1 here. The rebuild
    /// and re-centring are identical.
    /// </summary>
    public void PressUp(bool use_current = false) {
        if (Workspace.TickMultiplier > 0) {
            if (!use_current && Workspace.TickMultiplier > 1) {
                if (Workspace.TickMultiplier > 100)
                    Workspace.TickMultiplier = Workspace.TickMultiplier - 50;
                else if (Workspace.TickMultiplier > 30)
                    Workspace.TickMultiplier = Workspace.TickMultiplier - 10;
                else
                    Workspace.TickMultiplier = Workspace.TickMultiplier - 1;
            }

            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            if (TickMultiplier_Label != null) {
                TickMultiplier_Label.Text = "Tick x " + Workspace.TickMultiplier;
            }

            if (Workspace.PRICE_HEIGHT == 0) {
                return;
            }
            if (ticksize == 0) {
                return;
            }

            if (IDX == -1) {
                return;
            }

            ticksize = NormalizeDouble(Workspace.TickSize * Workspace.TickMultiplier, DigitsAfterComa);
            RegenerateClusters(0, IDX);
            RecalculateLastLoadedProfile();
            RecalculateMarketProfile();
            DrawBG();

            PricePanel(1);

            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);

            ReDrawChart(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }

    /// <summary>
    /// Narrows the bars while HorizontZoom is above 1. The anchor is taken before the width
    /// changes, because npoint must be found in the old pixel scale and is then re-centred in the
    /// new one.
    /// </summary>
    public void HZoomDown(bool use_current = false) {
        if (Workspace.HorizontZoom > 1) {
            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            if (!use_current) {
                // Each level is worth 2 × ChartTypeMultiplier() pixels. Above level 30 the step is
                // 10 levels, which is 20 × multiplier pixels.
                if (Workspace.HorizontZoom > 30) {
                    Workspace.HorizontZoom -= 10;
                    Workspace.BAR_CLUSTER_WIDTH -= 2 * 10 * ChartTypeMultiplier();
                }
                else {
                    Workspace.HorizontZoom -= 1;
                    Workspace.BAR_CLUSTER_WIDTH -= 2 * ChartTypeMultiplier();
                }

                // Reaching level 20 resets the width to the default, discarding any drift from the
                // earlier increments.
                if (Workspace.HorizontZoom == 20) {
                    Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH * ChartTypeMultiplier();
                }
            }
            else {
                // Derives the width from the level alone. Example: a default of 30, level 25 and
                // multiplier 1 give 30 + 10 = 40.
                Workspace.BAR_CLUSTER_WIDTH = (DEFAULT_BAR_CLUSTER_WIDTH + 2 * (Workspace.HorizontZoom - 20)) * ChartTypeMultiplier();
            }

            if (WidthLevel_Label != null) {
                WidthLevel_Label.Text = Workspace.HorizontZoom.ToString();
            }

            if (IDX == -1) {
                return;
            }

            // Only the clusters are rebuilt here; unlike tick zoom, the profiles are left as they
            // are. ResizeWorkspace(1) follows instead of ReDrawChart.
            RegenerateClusters(0, IDX);

            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);
            DrawBG();

            ResizeWorkspace(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }

    /// <summary>
    /// Widens the bars. Level 120 is accepted but not stepped past, so at 120 the chart is only
    /// rebuilt. The 10-level step starts at 30, so 30 goes to 40, and HZoomDown brings 40 back to
    /// 30.
    /// </summary>
    public void HZoomUp(bool use_current = false) {
        if (Workspace.HorizontZoom <= 120) {
            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            if (!use_current) {
                if (Workspace.HorizontZoom < 120) {
                    if (Workspace.HorizontZoom >= 30) {
                        Workspace.HorizontZoom += 10;
                        Workspace.BAR_CLUSTER_WIDTH += 2 * 10 * ChartTypeMultiplier();
                    }
                    else {
                        Workspace.HorizontZoom += 1;
                        Workspace.BAR_CLUSTER_WIDTH += 2 * ChartTypeMultiplier();
                    }
                }
            }
            else {
                Workspace.BAR_CLUSTER_WIDTH = (DEFAULT_BAR_CLUSTER_WIDTH + 2 * (Workspace.HorizontZoom - 20)) * ChartTypeMultiplier();
            }

            // This reset runs after both branches, so use_current at level 20 also lands on the
            // default width.
            if (Workspace.HorizontZoom == 20) {
                Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH * ChartTypeMultiplier();
            }

            if (WidthLevel_Label != null) {
                WidthLevel_Label.Text = Workspace.HorizontZoom.ToString();
            }

            if (IDX == -1) {
                return;
            }

            RegenerateClusters(0, IDX);

            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);
            DrawBG();

            ResizeWorkspace(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }

    /// <summary>
    /// Taller rows, up to level 60. Each level adds 2 pixels of PRICE_HEIGHT, or 20 per step from
    /// level 30 upward. With use_current the height is derived as DEFAULT_PRICE_HEIGHT + (level −
    /// 7) × 2, so level 7 gives the default height.
    /// </summary>
    public void VZoomUp(bool use_current = false) {
        if (Workspace.VerticalZoom <= 60) {
            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            if (!use_current) {
                if (Workspace.VerticalZoom < 60) {
                    if (Workspace.VerticalZoom >= 30) {
                        Workspace.VerticalZoom += 10;
                        Workspace.PRICE_HEIGHT += 2 * 10;
                    }
                    else {
                        Workspace.VerticalZoom += 1;
                        Workspace.PRICE_HEIGHT += 2;
                    }
                }
            }
            else {
                Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT + (Workspace.VerticalZoom - 7) * 2;
            }

            if (HeightLevel_Label != null) {
                HeightLevel_Label.Text = Workspace.VerticalZoom.ToString();
            }

            if (IDX == -1) {
                return;
            }

            // The background and price panel are redrawn before the offsets are set. OffsetY then
            // uses the new PRICE_HEIGHT to keep the anchor's close centred.
            RegenerateClusters(0, IDX);
            DrawBG();
            PricePanel(1);

            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);

            ResizeWorkspace(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }

    /// <summary>
    /// Shorter rows while VerticalZoom is above 1. It removes 2 pixels per level, or 20 per step
    /// above level 30. After that it follows the same rebuild, re-centre and resize path as
    /// VZoomUp.
    /// </summary>
    public void VZoomDown(bool use_current = false) {
        if (Workspace.VerticalZoom > 1) {
            int npoint = 0;
            if (IDX != -1) {
                npoint = (Workspace.OffsetX + Workspace.Width / 2) / Workspace.BAR_CLUSTER_WIDTH;
                if (Workspace.OffsetX < IDX * Workspace.BAR_CLUSTER_WIDTH && Workspace.OffsetX + Workspace.Width > IDX * Workspace.BAR_CLUSTER_WIDTH && Online_Interactive) {
                    npoint = IDX;
                }
                if (npoint > IDX) {
                    npoint = IDX;
                }
            }

            if (!use_current) {
                if (Workspace.VerticalZoom > 30) {
                    Workspace.VerticalZoom -= 10;
                    Workspace.PRICE_HEIGHT -= 2 * 10;
                }
                else {
                    Workspace.VerticalZoom -= 1;
                    Workspace.PRICE_HEIGHT -= 2;
                }
            }
            else {
                Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT + (Workspace.VerticalZoom - 7) * 2;
            }

            if (HeightLevel_Label != null) {
                HeightLevel_Label.Text = Workspace.VerticalZoom.ToString();
            }

            if (IDX == -1) {
                return;
            }

            RegenerateClusters(0, IDX);
            DrawBG();
            PricePanel(1);

            Workspace.OffsetX = npoint * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH) {
                Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
            }
            if (Workspace.OffsetX < 0) {
                Workspace.OffsetX = 0;
            }
            // With the smaller PRICE_HEIGHT, the same price distance maps to fewer pixels, so the
            // offset shrinks accordingly.
            Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(npoint)].close, DigitsAfterComa) / ticksize) - Workspace.Height / 2);

            ResizeWorkspace(1);

            if (npoint != IDX) {
                AutoMode.IsVisible = true;
                Online_Interactive = false;
            }
        }
    }
}
