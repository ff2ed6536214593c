/*
 * Draws the chart's navigator strip and the user's horizontal and vertical line objects as Skia
 * bitmaps shown through MAUI Image views, and handles the toolbar buttons that start placing a
 * line. NavigatePanel draws one small candle per bar that fits in the strip and skips the redraw
 * unless it is forced or the strip width changed. NavigatePanelMove draws the box that marks the
 * visible bars and price range, and calls NavigatePanel(1) once the view scrolls past the strip.
 * DrawObjects rebuilds stored lines of types 10–12 and 20–22 from their price or time. The
 * NewObject methods draw a live preview into imgobj while filling BuildingObject, and the button
 * handlers keep the three *_process mode flags exclusive.
 */
using LukeMauiFilePicker;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Skia;
using SkiaSharp;
using System;
using System.Net.Sockets;
using static System.Net.Mime.MediaTypeNames;
using Path = Microsoft.Maui.Controls.Shapes.Path;

namespace TorraVia;

public partial class MainPage : ContentPage
{
    #region Other graphic objects

    /// <summary>
    /// Positions and sizes the highlighted box over the navigator strip so it covers the bars and
    /// prices currently visible in the main workspace; the strip's own candles come from
    /// NavigatePanel.
    /// </summary>
    public void NavigatePanelMove()
    {
        // The zero check on BAR_CLUSTER_WIDTH guards every division below, and OffsetNavIDX == -1
        // means the strip has not been laid out yet.
        if (Workspace.MINIMIZED_MODE || Workspace.OffsetNavIDX == -1 || IDX == -1 || Workspace.BAR_CLUSTER_WIDTH == 0)
            return;

        // The first visible bar lies left of the strip's first bar, so the strip is shifted to
        // start about one bar before it. With OffsetX=100 and BAR_CLUSTER_WIDTH=10, (100-10+1)/10
        // gives 9 while the visible bar is 10.
        if (Workspace.OffsetX / Workspace.BAR_CLUSTER_WIDTH < Workspace.OffsetNavIDX)
        {
            Workspace.OffsetNavIDX = (Workspace.OffsetX - Workspace.BAR_CLUSTER_WIDTH + 1) / Workspace.BAR_CLUSTER_WIDTH;
            NavigatePanel(1);
        }
        // The right side compares the first visible bar with the last strip bar that still leaves
        // room for a full screen of bars: OffsetNavIDX plus the candle capacity
        // (NavPanelWidth-1)/NavCandleWidth, minus the visible bar count Width/BAR_CLUSTER_WIDTH.
        if (Workspace.OffsetX / Workspace.BAR_CLUSTER_WIDTH > Workspace.OffsetNavIDX + (Workspace.NavPanelWidth - 1) / NavCandleWidth - Workspace.Width / Workspace.BAR_CLUSTER_WIDTH)
        {
            // Shifts the strip so the visible window ends at its right edge, clamped to 0 when
            // there are fewer bars than the strip holds.
            Workspace.OffsetNavIDX = (Workspace.OffsetX - Workspace.BAR_CLUSTER_WIDTH + 1) / Workspace.BAR_CLUSTER_WIDTH + Workspace.Width / Workspace.BAR_CLUSTER_WIDTH - (Workspace.NavPanelWidth - 1) / NavCandleWidth;
            if (Workspace.OffsetNavIDX < 0)
                Workspace.OffsetNavIDX = 0;
            NavigatePanel(1);
        }

        // NavIDX is the index of the first bar visible in the main workspace.
        Workspace.NavIDX = Workspace.OffsetX / Workspace.BAR_CLUSTER_WIDTH;

        // x2 is one past the last visible bar. x1 and w are the box's left and right pixel edges
        // in strip coordinates, and dx is its width. Example: NavCandleWidth=3, NavIDX=10,
        // OffsetNavIDX=5, 20 visible bars gives x2=31, x1=14, w=78, dx=65.
        int x2 = Workspace.NavIDX + Workspace.Width / Workspace.BAR_CLUSTER_WIDTH + 1;
        int x1 = -1 + (Workspace.NavIDX - Workspace.OffsetNavIDX) * NavCandleWidth;
        int w = (x2 - Workspace.OffsetNavIDX) * NavCandleWidth;
        int dx = w - x1 + 1;

        // When the box runs past the strip's right edge, it is pinned there and keeps its width by
        // moving left.
        if (w > Workspace.NavPanelWidth)
        {
            w = Workspace.NavPanelWidth;
            x1 = w - dx + 1;
        }

        // After that shift the left edge can fall below zero; it is pinned to 0. The second width
        // check then shrinks dx so the box never exceeds the strip.
        if (x1 < 0)
        {
            x1 = 0;
            w = dx + x1 - 1;
        }

        if (w > Workspace.NavPanelWidth)
        {
            w = Workspace.NavPanelWidth;
            dx = w - x1 + 1;
        }

        // A minimum width of 4 pixels keeps the box visible when very few bars are on screen.
        if (dx < 4)
        {
            dx = 4;
        }

        int dy = Workspace.NavPanelHeight;

        using SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(dx, dy, 1f, 72, true);
        Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

        FillRectangle(ref canvas, 0, 0, dx-1, dy-1, 1996505199);

        // The vertical band is drawn only when there is a price range and at least one usable
        // pixel row inside the 1-pixel border.
        if (Workspace.HighestPrice >= 0.00001 && Workspace.NavPanelHeight > 2 && Workspace.PRICE_HEIGHT > 0)
        {
            // ypoint is price per pixel over the strip height minus the two border rows, rounded
            // to 4 places. The same formula is used in NavigatePanel, so the box lines up with the
            // candles.
            double ypoint = NormalizeDouble((double)(GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Workspace.LowestPrice)) / (double)(Workspace.NavPanelHeight - 2), 4);

            if (ypoint > 0)
            {
                // OffsetY / PRICE_HEIGHT counts the tick rows scrolled below HighestPrice, and
                // multiplying by ticksize converts that to a price. y1 and y2 are therefore the
                // strip rows of the top and bottom visible prices, kept inside the border.
                int y1 = 1 + (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Workspace.HighestPrice - (Workspace.OffsetY) * ticksize / Workspace.PRICE_HEIGHT)) / ypoint);
                int y2 = -1 + (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Workspace.HighestPrice - (Workspace.OffsetY + Workspace.Height) * ticksize / Workspace.PRICE_HEIGHT)) / ypoint);
                if (y1 < 1)
                    y1 = 1;
                if (y2 > dy - 1)
                    y2 = dy - 1;
                // Areas above and below the visible price band get the dimmed window colour, and
                // the band between them gets the active colour.
                FillRectangle(ref canvas, 0, 0, dx - 1, y1 - 1, Workspace.BackgroundColor_NavWindow);
                FillRectangle(ref canvas, 0, y2 + 1, dx - 1, dy - 1, Workspace.BackgroundColor_NavWindow);

                FillRectangle(ref canvas, 0, y1, dx - 1, y2, Workspace.ActiveWindowColor_NavWindow);
            }
            Rectangle(ref canvas, 0, 0, dx - 1, dy - 1, Workspace.ActiveWindowRect_NavWindow);
        }
        var bitmap = bmp.Bitmap;
        // The box bitmap is encoded once, and the stream factory hands the encoded data to the
        // Image each time it asks for a stream.
        using var skimage = SKImage.FromPixels(bitmap.PeekPixels());
        var data = skimage.Encode();

        NavImageActiveBox.Source = ImageSource.FromStream(() => data.AsStream());
        NavImageActiveBox.WidthRequest = bitmap.Width;
        NavImageActiveBox.HeightRequest = bitmap.Height;
        // Only the left margin moves the box; its width and height come from the bitmap itself.
        NavImageActiveBox.Margin = new Thickness(x1, 0, 0, 0);
    }

    /// <summary>
    /// Redraws the miniature candle chart of the strip. When redraw is 0 and the strip width is
    /// unchanged, only the background height is updated and the existing image is kept.
    /// </summary>
    public void NavigatePanel(int redraw = 0)
    {
        if (Workspace.MINIMIZED_MODE || IDX == -1)
            return;

        int i = 0;

        int h = Workspace.NavPanelHeight;
        NavBg.HeightRequest = h + 3;

        DateTime mintime = DateTime.MinValue;
        DateTime maxtime = DateTime.MinValue;

        for (i = 0; i <= IDX; i++)
        {
            if (mintime > Clusters[i].opentime || mintime == DateTime.MinValue)
                mintime = Clusters[i].opentime;
            if (maxtime < Clusters[i].opentime || maxtime == DateTime.MinValue)
                maxtime = Clusters[i].opentime;
        }
        // The strip is 140 pixels narrower than its background view, and a width change forces a
        // full redraw.
        int w = (int)NavBg.Width - 140;
        if (redraw > 0 || Workspace.NavPanelWidth != w)
        {
            int y1, y2, open1, close1;
            int x1;

            Workspace.NavPanelWidth = w;

            using SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(Workspace.NavPanelWidth, h, 1f, 72, true);
            Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

            FillRectangle(ref canvas, 0, 0, Workspace.NavPanelWidth - 1, h - 1, Workspace.BackgroundColor_NavPanel);

            i = 0;
            double ypoint = 0;

            // With 3 or fewer rows ypoint stays 0, so no candles are drawn and the strip shows
            // only its background.
            if (h > 3)
            {
                ypoint = NormalizeDouble((double)(GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Workspace.LowestPrice)) / (double)(h - 2), 4);
            }

            // x2 is how many candles of NavCandleWidth pixels fit in the strip.
            int x2 = (Workspace.NavPanelWidth - 1) / NavCandleWidth;

            if (ypoint > 0)
            {
                i = Workspace.OffsetNavIDX;
                // i is incremented before use, so the bars drawn are OffsetNavIDX+1 through
                // OffsetNavIDX+x2, stopping after IDX. Bar i lands at pixel (i - OffsetNavIDX) *
                // NavCandleWidth, the same mapping NavigatePanelMove uses for its box.
                while (i < Workspace.OffsetNavIDX + x2)
                {
                    i++;
                    if (IDX < i)
                        break;

                    // Each price maps to a row as (HighestPrice - price) / ypoint, so higher
                    // prices sit nearer the top.
                    y1 = (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Clusters[ClusterINDEX(i)].high)) / ypoint);

                    y2 = (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Clusters[ClusterINDEX(i)].low)) / ypoint);

                    close1 = (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Clusters[ClusterINDEX(i)].close)) / ypoint);

                    open1 = (int)MathRound((GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Clusters[ClusterINDEX(i)].open)) / ypoint);

                    x1 = (i - Workspace.OffsetNavIDX) * NavCandleWidth;

                    if (x1 >= 0)
                    {
                        // A rising bar is drawn as an outlined body with wicks from high to close
                        // and from open to low. A falling bar has a filled body with wicks from
                        // high to open and from close to low, because its open is the higher
                        // price.
                        if (Clusters[i].close >= Clusters[i].open)
                        {
                            Rectangle(ref canvas, x1, close1, x1 + NavCandleWidth - NavCandleSpace, open1, Workspace.ChartColor_NavPanel);
                            LineVertical(ref canvas, x1 + (NavCandleWidth - NavCandleSpace) / 2, y1, x1 + (NavCandleWidth - NavCandleSpace) / 2, close1, Workspace.ChartColor_NavPanel);
                            LineVertical(ref canvas, x1 + (NavCandleWidth - NavCandleSpace) / 2, open1, x1 + (NavCandleWidth - NavCandleSpace) / 2, y2, Workspace.ChartColor_NavPanel);
                        }
                        else
                        {
                            FillRectangle(ref canvas, x1, close1, x1 + (NavCandleWidth - NavCandleSpace), open1, Workspace.ChartColor_NavPanel);
                            LineVertical(ref canvas, x1 + (NavCandleWidth - NavCandleSpace) / 2, y1, x1 + (NavCandleWidth - NavCandleSpace) / 2, open1, Workspace.ChartColor_NavPanel);
                            LineVertical(ref canvas, x1 + (NavCandleWidth - NavCandleSpace) / 2, close1, x1 + (NavCandleWidth - NavCandleSpace) / 2, y2, Workspace.ChartColor_NavPanel);
                        }
                        // Boundary markers are ticks at the bottom of the strip. A change of
                        // calendar day gives a 10-pixel tick when the timeframe number is below
                        // 1440. Otherwise a change of hour gives a 4-pixel tick when it is below
                        // 30.
                        if (i > 0)
                        {
                            if ((Clusters[ClusterINDEX(i)].opentime.ToString("dd") != Clusters[ClusterINDEX(i - 1)].opentime.ToString("dd")) && StringToInteger(Workspace.CURRENT_TIMEFRAME) < 1440)
                            {
                                FillRectangle(ref canvas, x1 + 1, h - 10, x1, h - 1, 4294967040);
                            }
                            else if ((Clusters[ClusterINDEX(i)].opentime.ToString("HH") != Clusters[ClusterINDEX(i - 1)].opentime.ToString("HH")) && StringToInteger(Workspace.CURRENT_TIMEFRAME) < 30)
                            {
                                FillRectangle(ref canvas, x1 + 1, h - 4, x1, h - 1, 4294967040);
                            }
                        }
                    }
                }
            }
            // The strip view is sized to the new width before the image is replaced.
            NavPanel.WidthRequest = Workspace.NavPanelWidth;

            var bitmap = bmp.Bitmap;
            using (SKPixmap pixmap = new SKPixmap(bitmap.Info, bitmap.GetPixels()))
            {
                using SKPixmap subset = pixmap.ExtractSubset(new SKRectI(0, 0, Workspace.NavPanelWidth, h));
                // The pixmap is cropped to the strip size and encoded as PNG at quality 100; the
                // Image reads it through the stream factory.
                SKData data = subset.Encode(SKEncodedImageFormat.Png, 100);

                NavImage.Source = ImageSource.FromStream(() => data.AsStream());
                NavImage.WidthRequest = bitmap.Width;
                NavImage.HeightRequest = bitmap.Height;
            }
        }
    }
    /// <summary>
    /// Chooses the status icon next to the price panel. A server message starting with "Alert" or
    /// "Warni" wins first. Otherwise an expiry at or within two days from now shows orange, a later
    /// one green, and DateTime.MinValue (no expiry) blue.
    /// </summary>
    public void ExpirationIcon(DateTime ExpDate)
    {
        if(Workspace.MINIMIZED_MODE)
        {
            return;
        }
        int pricewidth = Workspace.PricePanelWidth;
        if (ExpImage == null)
        {
            return;
        }
        int iconwidth = (pricewidth - 24) / 2;
        if (StringSubstr(FirstStringFromServer, 0, 5) == "Alert" || StringSubstr(FirstStringFromServer, 0, 5) == "Warni")
        {
            ExpImage.Source = ImageSource.FromFile("iconred.png");
        }
        else
        {
            if (ExpDate != DateTime.MinValue)
            {
                DateTime tmpdate = DateTime.MinValue;
                tmpdate = ExpDate;
                DateTime currentdate = DateTime.Now.AddDays(2);
                if (tmpdate <= currentdate)
                {
                    ExpImage.Source = ImageSource.FromFile("iconorange.png");
                }
                else
                {
                    ExpImage.Source = ImageSource.FromFile("icongreen.png");
                }
            }
            else
            {
                ExpImage.Source = ImageSource.FromFile("iconblue.png");
            }
        }
    }
    /// <summary>
    /// Rebuilds the image for each stored line object against the current scroll offsets. Types
    /// 10–12 are horizontal price lines and types 20–22 are vertical time lines; other types are
    /// ignored here.
    /// </summary>
    public void DrawObjects()
    {
        if(IDX == -1)
        {
            return;
        }
        
        if(ticksize == 0)
        {
            return;
        }

        if (Workspace.MINIMIZED_MODE)
        {
            return;
        }

        int i, j;

        int size = ArraySize(MyObjects);

        if (size == 0)
            return;

        for ( i = 0; i < size; i++)
        {
            try
            {
                // Each image is detached from BgWorkspace first so that adding it again below
                // never leaves it in the view twice. A remove that throws is ignored.
                BgWorkspace.Remove(MyObjects[i].Img);

            }
            catch (Exception ex)
            { 
            
            }
            if (MyObjects[i].type>= 10 && MyObjects[i].type<=12)
            {
                // koordy is the top pixel of the line's tick row relative to the view. Example:
                // HighestPrice 100.50, price 100.25, ticksize 0.05, PRICE_HEIGHT 12 gives 5 rows,
                // 60 - OffsetY.
                int koordy=(int)(Workspace.PRICE_HEIGHT* MathRound(NormalizeDouble((Workspace.HighestPrice- MyObjects[i].coord_price1),DigitsAfterComa)/ticksize))-Workspace.OffsetY;
                j = 0;
                // The line starts at the first bar opening at or after coord_time1; if none does,
                // j ends at IDX+1, to the right of the last bar.
                for (j = 0; j <= IDX; j++)
                {
                    if (MyObjects[i].coord_time1 <= Clusters[ClusterINDEX(j)].opentime)
                        break;
                }
                int koordx = j * Workspace.BAR_CLUSTER_WIDTH-Workspace.OffsetX;
                // A line that starts left of the view is drawn from the view's left edge.
                if (koordx < 0)
                    koordx = 0;
                
                uint line_col = Horizontal_Line_Color1;
                if (MyObjects[i].type == 11)
                    line_col = Horizontal_Line_Color2;
                if (MyObjects[i].type == 12)
                    line_col = Horizontal_Line_Color3;

                // The colour keeps its RGB bits and gets alpha byte 102 of 255, so the line is
                // translucent.
                line_col = (line_col.ToColor().ToUint()) & (16777215);
                line_col |= (uint)(102 << 24);

                // Drawn only when its row overlaps the view vertically and its start lies left of
                // the right edge; otherwise its Source is cleared and the Image object is kept for
                // reuse.
                if ((koordy + Workspace.PRICE_HEIGHT) >= 0 && koordy < Workspace.Height && koordx < Workspace.Width)
                {
                    // The bitmap is one price row plus one pixel tall, with a border and an inset
                    // fill. Margin places it at koordx, koordy inside BgWorkspace.
                    SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(Workspace.Width, Workspace.PRICE_HEIGHT+1, 1f, 72, true);
                    Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

                    Rectangle(ref canvas, 0, 0, Workspace.Width, Workspace.PRICE_HEIGHT, BorderColor_HorizontalLine);
                    FillRectangle(ref canvas, 1, 1, Workspace.Width, Workspace.PRICE_HEIGHT-1, line_col);

                    if (MyObjects[i].Img == null)
                    {
                        MyObjects[i].Img = new();
                    }

                    BgWorkspace.Add(MyObjects[i].Img);
                    MyObjects[i].Img.Source = ImageSource.FromStream(() => bmp.Image.AsStream());
                    MyObjects[i].Img.WidthRequest = Workspace.Width;
                    MyObjects[i].Img.HeightRequest = Workspace.PRICE_HEIGHT+1;
                    MyObjects[i].Img.Margin = new Thickness(koordx, koordy, 0, 0);
                }
                else if (MyObjects[i].Img != null)
                {
                    MyObjects[i].Img.Source = null;
                }
            }
            if (MyObjects[i].type >= 20 && MyObjects[i].type <= 22)
            {
                j = 0;
                // Finds the bar whose opentime equals coord_time1 or whose span contains it, where
                // the span runs from its own open to the next bar's open, or is open-ended for the
                // last bar. If none matches, j ends at IDX+1.
                for (j = 0; j <= IDX; j++)
                {
                    if (MyObjects[i].coord_time1 == Clusters[ClusterINDEX(j)].opentime || Clusters[ClusterINDEX(j)].opentime< MyObjects[i].coord_time1 && (j==IDX || MyObjects[i].coord_time1< Clusters[ClusterINDEX(j+1)].opentime))
                        break;
                }
                int koordx = j * Workspace.BAR_CLUSTER_WIDTH-Workspace.OffsetX;


                UInt32 line_col = Vertical_Line_Color1;
                if (MyObjects[i].type == 21)
                    line_col = Vertical_Line_Color2;
                if (MyObjects[i].type == 22)
                    line_col = Vertical_Line_Color3;

                // Same alpha treatment as the horizontal lines, applied directly to the stored
                // colour.
                line_col &= (16777215);
                line_col |= (uint)(102 << 24);

                // Visible when any part of the one-bar-wide column overlaps the view horizontally.
                if ((koordx + Workspace.BAR_CLUSTER_WIDTH) > 0 && koordx < Workspace.Width)
                {
                    SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(Workspace.BAR_CLUSTER_WIDTH+1, Workspace.Height, 1f, 72, true);
                    Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

                    Rectangle(ref canvas, 0, 0, Workspace.BAR_CLUSTER_WIDTH, Workspace.Height, BorderColor_VerticalLine);
                    FillRectangle(ref canvas, 1, 0, Workspace.BAR_CLUSTER_WIDTH-1, Workspace.Height, line_col);

                    if (MyObjects[i].Img == null)
                    {
                        MyObjects[i].Img = new();
                    }

                    BgWorkspace.Add(MyObjects[i].Img);
                    MyObjects[i].Img.Source = ImageSource.FromStream(() => bmp.Image.AsStream());
                    MyObjects[i].Img.WidthRequest = Workspace.BAR_CLUSTER_WIDTH+1;
                    MyObjects[i].Img.HeightRequest = Workspace.Height;
                    MyObjects[i].Img.Margin = new Thickness(koordx, 0, 0, 0);
                }
                else if (MyObjects[i].Img != null)
                {
                    MyObjects[i].Img.Source = null;
                }
            }
        }
    }
    #endregion
    #region buttons
    /// <summary>
    /// Toggles horizontal-line mode and turns off the other two modes. Switching it on shows a
    /// preview at the second price row. Switching it off drops any preview and resets
    /// BuildingObject.type to 0.
    /// </summary>
    private void HorizLine_Button_Click(object sender, EventArgs e)
    {
        horzline_process=!horzline_process;
        vertline_process = false;
        destroyline_process = false;

        if (horzline_process)
        {
            prevPos.X = 0; prevPos.Y = Workspace.PRICE_HEIGHT;
            NewObjectHorizontalLine(prevPos.X, prevPos.Y);

        }
        if (object_create && !horzline_process)
        {
            imgobj.Source = null;
            object_create = false;
            BuildingObject.type = 0;
        }
    }
    private void VertLine_Button_Click(object sender, EventArgs e)
    {
        horzline_process = false;
        vertline_process = !vertline_process;
        destroyline_process = false;

        if (vertline_process)
        {
            // Vertical-line mode starts its preview at a fixed x of 630 pixels.
            prevPos.X = 630; prevPos.Y = 0;
            NewObjectVerticalLine(prevPos.X, 0);
        }
        if (object_create && !vertline_process)
        {
            imgobj.Source = null;
            object_create = false;
            BuildingObject.type = 0;
        }
    }
    /// <summary>
    /// Toggles delete mode and clears the other two modes. The preview position is fixed at x 690
    /// and one price row down; if PRICE_HEIGHT is not positive, it stays at (0, PRICE_HEIGHT).
    /// </summary>
    private void RemoveLine_Button_Click(object sender, EventArgs e)
    {
        horzline_process = false;
        vertline_process = false;
        destroyline_process = !destroyline_process;

        if (destroyline_process)
        {
            prevPos.X = 0; prevPos.Y = Workspace.PRICE_HEIGHT;
            double x = 690;
            double y = Workspace.PRICE_HEIGHT;
            if (x > 0 && y > 0)
            {
                prevPos.X = x; prevPos.Y = y;
            }
            NewDestroyObject(prevPos.X, prevPos.Y);

        }

        if (object_create && !destroyline_process)
        {
            imgobj.Source = null;
            object_create = false;
            BuildingObject.type = 0;
        }
    }

    #endregion
    #region new object
    /// <summary>
    /// Draws the preview for a horizontal line under point (x, y) in view pixels and stores its
    /// snapped price in BuildingObject.coord_price1. It does nothing unless horizontal-line mode is
    /// on.
    /// </summary>
    public void NewObjectHorizontalLine(double x, double y)
    {
        if (IDX == -1)
        {
            return;
        }

        if (Workspace.MINIMIZED_MODE)
        {
            return;
        }

        if (Workspace.PRICE_HEIGHT == 0)
        {
            return;
        }
        if (!horzline_process)
        {
            return;
        }
        object_create = true;
        if (x < 0)
            x = 0;
        // Out-of-range points are pulled back inside the view, and a point past the right or
        // bottom edge snaps to the last bar column or price row.
        if (x > Workspace.Width)
            x = Workspace.Width - Workspace.BAR_CLUSTER_WIDTH + 1;

        if (y < 0)
            y = Workspace.PRICE_HEIGHT;

        if (y > Workspace.Height)
            y = Workspace.Height - Workspace.PRICE_HEIGHT + 1;


        // The row is floor((OffsetY + y - 1) / PRICE_HEIGHT), and the price is HighestPrice minus
        // that many ticks. Example: OffsetY=24, y=13, PRICE_HEIGHT=12 gives row 3.
        BuildingObject.coord_price1 = NormalizeDouble((Workspace.HighestPrice-ticksize* Math.Floor((Workspace.OffsetY+y-1) / Workspace.PRICE_HEIGHT)),DigitsAfterComa);
        int koordy = (int)(Workspace.PRICE_HEIGHT* MathRound(NormalizeDouble((Workspace.HighestPrice- BuildingObject.coord_price1),DigitsAfterComa)/ticksize));

        // koordx snaps x to the left edge of the bar column under it, relative to the view.
        int koordx = (int)Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH) * Workspace.BAR_CLUSTER_WIDTH - Workspace.OffsetX;
        BuildingObject.type = 1;

        // The bitmap is two rows tall. The first row holds the shaded line band starting at
        // koordx; the second holds the price label drawn right-aligned near the view's right edge.
        SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(Workspace.Width, Workspace.PRICE_HEIGHT * 2, 1f, 72, true);
        Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

        

        // Colour 0 clears the bitmap so everything outside the band and label stays transparent.
        FillRectangle(ref canvas, 0, 0, Workspace.Width-1, Workspace.PRICE_HEIGHT * 2-1, 0);

        FillRectangle(ref canvas, koordx, 0, Workspace.Width - 1, Workspace.PRICE_HEIGHT - 1, 2004318071);

        LineHorizontal(ref canvas, koordx, 0, Workspace.Width - 1, 0, 4287137928);
        LineVertical(ref canvas, koordx, 0, koordx, Workspace.PRICE_HEIGHT, 4287137928);
        LineHorizontal(ref canvas, koordx, Workspace.PRICE_HEIGHT, Workspace.Width - 1, Workspace.PRICE_HEIGHT, 4287137928);


        string text = DoubleToString(BuildingObject.coord_price1, DigitsAfterComa);

        TextOut(ref canvas, CalibriNormal, text, Workspace.Width - 4, Workspace.PRICE_HEIGHT + 1, 6, 4291611852);

        imgobj.Source = ImageSource.FromStream(() => bmp.Image.AsStream());
        imgobj.WidthRequest = Workspace.Width;
        imgobj.HeightRequest = Workspace.PRICE_HEIGHT * 2;
        // Only the top margin follows the price row; the band's horizontal start is drawn inside
        // the bitmap.
        imgobj.Margin = new Thickness(0, koordy-Workspace.OffsetY, 0, 0);
    }

    /// <summary>
    /// Draws the preview for a vertical line at the bar column under x and stores that bar's open
    /// time in BuildingObject.coord_time1. It does nothing unless vertical-line mode is on.
    /// </summary>
    public void NewObjectVerticalLine(double x, double y)
    {
        if (IDX == -1)
        {
            return;
        }
        if (Workspace.MINIMIZED_MODE)
        {
            return;
        }
        if (Workspace.BAR_CLUSTER_WIDTH == 0)
        {
            return;
        }
        if (!vertline_process)
        {
            return;
        }
        object_create = true;

        if (x < 0)
            x = 0;
        if (x > Workspace.Width)
            x = Workspace.Width;

        if (y < 0)
            y = Workspace.PRICE_HEIGHT;

        if (y > Workspace.Height)
            y = Workspace.Height;

        // The bar index is clamped to IDX, so a point right of the last bar selects the last bar.
        int bar = (int)Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH);
        if (bar > IDX)
            bar = IDX;

        BuildingObject.coord_time1 = Clusters[ClusterINDEX(bar)].opentime;
        BuildingObject.type = 2;

        SkiaBitmapExportContext bmp = new SkiaBitmapExportContext(Workspace.BAR_CLUSTER_WIDTH+1, Workspace.Height-1, 1f, 72, true);
        Microsoft.Maui.Graphics.ICanvas canvas = bmp.Canvas;

        // A shaded column one bar wide with edge lines on both sides, positioned by the left
        // margin at the snapped column.
        FillRectangle(ref canvas, 0, 0, Workspace.BAR_CLUSTER_WIDTH, Workspace.Height-1, 2004318071);

        LineVertical(ref canvas, 0, 0, 0, Workspace.Height-1, 4287137928);
        LineVertical(ref canvas, Workspace.BAR_CLUSTER_WIDTH, 0, Workspace.BAR_CLUSTER_WIDTH, Workspace.Height-1, 4287137928);


        imgobj.Source = ImageSource.FromStream(() => bmp.Image.AsStream());
        imgobj.WidthRequest = Workspace.BAR_CLUSTER_WIDTH+1;
        imgobj.HeightRequest = Workspace.Height-1;
        int koordx = (int)Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH) * Workspace.BAR_CLUSTER_WIDTH - Workspace.OffsetX;
        imgobj.Margin = new Thickness(koordx, 0, 0, 0);

    }
    #endregion
}
