/*
 * Places pre-rendered cluster images on the chart surface and builds the price ladder shown beside
 * it. PricePanel scans every cluster for the highest and lowest price, pads that range, and paints
 * a bitmap with one row per price group, plus optional volume and delta profile columns, into
 * Workspace.PricePanel. It then sets the initial scroll offsets or keeps the view on the same
 * price, and shows only the visible slice in PricesImage. DrawCluster uses Workspace.HighestPrice
 * and the scroll offsets to position cluster images, adding and removing them from BgWorkspace as
 * they enter or leave the window. When the panel height changes, PricePanel calls DrawCluster
 * itself, so PricePanel must run before DrawCluster can place rows correctly.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace TorraVia;

public partial class MainPage : ContentPage
{
	/// <summary>
	/// With start_index 0 this does a full pass: it hides clusters outside the window, regenerates
	/// flagged images, redraws objects, then positions every cluster in the window. A non-zero
	/// start_index skips the hide pass and DrawObjects and only positions clusters from that index
	/// on.
	/// </summary>
	public void DrawCluster(int start_index = 0)
	{
		// IDX is the highest cluster index in use, so a negative value means there is nothing to
		// draw.
		if (IDX < 0) return;
		if (Workspace.MINIMIZED_MODE) return;
		// TickMultiplier is the divisor in the row calculation below, so zero must stop drawing
		// here.
		if (Workspace.TickMultiplier == 0) return;
		int cluster_index = 0;
		int index = 0;
		int cluster_x1, cluster_y1, cluster_y2;

		var navstartindex = -1;

		// The left bound is one cluster width left of the scroll position, so a cluster cut off by
		// the left edge still counts as visible.
		var WorkspaceLeft = Workspace.OffsetX - Workspace.BAR_CLUSTER_WIDTH;
		var WorkspaceRight = Workspace.OffsetX + Workspace.Width;
		var WorkspaceTop = Workspace.OffsetY;
		var WorkspaceBottom = Workspace.OffsetY + Workspace.Height;
		// The index window adds 5 clusters before and 4 after the visible span, e.g. OffsetX 1000,
		// width 50, Width 800 gives first 20-5=15 and last 1800/50+4=40, then clamped to 0..IDX.
		var WorkspaceFirstIndex = (int)(Workspace.OffsetX / (double)Workspace.BAR_CLUSTER_WIDTH) - 5;
		var WorkspaceLastIndex = (int)((Workspace.OffsetX + Workspace.Width) / (double)Workspace.BAR_CLUSTER_WIDTH) + 4;
		if (WorkspaceFirstIndex < 0) WorkspaceFirstIndex = 0;
		if (WorkspaceLastIndex > IDX) WorkspaceLastIndex = IDX;

		// An incremental call that starts past the window has nothing to place.
		if ((start_index > 0) && (start_index > WorkspaceLastIndex)) return;

		if (start_index == 0)
		{
			// The hide pass walks every cluster, not only the window, so clusters left over from
			// an earlier scroll position are taken off the surface. ClusterINDEX gives the slot in
			// Clusters used for each index.
			for (index = 0; index <= IDX; index++)
			{
				cluster_index = this.ClusterINDEX(index);
				if ((index < WorkspaceFirstIndex) || (index > WorkspaceLastIndex))
				{
					if (Clusters[cluster_index].visible)
					{
						Clusters[cluster_index].visible = false;
						// The visible flag is cleared before Remove, and any exception is
						// swallowed, so one failed removal does not stop the pass and the cluster
						// is treated as hidden.
						try
						{
							BgWorkspace.Remove(Clusters[cluster_index].Img);
						}
						catch
						{
						}

					}
				}
			}
		}

		index = WorkspaceFirstIndex;
		for (; index <= WorkspaceLastIndex; index++)
		{
			cluster_index = this.ClusterINDEX(index);
			// Only clusters inside the window and flagged for regeneration get their image rebuilt
			// before placement.
			if (Clusters[cluster_index].need_regenerate_img == 1) this.GenerateClusterIMG(cluster_index, index);

		}

		if (start_index == 0) DrawObjects();

		index = WorkspaceFirstIndex;
		if (start_index != 0) index = start_index;
		while (index <= WorkspaceLastIndex)
		{
			cluster_index = this.ClusterINDEX(index);

			cluster_x1 = index * Workspace.BAR_CLUSTER_WIDTH;
			// Rows are counted down from Workspace.HighestPrice in steps of TickMultiplier grouped
			// values, e.g. highest 1000, high 990, multiplier 5, row height 16 gives 10/5=2 rows,
			// so the image top is at 32.
			cluster_y1 = Workspace.PRICE_HEIGHT * (int)this.MathRound((this.GroupPriceValue(Workspace.HighestPrice) - this.GroupPriceValue(Clusters[cluster_index].high)) / Workspace.TickMultiplier);
			cluster_y2 = Workspace.PRICE_HEIGHT * (int)this.MathRound((this.GroupPriceValue(Workspace.HighestPrice) - this.GroupPriceValue(Clusters[cluster_index].low) + Workspace.TickMultiplier) / Workspace.TickMultiplier);

			// A cluster whose left edge is outside the extended bounds is taken off the surface if
			// it was showing, then skipped.
			if ((cluster_x1 < WorkspaceLeft) || (cluster_x1 >= WorkspaceRight))
			{
				if (Clusters[cluster_index].visible)
				{
					Clusters[cluster_index].visible = false;
					try
					{
						BgWorkspace.Remove(Clusters[cluster_index].Img);
					}
					catch { }

				}
				index++; continue;
			}
			else
			{
				// Remembers the slot of the first cluster actually placed, used below as the
				// navigation start when none is set.
				if (navstartindex < 0) navstartindex = cluster_index;
				// The margin converts chart coordinates to viewport coordinates by subtracting the
				// scroll offsets.
				Clusters[cluster_index].Img.Margin = new Thickness(cluster_x1 - Workspace.OffsetX, cluster_y1 - Workspace.OffsetY, 0, 0);
				if (Clusters[cluster_index].visible == false)
				{
					// The visible flag keeps each image from being added to BgWorkspace twice.
					BgWorkspace.Add(Clusters[cluster_index].Img);
					Clusters[cluster_index].visible = true;
				}
				index++; continue;
			}

		}


		// A NavIDX of -1 means no navigation position has been chosen yet.
		if (Workspace.NavIDX == -1) Workspace.NavIDX = navstartindex;


		//  Fix when we click on Bg, then  KeyboardCommand.IsFocused returns 1 and supress keyboard input
		if ((!ClustersMove) &&
		 (!Input_Username.IsFocused) &&
		 (!Input_Password.IsFocused) &&
		 (!MinorValue.IsFocused) &&
		 (!MajorValue.IsFocused) &&
		 (!RatioValue.IsFocused) &&
		 (!ColorPickerTextColor.IsFocused) &&
		 (!RedValue.IsFocused) &&
		 (!GreenValue.IsFocused) &&
		 (!BlueValue.IsFocused) &&
		 (!Settings_TopPercent.IsFocused) &&
		 (!Settings_MajorPercent.IsFocused) &&
		 (!Settings_MinorPercent.IsFocused) &&
		 (!Settings_TopValue_Koef.IsFocused) &&
		 (!Settings_TimeFrame_in_Minutes.IsFocused) &&
		 (!Settings_ChartTickMultiplier.IsFocused) &&
		 (!Settings_ChartCellWidthZoom.IsFocused) &&
		 (!Settings_ChartCellHeightZoom.IsFocused) &&
		 (!Settings_ChartCellFontZoom.IsFocused) &&
		 (!Settings_Online_Bar.IsFocused) &&
		 (!Settings_NavigationPanelHeight.IsFocused) &&
		 (!Settings_Imbalance_Major_Lowest.IsFocused) &&
		 (!Settings_Imbalance_CustomMinStrike.IsFocused) &&
		 (!Settings_Imbalance_RatioK.IsFocused) &&
		 (!Settings_Custom_StartHour.IsFocused) &&
		 (!Settings_Custom_StartMin.IsFocused) &&
		 (!Settings_VolumeProfile_Width.IsFocused) &&
		 (!Settings_DeltaProfile_Width.IsFocused)
		)
		{
			// Focus moves to KeyboardCommand only while clusters are not being dragged and none of
			// the listed entry fields has focus, so typing in login or settings fields is not
			// interrupted.
			KeyboardCommand.Focus();

		}


	}


	/// <summary>
	/// A redraw above 0 forces the bitmap to be rebuilt even when its height and price range are
	/// unchanged.
	/// </summary>
	public void PricePanel(int redraw = 0)
	{
		if (IDX == -1) return;
		double HighestPrice = -1;
		double LowestPrice = -1;

		int cluster_index = 0;
		int price_panel_height = Workspace.PricePanelHeight;
		int visible_prices = 0;

		if (Workspace.MINIMIZED_MODE) return;
		if (this.ticksize == 0) return;
		if ((Workspace.PRICE_HEIGHT == 0) || (Workspace.BAR_CLUSTER_WIDTH == 0) || (Workspace.chartheight == 0)) return;

		// Panel width is the price label column plus both profile columns plus a fixed base width.
		Workspace.PricePanelWidth = PriceWidth + VolumeProfile_ActualWidth + DeltaProfile_ActualWidth + DEFAULT_PRICEPANEL_WIDTH;

		// rx is used as the bitmap width and the right edge for drawing, and never drops below the
		// base width.
		int rx = Workspace.PricePanelWidth - 1;

		if (rx < DEFAULT_PRICEPANEL_WIDTH) rx = DEFAULT_PRICEPANEL_WIDTH;

		if (IDX < 0) return;
		HighestPrice = NormalizeDouble(GroupPriceValue(Clusters[0].high) * Workspace.TickSize, this.DigitsAfterComa); //init at first cluster, then iterate to find highest and lowest
		LowestPrice = NormalizeDouble(GroupPriceValue(Clusters[0].low) * Workspace.TickSize, this.DigitsAfterComa);


		for (cluster_index = 0; cluster_index <= IDX; cluster_index++)
		{
			// Each bound is the grouped value turned back into a price via TickSize and rounded to
			// the instrument's digits, so comparisons are not upset by float noise.
			double cluster_h = NormalizeDouble(GroupPriceValue(Clusters[cluster_index].high) * Workspace.TickSize, this.DigitsAfterComa);
			double cluster_l = NormalizeDouble(GroupPriceValue(Clusters[cluster_index].low) * Workspace.TickSize, this.DigitsAfterComa);
			if (HighestPrice < cluster_h) HighestPrice = cluster_h;
			if (LowestPrice > cluster_l) LowestPrice = cluster_l;
		}
		// The Bg height plus one pixel is the height of the visible slice shown later.
		int bg_height = Convert.ToInt32(Bg.Height) + 1;


		// The range is padded by one screen height of ticks on each side, e.g. height 800 and row
		// height 20 add 40 ticks above and 40 below.
		HighestPrice = NormalizeDouble(HighestPrice + this.ticksize * this.MathRound(bg_height / Workspace.PRICE_HEIGHT), this.DigitsAfterComa);
		LowestPrice = NormalizeDouble(LowestPrice - this.ticksize * this.MathRound(bg_height / Workspace.PRICE_HEIGHT), this.DigitsAfterComa);

		if (this.ticksize > 0)
		{
			// Rows are counted inclusively, e.g. a range of 1.00 with tick 0.25 gives 4+1=5 rows.
			visible_prices = 1 + (int)((HighestPrice - LowestPrice) / this.ticksize);
		}
		else
			visible_prices = 0;


		// At least a screen of rows plus 21 is kept, e.g. height 600 and row height 20 need 51.
		// When rows are added, HighestPrice is raised so the range covers them.
		int minVisible = 1 + 20 + Workspace.Height / Workspace.PRICE_HEIGHT;
		if (visible_prices < minVisible) visible_prices = minVisible;

		double minHighestPrice = NormalizeDouble(LowestPrice + visible_prices * this.ticksize, this.DigitsAfterComa);
		if (HighestPrice < minHighestPrice) HighestPrice = minHighestPrice;

		// The bitmap is 2 pixels taller than the rows it holds.
		price_panel_height = 0 + 2 + (visible_prices * Workspace.PRICE_HEIGHT);

		bool RepositionGraph = false;
		double oldTopPriceOffsetY = 0;
		int oldTopPriceOffsetYPadding = 0;
		// The bitmap is rebuilt only when height or price range changed, or a redraw was asked
		// for.
		if ((Workspace.PricePanelHeight != price_panel_height) || (HighestPrice != Workspace.HighestPrice) || (LowestPrice != Workspace.LowestPrice) || (redraw > 0))
		{

			// Before the height changes, the price at the top of the viewport and the pixel
			// remainder are saved, e.g. OffsetY 130 with row height 20 gives HighestPrice minus 6
			// ticks and a padding of 10. They are used later to keep the view on the same price.
			if ((Workspace.PricePanelHeight != price_panel_height) && (IDX != -1))
			{
				RepositionGraph = true;
				oldTopPriceOffsetY = NormalizeDouble(Workspace.HighestPrice - (Math.Floor((double)Workspace.OffsetY / (double)Workspace.PRICE_HEIGHT) * this.ticksize), this.DigitsAfterComa);
				oldTopPriceOffsetYPadding = Workspace.OffsetY % Workspace.PRICE_HEIGHT;
			}


			Workspace.PricePanelHeight = price_panel_height;


			// The new bitmap is drawn with scale 1, so one unit is one pixel.
			var newImage = new Microsoft.Maui.Graphics.Skia.SkiaBitmapExportContext(rx, price_panel_height, 1f);
			Microsoft.Maui.Graphics.ICanvas canvas2 = newImage.Canvas;


			int textwidth = 0;
			int textheight = 0;
			// The label for HighestPrice, with a leading space, is measured to size the price
			// column.
			var textSizeObj = canvas2.GetStringSize(" " + this.DoubleToString(HighestPrice, this.DigitsAfterComa), this.CalibriBold, Workspace.FontSize);
			textwidth = (int)textSizeObj.Width;
			textheight = (int)textSizeObj.Height;
			// The price column grows in 20 pixel steps until the label fits, e.g. label 95, base
			// 60 and column 0 grow to 40. The background is redrawn because the panel got wider.
			if (textwidth > (DEFAULT_PRICEPANEL_WIDTH + PriceWidth))
			{
				do
				{
					PriceWidth += 20;
					Workspace.PricePanelWidth += 20;
				} while (textwidth > (DEFAULT_PRICEPANEL_WIDTH + PriceWidth));

				this.DrawBG();
			}

			// The column shrinks in 20 pixel steps while more than 20 pixels are spare, never
			// below 0.
			if ((textwidth + 20) < (DEFAULT_PRICEPANEL_WIDTH + PriceWidth) && (PriceWidth > 0))
			{
				do
				{
					PriceWidth -= 20;
					if (PriceWidth < 0) PriceWidth = 0;
					Workspace.PricePanelWidth -= 20;
				} while (((textwidth + 20) < (DEFAULT_PRICEPANEL_WIDTH + PriceWidth)) && (PriceWidth > 0));

				this.DrawBG();
			}



			if (HighestPrice != Workspace.HighestPrice || LowestPrice != Workspace.LowestPrice)
			{
				Workspace.HighestPrice = HighestPrice;
				Workspace.LowestPrice = LowestPrice;
			}


			// The whole bitmap is filled with the panel background first; rows, profiles and
			// separators are painted on top of it.
			FillRectangle(ref canvas2, 0, 0, rx, price_panel_height, Workspace.BackgroundColor_PricePanel);
			double price = HighestPrice; int y = 0;
			// last_y is not changed in the loop, so rows whose top lies above FontSize pixels get
			// no separator or label unless they hold the current price.
			int last_y = Workspace.FontSize;
			int index = 0;


			// The profile size comes from its prices array and sets how far the max and lookup
			// loops go.
			int volumeProfileMaximum = this.ArraySize(MarketProfile.prices);

			//calc max volume
			long max_volume = 0;
			int volpos = 0;
			int top_level;
			long max_delta = 0;

			if (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)
			{
				// Finds the largest total volume (ask plus bid) and the largest absolute delta;
				// these scale the bars and colour tiers.
				for (volpos = 0; volpos < volumeProfileMaximum; volpos++)
				{
					if ((MarketProfile.ask[volpos] + MarketProfile.bid[volpos]) > max_volume)
					{
						max_volume = (MarketProfile.ask[volpos] + MarketProfile.bid[volpos]);
					}
					if (MathAbs(MarketProfile.ask[volpos] - MarketProfile.bid[volpos]) > max_delta)
					{
						max_delta = MathAbs(MarketProfile.ask[volpos] - MarketProfile.bid[volpos]);
					}
				}

				// Tiers are percentages of the largest volume, e.g. max 2000 with TopPercent 90
				// gives a top level of 1800.
				top_level = (int)this.MathRound(max_volume * Workspace.TopPercent / 100d);
				var i2 = (int)this.MathRound(max_volume * Workspace.MinorPercent / 100d) + 1;
				var i3 = (int)this.MathRound(max_volume * Workspace.MajorPercent / 100d);
				if (VolumeProfile_Show_onTheChart)
					FillRectangle(ref canvas2, 0, 0, VolumeProfile_ActualWidth - 1, price_panel_height - 1, MarketProfileBackground);
				if (DeltaProfile_Show_onTheChart)
					FillRectangle(ref canvas2, VolumeProfile_ActualWidth, 0, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - 1, price_panel_height - 1, DeltaProfileBackground);
			}
			else
			{
				top_level = 0;
			}
			// These levels are 0 when no profile is shown, so the tier tests below never use stale
			// values.
			int minor_level = (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart) ? (int)this.MathRound(max_volume * Workspace.MinorPercent / 100d) + 1 : 0;
			int major_level = (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart) ? (int)this.MathRound(max_volume * Workspace.MajorPercent / 100d) : 0;


			//draw background and notches
			if (CURRENT_PRICE_CLUSTER == 0) CURRENT_PRICE_CLUSTER = CURRENT_PRICE;
			// The loop walks visible_prices times TickMultiplier raw ticks down from HighestPrice.
			// A row is emitted only when the price falls on a group boundary, so a multiplier of 5
			// gives one row per 5 ticks.
			while (index < (visible_prices * Workspace.TickMultiplier))
			{
				uint vol_color;
				uint vol_font;
				uint delta_color;
				// A raw price starts a row only when its grouped value equals its plain tick
				// number.
				if (this.GroupPriceValue(price) == (int)this.MathRound(price / Workspace.TickSize))
				{


					if ((y * Workspace.PRICE_HEIGHT >= last_y) || (this.GroupPriceValue(price) == this.GroupPriceValue(CURRENT_PRICE_CLUSTER)))
					{

						// The row holding the current price gets its own background before its
						// separator and label.
						if (this.GroupPriceValue(price) == this.GroupPriceValue(CURRENT_PRICE_CLUSTER)) FillRectangle(ref canvas2, 0, y * Workspace.PRICE_HEIGHT, rx, (y + 1) * Workspace.PRICE_HEIGHT, Workspace.Background_CurrentPrice);

						LineHorizontal(ref canvas2, 0, y * Workspace.PRICE_HEIGHT, rx, y * Workspace.PRICE_HEIGHT, Workspace.Separators_PricePanel);



						string text = this.DoubleToString(price, DigitsAfterComa);
						if (Workspace.FontSize > 0)
						{
							// The label is drawn near the right edge at the middle of the row. The
							// current price row uses its own font colour.
							if (this.GroupPriceValue(price) == this.GroupPriceValue(CURRENT_PRICE_CLUSTER)) this.TextOut(ref canvas2, this.CalibriBold, text, 1 + rx - 4, y * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, Workspace.FontColor_CurrentPrice);
							else this.TextOut(ref canvas2, this.CalibriBold, text, 1 + rx - 4, y * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, Workspace.FontColor_PricePanel);
						}


						if (VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)
						{
							// A linear search stops at the matching price or at the first zero
							// price, which ends the filled part of the profile.
							for (volpos = 0; volpos < volumeProfileMaximum; volpos++)
							{
								if (MarketProfile.prices[volpos] == this.GroupPriceValue(price) || MarketProfile.prices[volpos] == 0) break;
							}

							if ((volpos < volumeProfileMaximum) && (MarketProfile.prices[volpos] == this.GroupPriceValue(price)))
							{
								//totaal vol
								long total = (MarketProfile.ask[volpos] + MarketProfile.bid[volpos]);
								vol_color = Workspace.ClusterBackground;
								vol_font = MarketProfileFont;
								bool vol_bold = false;
								long df = MarketProfile.ask[volpos] - MarketProfile.bid[volpos];
								// Volume colour tiers go from top, to above major, to a gradient
								// between minor and major. Totals at or below the minor level keep
								// the plain cluster background.
								if (total > top_level)
								{
									vol_color = Workspace.BackgroundVColor_TopMajor;
									vol_bold = Workspace.FontVBold_TopMajor;
								}
								else if (total > major_level)
								{
									vol_color = Workspace.BackgroundVColor_AboveMajor;
									vol_bold = Workspace.FontVBold_AboveMajor;
								}
								else if (total > minor_level)
								{
									vol_color = this.find_gradient_color(Workspace.BackgroundVColor_Minor, Workspace.BackgroundVColor_Major, minor_level, major_level, (int)total);
									vol_bold = Workspace.FontVBold_MinorMajor;
								}

								// Delta colour is a gradient from the base to the max colour
								// scaled by the absolute delta, in the positive or negative
								// palette by sign.
								if (df >= 0)
									delta_color = this.find_gradient_color(Workspace.BackgroundDeltaPColor, Workspace.BackgroundDeltaPMaxColor, 0, (int)Math.Abs(max_delta), (int)Math.Abs(df));
								else
									delta_color = this.find_gradient_color(Workspace.BackgroundDeltaNColor, Workspace.BackgroundDeltaNMaxColor, 0, (int)Math.Abs(max_delta), (int)Math.Abs(df));



								if (VolumeProfile_Show_onTheChart && (total > 0))
								{
									int bar_width;
									// In histogram mode the bar width is proportional, e.g. total
									// 500 of max 2000 in an 80 pixel column gives 20. Otherwise
									// the bar fills the column, and it is never narrower than 2
									// pixels.
									bar_width = (int)MathRound(((double)total * (double)VolumeProfile_ActualWidth * 1d) / max_volume);
									if (!this.VolumeProfile_Histogram_Mode)
										bar_width = (int)MathRound(((double)max_volume * (double)VolumeProfile_ActualWidth * 1d) / max_volume);
									if (bar_width < 2)
										bar_width = 2;
									// The volume bar is right-aligned in its column with the total
									// drawn at its right end.
									FillRectangle(ref canvas2, VolumeProfile_ActualWidth - bar_width, 1 + y * Workspace.PRICE_HEIGHT, VolumeProfile_ActualWidth - 1, (1 + y) * Workspace.PRICE_HEIGHT, 0xffffffff & vol_color);
									TextOut(ref canvas2, this.CalibriNormal, total, VolumeProfile_ActualWidth - 4, 1 + y * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, vol_font);
								}
								if (DeltaProfile_Show_onTheChart)
								{
									int bar_width;
									// The delta bar is scaled by absolute delta against the
									// largest absolute delta in the same way, right-aligned in the
									// second column.
									bar_width = (int)MathRound(((double)Math.Abs(df) * (double)DeltaProfile_ActualWidth * 1d) / max_delta);
									if (!this.DeltaProfile_Histogram_Mode)
										bar_width = (int)MathRound(((double)Math.Abs(max_delta) * (double)DeltaProfile_ActualWidth * 1d) / max_delta);
									if (bar_width < 2)
										bar_width = 2;
									FillRectangle(ref canvas2, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - bar_width, 1 + y * Workspace.PRICE_HEIGHT, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - 1, (1 + y) * Workspace.PRICE_HEIGHT, 0xffffffff & delta_color);
									TextOut(ref canvas2, this.CalibriNormal, df, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - 4, 1 + y * Workspace.PRICE_HEIGHT + Workspace.PRICE_HEIGHT / 2, 18, vol_font);
								}
							}
						}
					}

					y++;
				}


				// Price steps down one raw tick and is rounded each time, so repeated subtraction
				// does not drift off the group boundaries.
				price = NormalizeDouble(price - Workspace.TickSize, this.DigitsAfterComa);
				index++;
			}


			// Vertical separators close each profile column that is shown.
			if (VolumeProfile_Show_onTheChart)
			{
				LineVertical(ref canvas2, VolumeProfile_ActualWidth - 1, 0, VolumeProfile_ActualWidth - 1, price_panel_height - 1, Workspace.Separators_PricePanel);
			}
			if (DeltaProfile_Show_onTheChart)
			{
				LineVertical(ref canvas2, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - 1, 0, VolumeProfile_ActualWidth + DeltaProfile_ActualWidth - 1, price_panel_height - 1, Workspace.Separators_PricePanel);
			}
			//store to Workspace.PricePanel context
			Workspace.PricePanel?.Dispose();
			// The previous bitmap is disposed before the new one takes its place in Workspace.
			Workspace.PricePanel = newImage;

		}

		// approach is the pixel depth of the last close below the top price, e.g. top 101.00,
		// close 100.50 and tick 0.25 give 3 rows.
		int approach = (int)(Workspace.PRICE_HEIGHT * this.MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[IDX].close + this.ticksize, this.DigitsAfterComa) / this.ticksize));

		if (Workspace.OffsetY == 0) // first panel is drawn on chart load
								//centering the price near the last close, and movement chart to right side
		{
			// offsetcells comes from the navigation panel width less 140 and shifts the navigation
			// index by a quarter of it.
			int offsetcells = (int)NavBg.Width - 140;
			Workspace.OffsetY = approach - Workspace.Height / 2;
			int Online_Delayed_Bar = this.Online_Bar;
			// The gap right of the last cluster is at most half a screen of clusters, e.g. width
			// 800 and cluster width 20 cap it at 20.
			if (Online_Delayed_Bar > (Workspace.Width / Workspace.BAR_CLUSTER_WIDTH / 2)) Online_Delayed_Bar = (Workspace.Width / Workspace.BAR_CLUSTER_WIDTH / 2);
			// The horizontal scroll puts the last cluster that many columns from the right edge,
			// never past the last cluster itself.
			Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width + Online_Delayed_Bar * Workspace.BAR_CLUSTER_WIDTH;
			if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH)) Workspace.OffsetX = (IDX * Workspace.BAR_CLUSTER_WIDTH);
			Workspace.OffsetNavIDX = IDX + Workspace.Width / Workspace.BAR_CLUSTER_WIDTH - offsetcells / 4;

			// A pending date jump finds the first cluster that opened after the requested time and
			// steps back one. It centres on that cluster's close, shows 3 clusters before it, then
			// clears the request so it runs once.
			if ((newDateTimeOffset != DateTime.MinValue) && (IDX > -1))
			{
				int i;
				for (i = 0; i <= IDX; i++)
				{
					if (this.Clusters[this.ClusterINDEX(i)].opentime > newDateTimeOffset) break;
				}
				if (i > 0) i--;
				approach = (int)(Workspace.PRICE_HEIGHT * this.MathRound(NormalizeDouble(Workspace.HighestPrice - Clusters[ClusterINDEX(i)].close + ticksize, DigitsAfterComa) / this.ticksize));
				if (i >= 3) i -= 3;
				newDateTimeOffset = DateTime.MinValue;
				Workspace.OffsetX = i * Workspace.BAR_CLUSTER_WIDTH;
				if (Workspace.OffsetX > (IDX * Workspace.BAR_CLUSTER_WIDTH)) Workspace.OffsetX = (IDX * Workspace.BAR_CLUSTER_WIDTH);
				Workspace.OffsetNavIDX = i + Workspace.Width / Workspace.BAR_CLUSTER_WIDTH - offsetcells / 4;
				Workspace.OffsetY = approach - Workspace.Height / 2;
			}
			else
			{
				// Without a jump, the start date is taken from the last cluster.
				Workspace.StartDate = Clusters[ClusterINDEX(IDX)].opentime;
			}
			// The offsets are clamped, with vertical at least 2 and the others at least 0.
			if (Workspace.OffsetY < 2) Workspace.OffsetY = 2;
			if (Workspace.OffsetX < 0) Workspace.OffsetX = 0;
			if (Workspace.OffsetNavIDX < 0) Workspace.OffsetNavIDX = 0;
		}
		else
		{
			if (RepositionGraph)
			{
				// The saved top price and remainder are turned back into a vertical offset against
				// the new HighestPrice, then clusters and the navigation panel are redrawn for the
				// new rows.
				Workspace.OffsetY = (int)(Workspace.PRICE_HEIGHT * this.MathRound(NormalizeDouble(Workspace.HighestPrice - oldTopPriceOffsetY, this.DigitsAfterComa) / this.ticksize)) + oldTopPriceOffsetYPadding;
				if (Workspace.OffsetY <= 0) Workspace.OffsetY = 2;
				this.DrawCluster();
				this.NavigatePanel(1); // 0- 1- Draw Only Navigation Panel
				this.NavigatePanelMove();

			}
		}


		// The visible slice is as tall as the background and starts at the vertical scroll offset.
		var prices_height = bg_height;
		var prices_top = Workspace.OffsetY;
		this.PricesImage.WidthRequest = rx;
		this.PricesImage.HeightRequest = prices_height;
		this.PricesImage.VerticalOptions = LayoutOptions.Start;
		this.PricesImage.HorizontalOptions = LayoutOptions.End;

		// PriceBg is resized only when its width differs or a redraw was asked for, pinning min,
		// max and requested width together.
		if (this.PriceBg.Width != (rx + 1) || (redraw > 0))
		{
			this.PriceBg.MinimumWidthRequest = rx + 1;
			this.PriceBg.MaximumWidthRequest = rx + 1;
			this.PriceBg.WidthRequest = rx + 1;
		}
		if (this.ExpCanvas.Width != rx)
		{
			this.ExpCanvas.MinimumWidthRequest = rx;
			this.ExpCanvas.MaximumWidthRequest = rx;
			this.ExpCanvas.WidthRequest = rx;
		}


		// Rows from OffsetY down one slice height are cut from the full bitmap, encoded as PNG at
		// quality 100 and set as the image source. The source lambda reopens the same encoded data
		// each time it is read.
		if (rx > 0 && prices_height > 0)
		{
			{
				var bitmap = Workspace.PricePanel.Bitmap;
				using var pixelmap = new SkiaSharp.SKPixmap(bitmap.Info, bitmap.GetPixels());
				using var pixelmapCropped = pixelmap.ExtractSubset(new SkiaSharp.SKRectI(0, prices_top, rx, prices_top + prices_height));
				var data = pixelmapCropped.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100);

				this.PricesImage.Source = ImageSource.FromStream(() => data.AsStream());
				this.PricesImage.WidthRequest = rx;
				this.PricesImage.HeightRequest = prices_height;
			}
		}
		return;
	}


	/// <summary>
	/// Returns null when the bitmap is null; otherwise returns the same bitmap object that was
	/// passed in.
	/// </summary>
	public Microsoft.Maui.Graphics.IImage ResourceCreate
	(
		Microsoft.Maui.Graphics.IImage bitmap,
		int width, int height,
		int x_offset, int y_offset
	)

	{
		int image_width = width;
		int image_height = height;

		if (bitmap == null)
		{
			return null;
		}
		if (x_offset >= bitmap.Width)
		{
			x_offset = (int)bitmap.Width - 1;
		}
		if (y_offset >= bitmap.Height)
		{
			y_offset = (int)bitmap.Height - 1;
		}
		if (x_offset + image_width >= bitmap.Width)
		{
			image_width = (((int)bitmap.Width) - x_offset);
		}
		if (y_offset + image_height >= bitmap.Height)
		{
			image_height = (((int)bitmap.Height) - y_offset);
		}

		return bitmap;
	}



}
