/*
 * Renders the strip under the chart that shows each cluster's time, date, volume, delta,
 * cumulative delta and min/max delta, plus the profile start and stop pointers, into an off-screen
 * Skia bitmap, then shows it through TimeImage and TimeInteractiveImage. TimePanel caches one
 * bitmap that spans a window of bars about four screen widths wide, and rebuilds it only when the
 * scroll offset leaves that window or a redraw is forced. For each bar it calls
 * VolumeDeltaPanelCluster, which draws that bar's cells in the bitmap's local coordinates. A call
 * with start_bar above zero instead renders a second, interactive bitmap from that bar to the last
 * cluster, and re-runs the full rebuild when that start bar changes. Between rebuilds, scrolling
 * only moves the cached image by resetting its left margin.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using static System.Math;
using Microsoft.Maui.Graphics.Skia;
using Microsoft.Maui.Graphics.Text;
using System.Xml.Serialization;
using Color = System.UInt32;
using static System.Collections.Specialized.BitVector32;
using SkiaSharp;

namespace TorraVia;
public partial class MainPage
{
    /// <summary>
    /// Draws the column for cluster n into a bitmap whose x origin sits at pixel left_edge of the
    /// full chart, so every x is n * BAR_CLUSTER_WIDTH - left_edge plus a small inset. Example:
    /// with n = 305, BAR_CLUSTER_WIDTH = 10 and left_edge = 3000, the column fills x 51..60 and its
    /// separator lies at x 60. Each indicator row is drawn only when its height is positive, so a
    /// zero height hides that row entirely.
    /// </summary>
    public void VolumeDeltaPanelCluster(ref ICanvas dc, int n, int left_edge)
    {
        // Minimized mode draws nothing and leaves the cluster's modified field untouched.
        if (Workspace.MINIMIZED_MODE) return;

        if (VolumeIndicator_Height > 0)
        {
            // The last two coordinates are computed as end points, not sizes: the fill stops 2
            // pixels above the row's bottom, which leaves room for the separator line drawn at
            // height - 1.
            FillRectangle(ref dc
                , n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , VolumeIndicator_Yposition
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , VolumeIndicator_Yposition + VolumeIndicator_Height - 2
                , Workspace.PanelVolumeBG);
            // The right-hand vertical separator lies on the first pixel of the next column, so
            // neighbouring columns share it rather than doubling it.
            LineVertical(ref dc, (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , VolumeIndicator_Yposition
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , VolumeIndicator_Yposition + VolumeIndicator_Height - 1
                , Workspace.PanelVDSeparator);
            LineHorizontal(ref dc, n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , VolumeIndicator_Yposition + VolumeIndicator_Height - 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , VolumeIndicator_Yposition + VolumeIndicator_Height - 1
                , Workspace.PanelVDSeparator);
        }
        // Unlike the volume row, the delta, cumulative delta and min/max fills start one pixel
        // below their row's top, which keeps the row's top pixel clear.
        if (DeltaIndicator_Height > 0)
        {
            FillRectangle(ref dc
                , n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , DeltaIndicator_Yposition + 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , DeltaIndicator_Yposition + DeltaIndicator_Height - 2
                , Workspace.PanelDeltaBG);
            LineVertical(ref dc, (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , DeltaIndicator_Yposition
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , DeltaIndicator_Yposition + DeltaIndicator_Height - 1
                , Workspace.PanelVDSeparator);
            LineHorizontal(ref dc, n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , DeltaIndicator_Yposition + DeltaIndicator_Height - 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , DeltaIndicator_Yposition + DeltaIndicator_Height - 1
                , Workspace.PanelVDSeparator);
        }
        if (CumDeltaIndicator_Height > 0)
        {
            FillRectangle(ref dc
                , n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , CumDeltaIndicator_Yposition + 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 2
                , Workspace.PanelCumDeltaBG);
            LineVertical(ref dc, (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , CumDeltaIndicator_Yposition
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 1
                , Workspace.PanelVDSeparator);
            LineHorizontal(ref dc, n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 1
                , Workspace.PanelVDSeparator);
        }
        if (MinMaxIndicator_Height > 0)
        {
            // The min/max row is split at half its height: the upper half takes the max background
            // and the lower half the min background. The second fill's start, Yposition + 1 + H/2
            // - 1, reduces to Yposition + H/2.
            FillRectangle(ref dc
                , n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , MinMaxIndicator_Yposition + 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , MinMaxIndicator_Yposition + MinMaxIndicator_Height / 2 - 1
                , Workspace.PanelMaxDeltaBG);
            FillRectangle(ref dc
                , n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , MinMaxIndicator_Yposition + 1 + MinMaxIndicator_Height / 2 - 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , MinMaxIndicator_Yposition+ MinMaxIndicator_Height - 2
                , Workspace.PanelMinDeltaBG);
            LineVertical(ref dc, (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , MinMaxIndicator_Yposition
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , MinMaxIndicator_Yposition + MinMaxIndicator_Height - 1
                , Workspace.PanelVDSeparator);
            LineHorizontal(ref dc, n * Workspace.BAR_CLUSTER_WIDTH - left_edge + 1
                , MinMaxIndicator_Yposition + MinMaxIndicator_Height - 1
                , (1 + n) * Workspace.BAR_CLUSTER_WIDTH - left_edge
                , MinMaxIndicator_Yposition + MinMaxIndicator_Height - 1
                , Workspace.PanelVDSeparator);
        }
        // Volume is ask plus bid, and delta is ask minus bid; the other three values are read
        // straight from the cluster record.
        long vol = Clusters[ClusterINDEX(n)].total_ask + Clusters[ClusterINDEX(n)].total_bid;
        long delta = Clusters[ClusterINDEX(n)].total_ask - Clusters[ClusterINDEX(n)].total_bid;
        long cumdelta = Clusters[ClusterINDEX(n)].cumdelta;
        long delta_min = Clusters[ClusterINDEX(n)].delta_min;
        long delta_max = Clusters[ClusterINDEX(n)].delta_max;
        // Numbers are printed only when a font size is set and the horizontal zoom exceeds 5, so
        // narrow columns show the coloured cells without text.
        if (Workspace.FontSize > 0 && Workspace.HorizontZoom > 5)
        {
            if (VolumeIndicator_Height > 0)
            {
                // The x works out to (n + 1) * BAR_CLUSTER_WIDTH - left_edge - 2, which is 2
                // pixels left of the column's separator; y is the row's vertical middle.
                TextOut(ref dc, CalibriLightNormal, vol
                    , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                    , VolumeIndicator_Yposition + VolumeIndicator_Height / 2
                    , 18, Workspace.PanelVolumeColor);
            }
            if (DeltaIndicator_Height > 0)
            {
                // The sign test repeats the delta computation, so zero counts as positive and
                // takes the positive color.
                if (Clusters[ClusterINDEX(n)].total_ask - Clusters[ClusterINDEX(n)].total_bid >= 0)
                {
                    TextOut(ref dc, CalibriLightNormal, delta
                        , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                        , DeltaIndicator_Yposition + DeltaIndicator_Height / 2
                        , 18, Workspace.PanelDeltaPositiveColor);
                }
                else
                {
                    TextOut(ref dc, CalibriLightNormal, delta
                        , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                        , DeltaIndicator_Yposition + DeltaIndicator_Height / 2
                        , 18, Workspace.PanelDeltaNegativeColor);
                }
            }
            if (CumDeltaIndicator_Height > 0)
            {
                // A cumulative delta of exactly 0 is printed in the positive color as well.
                if (Clusters[ClusterINDEX(n)].cumdelta >= 0)
                {
                    TextOut(ref dc, CalibriLightNormal, cumdelta
                        , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                        , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height / 2
                        , 18, Workspace.PanelDeltaPositiveColor);
                }
                else
                {
                    TextOut(ref dc, CalibriLightNormal, cumdelta
                        , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                        , CumDeltaIndicator_Yposition + CumDeltaIndicator_Height / 2
                        , 18, Workspace.PanelDeltaNegativeColor);
                }
            }
            if (MinMaxIndicator_Height > 0)
            {
                // The max value is centred in the upper half of the row, at one quarter of its
                // height, and the min value in the lower half, at three quarters, so each sits on
                // its own background.
                TextOut(ref dc, CalibriLightNormal, delta_max
                    , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                    , MinMaxIndicator_Yposition + MinMaxIndicator_Height / 4
                    , 18, Workspace.PanelDeltaPositiveColor);
                TextOut(ref dc, CalibriLightNormal, delta_min
                    , 1 + n * Workspace.BAR_CLUSTER_WIDTH - left_edge + (Workspace.BAR_CLUSTER_WIDTH - 3)
                    , MinMaxIndicator_Yposition - 1 + MinMaxIndicator_Height*3/4
                    , 18, Workspace.PanelDeltaNegativeColor);
            }
        }
        // The cluster's modified field is reset to 0 only after its cells are drawn; the early
        // return in minimized mode skips this reset.
        Clusters[ClusterINDEX(n)].modified = 0;
    }

    /// <summary>
    /// Called with start_bar = 0 it maintains the cached main bitmap and positions it. Called with
    /// start_bar &gt; 0 it renders an interactive bitmap from that bar to the last cluster. redraw
    /// = 1 forces the cached window to be rebuilt.
    /// </summary>
    public void TimePanel(int redraw = 0,int start_bar = 0)
    {
        if (Workspace.MINIMIZED_MODE) return;
        // IDX is the index of the last cluster, as the loops over 0..IDX show; -1 means there is
        // nothing to draw.
        if (IDX == -1) return;
        int i;
        // Row positions and heights must be current before any drawing, because every coordinate
        // below reads the *_Yposition and *_Height fields.
        Recalculate_Summary_Coordinates();
        // DateTime.MinValue marks "not set yet", so the first cluster seeds both bounds. The
        // resulting time range is published on every call, even when the cached bitmap is reused.
        DateTime min_time = DateTime.MinValue;
        DateTime max_time = DateTime.MinValue;
        for (i = 0; i <= IDX; i++)
        {
            if (min_time > Clusters[ClusterINDEX(i)].opentime || min_time == DateTime.MinValue) min_time = Clusters[ClusterINDEX(i)].opentime; 
            if (max_time < Clusters[ClusterINDEX(i)].opentime || max_time == DateTime.MinValue) max_time = Clusters[ClusterINDEX(i)].opentime;
        }
        Workspace.MinTime = min_time;
        Workspace.MaxTime = max_time;
        // offsetX is the index of the first visible bar, obtained by integer division of the pixel
        // scroll offset by the column width.
        int offsetX = Workspace.OffsetX / Workspace.BAR_CLUSTER_WIDTH;
        // The cache is thrown away when the first visible bar lies left of the cached window, or
        // when the visible bars plus 2 run past its end. Example: with a cached window of
        // 300..708, a column width of 10 and Width = 1000 (100 visible bars), scrolling keeps the
        // cache while offsetX stays between 300 and 606.
        if (offsetX - timepanel_start_bar < 0) timepanel_start_bar = -1;
        if (2 + offsetX + Workspace.Width/Workspace.BAR_CLUSTER_WIDTH > timepanel_end_bar) timepanel_start_bar = -1;
        if (redraw == 1) timepanel_start_bar = -1;
        int startX;
        int stopX;
        // A start of -1 means the window must be rebuilt; this also happens on the very first
        // call, when the cached bounds have not been set.
        if (timepanel_start_bar == -1)
        {
            // The new window starts two screen widths left of the scroll position, clamped at bar
            // 0, and spans four screen widths plus 8 bars. Example: OffsetX = 5000, Width = 1000
            // and column width 10 give start 300, end 708, and a TimePanelWidth of 409 * 10 =
            // 4090.
            timepanel_start_bar = (Workspace.OffsetX - Workspace.Width * 2) / Workspace.BAR_CLUSTER_WIDTH;
            if (timepanel_start_bar < 0) timepanel_start_bar = 0;
            timepanel_end_bar = timepanel_start_bar + Workspace.Width * 4 / Workspace.BAR_CLUSTER_WIDTH + 8;
            Workspace.TimePanelWidth = (timepanel_end_bar - timepanel_start_bar + 1) * Workspace.BAR_CLUSTER_WIDTH;
            timepanel_need_generate = true;
        }
        // startX is the pixel x of the window's first bar; subtracting it turns chart-wide x
        // values into bitmap-local ones.
        startX = timepanel_start_bar * Workspace.BAR_CLUSTER_WIDTH;
        stopX = (timepanel_end_bar + 1) * Workspace.BAR_CLUSTER_WIDTH;
        if (timepanel_need_generate || start_bar > 0)
        {
            int start = timepanel_start_bar;
            int end = timepanel_end_bar;
            // The window may reach past the last cluster, so the loop stops at IDX while the
            // bitmap keeps the full window width and the unused part stays background.
            if (end > IDX) end = IDX;
            int w = 0;
            int h = 0;
            if (start_bar > 0)
            {
                // For an interactive render the bitmap runs from start_bar to the end of the last
                // cluster, instead of covering the cached window.
                startX = start_bar * Workspace.BAR_CLUSTER_WIDTH;
                stopX = (IDX + 1) * Workspace.BAR_CLUSTER_WIDTH;
            }
            // The extra pixel of width leaves room for a separator on the last column's right edge
            // at stopX - startX.
            SkiaBitmapExportContext bitmap = new SkiaBitmapExportContext(stopX - startX + 1, Workspace.TimePanelHeight, 1);
            ICanvas dc = bitmap.Canvas;
            // Backgrounds are filled only on a full rebuild. An interactive render with no pending
            // rebuild draws its columns straight onto the new bitmap.
            if (timepanel_need_generate)
            {
                FillRectangle(ref dc, 0, 0, stopX - startX, Workspace.TimePanelHeight - 1, Workspace.BackgroundColor_TimePanel);
                if (VolumeIndicator_Height > 0)
                {
                    FillRectangle(ref dc, 0, VolumeIndicator_Yposition, stopX - startX, VolumeIndicator_Yposition + VolumeIndicator_Height - 2, Workspace.PanelVolumeBG);
                }
                if (DeltaIndicator_Height > 0)
                {
                    FillRectangle(ref dc, 0, DeltaIndicator_Yposition, stopX - startX, DeltaIndicator_Yposition + DeltaIndicator_Height - 2, Workspace.PanelDeltaBG);
                }
                if (CumDeltaIndicator_Height > 0)
                {
                    FillRectangle(ref dc, 0, CumDeltaIndicator_Yposition, stopX - startX, CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 2, Workspace.PanelCumDeltaBG);
                }
                if (MinMaxIndicator_Height > 0)
                {
                    FillRectangle(ref dc, 0, MinMaxIndicator_Yposition, stopX - startX, MinMaxIndicator_Yposition + MinMaxIndicator_Height / 2 - 1, Workspace.PanelMaxDeltaBG);
                    FillRectangle(ref dc, 0, MinMaxIndicator_Yposition + MinMaxIndicator_Height / 2, stopX - startX, MinMaxIndicator_Yposition + MinMaxIndicator_Height - 2, Workspace.PanelMinDeltaBG); 
                }
            }
            int label_x = 0;
            string label_prev = "";
            // prev_time holds the previous cluster's open time so a profile boundary that falls
            // between two clusters can be detected. For the first cluster it takes this fixed
            // starting value instead.
            DateTime prev_time = DateTime.Parse("2020.01.01 00:00:00");
            for (i = start; i <= end; i++)
            {
                if (start_bar > 0)
                {
                    // In interactive mode the loop still starts at the window's first bar, so
                    // clusters that open before start_bar's cluster are skipped here.
                    if (Clusters[ClusterINDEX(i)].opentime < Clusters[ClusterINDEX(start_bar)].opentime) continue;
                }
                DateTime cluster_time = Clusters[ClusterINDEX(i)].opentime;
                // The GMT hour offset is applied only to the displayed date and time. The profile
                // pointer tests below compare the unshifted opentime against MP_startdate and
                // MP_stopdate.
                DateTime cluster_time_GMT = Clusters[ClusterINDEX(i)].opentime.AddHours(GMT);
                string tm;
                string dat;
                dat = cluster_time_GMT.ToString("yyyy.MM.dd");
                tm = cluster_time_GMT.ToString("HH:mm");

                // Each cluster gets a separator in the time row on its right edge, matching the
                // column separators drawn by VolumeDeltaPanelCluster.
                LineVertical(ref dc, (1 + i) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                       TimeIndicator_Yposition,
                                       (1 + i) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                       TimeIndicator_Yposition + TimeIndicator_Height - 1, Workspace.Separators_TimePanel);
                // startX is passed as left_edge so the column lands in this bitmap's local
                // coordinates.
                VolumeDeltaPanelCluster(ref dc, i, startX);
                if (Workspace.FontSize > 0  && Workspace.HorizontZoom > 5)
                {
                    // The time label is centred on the column, at x = i * width + width / 2 + 1 in
                    // bitmap coordinates.
                    TextOut(ref dc, CalibriBold, tm
                        , 1 + i * Workspace.BAR_CLUSTER_WIDTH + Workspace.BAR_CLUSTER_WIDTH / 2 - startX
                        , TimeIndicator_Yposition + 1 + (TimeIndicator_Height - 1) / 2
                        , 24, Workspace.FontColor_TimePanel);
                }

                /* Market Profile Pointer START*/
                int _offset = (Workspace.PRICE_HEIGHT + 2) / 8;
                // This flag stops a cluster that already received the "past the last cluster" end
                // pointer from also getting the regular end pointer below.
                bool end_pointer_drawn = false;
                // The start pointer goes on the cluster whose open time equals MP_startdate. On a
                // full rebuild it also goes on the first cluster opening after MP_startdate when
                // the previous one opened before it, which catches a start time that falls between
                // clusters.
                if (cluster_time == MP_startdate 
                    || (prev_time < MP_startdate && cluster_time > MP_startdate && timepanel_need_generate)) 
                {

                    if (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)
                    {
                        // Four vertical lines at x + 1..x + 4 are each inset by _offset, 2 *
                        // _offset, 3 * _offset and 4 * _offset at top and bottom, forming a wedge
                        // that narrows to the right. Example: PRICE_HEIGHT = 14 gives _offset = 2,
                        // so the lines are inset 2, 4, 6 and 8 pixels.
                        LineVertical(ref dc, 
                            1 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition + _offset,
                            1 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition - _offset + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc, 
                            2 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition + _offset * 2,
                            2 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition - _offset * 2 + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc, 
                            3 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition + _offset * 3,
                            3 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition - _offset * 3 + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc, 
                            4 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition + _offset * 4,
                            4 + i * Workspace.BAR_CLUSTER_WIDTH - startX,
                            TimeIndicator_Yposition - _offset * 4 + TimeIndicator_Height,
                            ProfilePointer_Color);
                    }
                }
                // When the last cluster still opens before MP_stopdate, the end pointer is drawn
                // just past that cluster, at x + 2..x + 5 of the next column, with the insets
                // shrinking so the wedge widens to the right.
                if (cluster_time < MP_stopdate && i == IDX)
                {
                    if (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)
                    {
                        if (timepanel_need_generate)
                        {
                            LineVertical(ref dc,
                                            2 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition + _offset * 4,
                                            2 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition - _offset * 4 + TimeIndicator_Height,
                                            ProfilePointer_Color);
                            LineVertical(ref dc,
                                            3 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition + _offset * 3,
                                            3 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition - _offset * 3 + TimeIndicator_Height,
                                            ProfilePointer_Color);
                            LineVertical(ref dc,
                                            4 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition + _offset * 2,
                                            4 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition - _offset * 2 + TimeIndicator_Height,
                                            ProfilePointer_Color);
                            LineVertical(ref dc,
                                            5 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition + _offset,
                                            5 + (i + 1) * Workspace.BAR_CLUSTER_WIDTH - startX,
                                            TimeIndicator_Yposition - _offset + TimeIndicator_Height,
                                            ProfilePointer_Color);
                            end_pointer_drawn = true;
                        }
                    }
                }
                // Otherwise the end pointer goes on the cluster matching MP_stopdate, or on the
                // first cluster past it during a full rebuild. Its lines at x + 4 down to x + 1
                // mirror the start pointer.
                if (!end_pointer_drawn && (cluster_time == MP_stopdate 
                    || (prev_time < MP_stopdate && cluster_time > MP_stopdate && timepanel_need_generate)))
                {
                    if (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)
                    {
                        LineVertical(ref dc,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 4,
                            TimeIndicator_Yposition + _offset,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 4,
                            TimeIndicator_Yposition - _offset + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 3,
                            TimeIndicator_Yposition + _offset * 2,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 3,
                            TimeIndicator_Yposition - _offset * 2 + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 2,
                            TimeIndicator_Yposition + _offset * 3,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 2,
                            TimeIndicator_Yposition - _offset * 3 + TimeIndicator_Height,
                            ProfilePointer_Color);

                        LineVertical(ref dc,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 1,
                            TimeIndicator_Yposition + _offset * 4,
                            i * Workspace.BAR_CLUSTER_WIDTH - startX + 1,
                            TimeIndicator_Yposition - _offset * 4 + TimeIndicator_Height,
                            ProfilePointer_Color);
                    }
                }
                
                /* Market Profile Pointer END*/


                TextGetSize(ref dc, tm, CalibriBold, ref w, ref h);
                // dat_width is the minimum pixel gap between date labels: half the screen width or
                // twice the time label's width, whichever is larger. Example: Width = 1000 and w =
                // 30 give 500.
                int dat_width = Workspace.Width /2 > w * 2 ? Workspace.Width /2 : w * 2;
                if (DateIndicator_Height > 0 && timepanel_need_generate)
                {
                    // A date label is written when the day changes, or when the last label lies
                    // more than dat_width pixels back, which repeats the date along long
                    // single-day stretches.
                    if (label_x + dat_width < i * Workspace.BAR_CLUSTER_WIDTH - startX  || dat != label_prev)
                    {

                        // The yyyy.MM.dd string is reordered into day.month.year by taking the
                        // pieces at offsets 8, 5 and 0, and tm is reused to hold this label.
                        tm = StringSubstr(dat, 8, 2) + "." + StringSubstr(dat, 5, 2) + "." + StringSubstr(dat, 0, 4);
                        TextGetSize(ref dc, tm, CalibriBold, ref w, ref h);
                        label_x = i * Workspace.BAR_CLUSTER_WIDTH - startX;
                        // A label that would run past the panel's right edge is skipped, but
                        // label_prev still advances, so that date is not retried on later bars.
                        if (label_x + 4 + w + 2 < Workspace.TimePanelWidth)
                        {
                            // At a day change a separator marks the boundary, and the label area
                            // is cleared to the background color before the text is drawn.
                            if (dat != label_prev)
                            {
                                 LineVertical(ref dc, i * Workspace.BAR_CLUSTER_WIDTH - startX,
                                                   DateIndicator_Yposition - 1,
                                                   i * Workspace.BAR_CLUSTER_WIDTH - startX,
                                                   DateIndicator_Yposition - 1 + DateIndicator_Height, Workspace.Separators_TimePanel);
                                 FillRectangle(ref dc, i * Workspace.BAR_CLUSTER_WIDTH + 1 - startX,
                                         DateIndicator_Yposition,
                                         label_x + 4 + w + 2,
                                         DateIndicator_Yposition - 1 + DateIndicator_Height,
                              Workspace.BackgroundColor_TimePanel);
                            }
                            if (Workspace.FontSize > 0)
                            {
                                TextOut(ref dc, CalibriBold, tm, label_x + 4,
                                    DateIndicator_Yposition + 1 + (DateIndicator_Height - 1) / 2, 17, Workspace.FontColor_TimePanel);
                            }                            
                        }
                        label_prev = dat;
                    }
                }
                // prev_time is updated for every cluster that is not skipped, so the boundary
                // tests compare consecutive drawn clusters.
                prev_time = cluster_time;
            }
            // The row bottom lines are redrawn across the whole width after the columns, so they
            // stay continuous over the column fills and any gaps.
            if (VolumeIndicator_Height > 0)
                {
                LineHorizontal(ref dc, 0,
                                    VolumeIndicator_Yposition + VolumeIndicator_Height - 1,
                                    stopX-startX,
                                    VolumeIndicator_Yposition + VolumeIndicator_Height - 1,
                Workspace.PanelVDSeparator);
            }
            if (DeltaIndicator_Height > 0)
            {
                LineHorizontal(ref dc, 0,
                                    DeltaIndicator_Yposition + DeltaIndicator_Height - 1,
                stopX - startX,
                                    DeltaIndicator_Yposition + DeltaIndicator_Height - 1,
                Workspace.PanelVDSeparator);
            }
            if (CumDeltaIndicator_Height > 0)
            {
                LineHorizontal(ref dc, 0,
                                    CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 1,
                                    stopX - startX,
                                    CumDeltaIndicator_Yposition + CumDeltaIndicator_Height - 1,
                Workspace.PanelVDSeparator);
            }
            if (MinMaxIndicator_Height > 0)
            {
                // A dotted line at half the min/max row's height separates the max half from the
                // min half along the full width.
                LineDot(ref dc, 0,
                    MinMaxIndicator_Yposition + MinMaxIndicator_Height / 2,
                    stopX - startX,
                    MinMaxIndicator_Yposition + MinMaxIndicator_Height / 2,
                    Workspace.PanelVDSeparator);
                LineHorizontal(ref dc, 0,
                                MinMaxIndicator_Yposition + MinMaxIndicator_Height - 1,
                                stopX - startX,
                                MinMaxIndicator_Yposition + MinMaxIndicator_Height - 1,
                Workspace.PanelVDSeparator);
            }
            if (DateIndicator_Height > 0)
            {
                LineHorizontal(ref dc, 0,
                                DateIndicator_Yposition + DateIndicator_Height - 1,
                                stopX - startX,
                                DateIndicator_Yposition + DateIndicator_Height - 1,
                Workspace.Separators_TimePanel);
            }
            LineHorizontal(ref dc, 0,
                                        TimeIndicator_Yposition + TimeIndicator_Height -1,
                                        stopX - startX,
                                        TimeIndicator_Yposition + TimeIndicator_Height - 1,
                Workspace.Separators_TimePanel);
            // A bottom border closes the panel at its last pixel row.
            LineHorizontal(ref dc, 0, Workspace.TimePanelHeight - 1,
                                        stopX - startX,
                                        Workspace.TimePanelHeight - 1,
                0xFF707070);
            // A main render replaces the cached image and raises timepanel_generated, so the
            // display step below rebuilds TimeImage's source only once per rebuild.
            if (start_bar == 0)
            {
                Workspace.TimePanelImg = bitmap;
                timepanel_generated = true;
            }
            else
            {
                Workspace.TimePanelInteractiveImg = bitmap;
                // When the interactive start bar changes, the main bitmap is rebuilt at once
                // through a nested call with start_bar = 0, which cannot recurse again.
                // start_interactive_bar is updated only after that call returns.
                if (Workspace.start_interactive_bar != start_bar) 
                {
                    TimePanel(1, 0);
                    Workspace.start_interactive_bar = start_bar;
                }
            }
            // The rebuild request is cleared after either kind of render, so a pending full
            // rebuild is not repeated.
            timepanel_need_generate = false;
        }
        if (Workspace.TimePanelImg != null)
        {
            // Nothing is shown until a main bitmap exists, even when an interactive bitmap has
            // just been made.
            int interactive_width = Workspace.Width + 1;
            int margin = Workspace.OffsetX - timepanel_start_bar * Workspace.BAR_CLUSTER_WIDTH;
            if (timepanel_generated)
            {
                // The lambda returns the same captured stream object each time the image source
                // asks for it.
                Stream stream = Workspace.TimePanelImg.Image.AsStream();
                TimeImage.Source = ImageSource.FromStream(() => stream);
                TimeImage.WidthRequest = Workspace.TimePanelWidth;
                TimeImage.HeightRequest = Workspace.TimePanelHeight;
                timepanel_generated = false;
            }
            if (Workspace.TimePanelInteractiveImg != null)
            {
                // An interactive bitmap made at a different panel height no longer matches the
                // layout, so it is dropped instead of shown.
                if (Workspace.TimePanelInteractiveImg.Height == Workspace.TimePanelHeight)
                {
                    interactive_width = Workspace.TimePanelInteractiveImg.Width;
                    // This offset places the interactive image at start_interactive_bar's position
                    // relative to the current scroll offset. A value of Width or more means it
                    // starts off-screen and is hidden.
                    int interactive_margin = Workspace.start_interactive_bar * Workspace.BAR_CLUSTER_WIDTH - Workspace.OffsetX;
                    margin = 1;
                    if (interactive_width > 2 && interactive_margin < Workspace.Width && Workspace.TimePanelHeight - TimeIndicator_Height - DateIndicator_Height > 0)
                    {
                        var skBitmap = Workspace.TimePanelInteractiveImg.Bitmap;
                        using var skPixmap = new SKPixmap(skBitmap.Info, skBitmap.GetPixels());
                        // The crop drops the bitmap's first pixel column and keeps a height of
                        // TimePanelHeight minus the time and date row heights, and the result is
                        // encoded to PNG for the image control.
                        var subsetPixmap = skPixmap.ExtractSubset(new SKRectI(1, 0, interactive_width-1,  Workspace.TimePanelHeight - TimeIndicator_Height - DateIndicator_Height));
                        var data = subsetPixmap.Encode(SKEncodedImageFormat.Png, 100);
                        Stream stream = data.AsStream();
                        TimeInteractiveImage.Source = ImageSource.FromStream(() => stream);
                        TimeInteractiveImage.WidthRequest = interactive_width - 1;
                        TimeInteractiveImage.HeightRequest = Workspace.TimePanelHeight - TimeIndicator_Height - DateIndicator_Height;
                        TimeInteractiveImage.Margin = new Thickness(interactive_margin,0,0,0);
                        TimeInteractiveImage.IsVisible = true;
                    }
                    else
                    {
                        TimeInteractiveImage.IsVisible = false;
                    }
                }
                else
                {
                    Workspace.TimePanelInteractiveImg = null;
                }
            }
        }
        // On every main call the cached image is shifted by its window start minus the scroll
        // offset. Example: start bar 300, column width 10 and OffsetX 5000 give a margin of -2000,
        // so bar 500 appears at the left edge.
        if (start_bar == 0)
        {
            int margin = timepanel_start_bar * Workspace.BAR_CLUSTER_WIDTH - Workspace.OffsetX;
            TimeImage.WidthRequest = Workspace.TimePanelWidth;
            TimeImage.HeightRequest = Workspace.TimePanelHeight;
            TimeImage.Margin = new Thickness(margin, 0, 0, 0);
        }
        // The background and the canvas heights are synced to the panel height only when they
        // differ, so an unchanged layout is not re-requested.
        if (TimeBg.Height != Workspace.TimePanelHeight)
        {
            TimeBg.HeightRequest = Workspace.TimePanelHeight;
        }
        if (ExpCanvas.Height != Workspace.TimePanelHeight)
        {
            ExpCanvas.HeightRequest = Workspace.TimePanelHeight;
        }        
        return;
    }
}
