/*
 * Lets the user place and remove horizontal and vertical chart marks, and computes the imbalance
 * and market/volume profile indicators for the cluster chart. Placement works as a small state
 * machine. A mode flag plus BuildingObject.type choose the preview that NewObjectMove redraws on
 * each pointer move. A tap hands the last valid pointer position to NewObjectSet, which adds,
 * cycles or removes entries in MyObjects and then clears the mode and redraws. Imbalance flags
 * live in imbalance_ask/imbalance_bid: Indicators_Initialize sets them from one set of cumulative
 * volumes, and the draw passes then read them. Profiles are summed per grouped price inside the
 * MP_startdate–MP_stopdate window. Bars before last_loaded go once into LastLoadedProfile,
 * MarketProfile copies it and adds later bars, and MarketProfileOnlineData adds live deltas.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System;
using Microsoft.Maui.Graphics.Skia;
using System.Xml.Linq;
using System.Timers;
using System.IO.Compression;
using System.Security.Cryptography;
using Timer = System.Timers.Timer;
using System.Net.Sockets;
using SkiaSharp;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Draws the removal cursor: a one-row image as wide as the workspace, with a boxed cross
        /// over the bar cell under (x, y), placed over that price row. BuildingObject.type is set
        /// to -1 so NewObjectMove keeps routing pointer moves here. Nothing is drawn while no bar
        /// is loaded (IDX -1), in minimized mode, with a zero row height, or outside removal mode.
        /// </summary>
        public void NewDestroyObject(double x, double y) 
        {
            if (IDX == -1)
                return;

            if (Workspace.MINIMIZED_MODE == true)
                return;

            if (Workspace.PRICE_HEIGHT == 0)
                return;

            if (destroyline_process==false)
                return;
            

            // Marks a placement in progress so PointerGestureRecognizer_PointerMoved starts
            // forwarding moves.
            object_create = true;

            // Out-of-range coordinates are pulled back inside the workspace: negative x to 0, x
            // past the width to the start of the last bar column, negative y to the second row,
            // and y past the height near the last row.
            if (x < 0) 
                x = 0;

            if (x > Workspace.Width)
                x = Workspace.Width - Workspace.BAR_CLUSTER_WIDTH + 1;

            if (y < 0)
                y = Workspace.PRICE_HEIGHT;

            if (y > Workspace.Height)
                y = Workspace.Height - Workspace.PRICE_HEIGHT + 1;

            // Row index is floor((OffsetY + y - 1) / PRICE_HEIGHT), counted down from HighestPrice
            // in ticks; e.g. HighestPrice 100.00, ticksize 0.25, OffsetY 0, y 45 and PRICE_HEIGHT
            // 20 give floor(44/20)=2 and price 99.50.
            BuildingObject.coord_price1 = NormalizeDouble(Workspace.HighestPrice - ticksize * Math.Floor((Workspace.OffsetY + y - 1) / Workspace.PRICE_HEIGHT), DigitsAfterComa);
            // Converts that price back to the row's top in content pixels: with the numbers above,
            // round(0.50/0.25)=2 rows, so marginTop is 40.
            var marginTop = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - BuildingObject.coord_price1, DigitsAfterComa) / ticksize));
            // Snaps x to the left edge of its bar column in screen pixels; e.g. OffsetX 30, x 50
            // and column width 40 give floor(80/40)*40 - 30 = 50.
            var marginLeft = (int)(Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH) * Workspace.BAR_CLUSTER_WIDTH) - Workspace.OffsetX;
            BuildingObject.type = -1;

            // The bitmap is one row high, so only the cell's horizontal position is drawn into it;
            // the vertical position comes from the image margin below.
            var visual = new SkiaBitmapExportContext(Workspace.Width, Workspace.PRICE_HEIGHT, 1);
            ICanvas canvas = visual.Canvas;

            // Clears the row, then draws the cell's outer frame, a filled interior, and a vertical
            // and a horizontal bar through the cell centre; each later fill covers the earlier
            // one.
            FillRectangle(ref canvas, 0, 0, Workspace.Width, Workspace.PRICE_HEIGHT, 0);
            FillRectangle(ref canvas, marginLeft, 0, marginLeft + Workspace.BAR_CLUSTER_WIDTH, Workspace.PRICE_HEIGHT - 1, 0xFFAAAAAAu);
            FillRectangle(ref canvas, marginLeft + 1, 1, marginLeft + Workspace.BAR_CLUSTER_WIDTH - 1, Workspace.PRICE_HEIGHT - 2, 0x77777777u);
            FillRectangle(ref canvas, marginLeft + Workspace.BAR_CLUSTER_WIDTH/2 - 1, 1, marginLeft + 1 + Workspace.BAR_CLUSTER_WIDTH/2, Workspace.PRICE_HEIGHT - 2, 0xFFAA0000u);
            FillRectangle(ref canvas, marginLeft + 1, Workspace.PRICE_HEIGHT / 2 - 1, marginLeft + Workspace.BAR_CLUSTER_WIDTH - 1, Workspace.PRICE_HEIGHT/2 + 1, 0xFFAA0000u);

            // Replaces the preview overlay shown by imgobj; NewObjectSet clears this source when
            // the placement ends.
            imgobj.Source = ImageSource.FromStream(() => visual.Image.AsStream());
            imgobj.WidthRequest = Workspace.Width;
            imgobj.HeightRequest = Workspace.PRICE_HEIGHT;
            // Subtracting OffsetY turns the content-space row top into an on-screen offset, so the
            // strip follows vertical scrolling.
            imgobj.Margin = new Microsoft.Maui.Thickness(0, marginTop - Workspace.OffsetY, 0, 0);
        }

        /// <summary>
        /// A tap commits the placement at prevPos, the last non-negative position recorded by
        /// NewObjectMove, not at the tap point itself.
        /// </summary>
        private void ObjGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            NewObjectSet(prevPos.X, prevPos.Y);
        }

        /// <summary>
        /// Moves are forwarded only while object_create is set, with positions taken relative to
        /// BgWorkspace.
        /// </summary>
        private void PointerGestureRecognizer_PointerMoved(object sender, PointerEventArgs e)
        {
            if (object_create == true)
            {
                var p = e.GetPosition(this.BgWorkspace);
                NewObjectMove((double)p?.X, (double)p?.Y);
            }
        }

        /// <summary>
        /// Redraws the active preview for the pointer position. It does nothing unless one of the
        /// three placement modes is on. BuildingObject.type picks the routine: 1 calls
        /// NewObjectHorizontalLine, 2 calls NewObjectVerticalLine, and -1 calls NewDestroyObject.
        /// </summary>
        public void NewObjectMove(double X, double Y)
        {
            if (vertline_process==false && horzline_process==false && destroyline_process==false) return;
            Microsoft.Maui.Graphics.Point pt = new();
            pt.X = X;
            pt.Y = Y;
            // A valid position is remembered for the tap handler; a negative one is replaced by
            // the last valid position so the preview stays where it was.
            if (pt.X >= 0 && pt.Y >= 0)
                prevPos = pt;
            if (pt.X < 0 || pt.Y < 0)
                pt = prevPos;
            if (BuildingObject.type == 1)
                NewObjectHorizontalLine(pt.X, pt.Y);
            if (BuildingObject.type == 2)
                NewObjectVerticalLine(pt.X, pt.Y);
            if (BuildingObject.type == -1)
                NewDestroyObject(pt.X, pt.Y);
            
        }

        /// <summary>
        /// Removes the horizontal and vertical marks at (x, y) by running NewObjectSet in delete
        /// mode once per kind. DeleteObj makes each call return right after its branch, so neither
        /// call resets the placement state; that is left to the caller, and BuildingObject.type is
        /// left at 2.
        /// </summary>
        public void TryRemoveObject(double x, double y)
        {
            BuildingObject.type = 1;
            NewObjectSet(x, y, 1);
            BuildingObject.type = 2;
            NewObjectSet(x, y, 1);
        }

        /// <summary>
        /// Commits a placement at (x, y) according to BuildingObject.type and then ends placement
        /// mode. Horizontal entries (types 10–12) are keyed by grouped price and vertical ones
        /// (20–22) by bar open time. Placing again on an existing entry advances its type, and one
        /// more step removes it. With DeleteObj non-zero the call only removes the matching entry
        /// and returns without resetting state or redrawing.
        /// </summary>
        public void NewObjectSet(double x, double y, int DeleteObj = 0)
        {
            if (Workspace.MINIMIZED_MODE==true)
                return;

            if (Workspace.PRICE_HEIGHT == 0)
                return;

            if (Workspace.BAR_CLUSTER_WIDTH == 0)
                return;

            // k ends as the index of the matched entry, or equal to the array length when nothing
            // matched; ii holds a vertical entry found inside the clicked bar's time span.
            int k, ii = -1;

            if (BuildingObject.type == 1)
            {
                // Clicks outside the workspace change no object but still fall through to the
                // state reset below.
                if (x >= 0 && x < Workspace.Width && y >= 0 && y < Workspace.Height)
                {
                    // Uses the same row-to-price mapping as NewDestroyObject, so the committed
                    // level matches the previewed row.
                    var price = NormalizeDouble(Workspace.HighestPrice - ticksize * Math.Floor((Workspace.OffsetY + y - 1) / Workspace.PRICE_HEIGHT), DigitsAfterComa);
                    var bar = (int)Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH);
                    // Clicks right of the newest bar are clamped to bar IDX so the open-time
                    // lookup uses a loaded cluster.
                    if (bar > IDX)
                        bar = IDX;
                    var time = Clusters[ClusterINDEX(bar)].opentime;
                    var total = ArraySize(MyObjects);

                    // Finds the first entry at the same grouped price and picks the next step of
                    // its cycle: 10 becomes 11, 11 becomes 12, and 12 becomes -1 (remove). If none
                    // matches, k reaches total and a new type-10 entry is made. Vertical entries
                    // are ignored in this scan.
                    var type = 10;
                    for (k = 0; k < total; k++)
                    {
                        if (GroupPriceValue(MyObjects[k].coord_price1) == GroupPriceValue(price) && MyObjects[k].type == 10)
                            { type = 11; break; }
                        if (GroupPriceValue(MyObjects[k].coord_price1) == GroupPriceValue(price) && MyObjects[k].type == 11)
                            { type = 12; break; }
                        if (GroupPriceValue(MyObjects[k].coord_price1) == GroupPriceValue(price) && MyObjects[k].type == 12)
                            { type = -1; break; }
                    }

                    // Delete mode forces removal regardless of the cycle step.
                    if (DeleteObj > 0)
                        type = -1;

                    // Removal needs a match (k < total); a delete with no match leaves the array
                    // untouched.
                    if (type == -1 && total > 0 && k < total)
                    {
                        try
                        {
                            // The entry's image is detached from BgWorkspace; any exception here
                            // is ignored so the array is still compacted.
                            MyObjects[k].Img.Source = null;
                            BgWorkspace.Remove(MyObjects[k].Img);
                        }
                        catch
                        {
                        }

                        // Removal moves the last entry into slot k and shrinks by one, so the
                        // order of MyObjects is not kept.
                        MyObjects[k] = MyObjects[total - 1];
                        Array.Resize(ref MyObjects, total - 1);
                    }
                    else if (type != -1)
                    {
                        // With no match one slot is appended; otherwise the matched entry is
                        // updated in place with the new price, time and cycle step.
                        if (k == total)
                        {
                            Array.Resize(ref MyObjects, total + 1);
                        }
                        MyObjects[k].coord_price1 = price;
                        MyObjects[k].coord_time1 = time;
                        MyObjects[k].type = type;
                    }
                    
                }

                if (DeleteObj != 0)
                    return;
            }
            // Vertical marks: finds an existing entry of type 20 or above for the clicked bar. It
            // matches one with exactly the bar's open time, or one whose time lies after it but
            // before the next bar opens (any later time when the bar is the newest).
            if (BuildingObject.type == 2)
            {
                if (x >= 0 && x < Workspace.Width && y >= 0 && y < Workspace.Height)
                {
                    var bar = (int)Math.Floor((Workspace.OffsetX + x) / Workspace.BAR_CLUSTER_WIDTH);
                    if (bar > IDX)
                        bar = IDX;
                    var time = Clusters[ClusterINDEX(bar)].opentime;
                    var total = ArraySize(MyObjects);

                    var type = 20;
                    // Example: bars open at minute 0 and minute 5 and the click is on the first
                    // bar. An entry at minute 0 matches directly, one at minute 3 matches through
                    // the next-bar check, and one at minute 7 does not.
                    for (k = 0; k < total; k++)
                    {
                        if (MyObjects[k].type >= 20)
                        {
                            if (MyObjects[k].coord_time1 == time)
                                { break; }
                            if (time < MyObjects[k].coord_time1)
                                {
                                    if (bar == IDX)
                                    {
                                        ii = k;
                                        break;
                                    }
                                    else
                                    if (MyObjects[k].coord_time1 < Clusters[ClusterINDEX(bar + 1)].opentime)
                                        {
                                            ii = k;
                                            break;
                                        }
                                }
                        }
                    }

                    if (type == -1)
                    {
                        ii = k;
                    }

                    // Delete mode forces removal, and ii points k at the entry found inside the
                    // bar span.
                    if (DeleteObj != 0)
                        type = -1;

                    if (type == -1 && ii > -1)
                        k = ii;


                    // A matched entry is always taken out of the array. When not deleting, its
                    // type is advanced (20→21→22→23) and its own time kept; 23 becomes -1, so the
                    // fourth placement on the same bar removes it.
                    if (k != total)
                    {
                        if (type != -1)
                        {
                            if (MyObjects[k].type >= 20 && MyObjects[k].type <= 22)
                            {
                                type = MyObjects[k].type + 1;
                                time = MyObjects[k].coord_time1;
                            }
                        }

                        if (type == 23)
                            type = -1;

                        try
                        {
                            MyObjects[k].Img.Source = null;
                            BgWorkspace.Remove(MyObjects[k].Img);
                        }
                        catch
                        {
                        }

                        MyObjects[k] = MyObjects[total - 1];
                        Array.Resize(ref MyObjects, total - 1);
                    }

                    // The new or advanced entry is appended at the end with only its time and type
                    // set.
                    if (type != -1)
                    {
                        total = ArraySize(MyObjects);
                        Array.Resize(ref MyObjects, total + 1);

                        MyObjects[total].coord_time1 = time;
                        MyObjects[total].type = type;
                    }

                }

                // In delete mode only this branch is wanted for the call from TryRemoveObject, so
                // return before the reset.
                if (DeleteObj != 0)
                    return;
            }

            // Removal mode: deletes both kinds of mark under the point, then falls through to the
            // same reset.
            if (BuildingObject.type == -1)
            {
                TryRemoveObject(x, y);
            }

            // Ends any placement: clears the type and creation flag, hides the preview and all
            // three mode flags, then redraws so changes to MyObjects become visible.
            BuildingObject.type = 0;
            object_create = false;
            imgobj.Source = null;
            horzline_process = false;
            vertline_process = false;
            destroyline_process = false;

            
            ReDrawChart(1);

        }

        /// <summary>
        /// Keeps the imbalance settings in range. The ratio stays between 1.5 and 10, the minor
        /// threshold between 0 and Imbalance_Major_LowestValue, and the major threshold at or above
        /// Imbalance_Major_LowestValue. The clamped values are then pushed to the dialog.
        /// </summary>
        public void Imbalance_Init_Indicator()
        {
            if (Imbalance_Current_RatioK < 1.5) Imbalance_Current_RatioK = 1.5;
            if (Imbalance_Current_RatioK > 10) Imbalance_Current_RatioK = 10;
            if (Imbalance_CustomMinorStrike < 0) Imbalance_CustomMinorStrike = 0;
            if (Imbalance_CustomMinorStrike > Imbalance_Major_LowestValue) Imbalance_CustomMinorStrike = Imbalance_Major_LowestValue;
            if (Imbalance_CustomMajorStrike < Imbalance_Major_LowestValue) Imbalance_CustomMajorStrike = Imbalance_Major_LowestValue;
            SetDialogValues();
        }

        /// <summary>
        /// Returns the combined flag: 0 none, 1 ask, 2 bid, 3 both; always 0 while the indicator is
        /// hidden.
        /// </summary>
        public int Is_Imbalance_Applied()
        {
            return Imbalance_Set(0, 0);
        }

        /// <summary>
        /// Stores imb_val into the ask flag (imb_set 1) or the bid flag (imb_set 2), or only reads
        /// for any other imb_set, and returns their sum. While the indicator is hidden nothing is
        /// stored and 0 is returned.
        /// </summary>
        public int Imbalance_Set(int imb_set, int imb_val = 0)
        {
            if (Imbalance_Show_onTheChart == false)
                return (0);

            if (imb_set == 1)
                imbalance_ask = imb_val;
            if (imb_set == 2)
                imbalance_bid = imb_val;
            return ((imbalance_ask + imbalance_bid));
        }

        /// <summary>
        /// Computes the imbalance flags for one set of cumulative volumes and leaves them in
        /// imbalance_ask/imbalance_bid for the next draw passes. It also raises
        /// Imbalance_CustomMaxStrike to the largest volume passed in, and that step runs before the
        /// IDX check.
        /// </summary>
        public void Indicators_Initialize
        (
            long _AskCumulate,
            long _BidCumulate,
            long _LastAskCumulate,
            long _LastBidCumulate,
            int _k,
            int _PriceNUM,
            int _max_volume,
            double groupprice
        )
        {
            // The maximum threshold only grows here; ResetIndicatorsData brings it back down.
            if (Imbalance_CustomMaxStrike < _max_volume)
            {
                Imbalance_CustomMaxStrike = _max_volume;
                SetDialogValues();
            }

            if (IDX == -1)
                return;

            if (Imbalance_Show_onTheChart == true)
            {
                // Both flags are cleared first so the result depends only on these arguments.
                Imbalance_Set(1, 0);
                Imbalance_Set(2, 0);
            
                if (Source_Data == 0)
                {
                    // Ratio test: the ask flag needs ask/bid >= ratio, ask >= major and bid >=
                    // minor, and the bid flag is the mirror. E.g. ask 300, bid 100, ratio 3, major
                    // 200 and minor 50 give 300/100 = 3, which passes, so the ask flag becomes 1.
                    // The zero checks guard the divisions.
                    if (Calculatemode == 0)
                    {
                        if (_BidCumulate > 0)
                            Imbalance_Set(1, ((double)_AskCumulate / _BidCumulate >= Imbalance_Current_RatioK & _AskCumulate >= Imbalance_CustomMajorStrike & _BidCumulate >= Imbalance_CustomMinorStrike) ? 1 : 0);
                        if (_AskCumulate > 0)
                            Imbalance_Set(2, ((double)_BidCumulate / _AskCumulate >= Imbalance_Current_RatioK & _BidCumulate >= Imbalance_CustomMajorStrike & _AskCumulate >= Imbalance_CustomMinorStrike) ? 2 : 0);
                        // When the opposite side is zero and the minor threshold is 0, only the
                        // major threshold decides that side's flag.
                        if (_BidCumulate == 0 && Imbalance_CustomMinorStrike == 0)
                            Imbalance_Set(1, (_AskCumulate >= Imbalance_CustomMajorStrike) ? 1 : 0);
                        if (_AskCumulate == 0 && Imbalance_CustomMinorStrike == 0)
                            Imbalance_Set(2, (_BidCumulate >= Imbalance_CustomMajorStrike) ? 2 : 0);
                    }

                    // Same tests as mode 0, with _LastAskCumulate in place of _AskCumulate.
                    if (Calculatemode == 1)
                    {
                        if (_BidCumulate > 0)
                            Imbalance_Set(1, ((double)_LastAskCumulate / _BidCumulate >= Imbalance_Current_RatioK & _LastAskCumulate >= Imbalance_CustomMajorStrike & _BidCumulate >= Imbalance_CustomMinorStrike) ? 1 : 0);
                        if (_LastAskCumulate > 0)
                            Imbalance_Set(2, ((double)_BidCumulate / _LastAskCumulate >= Imbalance_Current_RatioK & _BidCumulate >= Imbalance_CustomMajorStrike & _LastAskCumulate >= Imbalance_CustomMinorStrike) ? 2 : 0);
                        if (_BidCumulate == 0 && Imbalance_CustomMinorStrike == 0)
                            Imbalance_Set(1, (_LastAskCumulate >= Imbalance_CustomMajorStrike) ? 1 : 0);
                        if (_LastAskCumulate == 0 && Imbalance_CustomMinorStrike == 0)
                            Imbalance_Set(2, (_BidCumulate >= Imbalance_CustomMajorStrike) ? 2 : 0);
                    }
                }

                // Source_Data 1 flags only levels where exactly one side traded: ask when bid is 0
                // and ask reaches the major threshold, bid when ask is 0 and bid reaches it. The
                // ratio and minor threshold are not used.
                if (Source_Data == 1)
                {
                    if (Calculatemode == 0)
                    {
                        if (_AskCumulate == 0 || _BidCumulate == 0)
                        {
                            if (_AskCumulate + _BidCumulate != 0)
                            {
                                // _k > 0 keeps the ask flag off at index 0, and _k < _PriceNUM - 1
                                // keeps the bid flag off at the last index.
                                Imbalance_Set
                                (
                                1,
                                (_BidCumulate == 0 &&
                                    _AskCumulate >= Imbalance_CustomMajorStrike &&
                                    _k > 0) ? 1 : 0
                                );

                                Imbalance_Set
                                (
                                2,
                                (_AskCumulate == 0 &&
                                    _BidCumulate >= Imbalance_CustomMajorStrike &&
                                    _k < _PriceNUM - 1) ? 2 : 0
                                );
                            }
                        }
                    }

                    // Same single-side tests with _LastAskCumulate in place of _AskCumulate; here
                    // only the ask flag carries the _k > 0 condition.
                    if (Calculatemode == 1)
                    {
                        if (_LastAskCumulate == 0 || _BidCumulate == 0)
                        {
                            if (_LastAskCumulate + _BidCumulate != 0)

                            {
                                Imbalance_Set
                                (
                                1,
                                (_BidCumulate == 0 &&
                                    _LastAskCumulate >= Imbalance_CustomMajorStrike &&
                                    _k > 0) ? 1 : 0
                                );

                                Imbalance_Set
                                (
                                2,
                                (_LastAskCumulate == 0 &&
                                    _BidCumulate >= Imbalance_CustomMajorStrike) ? 2 : 0
                                );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the imbalance marks for one cell bounded by (CX, SY)–(CX2, SY2) onto ClusterImg
        /// from the current flags. With foreground 0 it draws the corner marks. With foreground 1
        /// it draws the borders, plus the marks for chart types "6" to "9". When both flags are
        /// set, the ask colour and ask placement are used.
        /// </summary>
        public void Indicators_Background_Apply
        (
            ref ICanvas ClusterImg, 
            int CX,
            int SY,
            int CX2,
            int SY2, 
            int iwidth,
            int iheight,
            int foreground = 0
        )
        {
            int j;

            if (IDX == -1)
                return;

            if (Is_Imbalance_Applied() != 0)
            {
                var is_Ask = (Is_Imbalance_Applied() & 1) == 1;
                var Clr = is_Ask ? Imbalance_Color_ASK : Imbalance_Color_BID;
                var dx = 0;
                var dx1 = 0;
                var dx2 = 0;
                var dy1 = 0;

                // In Calculatemode other than 0, an ask imbalance is drawn one row higher, since
                // dy1 = PRICE_HEIGHT is subtracted from every y.
                if (Calculatemode != 0 & is_Ask == true) dy1 = Workspace.PRICE_HEIGHT;

                // Horizontal adjustments per chart type: dx moves the border's left edge, dx1 its
                // right edge, and dx2 the anchor of the corner marks. For "3" an ask goes in the
                // left half and a bid in the right half; e.g. CX 100 and CX2 140 give ask 100–120
                // and bid 120–140.
                if (Workspace.CURRENT_CHARTTYPE == "3")
                {
                    dx = 0;
                    dx1 = 0;
                    if (is_Ask == true)
                        dx1 = -1 * (CX2 - CX) / 2;
                    else
                        dx = (CX2 - CX) / 2;
                    dx2 = dx1;
                }

                // For "4" both sides use the left half.
                if (Workspace.CURRENT_CHARTTYPE == "4")
                {
                    dx = 0;
                    dx1 = -1 * (CX2 - CX) / 2;
                    dx2 = dx1;
                }

                // For "6", "8" and "9" the halves swap: ask goes in the right half with marks at
                // the cell's right edge, and bid in the left half.
                if (Workspace.CURRENT_CHARTTYPE == "6" ||
                    Workspace.CURRENT_CHARTTYPE == "8" ||
                    Workspace.CURRENT_CHARTTYPE == "9")
                {
                    dx = 0;
                    dx1 = 0;
                    if (is_Ask == true)
                    {
                        dx = (CX2 - CX) / 2;
                        dx2 = 0;
                    }
                    else
                    {
                        dx1 = -1 * (CX2 - CX) / 2;
                        dx2 = dx1;
                    }
                }

                if (foreground == 0 ||
                    (foreground == 1 && (Workspace.CURRENT_CHARTTYPE == "6" ||
                            Workspace.CURRENT_CHARTTYPE == "7" ||
                            Workspace.CURRENT_CHARTTYPE == "8" ||
                            Workspace.CURRENT_CHARTTYPE == "9"))
                   )
                {

                    if (Imbalance_Mark == true)
                    {
                        // Mark size is a third of the row height in integer pixels; e.g. SY 0 and
                        // SY2 17 give pips 18 and wl 6.
                        var pips = (SY2 - SY + 1);

                        var wl = (Imbalance_Mark == true) ? pips * 2 / 6 : iwidth;

                        // Each step draws a line leftwards from the right edge that is one pixel
                        // shorter than the last, moving away from the top or bottom. Together the
                        // lines form a triangle of wl pixels per side in that corner.
                        for (j = 0; j < wl; j++)
                        {
                            // With Calculatemode not 0, the triangle sits in the bottom corner for
                            // ask and the top corner for bid; in mode 0 both corners are drawn
                            // whichever side is flagged.
                            if (Calculatemode != 0)
                            {
                                if (is_Ask == true)
                                    LineHorizontal(ref ClusterImg, CX2 - 1 + dx2, (SY2 - j - 1) - dy1, CX2 - wl + j - 1 + dx2, (SY2 - j - 1) - dy1, Clr);
                                else
                                    LineHorizontal(ref ClusterImg, CX2 - 1 + dx2, (SY + j + 1) - dy1, CX2 - wl + j - 1 + dx2, (SY + j + 1) - dy1, Clr);
                            }
                            else
                            {
                                LineHorizontal(ref ClusterImg, CX2 - 1 + dx2, (SY2 - j - 1) - dy1, CX2 - wl + j - 1 + dx2, (SY2 - j - 1) - dy1, Clr);
                                LineHorizontal(ref ClusterImg, CX2 - 1 + dx2, (SY + j + 1) - dy1, CX2 - wl + j - 1 + dx2, (SY + j + 1) - dy1, Clr);
                            }
                        }
                    }
                }

                // Borders are drawn only in the foreground pass: the outer one along the offset
                // cell edges, the inner one a pixel inside it.
                if (foreground == 1)
                {
                    if (Imbalance_OutBorder == true)
                        Rectangle(ref ClusterImg, CX + dx, SY - dy1, CX2 + dx1, SY2 - dy1, Clr);
                    if (Imbalance_InBorder == true)
                        Rectangle(ref ClusterImg, CX + 1 + dx, SY + 1 - dy1, CX2 - 1 + dx1, SY2 - 1 - dy1, Clr);
                }
            }
        }

        /// <summary>
        /// Foreground pass: runs the background routine with foreground 1, so borders are drawn
        /// over the cell contents.
        /// </summary>
        public void Indicators_Foreground_Apply
        (
            ref ICanvas ClusterImg,
            int CX,
            int SY,
            int CX2,
            int SY2,
            int iwidth,
            int iheight
        )
        {
                Indicators_Background_Apply(ref ClusterImg, CX, SY, CX2, SY2, iwidth, iheight, 1);
        }

        /// <summary>
        /// Restores the imbalance thresholds to defaults, sets the maximum to the major default and
        /// re-clamps them. It then resets the profile window to start today and last one day,
        /// clears the tip and refreshes the profile widths.
        /// </summary>
        public void ResetIndicatorsData ()
        {
            Imbalance_CustomMinorStrike = Imbalance_DefaultMinor_Value;
            Imbalance_CustomMajorStrike = Imbalance_DefaultMajor_Value;
            Imbalance_CustomMaxStrike = Imbalance_CustomMajorStrike;
            Imbalance_Init_Indicator();
            // Subtracting the current hour and minute moves the start into the first minute of
            // today, with seconds kept; the stop is one day later.
            MP_startdate=DateTime.Now;
            MP_startdate = MP_startdate.AddHours(-MP_startdate.Hour);
            MP_startdate = MP_startdate.AddMinutes(-MP_startdate.Minute);
            MP_stopdate=MP_startdate;
            MP_stopdate = MP_stopdate.AddDays(1);
            MarketProfileTip = null;
            MarketProfile_Init_Indicator();
        }

        /// <summary>
        /// Profiles take no width unless shown; the configured width applies only to visible ones.
        /// </summary>
        public void MarketProfile_Init_Indicator()
        {
            VolumeProfile_ActualWidth = 0;
            DeltaProfile_ActualWidth = 0;
            if (VolumeProfile_Show_onTheChart == true)
                VolumeProfile_ActualWidth = VolumeProfile_width;
            if (DeltaProfile_Show_onTheChart == true)
                DeltaProfile_ActualWidth = DeltaProfile_width;

        }

        /// <summary>
        /// Sets the profile window [MP_startdate, MP_stopdate) from the newest bar's open time
        /// according to ProfilePeriod. Other period values keep the previous window. All three
        /// profile builders then filter bars and ticks by this window.
        /// </summary>
        public void CalculateStartStopDate()
        {
 
            if (IDX == -1)
                return;

            DateTime t;
            int k;

            if (ProfilePeriod == 1) // one day 
               {
                  k=ClusterINDEX(IDX);
                  t = Clusters[k].opentime;
                  MP_startdate = new DateTime(t.Year, t.Month, t.Day, 0, 0, 0);
                  MP_stopdate=MP_startdate.AddDays(1);
               }

            // The week starts on Monday: Sunday (0) is mapped to 7 and z-1 days are subtracted.
            // E.g. a Wednesday (3) goes back 2 days and a Sunday back 6; the stop is 7 days after
            // the start.
            if (ProfilePeriod == 2) // week 
               {
                  k=ClusterINDEX(IDX);
                  t = Clusters[k].opentime;
                  MP_startdate = new DateTime(t.Year, t.Month, t.Day, 0, 0, 0);
                  MP_stopdate=MP_startdate.AddDays(1);
                  var z = (int)t.DayOfWeek; if (z==0) z=7;
                  MP_startdate = MP_startdate.AddDays(0 - (z-1));
                  MP_stopdate=MP_startdate.AddDays(7);
               }

            // Custom period runs from the set hour and minute on the newest bar's day up to the
            // following midnight.
            if (ProfilePeriod == 4) // Custom Period  
               {
                  k=ClusterINDEX(IDX);
                  t = Clusters[k].opentime;
                  MP_startdate = new DateTime(t.Year, t.Month, t.Day, 0, 0, 0);
                  MP_stopdate=MP_startdate.AddDays(1);
                  MP_startdate=MP_startdate.AddHours(CustomStartHour)
                                           .AddMinutes(CustomStartMin);        
               }

            // Whole history runs from the first bar's open to the newest bar's open plus one
            // timeframe, with CURRENT_TIMEFRAME read as a count of minutes.
            if (ProfilePeriod==3)
               {
                  k=ClusterINDEX(0);
                  MP_startdate = Clusters[k].opentime;
                  k=ClusterINDEX(IDX);
                  MP_stopdate=Clusters[k].opentime;
                  MP_stopdate=MP_stopdate.AddMinutes(StringToInteger(Workspace.CURRENT_TIMEFRAME));
               }

           MarketProfilePoint_Tip();
        }

        /// <summary>
        /// Builds LastLoadedProfile, the per-price ask/bid totals of every bar inside the window
        /// that opened before last_loaded. It always recomputes the window first, even when no
        /// profile is shown. After a full scan it stamps opentime with last_loaded, and
        /// RecalculateMarketProfile starts from that.
        /// </summary>
        public void RecalculateLastLoadedProfile()
        {
            if (IDX == -1)
                return;

            CalculateStartStopDate();

            if (VolumeProfile_Show_onTheChart == false && DeltaProfile_Show_onTheChart == false)
                return;

            if (IDX == -1)
                return;

            int j, k = 0;

            // Starts from 100 zeroed slots; a zero price marks the end of the used slots, which
            // fill from the front.
            ArrayResize(ref LastLoadedProfile.prices, 100);
            ArrayFill(ref LastLoadedProfile.prices,0,100,0);

            ArrayResize(ref LastLoadedProfile.ask, 100);
            ArrayFill(ref LastLoadedProfile.ask,0,100,0);

            ArrayResize(ref LastLoadedProfile.bid, 100);
            ArrayFill(ref LastLoadedProfile.bid,0,100,0);

            LastLoadedProfile.opentime = DateTime.MinValue;

            var askVolume = 0;
            var bidVolume = 0;

            int o;
            double p, prp;
            int i;

            var ppsask = 0;
            var ppsbid = 0;

            while (k <= IDX)
            {
                j = ClusterINDEX(k);
                // An index past the loaded clusters stops the build and leaves opentime at
                // DateTime.MinValue.
                if (j >= ArraySize(Clusters))
                    return;

                // Counts the tick rows from low to high inclusive; e.g. high 101.00, low 100.00
                // and tick 0.25 give 1 + 4 = 5.
                i = (int)(1 + MathRound(NormalizeDouble(Clusters[j].high - Clusters[j].low, DigitsAfterComa) / Workspace.TickSize));

                var timeofcluster = Clusters[j].opentime;

                if (timeofcluster < MP_startdate)
                {
                    k++;
                    continue;
                }

                if (timeofcluster >= MP_stopdate)
                {
                    k++;
                    continue;
                }

                // Bars are walked by k, and the first one opening at or after last_loaded ends the
                // scan; later bars are added by RecalculateMarketProfile.
                if (timeofcluster>=last_loaded)
                {
                    break;
                }

                p = Clusters[j].high;

                // Walks down from the high one tick per step, summing volumes until the next tick
                // has a different GroupPriceValue or the low is reached. The sum is then booked
                // under the current group; e.g. with groups two ticks wide, each booking carries
                // two ticks of volume.
                for (o = 0; o < i; o++)
                {
                    getVolumeByPrice(j, p, ref askVolume, ref bidVolume);

                    ppsask = ppsask + askVolume;
                    ppsbid = ppsbid + bidVolume;

                    prp = NormalizeDouble(p - Workspace.TickSize, DigitsAfterComa);

                    if (GroupPriceValue(prp) != GroupPriceValue(p) || o == i - 1 )
                    {
                        var Z = ArraySize(LastLoadedProfile.prices); 
                        int firstused;

                        // Linear search: adds into the slot whose price equals the group, or stops
                        // at the first empty slot.
                        for (firstused = 0; firstused < Z; firstused++)
                        {
                            if (LastLoadedProfile.prices[firstused] == GroupPriceValue(p))
                            {
                                LastLoadedProfile.ask[firstused] = LastLoadedProfile.ask[firstused] + ppsask;
                                LastLoadedProfile.bid[firstused] = LastLoadedProfile.bid[firstused] + ppsbid;
                                break;
                            }
                            if (LastLoadedProfile.prices[firstused] == 0)
                            {
                                break;
                            }
                        }

                        // When all slots are used and none matched, all three arrays grow by 40
                        // zeroed slots and the first new one is used.
                        if (firstused >= Z)
                        {      
                            ArrayResize(ref LastLoadedProfile.prices, firstused + 40);
                            ArrayResize(ref LastLoadedProfile.ask, firstused + 40);
                            ArrayResize(ref LastLoadedProfile.bid, firstused + 40);

                            ArrayFill(ref LastLoadedProfile.prices, firstused, 40, 0); 
                            ArrayFill(ref LastLoadedProfile.ask, firstused, 40, 0);
                            ArrayFill(ref LastLoadedProfile.bid, firstused, 40, 0);
                        }

                        // A new group is written into the empty slot; an existing group was
                        // already added to during the search.
                        if (LastLoadedProfile.prices[firstused] == 0)
                        {
                            LastLoadedProfile.prices[firstused] = GroupPriceValue(p);
                            LastLoadedProfile.ask[firstused] = ppsask;
                            LastLoadedProfile.bid[firstused] = ppsbid;
                        }

                        // The sums restart for the next group.
                        ppsask = 0;
                        ppsbid = 0;
                    }

                    p = prp;
                }

                k++;
            }

            LastLoadedProfile.opentime = last_loaded;
        }

        /// <summary>
        /// Rebuilds MarketProfile as a copy of LastLoadedProfile plus the bars inside the window
        /// opening at or after last_loaded, using the same walk and slot rules.
        /// MarketProfile.opentime follows the last bar added.
        /// </summary>
        public void RecalculateMarketProfile()
        {
            if (IDX == -1)
                return;

            CalculateStartStopDate();

            if (VolumeProfile_Show_onTheChart == false && DeltaProfile_Show_onTheChart == false)
                return;

            
            if (IDX == -1)
                return;


            int j, k = 0;

            // Values are copied into resized arrays of MarketProfile's own, so later additions
            // leave LastLoadedProfile's totals unchanged.
            ArrayResize(ref MarketProfile.prices, ArraySize(LastLoadedProfile.prices));
            Array.Copy(LastLoadedProfile.prices, MarketProfile.prices, ArraySize(LastLoadedProfile.prices));
            ArrayResize(ref MarketProfile.ask, ArraySize(LastLoadedProfile.ask));
            ArrayResize(ref MarketProfile.bid, ArraySize(LastLoadedProfile.bid));
            Array.Copy(LastLoadedProfile.ask, MarketProfile.ask, ArraySize(LastLoadedProfile.ask));
            Array.Copy(LastLoadedProfile.bid, MarketProfile.bid, ArraySize(LastLoadedProfile.bid));

            MarketProfile.opentime = LastLoadedProfile.opentime;

            var askVolume = 0;
            var bidVolume = 0;

            int o;
            double p, prp;
            int i;

            var ppsask = 0;
            var ppsbid = 0;

            while (k <= IDX)
            {
                j = ClusterINDEX(k);
                if (j >= ArraySize(Clusters))
                    return;

                i = (int)(1 + MathRound(NormalizeDouble(Clusters[j].high - Clusters[j].low, DigitsAfterComa) / Workspace.TickSize));

                var timeofcluster = Clusters[j].opentime;

                // Skips bars already counted in the copied totals (before last_loaded) and bars
                // older than the last one added so far.
                if (timeofcluster < last_loaded || timeofcluster < MarketProfile.opentime)
                {
                    k++;
                    continue;
                }

                if (timeofcluster < MP_startdate)
                {
                    k++;
                    continue;
                }

                if (timeofcluster >= MP_stopdate)
                {
                    k++;
                    continue;
                }

                // Records the bar being added, so older bars met later in the walk are skipped.
                MarketProfile.opentime = timeofcluster;

                p = Clusters[j].high;

                for (o = 0; o < i; o++)
                {
                    getVolumeByPrice(j, p, ref askVolume, ref bidVolume);

                    ppsask = ppsask + askVolume;
                    ppsbid = ppsbid + bidVolume;

                    prp = NormalizeDouble(p - Workspace.TickSize, DigitsAfterComa);

                    if (GroupPriceValue(prp) != GroupPriceValue(p) || o == i - 1 )
                    {
                        var Z = ArraySize(MarketProfile.prices); 
                        int firstused;

                        for (firstused = 0; firstused < Z; firstused++)
                        {
                            if (MarketProfile.prices[firstused] == GroupPriceValue(p))
                            {
                                MarketProfile.ask[firstused] = MarketProfile.ask[firstused] + ppsask;
                                MarketProfile.bid[firstused] = MarketProfile.bid[firstused] + ppsbid;
                                break;
                            }
                            if (MarketProfile.prices[firstused] == 0)
                            {
                                break;
                            }
                        }

                        if (firstused >= Z)
                        {      
                            ArrayResize(ref MarketProfile.prices, firstused + 40);
                            ArrayResize(ref MarketProfile.ask, firstused + 40);
                            ArrayResize(ref MarketProfile.bid, firstused + 40);

                            ArrayFill(ref MarketProfile.prices, firstused, 40, 0); 
                            ArrayFill(ref MarketProfile.ask, firstused, 40, 0);
                            ArrayFill(ref MarketProfile.bid, firstused, 40, 0);
                        }

                        if (MarketProfile.prices[firstused] == 0)
                        {
                            MarketProfile.prices[firstused] = GroupPriceValue(p);
                            MarketProfile.ask[firstused] = ppsask;
                            MarketProfile.bid[firstused] = ppsbid;
                        }

                        ppsask = 0;
                        ppsbid = 0;
                    }

                    p = prp;
                }

                k++;
            }
        }

        /// <summary>
        /// Adds a live ask/bid delta at one price into MarketProfile when the given open time is
        /// inside the window. It uses the same slot search and growth as the builders, so a new
        /// price group takes the first empty slot.
        /// </summary>
        public void MarketProfileOnlineData(DateTime opentime, double price, long deltaAsk, long deltaBid)
        {
            if (IDX == -1) return;

            if (VolumeProfile_Show_onTheChart == false && DeltaProfile_Show_onTheChart == false)
                return;

            if (opentime < MP_startdate)
            {
                return;
            }

            if (opentime >= MP_stopdate)
            {
                return;
            }

            int firstused = 0;
            var Z = ArraySize(MarketProfile.prices);

            for (firstused = 0; firstused < Z; firstused++)
            {
                if (MarketProfile.prices[firstused] == GroupPriceValue(price))
                {
                    MarketProfile.ask[firstused] = MarketProfile.ask[firstused] + deltaAsk;
                    MarketProfile.bid[firstused] = MarketProfile.bid[firstused] + deltaBid;
                    break;
                }
                if (MarketProfile.prices[firstused] == 0)
                {
                    break;
                }
            }

            if (firstused >= Z)
            {
                ArrayResize(ref MarketProfile.prices, firstused + 40);
                ArrayResize(ref MarketProfile.ask, firstused + 40);
                ArrayResize(ref MarketProfile.bid, firstused + 40);

                ArrayFill(ref MarketProfile.prices, firstused, 40, 0);
                ArrayFill(ref MarketProfile.ask, firstused, 40, 0);
                ArrayFill(ref MarketProfile.bid, firstused, 40, 0);
            }

            if (MarketProfile.prices[firstused] == 0)
            {
                MarketProfile.prices[firstused] = GroupPriceValue(price);
                MarketProfile.ask[firstused] = deltaAsk;
                MarketProfile.bid[firstused] = deltaBid;
            }

        }

    } //end of partial class MainPage :ContentPage
} //end of namespace TorraVia
