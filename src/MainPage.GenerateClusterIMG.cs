/*
 * Renders one price cluster into a bitmap and attaches it to that cluster's Image, with one row
 * per grouped price level from high down to low. A first pass over the ticks finds the largest
 * combined buy and sell volume of any row. A second pass over the same ticks draws each row. Its
 * colors come from volume and delta thresholds derived from Workspace top values, and its layout
 * from the Workspace.CURRENT_CHARTTYPE code. Indicator hooks run once per row: initialize first,
 * then the background step, then the foreground step. The current-price row is highlighted when
 * timeIdx equals IDX, and the cluster's size, image and flags are updated at the end.
 */
using SkiaSharp;
using System;
using Microsoft.Maui.Graphics.Skia;
using static Microsoft.Maui.Graphics.BlendMode;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Graphics.Platform;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// i indexes Clusters. timeIdx is compared with IDX, and only when they match can a row get
        /// the current-price colors.
        /// </summary>
        public void GenerateClusterIMG(int i, int timeIdx = 0)
        {
            // Both values are divisors in the row counts below, so a zero would give an unusable
            // count. Returning here leaves the cluster's image, size and flags unchanged.
            if(Workspace.TickSize == 0.0 || Workspace.TickMultiplier == 0.0) return;

            int buy_volume = 0, sell_volume = 0;
            double price1 = 0;
            // The extra pixel in width, and the +1 in height below, leaves room for the closing
            // Rectangle, whose right and bottom edges sit at BAR_CLUSTER_WIDTH and at rows times
            // PRICE_HEIGHT.
            int width = Workspace.BAR_CLUSTER_WIDTH+1;
            // This counts the raw ticks from low to high inclusive. For example, high 100.50, low
            // 100.00 and TickSize 0.25 give 0.5 / 0.25 = 2, so 3 ticks. Both loops walk exactly
            // this many steps.
            int distinct_prices = 1 + (int)Math.Round((NormalizeDouble(Clusters[i].high - Clusters[i].low, DigitsAfterComa)) / Workspace.TickSize);
            // This counts the drawn rows. For example, if GroupPriceValue gives 1010 for high and
            // 1000 for low with TickMultiplier 5, there are 1 + 2 = 3 rows, each PRICE_HEIGHT
            // pixels tall.
            int distinct_prices_grouped = 1 + (int)Math.Round((double)(GroupPriceValue(Clusters[i].high) - GroupPriceValue(Clusters[i].low)) / Workspace.TickMultiplier);
            int height = Workspace.PRICE_HEIGHT * distinct_prices_grouped+1;
            uint clr, color2, delta_color, font_color2, font_color3, delta_font_color;
            int price_level = 0;
            string text;

            bool bold1, bold2, bold3;
            long text2=0;
            // Starting at 1 keeps max_volume at least 1. When every row is empty, no row total
            // equals it, so no COT frame is drawn.
            long max_volume = 1;

            // Find_TopValue runs only for the first cluster, before the thresholds below read
            // Workspace.TopValueVolume and TopValueDelta.
            if(i == 0) Find_TopValue();

            // The scale of 1.0 makes canvas units equal bitmap pixels, so all coordinates below
            // are pixel offsets.
            var bitmapExportContext = new SkiaBitmapExportContext(width, height, 1.0f, 72, true, true);
            var dc = bitmapExportContext.Canvas;

            // The size is stored on the cluster and also applied to the Image request size at the
            // end.
            Clusters[i].width = width;
            Clusters[i].height = height;

            int left1 = 0;
            int top0 = 0;

            // The whole cluster area is filled black first, so the one-pixel gaps left around each
            // row's fill show as a grid.
            if (Workspace.CURRENT_CHARTTYPE != "7" && Workspace.CURRENT_CHARTTYPE != "8" && Workspace.CURRENT_CHARTTYPE != "9") FillRectangle(ref dc, left1, top0, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + distinct_prices_grouped * Workspace.PRICE_HEIGHT, 0xFF000000);
            else FillRectangle(ref dc, left1, top0, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + distinct_prices_grouped * Workspace.PRICE_HEIGHT, 0xFF000000);

            // These thresholds are percentages of the top volume. For example, TopValueVolume 1000
            // with TopPercent 90, MajorPercent 50 and MinorPercent 10 gives topLevel 900,
            // majorLevel 500 and minorLevel 101 because of the +1.
            int topLevel = (int)(MathRound((Workspace.TopValueVolume * Workspace.TopPercent) / 100.0));
            int minorLevel = (int)(MathRound((Workspace.TopValueVolume * Workspace.MinorPercent) / 100.0))+1;
            int majorLevel = (int)(MathRound((Workspace.TopValueVolume * Workspace.MajorPercent) / 100.0));
            // The delta threshold uses TopPercent against TopValueDelta. It is used both for the
            // max-delta overrides and as the gradient range in chart types 6 and 9.
            int deltaLevel = (int)(MathRound((Workspace.TopValueDelta * Workspace.TopPercent) / 100.0));

            //Find biggest number to contrast
            int v1=0, v2=0,v3=0,v4=0, k_v=0;

            // In the first pass, only max_volume matters. Buy and sell are summed over the ticks
            // of each grouped row, and the largest row total is kept.
            double p_h= Clusters[i].high;
            for (int ocl = 0; ocl < distinct_prices; ocl++)
            {
                // getVolumeByPrice writes this tick's buy and sell volumes into the two ref
                // variables, which are then added to the running row sums.
                getVolumeByPrice(i, p_h, ref buy_volume, ref sell_volume);
                v1 += buy_volume;
                v2 += sell_volume;

                // The next lower tick is derived from the current one through NormalizeDouble with
                // DigitsAfterComa. It serves both as the boundary test and as the next p_h.
                price1 = NormalizeDouble(p_h - Workspace.TickSize, DigitsAfterComa);

                // A row closes when the next tick maps to a different group, or on the last tick.
                // For example, if 100.75 and 100.50 share a group but 100.25 does not, the row
                // closes after 100.50 with their summed volumes.
                if(GroupPriceValue(price1) != GroupPriceValue(p_h) || ocl == distinct_prices - 1) {

                    k_v = v1 + v2;
                    long d1 = v1 - v2;
                    if(max_volume < k_v) max_volume = k_v;
                    v1 = 0;
                    v2 = 0;
                }

                p_h = price1;
            }

            // The accumulators and the row counter are reset so the drawing pass walks the same
            // ticks and rows as the first pass. v3 and v4 hold the previous row's buy and sell.
            v1 = 0;
            v2 = 0;
            v3 = 0;
            v4 = 0;
            price_level = 0;

            p_h = Clusters[i].high;

            // When no cluster price has been set, the current price is used, so the current-price
            // row test below always has a value to compare against.
            if (CURRENT_PRICE_CLUSTER == 0) CURRENT_PRICE_CLUSTER = CURRENT_PRICE;

            for (int ocl = 0; ocl < distinct_prices; ocl++)
            {
                getVolumeByPrice(i, p_h, ref buy_volume, ref sell_volume);
                v1 += buy_volume;
                v2 += sell_volume;

                price1 = NormalizeDouble(p_h - Workspace.TickSize, DigitsAfterComa);

                if(GroupPriceValue(price1) != GroupPriceValue(p_h) || ocl == distinct_prices - 1) {

                    k_v = v1 + v2;
                    long d1 = v1 - v2;

                    // These defaults stay in effect for rows whose total is below minorLevel, and
                    // for chart types that do not copy the tier colors into clr.
                    clr = Workspace.ClusterBackground;
                    font_color2 = Workspace.ClusterFontColor;
                    bold1 = false;

                    color2 = Workspace.ClusterBackground;
                    font_color3 = Workspace.ClusterFontColor;

                    bold3 = false;

                    // This is called once per finished row, before any drawing of that row. It
                    // receives the row's buy and sell, the previous row's values, the tick index,
                    // the tick count, max_volume and the grouped price.
                    Indicators_Initialize( v1, v2, v3, v4, ocl, distinct_prices, (int)max_volume, GroupPriceValue(p_h));

                    // Volume tiers, using the example thresholds 900, 500 and 101: a total of 950
                    // is top, 600 is above major, and 300 gets a gradient between the minor and
                    // major colors positioned by k_v. A total of 50 keeps the defaults. Exactly
                    // 500 falls in the gradient tier, because the upper tiers use a strict
                    // comparison.
                    if(k_v > topLevel) {

                        color2 = Workspace.BackgroundVColor_TopMajor;
                        font_color3 = Workspace.FontVColor_TopMajor;
                        bold3 = Workspace.FontVBold_TopMajor;

                    }
                    else if(k_v > majorLevel) {

                        color2 = Workspace.BackgroundVColor_AboveMajor;
                        font_color3 = Workspace.FontVColor_AboveMajor;
                        bold3 = Workspace.FontVBold_AboveMajor;

                    }
                    else if(k_v >= minorLevel) {

                        color2 = find_gradient_color(Workspace.BackgroundVColor_Minor,Workspace.BackgroundVColor_Major,minorLevel,majorLevel,k_v);
                        font_color3 = Workspace.FontVColor_MinorMajor;
                        bold3 = Workspace.FontVBold_MinorMajor;
                    }

                    // A zero delta takes the positive branch. In both branches the gradient runs
                    // from 0 to TopValueDelta by the delta's magnitude.
                    if(d1 >= 0) {

                        delta_color = find_gradient_color(Workspace.BackgroundDeltaPColor,Workspace.BackgroundDeltaPMaxColor,0,Workspace.TopValueDelta, (int)d1);
                        delta_font_color = Workspace.FontDeltaPColor;
                        bold2 = false;

                    }
                    else {

                        delta_color = find_gradient_color(Workspace.BackgroundDeltaNColor, Workspace.BackgroundDeltaNMaxColor, 0, Workspace.TopValueDelta, (int)MathAbs(d1));
                        delta_font_color = Workspace.FontDeltaNColor;
                        bold2 = false;
                    }

                    // Once the delta passes deltaLevel in either direction, the gradient is
                    // replaced by the fixed max colors and their bold settings.
                    if(d1 > deltaLevel && d1 > 0) {

                        delta_color = Workspace.BackgroundDeltaPMaxColor;
                        delta_font_color = Workspace.FontDeltaPMaxColor;
                        bold2 = Workspace.FontDBold_Positive;
                    }

                    if(d1 < -MathAbs(deltaLevel) && d1 < 0) {

                        delta_color = Workspace.BackgroundDeltaNMaxColor;
                        delta_font_color = Workspace.FontDeltaNMaxColor;
                        bold2 = Workspace.FontDBold_Negative;
                    }

                    // These chart types color the cell by volume tier. A row whose grouped price
                    // matches the grouped CURRENT_PRICE_CLUSTER on the matching time index gets
                    // the current-price colors instead.
                    if(Workspace.CURRENT_CHARTTYPE == "1" || Workspace.CURRENT_CHARTTYPE == "3" || Workspace.CURRENT_CHARTTYPE == "4" || Workspace.CURRENT_CHARTTYPE == "6" || Workspace.CURRENT_CHARTTYPE == "7") {

                        text = IntegerToString(k_v);
                        text2 = k_v;
                        clr = color2;
                        font_color2 = font_color3;
                        bold1 = bold3;
                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                            clr = Workspace.Background_CurrentPrice;
                            font_color2 = Workspace.FontColor_CurrentPrice;
                        }
                    }

                    // Chart type 2 colors the cell by delta and shows the signed delta.
                    if(Workspace.CURRENT_CHARTTYPE == "2") {

                        text = IntegerToString(d1);
                        text2 = d1;
                        clr = delta_color;
                        font_color2 = delta_font_color;
                        bold1 = bold2;
                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                            clr = Workspace.Background_CurrentPrice;
                            font_color2 = Workspace.FontColor_CurrentPrice;
                        }
                    }

                    // The row's cell is filled inset by one pixel on the left, right and top,
                    // leaving black lines from the earlier full fill. Chart types 6, 7, 8 and 9
                    // paint over this fill afterwards.
                    FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, clr);

                    // The background indicators draw after the cell fill and before any text, so
                    // text and markers stay on top of them.
                    Indicators_Background_Apply(ref dc, left1, top0 + price_level * Workspace.PRICE_HEIGHT, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, width, height, 0);

                    // The bold font follows bold1, which only chart types 1, 2, 3, 4, 6 and 7 take
                    // from the tier or delta settings.
                    var font = CalibriLightNormal;
                    if(bold1)
                        font = CalibriBold;

                    if(Workspace.FontSize > 0) {

                        // Types 1 and 2 draw a single number, the total for type 1 and the delta
                        // for type 2, positioned 3 px from the right edge at the row's vertical
                        // middle.
                        if(Workspace.CURRENT_CHARTTYPE == "1" || Workspace.CURRENT_CHARTTYPE == "2") TextOut(ref dc, font, text2, left1 + Workspace.BAR_CLUSTER_WIDTH - 3, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, font_color2);
                    }

                    // Type 3 draws a candle down the center of the cluster. Rows whose grouped
                    // price lies between open and close, in either order, get a body 3 px wide in
                    // the bear or bull color. Other rows get a 1 px shadow line. Buy is drawn left
                    // of the center and sell right of it.
                    if(Workspace.FontSize > 0 && Workspace.CURRENT_CHARTTYPE == "3") {

                        if((GroupPriceValue(p_h) >= GroupPriceValue(Clusters[i].open) && GroupPriceValue(p_h) <= GroupPriceValue(Clusters[i].close)) || (GroupPriceValue(p_h) <= GroupPriceValue(Clusters[i].open) && GroupPriceValue(p_h) >= GroupPriceValue(Clusters[i].close)))
                            FillRectangle(ref dc, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - 2, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 + 1, top0 + (1 + price_level) * Workspace.PRICE_HEIGHT - 2, Clusters[i].close < Clusters[i].open ? Workspace.BearColor : Workspace.BullColor);
                        else
                            FillRectangle(ref dc, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - 1, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + (1 + price_level) * Workspace.PRICE_HEIGHT - 2, Workspace.ShadowColor);

                        TextOut(ref dc, font, v1, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - 5, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, font_color2);
                        TextOut(ref dc, font, v2, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 + 6, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 17, font_color2);
                    }

                    if(Workspace.FontSize > 0 && Workspace.CURRENT_CHARTTYPE == "6") {

                        // Both halves use a gradient from 0 to deltaLevel, but the values placed
                        // on it are raw buy and sell volumes, not a delta.
                        uint color_digit2_p = find_gradient_color(Workspace.BackgroundDeltaPColor, Workspace.BackgroundDeltaPMaxColor, 0, deltaLevel, v1);
                        uint color_digit2_n = find_gradient_color(Workspace.BackgroundDeltaNColor, Workspace.BackgroundDeltaNMaxColor, 0, deltaLevel, v2);

                        // On the current-price row, both halves and the font switch to the
                        // current-price colors.
                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                            color_digit2_p = Workspace.Background_CurrentPrice;
                            color_digit2_n = Workspace.Background_CurrentPrice;
                            font_color2 = Workspace.FontColor_CurrentPrice;
                        }

                        // The sell color fills the left half and the buy color the right half,
                        // split by a black dotted line at the center. The numbers are then placed
                        // in the same order.
                        FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, color_digit2_n);
                        FillRectangle(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, color_digit2_p);
                        LineVerticalDot(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, 0xFF000000);

                        text = IntegerToString(v2);
                        TextOut(ref dc, font, v2, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - 5, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, font_color2);
                        text = IntegerToString(v1);
                        TextOut(ref dc, font, v1, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 + 6, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 17, font_color2);
                    }

                    // Type 4 splits the cell in two. The total volume goes in the left half over
                    // the tier-colored fill from earlier, and the delta goes in the right half
                    // over delta_color. The fonts are copied first so the current-price row can
                    // override them without changing the tier results.
                    if(Workspace.CURRENT_CHARTTYPE == "4") {

                        uint font_color3_temp = font_color3;
                        uint font_color2_temp = delta_font_color;
                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                        delta_color = Workspace.Background_CurrentPrice;
                        font_color3_temp = Workspace.FontColor_CurrentPrice;
                        font_color2_temp = Workspace.FontColor_CurrentPrice;
                        }

                        text = IntegerToString(k_v);
                        if(Workspace.FontSize > 0) TextOut(ref dc, font, k_v, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - 3, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, font_color3_temp);

                        FillRectangle(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1,left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, delta_color);

                        LineVerticalDot(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, 0xFF000000);

                        text = IntegerToString(d1);
                        if(Workspace.FontSize > 0) TextOut(ref dc, bold2 ? CalibriBold:CalibriLightNormal, d1, left1 + Workspace.BAR_CLUSTER_WIDTH - 3, top0 + price_level * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, font_color2_temp);

                    }

                    // Type 7 draws a horizontal volume bar from the left edge. For example, with
                    // BAR_CLUSTER_WIDTH 62, k_v 300 and TopValueVolume 1000, the integer math
                    // gives 60 * 300 / 1000 = 18, so the bar ends at x 17. The > 0 check keeps
                    // that division defined.
                    if(Workspace.CURRENT_CHARTTYPE == "7" && Workspace.TopValueVolume > 0) {

                        // Only the tier color's RGB components are kept, and they are rebuilt with
                        // alpha 255.
                        var clr2 = ARGB(255, (byte)Color_GetR(color2), (byte)Color_GetG(color2), (byte)Color_GetB(color2));

                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                           clr2 = Workspace.Background_CurrentPrice;
                        }

                        FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, Workspace.BackgroundColor);
                        FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + ((Workspace.BAR_CLUSTER_WIDTH - 2) * k_v) / Workspace.TopValueVolume - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, clr2);
                    }

                    // Type 8 draws a delta bar from the center. The gradient is positioned by the
                    // delta's magnitude over the range 0 to topLevel, and the sign of the delta
                    // picks the positive or negative color pair.
                    if(Workspace.CURRENT_CHARTTYPE == "8" && Workspace.TopValueDelta > 0) {

                        uint  color_delta_p2 = find_gradient_color(Workspace.BackgroundDeltaPColor,Workspace.BackgroundDeltaPMaxColor,0,topLevel, (int)MathAbs(d1));
                        uint  color_delta_n2 = find_gradient_color(Workspace.BackgroundDeltaNColor,Workspace.BackgroundDeltaNMaxColor,0,topLevel, (int)MathAbs(d1));
                        uint color_delta2 = d1 < 0 ? color_delta_n2:color_delta_p2;
                        uint  color = color_delta2;

                        if (timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                            color = Workspace.Background_CurrentPrice;
                        }

                        FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, Workspace.BackgroundColor);
                        // The bar length is signed, so negative deltas extend left. For example,
                        // with width 62 and TopValueDelta 400: d1 = 200 gives 29 * 200 / 400 = 14,
                        // so the end is 31 + 14 - 1 = 44. d1 = -200 gives -14, so the end is 31 -
                        // 14 + 1 = 18, starting at 32 in both cases.
                        FillRectangle(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 + (int)(((Workspace.BAR_CLUSTER_WIDTH/2 - 2) * d1) / Workspace.TopValueDelta) - (d1 < 0 ? -1 : 1), top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, color);
                        LineVerticalDot(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, 0xFF000000);

                    }

                    // Type 9 draws a two-sided histogram, with sell extending left of the center
                    // and buy extending right of it, both scaled against TopValueVolume.
                    if(Workspace.CURRENT_CHARTTYPE == "9" && Workspace.TopValueVolume > 0) {

                        uint  color_digit2_p2 = find_gradient_color(Workspace.BackgroundDeltaPColor,Workspace.BackgroundDeltaPMaxColor, 0, deltaLevel, v1);
                        uint  color_digit2_n2 = find_gradient_color(Workspace.BackgroundDeltaNColor,Workspace.BackgroundDeltaNMaxColor, 0, deltaLevel, v2);
                        uint  temp_color_d_2= color_digit2_p2;
                        uint  temp_color_d2_2 = color_digit2_n2;
                        if(timeIdx == IDX && GroupPriceValue(p_h) == GroupPriceValue(CURRENT_PRICE_CLUSTER)) {

                            // On the current-price row, Background_CurrentPrice is combined with a
                            // different fixed mask for each side, so the two sides stay distinct
                            // from each other.
                            temp_color_d_2 = Workspace.Background_CurrentPrice | 0x7700AAFF;
                            temp_color_d2_2 = Workspace.Background_CurrentPrice | 0x77AA00FF;

                        }

                        // The scale is pixels per volume unit. For example, width 62 and
                        // TopValueVolume 1000 give 30 / 1000 = 0.03, so a buy of 500 gives 15 px.
                        var v = (Workspace.BAR_CLUSTER_WIDTH / 2 - 1) * 1.0 / Workspace.TopValueVolume;
                        int w1 = (int)MathRound(v * v1);
                        int w2 = (int)MathRound(v * v2);
                        // The widths are clamped to the range from 1 to half the width minus 1. A
                        // volume of 10 (0.3 px) still shows as 1 px, and a volume of 2000 (60 px)
                        // is capped at 30, so neither side crosses past its half.
                        if( w1 < 1) w1 = 1;
                        if( w2 < 1) w2 = 1;
                        if( w1 > Workspace.BAR_CLUSTER_WIDTH / 2 - 1) w1 = Workspace.BAR_CLUSTER_WIDTH / 2 - 1;
                        if( w2 > Workspace.BAR_CLUSTER_WIDTH / 2 - 1) w2 = Workspace.BAR_CLUSTER_WIDTH / 2 - 1;
                        FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, Workspace.BackgroundColor);
                        FillRectangle(ref dc, left1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH / 2 - w2, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, temp_color_d2_2);

                        FillRectangle(ref dc, left1 + 2 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + 2 + Workspace.BAR_CLUSTER_WIDTH / 2 + w1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, temp_color_d_2);

                        LineVerticalDot(ref dc, left1 + 1 + Workspace.BAR_CLUSTER_WIDTH / 2, top0 + price_level * Workspace.PRICE_HEIGHT + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, 0xFFAAAAAA);
                    }

                    // The open-close strip is drawn for every chart type when MarkOpenClose is 1,
                    // only for types other than 7, 8 and 9 when it is 0, and never for any other
                    // value.
                    if(MarkOpenClose == 1 || (MarkOpenClose == 0 && Workspace.CURRENT_CHARTTYPE != "7" && Workspace.CURRENT_CHARTTYPE != "8" && Workspace.CURRENT_CHARTTYPE != "9")) {

                        if((GroupPriceValue(p_h) >= GroupPriceValue(Clusters[i].open) && GroupPriceValue(p_h) <= GroupPriceValue(Clusters[i].close)) || (GroupPriceValue(p_h) <= GroupPriceValue(Clusters[i].open) && GroupPriceValue(p_h) >= GroupPriceValue(Clusters[i].close))) {
                            // Type 3 is skipped here because it already drew its own body at the
                            // center.
                            if(Workspace.CURRENT_CHARTTYPE != "3") FillRectangle(ref dc, left1 + 2, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + 5, top0 + (1 + price_level) * Workspace.PRICE_HEIGHT - 2, Clusters[i].close < Clusters[i].open ? Workspace.BearColor : Workspace.BullColor);
                        }
                    }

                    // The COT frame goes around every row whose total equals the first-pass
                    // maximum, so tied rows are all framed. The rectangles with equal top and
                    // bottom, or equal left and right, coordinates serve as the frame's edges,
                    // inset 2 px from the row.
                    if(COT == true && max_volume == v1 + v2) {

                        FillRectangle(ref dc, left1 + 1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + Workspace.BAR_CLUSTER_WIDTH - 2, top0 + price_level * Workspace.PRICE_HEIGHT + 2, COT_Color);
                        FillRectangle(ref dc, left1 + 1 + 1, top0 + (1 + price_level) * Workspace.PRICE_HEIGHT - 2, left1 + Workspace.BAR_CLUSTER_WIDTH - 2, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 2, COT_Color);

                        FillRectangle(ref dc, left1 + 1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + 2, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 2, COT_Color);
                        FillRectangle(ref dc, left1 + Workspace.BAR_CLUSTER_WIDTH - 2, top0 + price_level * Workspace.PRICE_HEIGHT + 2, left1 + Workspace.BAR_CLUSTER_WIDTH - 2, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 2, COT_Color);

                        // COT_Bold adds a second frame 1 px from the row edge in COT_Border.
                        if(COT_Bold) {
                            FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, COT_Border);
                            FillRectangle(ref dc, left1 + 1, top0 + (1 + price_level) * Workspace.PRICE_HEIGHT - 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 1, COT_Border);

                            FillRectangle(ref dc, left1 + 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 1, COT_Border);
                            FillRectangle(ref dc, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + price_level * Workspace.PRICE_HEIGHT + 1, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT - 1, COT_Border);
                        }
                    }

                    // A dotted separator follows every row except the last, whose lower edge is
                    // drawn by the closing Rectangle.
                    if(ocl != distinct_prices - 1) LineDot(ref dc, left1 + 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, left1 + Workspace.BAR_CLUSTER_WIDTH - 1, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, 0xFF000000);

                    // The foreground indicators run after all of the row's fills, text and frames,
                    // so they sit on top.
                    Indicators_Foreground_Apply(ref dc, left1, top0 + price_level * Workspace.PRICE_HEIGHT, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + (price_level + 1) * Workspace.PRICE_HEIGHT, width, height);

                    // The finished row's buy and sell become the previous-row values passed to the
                    // next Indicators_Initialize call.
                    v3 = v1;
                    v4 = v2;
                    v1 = 0;
                    v2 = 0;
                    price_level++;
                }

                // p_h advances one tick on every step, whether or not a row closed at that step.
                p_h = price1;
            }

            // The outer border is drawn last, on top of every row.
            if (Workspace.CURRENT_CHARTTYPE != "7" && Workspace.CURRENT_CHARTTYPE != "8" && Workspace.CURRENT_CHARTTYPE != "9") Rectangle(ref dc, left1, top0, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + Workspace.PRICE_HEIGHT * distinct_prices_grouped, 0xFF000000);
            else Rectangle(ref dc, left1, top0, left1 + Workspace.BAR_CLUSTER_WIDTH, top0 + Workspace.PRICE_HEIGHT * distinct_prices_grouped, 0xFF000000);

            // An existing Image is reused, and only its Source and size are replaced.
            if(Clusters[i].Img == null) Clusters[i].Img = new Image();
            // The stream is produced inside the factory each time the source asks for it, and the
            // closure keeps bitmapExportContext referenced for as long as that factory is held.
            Clusters[i].Img.Source = ImageSource.FromStream(() => {return bitmapExportContext.Image.AsStream();});

            // The requested size matches the bitmap, so the image is laid out at one pixel per
            // canvas unit.
            Clusters[i].Img.WidthRequest = width;
            Clusters[i].Img.HeightRequest = height;
            // The cluster is marked as changed, and its image as no longer needing regeneration.
            Clusters[i].modified = 1;
            Clusters[i].need_regenerate_img = 0;
        }
    }
}
