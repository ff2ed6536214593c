/*
 * Holds the chart page's helper code: preset zoom cycling, packing and blending of 32-bit colours,
 * thin wrappers over the MAUI ICanvas for lines, rectangles and aligned text, array/string/number
 * conversions, and the handlers for instrument and timeframe selection. Most of it reads and
 * writes the static MainPage.Workspace, which holds zoom levels, cluster sizes, scroll offsets,
 * chart type and timeframe. The selection handlers pick the instrument code or timeframe and the
 * tick multiplier, reset chart state, then call DrawBG and SetData to reload from StartDate.
 * PreDefinedSettings changes the sizes, regenerates clusters, recentres both offsets and redraws.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Globalization;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using System.Net.NetworkInformation;
using LukeMauiFilePicker;
using Microsoft.Maui.Storage;


namespace TorraVia;

public partial class MainPage : ContentPage
{   
	/// <summary>
	/// Each call applies the preset chosen by PreDefined_Mode and then advances the mode, so
	/// repeated calls cycle 0→1→2→3→4→5→0. The cluster under the view centre, or the live cluster
	/// IDX when following live data, stays centred across the size change.
	/// </summary>
	public void PreDefinedSettings()
	{
		double close = 0;
		// Finds the cluster index under the horizontal centre of the view, e.g. OffsetX=1000,
		// Width=800, BAR_CLUSTER_WIDTH=40 gives (1000+400)/40 = 35.
		int idx = (MainPage.Workspace.OffsetX + MainPage.Workspace.Width / 2) / MainPage.Workspace.BAR_CLUSTER_WIDTH;
		// When the last cluster IDX is within the visible span and the chart is following live
		// data, it becomes the anchor instead of the centre cluster.
		if (MainPage.Workspace.OffsetX < IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH && MainPage.Workspace.OffsetX + MainPage.Workspace.Width > IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH)
		{
			if (Online_Interactive)
			{
				idx = IDX;
			}
		}
		// Clamps the anchor so no index past the last cluster is looked up.
		if (idx > IDX) { idx = IDX; }
		// The anchor's close is read before the sizes change and is used below to centre the view
		// vertically.
		close = Clusters[ClusterINDEX(idx)].close;

		// Presets as (HorizontZoom, VerticalZoom, FontSize): mode 0 = 17/6/13, 1 = 15/5/12, 2 =
		// 13/4/11, 3 = 10/4/11, 4 = 8/3/12, 5 = 20/7/14; each step below zoom 20 narrows clusters
		// by ChartTypeMultiplier pixels, and each step below 7 lowers PRICE_HEIGHT by 2.
		if (PreDefined_Mode == 0)
		{
			MainPage.Workspace.HorizontZoom = 17;
			MainPage.Workspace.VerticalZoom = 6;
			MainPage.Workspace.FontSize = 13;
			// E.g. zoom 17 with multiplier 2 gives DEFAULT_BAR_CLUSTER_WIDTH − 6, and VerticalZoom
			// 6 gives DEFAULT_PRICE_HEIGHT − 2.
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		if (PreDefined_Mode == 2)
		{
			MainPage.Workspace.HorizontZoom = 13;
			MainPage.Workspace.VerticalZoom = 4;
			MainPage.Workspace.FontSize = 11;
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		if (PreDefined_Mode == 1)
		{
			MainPage.Workspace.HorizontZoom = 15;
			MainPage.Workspace.VerticalZoom = 5;
			MainPage.Workspace.FontSize = 12;
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		if (PreDefined_Mode == 5)
		{
			MainPage.Workspace.HorizontZoom = 20;
			MainPage.Workspace.VerticalZoom = 7;
			MainPage.Workspace.FontSize = 14;
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		if (PreDefined_Mode == 4)
		{
			MainPage.Workspace.HorizontZoom = 8;
			MainPage.Workspace.VerticalZoom = 3;
			MainPage.Workspace.FontSize = 12;
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		if (PreDefined_Mode == 3)
		{
			MainPage.Workspace.HorizontZoom = 10;
			MainPage.Workspace.VerticalZoom = 4;
			MainPage.Workspace.FontSize = 11;
			MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom) * ChartTypeMultiplier();
			MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;
		}
		// Chart types other than 1, 2, 5 and 7 get double width, applied on top of the preset
		// formula.
		if (MainPage.Workspace.CURRENT_CHARTTYPE != "1" &&
			MainPage.Workspace.CURRENT_CHARTTYPE != "2" &&
			MainPage.Workspace.CURRENT_CHARTTYPE != "5" &&
			MainPage.Workspace.CURRENT_CHARTTYPE != "7")
		{
			MainPage.Workspace.BAR_CLUSTER_WIDTH *= 2;
		}
		// Each zoom label is updated only when it exists.
		if (WidthLevel_Label is not null) { WidthLevel_Label.Text = MainPage.Workspace.HorizontZoom.ToString(); }
		if (HeightLevel_Label is not null) { HeightLevel_Label.Text = MainPage.Workspace.VerticalZoom.ToString(); }
		if (FontLevel_Label is not null) { FontLevel_Label.Text = MainPage.Workspace.FontSize.ToString(); }

		// Clusters are rebuilt with the new widths before the offsets are recomputed, because
		// OffsetX depends on BAR_CLUSTER_WIDTH.
		RegenerateClusters(0, IDX);
		// Puts the anchor's left edge at the view centre, e.g. idx 35, new width 30, Width 800
		// gives 1050 − 400 = 650; it is then limited to the last cluster and to zero.
		MainPage.Workspace.OffsetX = idx * MainPage.Workspace.BAR_CLUSTER_WIDTH - MainPage.Workspace.Width / 2;
		if (MainPage.Workspace.OffsetX > IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH)
		{
			MainPage.Workspace.OffsetX = IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH - MainPage.Workspace.Width / 2;
		}
		if (MainPage.Workspace.OffsetX < 0) { MainPage.Workspace.OffsetX = 0; }
		DrawBG();
		PricePanel(1);
		// Counts ticks from HighestPrice down to close plus one tick and scales by PRICE_HEIGHT,
		// less half the view height, so the close row lands mid-view; e.g. HighestPrice 100.50,
		// close 100.25, ticksize 0.25 gives 2 ticks, so OffsetY = 2·PRICE_HEIGHT − Height/2.
		MainPage.Workspace.OffsetY = (int)(MainPage.Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(MainPage.Workspace.HighestPrice - close + ticksize, DigitsAfterComa) / ticksize) - MainPage.Workspace.Height / 2);
		ReDrawChart(1);
		// Anchoring on a historical cluster switches live following off and shows the AutoMode
		// control.
		if (idx != IDX) { AutoMode.IsVisible = true; Online_Interactive = false; }
		PreDefined_Mode = (PreDefined_Mode + 1) % 6;
	}
	private void PriceBg_SizeChanged(object sender, EventArgs e)
	{
		TorraVia_SizeChanged(sender, e);
	}
	/// <summary>
	/// Chart types 3, 4, 6, 8 and 9 return 2, others 1; this doubles how much each zoom step
	/// narrows a cluster.
	/// </summary>
	public int ChartTypeMultiplier()
	{
		if(MainPage.Workspace.CURRENT_CHARTTYPE == "6" || MainPage.Workspace.CURRENT_CHARTTYPE == "3" || MainPage.Workspace.CURRENT_CHARTTYPE == "4" || MainPage.Workspace.CURRENT_CHARTTYPE == "8" || MainPage.Workspace.CURRENT_CHARTTYPE == "9") { return 2; } else { return 1;}
	}
	public int Period_To_Minutes()
	{
		return 0;
	}
	/// <summary>
	/// Colours are packed as 0xAARRGGBB: blue in the low byte, then green, red, and alpha in the
	/// top byte.
	/// </summary>
	public void Color_ToRGB(uint aColor, ref uint aR, ref uint aG, ref uint aB)
	{
		aR = Color_GetR(aColor);
		aG = Color_GetG(aColor);
		aB = Color_GetB(aColor);
	}
	public uint Color_GetB(uint aColor)
	{
		return (aColor) & 255;
	}
	public uint Color_GetG(uint aColor)
	{
		return (aColor >> 8) & 255;
	}
	public uint Color_GetR(uint aColor)
	{
		return (aColor >> 16) & 255;
	}
	public uint Color_GetA(uint aColor)
	{
		return (aColor >> 24);
	}
	/// <summary>
	/// The parameter named aB lands in bits 16–23, which Color_GetR reads, and aR lands in the low
	/// byte, so callers pass red last, as find_gradient_color does.
	/// </summary>
	public uint RGBToColor(uint aR, uint aG, uint aB)
	{
		uint color = 0;
		color = aB; color <<= 8; color |= aG; color <<= 8; color |= aR; return (color);
	}
	/// <summary>
	/// Interpolates linearly from Color1 at min(start, stop) to Color2 at max; values above the max
	/// are clamped and each channel is limited to 0..255. E.g. red 200→100 over 0..10 at 5: rc =
	/// 100, r = 200 − 100·5/10 = 150. When start equals stop, all channels stay 0.
	/// </summary>
	public uint find_gradient_color(uint Color1, uint Color2, int start_value, int stop_value, int cur_value)
	{
		int r = 0, g = 0, b = 0, min_color, max_color;
		double abs_val;
		uint color;
		int rc, gc, bc;
		min_color = start_value < stop_value ? start_value : stop_value; max_color = start_value >= stop_value ? start_value : stop_value;
		abs_val = System.Math.Abs(max_color - min_color);
		if (cur_value > max_color) { cur_value = max_color; }
		rc = ((int)Color_GetR(Color1) - (int)Color_GetR(Color2));
		gc = ((int)Color_GetG(Color1) - (int)Color_GetG(Color2));
		bc = ((int)Color_GetB(Color1) - (int)Color_GetB(Color2));
		if (abs_val > 0)
		{
			r = (int)Color_GetR(Color1) - (System.Convert.ToInt32((rc * (cur_value - min_color)) / abs_val));
			g = (int)Color_GetG(Color1) - (System.Convert.ToInt32((gc * (cur_value - min_color)) / abs_val));
			b = (int)Color_GetB(Color1) - (System.Convert.ToInt32((bc * (cur_value - min_color)) / abs_val));
		}
		if (r < 0) { r = 0; }
		if (g < 0) { g = 0; }
		if (b < 0) { b = 0; }
		if (r > 255) { r = 255; }
		if (g > 255) { g = 255; }
		if (b > 255) { b = 255; }
		color = RGBToColor((uint)b, (uint)g, (uint)r);
		color = Color_ToARGB(color, 255);
		return (color);
	}
	/// <summary>
	/// Packs the bytes as 0xAARRGGBB, matching the Color_Get* readers.
	/// </summary>
	public static uint ARGB(byte a, byte r, byte g, byte b)
	{
		return Convert.ToUInt32((uint)a << 24 | (uint)r << 16 | (uint)g << 8 | b);
	}
	/// <summary>
	/// The half-pixel offset centres the 1-unit stroke on the pixel grid so the line covers one
	/// pixel row or column rather than two.
	/// </summary>
	public void Line(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr)
	{   
		dc.StrokeColor = Color.FromUint(clr);
		dc.StrokeSize = 1;
		dc.DrawLine(x1 + 0.5f, y1 + 0.5f, x2 + 0.5f, y2 + 0.5f);
	}

	/// <summary>
	/// Both variants ignore img_width and img_height and draw through Line.
	/// </summary>
	public void LineHorizontal(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr, int img_width = 0, int img_height = 0)
	{
		Line(ref dc, x1, y1, x2, y2, clr);
	}
	public void LineVertical(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr, int img_width = 0, int img_height = 0)
	{
		Line(ref dc, x1, y1, x2, y2, clr);
	}
	/// <summary>
	/// Uses a 1-on/1-off dash with whole-unit coordinates, without Line's half-pixel offset.
	/// </summary>
	public void LineDot(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr)
	{
		dc.StrokeColor = Color.FromUint(clr);
		dc.StrokeDashPattern = new float[] { 1, 1 };
		dc.StrokeSize = 1;
		dc.DrawLine(x1, y1, x2, y2);
	}
	/// <summary>
	/// Draws only a vertical segment at x1 from y1 to y2.
	/// </summary>
	public void LineVerticalDot(ref ICanvas dc, int x1, int y1, int y2, uint clr)
	{
		dc.StrokeColor = Color.FromUint(clr);
		dc.StrokeDashPattern = new float[] { 0.02f, 2.0f, 0.04f, 2.0f, 0.01f, 2.0f, 0.03f, 2.0f };
		dc.StrokeSize = 1;
		dc.DrawLine(x1, y1, x1, y2);
	}
	/// <summary>
	/// Corners may come in any order; the size is inclusive, e.g. x1=10, x2=5 gives x=5, width 6,
	/// so equal corners still fill one pixel.
	/// </summary>
	public void FillRectangle(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr)
	{
		Color dc2Clr = Color.FromUint(clr);
		dc.FillColor = dc2Clr;
		dc.FillRectangle(x1 < x2 ? x1 : x2, y1 < y2 ? y1 : y2, MathAbs(x2 - x1) + 1, MathAbs(y2 - y1) + 1);
	}
	public void Rectangle(ref ICanvas dc, int x1, int y1, int x2, int y2, uint clr)
	{
		dc.StrokeColor = Color.FromUint(clr);
		dc.StrokeSize = 1;
		dc.DrawRectangle(x1 < x2 ? x1 : x2, y1 < y2 ? y1 : y2, MathAbs(x2 - x1) + 1, MathAbs(y2 - y1) + 1);
	}
	/// <summary>
	/// Sorts the first count keys ascending in place and moves values to match. It keeps copies of
	/// the unsorted pairs, then for each original entry searches the sorted keys linearly for its
	/// new slot, so the cost grows with count squared.
	/// </summary>
	public void SortDictionary(ref long[] keys, ref int[] values, int count)
	{
		long[] tmp_keys = new long[1];
		int[] tmp_vals = new int[1];
		Array.Resize<long>(ref tmp_keys, keys.Count());
		Array.Resize<int>(ref tmp_vals, values.Count());
		Array.Copy(keys, tmp_keys, count);
		Array.Copy(values, tmp_vals, count);
		Array.Sort(keys, 0, count);
		for (int i = 0; i < count; i++)
		{
			int k;
			for (k = 0; k < count; k++)
			{
				if (keys[k] == tmp_keys[i])
				{
					break;
				}
			}
			if (k < count)
			{
				values[k] = tmp_vals[i];
			}
		}
	}

	public string IntegerToString(int a){   return System.Convert.ToString(a);}
	public string IntegerToString(long a){ return System.Convert.ToString(a); }
	/// <summary>
	/// The en-US format fixes the decimal point to '.', and "F" pads or rounds to decimals digits,
	/// e.g. 1.23456 with 2 gives "1.23".
	/// </summary>
	public string DoubleToString(double a, int decimals){
		var num_format = new CultureInfo("en-US", false).NumberFormat;
		num_format.NumberDecimalDigits = decimals;
		return (a.ToString("F",num_format));
	}

    /// <summary>
    /// Null and empty give 0; other non-numeric text makes Convert.ToInt64 throw.
    /// </summary>
    public long StringToInteger(string s){
		if(s == null) { return 0; }
		if(s == "") { return 0; }
        return System.Convert.ToInt64(s);
	}

	public void ArrayResize(ref uint[] Arr, int newsize){Array.Resize<uint>(ref Arr,newsize);} 
	/// <summary>
	/// Fills size elements starting at index elemnum.
	/// </summary>
	public void ArrayFill(ref uint[] Arr, int elemnum, int size, uint value){Array.Fill<uint>(Arr, value, elemnum, size);}

	public void ArrayResize(ref long[] Arr, int newsize){Array.Resize<long>(ref Arr,newsize);} 
	public void ArrayFill(ref long[] Arr, int elemnum, int size, long value){Array.Fill<long>(Arr, value, elemnum, size);}

	public void ArrayResize(ref double[] Arr, int newsize){Array.Resize<double>(ref Arr,newsize);} 
	public void ArrayFill(ref double[] Arr, int elemnum, int size, double value){Array.Fill<double>(Arr, value, elemnum, size);}

	public void ArrayResize(ref int[] Arr, int newsize){Array.Resize<int>(ref Arr,newsize);} 
	public void ArrayFill(ref int[] Arr, int elemnum, int size, int value){Array.Fill<int>(Arr, value, elemnum, size);}
	/// <summary>
	/// A null array counts as size 0.
	/// </summary>
	public int ArraySize(Array arr)
	{
		if (arr is null) { return 0; }
		return arr.Length;
	}
	public string StringSubstr(string s, int start, int count)
	{
		// Out-of-range start or count returns "" instead of throwing.
		try { return s.Substring(start, count); }
		catch { return ""; }
	}
	/// <summary>
	/// Returns the text from index count to the end; this overload does not catch range errors.
	/// </summary>
	public string StringSubstr(string s, int count)
	{
		return s.Substring(count);
	}

	public void UserNotAuthorized()
	{
		AccessDenied();
	}

	/// <summary>
	/// Text without a comma is parsed with the invariant culture, so '.' is the decimal point. Text
	/// with a comma has both '.' and ',' replaced by the current culture's currency decimal
	/// separator, e.g. "1,5" under en-US becomes "1.5". Otherwise it falls back to a plain
	/// current-culture convert, then to swapping comma and dot. Null or total failure gives 0.
	/// </summary>
	public double StringToDouble(string s)
	{
		char decimal_sep = Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0];
		double num = 0;
		try
		{
			if(s != null) {
				if(!s.Contains(",")) {
					num = double.Parse(s, CultureInfo.InvariantCulture);
				} else {
					num = System.Convert.ToDouble(s.Replace(".", decimal_sep.ToString()).Replace(",", decimal_sep.ToString()));
				}
			}
		}
		catch (System.Exception)
		{
			try
			{
				num = System.Convert.ToDouble(s);
			}
			catch
			{
				try
				{
					num = System.Convert.ToDouble(s.Replace(",", ";").Replace(".", ",").Replace(";", "."));
				}
				catch
				{
					return 0;
				}
			}
		}
		return (num);
	}
	public DateTime StringToTime(string d)
	{
		// Only the exact pattern with dots in the date is accepted; anything else throws
		// FormatException.
		return DateTime.ParseExact(d, "yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);
	}
	public double NormalizeDouble(double val, int num){return System.Math.Round(val, num);}
	/// <summary>
	/// Math.Round without a mode rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
	/// </summary>
	public double MathRound(double i){return System.Math.Round(i);}
	public long MathAbs(long v){return System.Math.Abs(v); }
	public void TextGetSize(ref ICanvas dc, string s, Font font, ref int text_width, ref int text_height)
	{
		// Measures at Workspace.FontSize and truncates both sizes to whole units.
		SizeF size = dc.GetStringSize(s, font, MainPage.Workspace.FontSize);
		text_width = (int)size.Width;
		text_height = (int)size.Height;
	}
	/// <summary>
	/// Flag 0x02 right-aligns so x is the right edge, 0x08 centres on x, and 0x10 moves y up by
	/// half the height minus one so the text centres vertically. Text is drawn in a box of its
	/// measured size; with both 0x02 and 0x08 set, both shifts apply and the alignment ends as
	/// Center.
	/// </summary>
	public void TextOut(ref ICanvas dc, Font font, string s, float x, float y, int flags, uint clr)
	{
		dc.Font = font;
		dc.FontColor = Color.FromUint(clr);
		dc.FontSize = MainPage.Workspace.FontSize;
		var stringSize = dc.GetStringSize(s, font, MainPage.Workspace.FontSize);
		var width = stringSize.Width;
		var height = stringSize.Height;
		HorizontalAlignment horz = HorizontalAlignment.Left;
		if((flags & 0x02) == 0x02)
		{
			x -= width;
			horz = HorizontalAlignment.Right;
		}
		if ((flags & 0x08) == 0x08)
		{
			x -= width /2;
			horz = HorizontalAlignment.Center;
		}
		VerticalAlignment vert = VerticalAlignment.Top;
		if ((flags & 0x10) == 0x10)
		{
			y -= (height/2 - 1);
			vert = VerticalAlignment.Center;
		}
		dc.DrawString(s, x, y, width, height, horz, vert);
	}


	public void TextOut(ref ICanvas dc, Font font, long n, float x, float y, int flags, uint clr)
	{
		TextOut(ref dc, font, IntegerToString(n), x, y, flags, clr);
	}

	/// <summary>
	/// Picks the instrument by matching codes followed by a space in the item text. Later checks
	/// override earlier ones, so "BANKNIFTY " also matches "NIFTY " but ends as BANKNIFTY.
	/// </summary>
	public void InstrumentList_SelectionChanged(object sender, EventArgs e)
	{
		if (InstrumentList.SelectedIndex == -1) { return; }
		if (InstrumentList.SelectedItem == null) { return; }
		HelloWindow.IsVisible = false;
		try
		{
			String itemText = InstrumentList.SelectedItem.ToString();

			// Starts at 1 so an instrument without an override keeps the plain tick size.
			MainPage.Workspace.TickMultiplier = 1;

			if (itemText.Contains("6A ")) { Instrument = "6A"; }
			if (itemText.Contains("6B ")) { Instrument = "6B"; }
			if (itemText.Contains("6C ")) { Instrument = "6C"; }
			if (itemText.Contains("6E ")) { Instrument = "6E"; }           
			if (itemText.Contains("6J ")) { Instrument = "6J"; }
			if (itemText.Contains("6S ")) { Instrument = "6S"; }
			if (itemText.Contains("6N ")) { Instrument = "6N"; }
			if (itemText.Contains("6M ")) { Instrument = "6M"; }
			if (itemText.Contains("ES ")) { Instrument = "ES"; }
			if (itemText.Contains("NQ ")) { Instrument = "NQ"; }
			if (itemText.Contains("YM ")) { Instrument = "YM"; }
			if (itemText.Contains("FDAX ")) { Instrument = "FDAX"; }
			if (itemText.Contains("FESX ")) { Instrument = "FESX"; }
			if (itemText.Contains("ZB ")) { Instrument = "ZB"; }          
			if (itemText.Contains("DX ")) { Instrument = "DX"; }
               
			if (itemText.Contains("GC ")) { Instrument = "GC"; }
			if (itemText.Contains("SI ")) { Instrument = "SI"; }
			if (itemText.Contains("CL ")) { Instrument = "CL"; }
			if (itemText.Contains("BRN ")) { Instrument = "BRN"; }
			if (itemText.Contains("NG ")) { Instrument = "NG"; }
			if (itemText.Contains("HG ")) { Instrument = "HG"; }
			if (itemText.Contains("ZW ")) { Instrument = "ZW"; }
			if (itemText.Contains("BTC ")) { Instrument = "BTC"; }
			if (itemText.Contains("MBT ")) { Instrument = "MBT"; }
			if (itemText.Contains("ETH ")) { Instrument = "ETH"; }
			if (itemText.Contains("NIFTY ")) { Instrument = "NIFTY"; }
			if (itemText.Contains("BANKNIFTY ")) { Instrument = "BANKNIFTY"; }

			// Separator items containing "--" show the welcome window and return before any reset,
			// though Instrument may already have changed.
			if (itemText.Contains("--")) { HelloWindowVisible(); return; }

			// The tick multiplier is 10 for reversed 6S, 6C and 6J, 5 for reversed 6M and 100 for
			// NIFTY and BANKNIFTY; other instruments clear ForceRoundIncomingPrice.
			if ((Instrument == "6S" && MainPage.Workspace.Reverse_6S_to_USDCHF) ||
				(Instrument == "6C" && MainPage.Workspace.Reverse_6C_to_USDCAD))
			{
				MainPage.Workspace.TickMultiplier = 10;
			}
			else if (Instrument == "6J" && MainPage.Workspace.Reverse_6J_to_USDJPY)
			{
				MainPage.Workspace.TickMultiplier = 10;
			}
			else if (Instrument == "6M" && MainPage.Workspace.Reverse_6M_to_USDMXN)
			{
				MainPage.Workspace.TickMultiplier = 5;
			}
			else { ForceRoundIncomingPrice = 0; }
			if(Instrument == "NIFTY") { MainPage.Workspace.TickMultiplier = 100; }
			if(Instrument == "BANKNIFTY") { MainPage.Workspace.TickMultiplier = 100; }

			TickMultiplier_LabelValue();

			// All three loaders are told to stop before the chart data is reset under them.
			STOP_DATA_LOADING = true;
			STOP_ASYNC_LOADING = true;
			STOP_STREAM_LOADING = true;
			                        
            // Cuts StartDate back to midnight by subtracting its hour, minute and second.
            DateTime dt2 = MainPage.Workspace.StartDate.AddHours(0 - MainPage.Workspace.StartDate.Hour); dt2 = dt2.AddMinutes(0 - MainPage.Workspace.StartDate.Minute); MainPage.Workspace.StartDate = dt2.AddSeconds(0 - MainPage.Workspace.StartDate.Second);
			try
			{
				// Any failure while stopping the timer is ignored so the reset still runs.
				getdata_timer.Stop();
			}
			catch { }
			ResetChartData();

			// Drops user objects and resets the last-minute buffers to 40 zeroed slots.
			Array.Resize<CustomObjects>(ref MyObjects, 0);

			LastMinute.opentime = DateTime.MinValue; LastMinute.total_ask = 0; LastMinute.total_bid = 0;
			ArrayResize(ref LastMinute.prices, 40); ArrayFill(ref LastMinute.prices, 0, 40, 0);
			ArrayResize(ref LastMinute.ask, 40); ArrayFill(ref LastMinute.ask, 0, 40, 0);
			ArrayResize(ref LastMinute.bid, 40); ArrayFill(ref LastMinute.bid, 0, 40, 0);

			// The client id runs 1..9000 and is zero-padded to four digits, e.g. 42 gives
			// "CDPF0042".
			evralor_clientid++; if (evralor_clientid > 9000) { evralor_clientid = 1; }
			evralor_client = "CDPF" + evralor_clientid.ToString("D4");

			FuturesName = "";
			Online_Interactive = true;
			AutoMode.IsVisible = false;
			DrawBG();
			SetData(MainPage.Workspace.StartDate);
			var tf = "";
			// Title label: under 60 minutes gives "M"+minutes, otherwise "H"+whole hours, with
			// 1440 and 10080 overridden to D1 and W1; e.g. 240 gives "H4" and a custom 90 gives
			// "H1".
			if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) < 60) { tf = "M" + MainPage.Workspace.CURRENT_TIMEFRAME; }
			if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) >= 60) { tf = "H" + (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) / 60).ToString(); }
			if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) == 1440) { tf = "D1"; }
			if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) == 10080) { tf = "W1"; }
			if (Instrument != "") { Title = Instrument + ", " + tf; }
		}
		catch { }
		return;
	}
	/// <summary>
	/// Maps the item label to minutes stored as a string; "Custom" uses TimeFrame_in_Minutes.
	/// Unlike the instrument handler, this one clears STOP_DATA_LOADING and keeps the timer, user
	/// objects and client id.
	/// </summary>
	private void TimeFrameList_SelectionChanged(object sender, EventArgs e)
	{
		if (TimeFrameList.SelectedIndex == -1) { return; }
		String itemText = TimeFrameList.SelectedItem.ToString();

		if (itemText.Contains("M1 (1 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "1"; }
		if (itemText.Contains("M5 (5 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "5"; }
		if (itemText.Contains("M15 (15 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "15"; }
		if (itemText.Contains("H1 (1 Hour)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "60"; }
		if (itemText.Contains("D1 (1 Day)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "1440"; }
		if (itemText.Contains("M2 (2 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "2"; }
		if (itemText.Contains("M3 (3 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "3"; }
		if (itemText.Contains("M4 (4 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "4"; }
		if (itemText.Contains("M6 (6 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "6"; }
		if (itemText.Contains("M10 (10 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "10"; }
		if (itemText.Contains("M12 (12 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "12"; }
		if (itemText.Contains("M20 (20 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "20"; }
		if (itemText.Contains("M30 (30 Min)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "30"; }
		if (itemText.Contains("H2 (2 Hours)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "120"; }
		if (itemText.Contains("H3 (3 Hours)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "180"; }
		if (itemText.Contains("H4 (4 Hours)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "240"; }
		if (itemText.Contains("H6 (6 Hours)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "360"; }
		if (itemText.Contains("H8 (8 Hours)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "480"; }
		if (itemText.Contains("W1 (1 Week)")) { MainPage.Workspace.CURRENT_TIMEFRAME = "10080"; }
		if (itemText.Contains("Custom")) { MainPage.Workspace.CURRENT_TIMEFRAME = IntegerToString(TimeFrame_in_Minutes); }
		if ((Instrument == "6S" && MainPage.Workspace.Reverse_6S_to_USDCHF) ||
			(Instrument == "6C" && MainPage.Workspace.Reverse_6C_to_USDCAD))
		{
			MainPage.Workspace.TickMultiplier = 10;
		}
		else if (Instrument == "6J" && MainPage.Workspace.Reverse_6J_to_USDJPY)
		{
			MainPage.Workspace.TickMultiplier = 10;
		}
		else if (Instrument == "6M" && MainPage.Workspace.Reverse_6M_to_USDMXN)
		{
			MainPage.Workspace.TickMultiplier = 5;
		}
		else { ForceRoundIncomingPrice = 0; }
		TickMultiplier_LabelValue();
		STOP_DATA_LOADING = false;
		DateTime dt2 = MainPage.Workspace.StartDate.AddHours(0 - MainPage.Workspace.StartDate.Hour); dt2 = dt2.AddMinutes(0 - MainPage.Workspace.StartDate.Minute); MainPage.Workspace.StartDate = dt2.AddSeconds(0 - MainPage.Workspace.StartDate.Second);
		ResetChartData();
		DrawBG();
		SetData(MainPage.Workspace.StartDate);
		var tf = "";
		if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) < 60) { tf = "M" + MainPage.Workspace.CURRENT_TIMEFRAME; }
		if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) >= 60) { tf = "H" + (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) / 60).ToString(); }
		if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) == 1440) { tf = "D1"; }
		if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) == 10080) { tf = "W1"; }
		if (Instrument != "") { Title = Instrument + ", " + tf; }
	}

}
