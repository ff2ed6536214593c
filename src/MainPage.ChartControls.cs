/*
 * Handles the chart page's user input: switching chart type, dragging the chart and its floating
 * windows, resizing the navigator and profile panels, zoom and font buttons, jumping to the newest
 * bar, and a month calendar that picks the date to load data from. Every pan gesture ends up in
 * MouseMove_Event. Small entry handlers first raise one mode flag, such as ClustersMove or
 * NavigatePanelMovable, and only when no other mode is active, so only one drag applies at a time.
 * Scrolling is kept in Workspace.OffsetX and OffsetY, in pixels, and is clamped to the data extent
 * after each change. Most changes end with RegenerateClusters, DrawBG and ReDrawChart, or with
 * ReDrawChart alone.
 */
using TorraVia;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using Microsoft.Maui.Graphics.Skia;
using System.Net.WebSockets;

namespace TorraVia;

public partial class MainPage : ContentPage
{
	/// <summary>
	/// Maps the list position to a chart type code string; code "5" is never assigned here. When
	/// the new type moves into or out of the group "1", "2", "5", "7", the bar width is halved or
	/// doubled and OffsetX is scaled by the same factor, so the same bar stays at the left edge.
	/// Example: width 20 and OffsetX 400 (bar 20) become width 40 and OffsetX 800 (still bar 20).
	/// </summary>
	private void ChartTypeList_SelectionChanged(System.Object sender, System.EventArgs e)
	{
		var IDX_Type = ChartTypeList.SelectedIndex;
		var previous_type = Workspace.CURRENT_CHARTTYPE;
		if (IDX_Type == 0)
		{
			Workspace.CURRENT_CHARTTYPE = "1";
		}
		if (IDX_Type == 1)
		{
			Workspace.CURRENT_CHARTTYPE = "2";
		}
		if (IDX_Type == 2)
		{
			Workspace.CURRENT_CHARTTYPE = "3";
		}
		if (IDX_Type == 3)
		{
			Workspace.CURRENT_CHARTTYPE = "4";
		}
		if (IDX_Type == 4)
		{
			Workspace.CURRENT_CHARTTYPE = "6";
		}
		if (IDX_Type == 5)
		{
			Workspace.CURRENT_CHARTTYPE = "7";
		}
		if (IDX_Type == 6)
		{
			Workspace.CURRENT_CHARTTYPE = "8";
		}
		if (IDX_Type == 7)
		{
			Workspace.CURRENT_CHARTTYPE = "9";
		}
		if (previous_type == "1" | previous_type == "2" | previous_type == "5" | previous_type == "7")
		{
			if (Workspace.CURRENT_CHARTTYPE != "1" & Workspace.CURRENT_CHARTTYPE != "2" & Workspace.CURRENT_CHARTTYPE != "5" & Workspace.CURRENT_CHARTTYPE != "7")
			{
				Workspace.BAR_CLUSTER_WIDTH *= 2;
				Workspace.OffsetX *= 2;
				// If scaling pushed the view past the last bar, re-anchor it so the last bar sits
				// half a screen width from the left edge.
				if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH))
				{
					Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
				}
				if (Workspace.OffsetX < 0)
				{
					Workspace.OffsetX = 0;
				}
			}
		}
		if ((previous_type != "1") & (previous_type != "2") & (previous_type != "5") & (previous_type != "7"))
		{
			if (Workspace.CURRENT_CHARTTYPE == "1" | Workspace.CURRENT_CHARTTYPE == "2" | Workspace.CURRENT_CHARTTYPE == "5" | Workspace.CURRENT_CHARTTYPE == "7")
			{
				Workspace.BAR_CLUSTER_WIDTH /= 2;
				Workspace.OffsetX /= 2;
				if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH))
				{
					Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width / 2;
				}
				if (Workspace.OffsetX < 0)
				{
					Workspace.OffsetX = 0;
				}
			}
		}
		// The cluster images and background depend on bar width, so they are rebuilt before the
		// full redraw.
		RegenerateClusters(0, IDX, 0);
		DrawBG();
		ReDrawChart(1);
	}

	/// <summary>
	/// A chart drag starts only when no navigator or profile gesture already owns the pointer.
	/// </summary>
	private void Bg_MouseDown(System.Object sender, System.EventArgs e)
	{
		if (!NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize)
		{
			ClustersMove = true;
		}
	}

	/// <summary>
	/// Shared pan handler for all drag modes. Each mode keeps its own anchor point, where X == -1
	/// means there is no anchor yet. The first update stores the anchor, and later updates apply
	/// only the movement since the previous update.
	/// </summary>
	private void MouseMove_Event(System.Object sender, PanUpdatedEventArgs e)
	{
		Microsoft.Maui.Graphics.Point point = new() { X = e.TotalX, Y = e.TotalY };
		if ((e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started) && ClustersMove)
		{
			if (spotClicked.X == -1)
			{
				spotClicked = point;
			}
			// Offsets are subtracted, so dragging right by 30 px (anchor X 100, new X 130) lowers
			// OffsetX by 30 and reveals earlier bars.
			Workspace.OffsetX -= (int)(point.X - spotClicked.X);
			Workspace.OffsetY -= (int)(point.Y - spotClicked.Y);
			spotClicked = point;
			if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH))
			{
				Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH;
			}
			// Hitting the left end of the data sets LoadHistory so that older bars can be fetched.
			if (Workspace.OffsetX < 0)
			{
				Workspace.OffsetX = 0;
				LoadHistory = true;
			}
			if ((Workspace.OffsetY + Workspace.Height) > Workspace.PricePanelHeight)
			{
				Workspace.OffsetY = Workspace.PricePanelHeight - Workspace.Height;
			}
			// This lower clamp runs after the upper one, so if the panel is shorter than the view,
			// OffsetY ends at 2.
			if (Workspace.OffsetY < 2)
			{
				Workspace.OffsetY = 2;
			}
			ReDrawChart(0);
			// Any manual scroll leaves the follow-the-last-bar mode and shows the AutoMode button.
			AutoMode.IsVisible = true;
			Online_Interactive = false;
		}
		else
		{
			// Any status other than Started or Running clears the anchor and ends the chart drag.
			spotClicked.X = -1;
			ClustersMove = false;
		}
		if ((e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started) && NavigationWindowMove)
		{
			if (NavWindowPoint.X == -1)
			{
				NavWindowPoint = point;
			}
			var xx = MyNavigationLayout.Margin.Left + (int)(point.X - NavWindowPoint.X);
			var yy = MyNavigationLayout.Margin.Top + (int)(point.Y - NavWindowPoint.Y);
			// Floating windows move by the gesture delta through their top-left margin and are
			// clamped so that at least 32 px stay inside Bg on the right and bottom, and the
			// window never goes above or left of it.
			if (yy > (Bg.Height - 32))
			{
				yy = Bg.Height - 32;
			}
			if (yy < 0)
			{
				yy = 0;
			}
			if (xx < 0)
			{
				xx = 0;
			}
			if (xx > (Bg.Width - 32))
			{
				xx = Bg.Width - 32;
			}
			MyNavigationLayout.Margin = new Microsoft.Maui.Thickness(xx, yy, 0, 0);
			NavWindowPoint = point;
		}
		else
		{
			NavWindowPoint.X = -1;
			NavigationWindowMove = false;
		}

		if ((e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started) && AuthorizerWindowMove)
		{
			if (AuthorizerWindowPoint.X == -1)
			{
				AuthorizerWindowPoint = point;
			}
			var xx = AuthorizerWindow.Margin.Left + (int)(point.X - AuthorizerWindowPoint.X);
			var yy = AuthorizerWindow.Margin.Top + (int)(point.Y - AuthorizerWindowPoint.Y);
			if (yy > (Bg.Height - 32))
			{
				yy = Bg.Height - 32;
			}
			if (yy < 0)
			{
				yy = 0;
			}
			if (xx < 0)
			{
				xx = 0;
			}
			if (xx > (Bg.Width - 32))
			{
				xx = Bg.Width - 32;
			}
			AuthorizerWindow.Margin = new Microsoft.Maui.Thickness(xx, yy, 0, 0);
			AuthorizerWindowPoint = point;
		}
		else
		{
			AuthorizerWindowPoint.X = -1;
			AuthorizerWindowMove = false;
		}
		if ((e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started) && IndicatorsWindowMove)
		{
			if (IndicatorsWindowPoint.X == -1)
			{
				IndicatorsWindowPoint = point;
			}
			var xx = IndicatorsWindow.Margin.Left + (int)(point.X - IndicatorsWindowPoint.X);
			var yy = IndicatorsWindow.Margin.Top + (int)(point.Y - IndicatorsWindowPoint.Y);
			if (yy > (Bg.Height - 32))
			{
				yy = Bg.Height - 32;
			}
			if (yy < 0)
			{
				yy = 0;
			}
			if (xx < 0)
			{
				xx = 0;
			}
			if (xx > (Bg.Width - 32))
			{
				xx = Bg.Width - 32;
			}
			IndicatorsWindow.Margin = new Microsoft.Maui.Thickness(xx, yy, 0, 0);
			IndicatorsWindowPoint = point;
		}
		else
		{
			IndicatorsWindowPoint.X = -1;
			IndicatorsWindowMove = false;
		}
		if ((e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started) && SettingsWindowMove)
		{
			if (SettingsWindowPoint.X == -1)
			{
				SettingsWindowPoint = point;
			}
			var xx = SettingsWindow.Margin.Left + (int)(point.X - SettingsWindowPoint.X);
			var yy = SettingsWindow.Margin.Top + (int)(point.Y - SettingsWindowPoint.Y);
			if (yy > (Bg.Height - 32))
			{
				yy = Bg.Height - 32;
			}
			if (yy < 0)
			{
				yy = 0;
			}
			if (xx < 0)
			{
				xx = 0;
			}
			if (xx > (Bg.Width - 32))
			{
				xx = Bg.Width - 32;
			}
			SettingsWindow.Margin = new Microsoft.Maui.Thickness(xx, yy, 0, 0);
			SettingsWindowPoint = point;
		}
		else
		{
			SettingsWindowPoint.X = -1;
			SettingsWindowMove = false;
		}

		if (e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started)
		{
			if (NavigatePanelMovable)
			{
				if (NavspotClicked.X == -1)
				{
					NavspotClicked = point;
				}
				// The navigator drags in the opposite direction to the chart, and each horizontal
				// pixel counts as a quarter bar. With bar width 20, a drag of 8 px adds 40 to
				// OffsetX, which is 2 bars.
				Workspace.OffsetX += (int)(point.X - NavspotClicked.X) * Workspace.BAR_CLUSTER_WIDTH / 4;
				// Grouped price units per navigator pixel, rounded to 4 digits, over the navigator
				// height minus 4.
				var ticks_per_pixel = NormalizeDouble((double)(GroupPriceValue(Workspace.HighestPrice) - GroupPriceValue(Workspace.LowestPrice)) / (double)(Workspace.NavPanelHeight - 4), 4);
				// The vertical step is ticks_per_pixel over TickMultiplier, rounded, times the row
				// height. When that quotient rounds to 0, vertical navigator drags have no effect.
				Workspace.OffsetY += (int)(point.Y - NavspotClicked.Y) * (int)MathRound(ticks_per_pixel / Workspace.TickMultiplier) * Workspace.PRICE_HEIGHT;
				NavspotClicked = point;
				if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH))
				{
					Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH;
				}
				if (Workspace.OffsetX < 0)
				{
					Workspace.OffsetX = 0;
				}
				if ((Workspace.OffsetY + Workspace.Height) > Workspace.PricePanelHeight)
				{
					Workspace.OffsetY = Workspace.PricePanelHeight - Workspace.Height;
				}
				if (Workspace.OffsetY < 2)
				{
					Workspace.OffsetY = 2;
				}
				ReDrawChart(0);
				AutoMode.IsVisible = true;
				Online_Interactive = false;
			}
		}
		else
		{
			// Unlike the chart drag, the navigator modes reset only on Completed or Canceled, not
			// on other statuses.
			if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
			{
				NavspotClicked.X = -1;
				NavigatePanelMovable = false;
			}
		}
		if (e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started)
		{
			if (NavigatePanelResizeUp)
			{
				if (NavspotResizeUpClicked.X == -1)
				{
					NavspotResizeUpClicked = point;
				}
				var nav_height = NavBg.Height;

				// Dragging up (negative Y delta) grows the navigator. The change applies only
				// while Bg.Height plus the delta exceeds three price rows, and the height never
				// drops below 35.
				if ((Bg.Height + (int)(point.Y - NavspotResizeUpClicked.Y)) > (Workspace.PRICE_HEIGHT * 3))
				{
					nav_height = NavBg.Height - (int)(point.Y - NavspotResizeUpClicked.Y);
				}

				if (nav_height < 35)
				{
					nav_height = 35;
				}

				NavspotResizeUpClicked = point;
				NavBg.HeightRequest = nav_height;
				// NavPanelHeight is kept 3 px smaller than the view's requested height before the
				// navigator is redrawn and repositioned.
				Workspace.NavPanelHeight = (int)nav_height - 3;
				NavigatePanel();
				NavigatePanelMove();
			}
		}
		else
		{
			if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
			{
				NavspotResizeUpClicked.X = -1;
				NavigatePanelResizeUp = false;
			}
		}
		if (e.StatusType == GestureStatus.Running || e.StatusType == GestureStatus.Started)
		{
			if (PricePanelVolumeProfileResize || PricePanelDeltaProfileResize)
			{
				if (PricespotResizeUpClicked.X == -1)
				{
					PricespotResizeUpClicked = point;
				}
				var shift_x = 0;
				// Dragging left widens the profile, because width minus a negative shift grows.
				// The shift is taken only while Bg.Width plus the delta exceeds three bar widths
				// plus 16, and each profile keeps a minimum width of 60.
				if ((Bg.Width + (int)(point.X - PricespotResizeUpClicked.X)) > (Workspace.BAR_CLUSTER_WIDTH * 3 + 16))
				{
					shift_x = (int)(point.X - PricespotResizeUpClicked.X);
				}
				// Only the profile whose resize mode is active and which is shown on the chart
				// changes width.
				if (VolumeProfile_Show_onTheChart && PricePanelVolumeProfileResize)
				{
					VolumeProfile_width -= shift_x;
				}
				if (DeltaProfile_Show_onTheChart && PricePanelDeltaProfileResize)
				{
					DeltaProfile_width -= shift_x;
				}
				if (VolumeProfile_width < 60)
				{
					VolumeProfile_width = 60;
				}
				if (DeltaProfile_width < 60)
				{
					DeltaProfile_width = 60;
				}
				PricespotResizeUpClicked = point;
				VolumeProfile_Indicator_Show(sender);
			}
		}
		else
		{
			if (e.StatusType == GestureStatus.Completed || e.StatusType == GestureStatus.Canceled)
			{
				PricespotResizeUpClicked.X = -1;
				PricePanelVolumeProfileResize = false;
				PricePanelDeltaProfileResize = false;
			}
		}
		// While a drawing object is being created, it follows every pan update whatever the mode.
		if (object_create)
		{
			NewObjectMove(-1, -1);
		}
	}

	/// <summary>
	/// A pan that starts on the navigator claims navigator scrolling unless another gesture is
	/// running, then goes through the shared handler.
	/// </summary>
	private void NavPanel_MouseMove(System.Object sender, PanUpdatedEventArgs e)
	{
		if (e.StatusType == GestureStatus.Started && !ClustersMove && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize)
		{
			NavigatePanelMovable = true;
		}
		MouseMove_Event(sender, e);
	}

	/// <summary>
	/// A tap arms navigator resizing, which MouseMove_Event applies on later pan updates until the
	/// gesture completes or is canceled.
	/// </summary>
	private void NavPanel_Tapped(System.Object sender, TappedEventArgs e)
	{
		if (!ClustersMove && !NavigatePanelMovable && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize)
		{
			NavigatePanelResizeUp = true;
		}
	}

	/// <summary>
	/// A pan start on the price panel arms volume profile resizing, and only when that profile is
	/// shown on the chart.
	/// </summary>
	private void PricePanel_MouseMove(System.Object sender, PanUpdatedEventArgs e)
	{
		if (e.StatusType == GestureStatus.Started && !ClustersMove && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelDeltaProfileResize && VolumeProfile_Show_onTheChart)
		{
			PricePanelVolumeProfileResize = true;
		}
		MouseMove_Event(sender, e);
	}

	/// <summary>
	/// A tap on the price panel arms delta profile resizing, under the same exclusivity checks.
	/// </summary>
	private void PricePanel_Tapped(System.Object sender, TappedEventArgs e)
	{
		if (!ClustersMove && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && DeltaProfile_Show_onTheChart)
		{
			PricePanelDeltaProfileResize = true;
		}
	}

	private void Icon_ToLastBar(System.Object sender, System.EventArgs e)
	{
		ToLastBar();
	}

	/// <summary>
	/// Returns early when ticksize is 0, which would divide by zero below, or when the cluster for
	/// IDX is not yet in Clusters. Otherwise it switches back to online following.
	/// </summary>
	public void ToLastBar()
	{
		if (ticksize == 0)
		{
			return;
		}
		var cluster_idx = ClusterINDEX(IDX);
		if (ArraySize(Clusters) <= cluster_idx)
		{
			return;
		}
		Online_Interactive = true;
		AutoMode.IsVisible = false;
		// Pixel row of the last close: whole ticks below HighestPrice times the row height.
		var close_y = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(IDX)].close, DigitsAfterComa) / ticksize));
		// Scrolls only when that close is outside the visible rows or the last bar lies right of
		// the view.
		if (close_y < Workspace.OffsetY || close_y > (Workspace.OffsetY + Workspace.Height) || (Workspace.OffsetX + Workspace.Width) < IDX * Workspace.BAR_CLUSTER_WIDTH)
		{
			// Online_Bar is the gap in bars kept right of the last bar, capped at half a screen.
			// With width 20, view 800 and IDX 500, the cap is 20. Online_Bar 5 gives OffsetX 10000
			// - 800 + 100 = 9300, so bar 500 sits 5 bars from the right edge.
			var begin_bar = Online_Bar;
			if (begin_bar > (Workspace.Width / Workspace.BAR_CLUSTER_WIDTH / 2))
			{
				begin_bar = Workspace.Width / Workspace.BAR_CLUSTER_WIDTH / 2;
			}
			Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width + begin_bar * Workspace.BAR_CLUSTER_WIDTH;
			if (Workspace.OffsetX > IDX * Workspace.BAR_CLUSTER_WIDTH)
			{
				Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH;
			}
			// Centres the view vertically one tick above the last close.
			Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[cluster_idx].close + ticksize, DigitsAfterComa) / ticksize) - Workspace.Height / 2);
			if (Workspace.OffsetX < 0)
			{
				Workspace.OffsetX = 0;
			}

			// Aligns the navigator's right end with the right edge of the view, counting four
			// navigator pixels per bar, and never goes below 0.
			Workspace.OffsetNavIDX = Workspace.OffsetX / Workspace.BAR_CLUSTER_WIDTH + Workspace.Width / Workspace.BAR_CLUSTER_WIDTH - (Workspace.NavPanelWidth - 1) / 4;
			if (Workspace.OffsetNavIDX < 0)
			{
				Workspace.OffsetNavIDX = 0;
			}

			ReDrawChart(1);
		}
	}

	private void ZoomOut_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { PressUp(false); }

	private void ZoomIn_Button_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		PressDown();
	}

	/// <summary>
	/// Resets the multiplier to 1 and passes true, as the width and height reset handlers do with
	/// their own zoom methods.
	/// </summary>
	public void TickMultiPlier_DoubleClick(System.Object sender, TappedEventArgs e)
	{
		Workspace.TickMultiplier = 1;
		PressUp(true);
	}

	public void TickMultiplier_LabelValue()
	{
		if (TickMultiplier_Label != null)
		{
			TickMultiplier_Label.Text = "Tick x " + Workspace.TickMultiplier.ToString();
		}
	}

	private void WidthOut_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { HZoomUp(); }

	private void WidthIn_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { HZoomDown(); }

	private void WidthLevel_Label_PreviewMouseDoubleClick(System.Object sender, TappedEventArgs e)
	{
		Workspace.HorizontZoom = 20;
		// The default width is scaled by ChartTypeMultiplier, so the reset width depends on the
		// current chart type.
		Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH * ChartTypeMultiplier();
		HZoomUp(true);
	}

	private void HeightOut_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { VZoomUp(); }

	private void HeightIn_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { VZoomDown(); }

	private void HeightLevel_Label_PreviewMouseDoubleClick(System.Object sender, TappedEventArgs e)
	{
		Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT;
		Workspace.VerticalZoom = 7;
		VZoomUp(true);
	}

	/// <summary>
	/// Grows the font only while it is below 80: by 10 from 30 upward, otherwise by 1 (29 goes to
	/// 30, 30 goes to 40). use_current skips the step and only refreshes the label and chart. IDX
	/// == -1 means there is no data, so it returns after updating the label.
	/// </summary>
	public void FZoomUp(bool use_current = false)
	{
		if (Workspace.FontSize < 80)
		{
			if (!use_current)
			{
				if (Workspace.FontSize >= 30)
				{
					Workspace.FontSize += 10;
				}
				else
				{
					Workspace.FontSize += 1;
				}
			}
			if (FontLevel_Label != null)
			{
				FontLevel_Label.Text = Workspace.FontSize.ToString();
			}
			if (IDX == -1)
			{
				return;
			}
			RegenerateClusters(0, IDX, 0);
			DrawBG();
			ReDrawChart(1);
		}
	}

	private void FontOut_Button_PreviewMouseUp(System.Object sender, System.EventArgs e) { FZoomUp(); }

	/// <summary>
	/// Mirrors FZoomUp: 10 above 30, otherwise 1, so a step up and a step down return to the start
	/// (40, 30, 29). The size never goes below 1.
	/// </summary>
	private void FontIn_Button_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		if (Workspace.FontSize > 1)
		{
			if (Workspace.FontSize > 30)
			{
				Workspace.FontSize -= 10;
			}
			else
			{
				Workspace.FontSize -= 1;
			}
			if (FontLevel_Label != null)
			{
				FontLevel_Label.Text = Workspace.FontSize.ToString();
			}
			if (IDX == -1)
			{
				return;
			}
			RegenerateClusters(0, IDX, 0);

			DrawBG();
			ReDrawChart(1);
		}
	}

	/// <summary>
	/// Restores the font size to ChartCellFontZoom and redraws everything when data is present.
	/// </summary>
	private void FontLevel_Label_PreviewMouseDoubleClick(System.Object sender, TappedEventArgs e)
	{
		Workspace.FontSize = ChartCellFontZoom;
		if (FontLevel_Label != null)
		{
			FontLevel_Label.Text = Workspace.FontSize.ToString();
		}
		if (IDX == -1)
		{
			return;
		}
		RegenerateClusters(0, IDX, 0);
		DrawBG();
		ReDrawChart(1);
	}

	private void ArrowLeft_Button_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		Shift_PageUP();
	}

	private void ArrowRight_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		Shift_PageDown(0);
	}

	public void Authorizer_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		// Puts the window's left edge 275 px left of the centre of Bg, clamped at 0, and 30 px
		// from the top.
		var x = Bg.Width / 2 - 275;
		if (x < 0)
		{
			x = 0;
		}
		AuthorizerWindow.Margin = new Microsoft.Maui.Thickness(x, 30, 0, 0);
		AuthorizerWindow.IsVisible = true;
		Authorizer();
	}

	public void AuthorizerCloseImageButton_Clicked(object sender, System.EventArgs args)
	{
		AuthorizerWindow.IsVisible = false;
	}
	public void IndicatorsCloseImageButton_Clicked(object sender, System.EventArgs args)
	{
		IndicatorsWindow.IsVisible = false;
	}
	public void SettingsCloseImageButton_Clicked(object sender, System.EventArgs args)
	{
		SettingsWindow.IsVisible = false;
	}

	/// <summary>
	/// Moves both the selected date and the displayed month to today.
	/// </summary>
	private void TodayButton_Click(System.Object sender, System.EventArgs e)
	{
		Calendar_SelectedDate = System.DateTime.Now;
		Calendar_Tempdate = Calendar_SelectedDate;
		CalendarReDraw();
	}

	private void Calendar_Months_SelectedIndexChanged(System.Object sender, System.EventArgs e)
	{
		// Shifts by the month difference so the displayed month matches the list (index 0 is month
		// 1). AddMonths clamps the day to the target month's length, for example 31 moving into a
		// 30-day month.
		Calendar_Tempdate = Calendar_Tempdate.AddMonths(Calendar_Months.SelectedIndex + 1 - Calendar_Tempdate.Month);
		CalendarReDraw();
	}

	private void Calendar_Yearss_SelectedIndexChanged(System.Object sender, System.EventArgs e)
	{
		// Year list index 0 stands for the code's fixed base year, and CalendarReDraw uses the
		// same offset.
		Calendar_Tempdate = Calendar_Tempdate.AddYears(Calendar_Years.SelectedIndex + 2022 - Calendar_Tempdate.Year);
		CalendarReDraw();
	}

	private void NavBg_PreviewMouseUp(System.Object sender, System.EventArgs e)
	{
		// Toggles the calendar and, when it is shown, places it 244 px above the bottom of Bg and
		// redraws it.
		CalendarObject.IsVisible = !CalendarObject.IsVisible;
		if (CalendarObject.IsVisible == true)
		{
			CalendarObject.Margin = new Microsoft.Maui.Thickness(2, Bg.Height - 244, 0, 0);
			CalendarReDraw();
		}
	}

	/// <summary>
	/// Fills a 6x7 grid of day buttons named Calendar_row_col (1-based), with weeks starting on
	/// Monday. d starts at the Monday of the week that holds the previous month's last day, so the
	/// first row always shows at least one day of the previous month. For example, when the month
	/// starts on a Monday, the whole first row belongs to the previous month.
	/// </summary>
	public void CalendarReDraw(int newrow = -1, int newcol = -1)
	{
		var d = Calendar_Tempdate;
		var m = Calendar_Tempdate;
		m = m.AddDays(1 - m.Day);
		d = d.AddDays(0 - d.Day);
		// Sunday is turned from 0 into 7, so subtracting dw - 1 days always lands on Monday.
		var dw = (int)d.DayOfWeek;
		if (dw == 0)
		{
			dw = 7;
		}
		d = d.AddDays(1 - dw);
		Calendar_Months.SelectedIndex = m.Month - 1;
		Calendar_Years.SelectedIndex = m.Year - 2022;
		Calendar_ActiveCell.IsVisible = false;
		for (var i=0;i<6;i++)
		{
			for (var w=0;w<7;w++)
			{
				Microsoft.Maui.Graphics.Color day_color;
				if (d.Month != m.Month)
				{
					day_color = Microsoft.Maui.Graphics.Color.FromArgb("#777777");
					// Days outside the displayed month are drawn muted, and weekends get their own
					// colours in both cases.
					if ((int)d.DayOfWeek == 0 || d.DayOfWeek == System.DayOfWeek.Saturday)
					{
						day_color = Microsoft.Maui.Graphics.Color.FromArgb("#f77777");
					}
				}
				else
				{
					day_color = Microsoft.Maui.Graphics.Color.FromArgb("#000000");
					if ((int)d.DayOfWeek == 0 || d.DayOfWeek == System.DayOfWeek.Saturday)
					{
						day_color = Microsoft.Maui.Graphics.Color.FromArgb("#a00000");
					}
				}

				var Cellname = "Calendar_" + (i + 1).ToString() + "_" + (w + 1).ToString();
				Microsoft.Maui.Controls.Button objButton = FindByName(Cellname) as Microsoft.Maui.Controls.Button;
				objButton.Text = d.Day.ToString();
				objButton.TextColor = day_color;
				// Dates are compared as yyyyMMdd strings so that the time of day is ignored. Today
				// is shown in bold, and future days are disabled.
				if (d.ToString("yyyyMMdd") == DateTime.Now.ToString("yyyyMMdd"))
				{
					objButton.FontAttributes = Microsoft.Maui.Controls.FontAttributes.Bold;
				}
				else
				{
					objButton.FontAttributes = Microsoft.Maui.Controls.FontAttributes.None;
				}
				if (Convert.ToInt32(d.ToString("yyyyMMdd")) > Convert.ToInt32(DateTime.Now.ToString("yyyyMMdd")))
				{
					objButton.IsEnabled = false;
				}
				else
				{
					objButton.IsEnabled = true;
				}
				// A click passes the grid row and column. Grid rows are the loop row plus 2. The
				// matching day becomes the selection, and the whole grid is redrawn once without
				// click coordinates, which ends this pass.
				if (newrow==(i+2)&newcol==w)
				{
					Calendar_SelectedDate = d;
					Calendar_Tempdate = d;
					CalendarReDraw(-1,-1);
					return;
				}
				// The highlight cell is moved onto the selected day's grid position. It stays
				// hidden when that day is not on the displayed page.
				if (d.ToString("yyyyMMdd")==Calendar_SelectedDate.ToString("yyyyMMdd"))
				{
					Calendar_ActiveCell.IsVisible = true;
					CalendarGrid.SetRow(Calendar_ActiveCell, (i+2));
					CalendarGrid.SetColumn(Calendar_ActiveCell, w);
					Calendar_ActiveCell.WidthRequest = 35;
					Calendar_ActiveCell.HeightRequest = 22;
				}
				d = d.AddDays(1);
			}
		}
	}

	private void Calendar_Clicked(System.Object sender, System.EventArgs e)
	{
		// The button's own grid row and column identify the clicked day.
		int row_idx = CalendarGrid.GetRow(sender as Microsoft.Maui.Controls.Button);
		int col_idx = CalendarGrid.GetColumn(sender as Microsoft.Maui.Controls.Button);
		CalendarReDraw(row_idx, col_idx);
	}

	/// <summary>
	/// Clears the current chart data before setting the new start date. The start date is the
	/// selected date with hours, minutes and seconds taken off, and the calendar is synced to it.
	/// STOP_DATA_LOADING is cleared before SetData starts loading from that date.
	/// </summary>
	private void LoadButton_Click(System.Object sender, System.EventArgs e)
	{
		System.DateTime tempdate = Calendar_SelectedDate;
		CalendarObject.IsVisible = false;
		ResetChartData();
		Workspace.StartDate = tempdate;
		var dt = Workspace.StartDate.AddHours(0 - Workspace.StartDate.Hour);
		dt = dt.AddMinutes(0 - Workspace.StartDate.Minute);
		Workspace.StartDate = dt.AddSeconds(0 - Workspace.StartDate.Second);
		Calendar_SelectedDate = Workspace.StartDate;
		Calendar_Tempdate = Workspace.StartDate;
		DrawBG();
		STOP_DATA_LOADING = false;
		SetData(Workspace.StartDate);
	}
}
