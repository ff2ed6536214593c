/*
 * Saves the chart settings to a file the user picks, and runs a small RGB color editor for buttons
 * that hold a color. Saving builds one string from many key/value pairs through
 * PrepareSettingToSave, encodes it and hands it to a file-picker save call. The editor opens from
 * a button and remembers it in currentColorPickerButton. It keeps three sliders, three number
 * entries, a hex entry and a preview shape in step, and Ok writes the color back to that button.
 * The DragStarted flag and the focus test on the hex entry stop updates made by code from bouncing
 * between these controls.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LukeMauiFilePicker;
using Microsoft.Maui.Graphics.Text;
using System.IO;
using System.Xml.Schema;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
		// Save to File
		private async void SaveToFile_Click(object sender, System.EventArgs e)
		{
			// Everything, including the awaited picker call, sits inside the try, so any exception
			// ends in the error alert instead of escaping this async void handler.
			try
			{
				// Each call below appends the text PrepareSettingToSave returns for one key. The
				// key strings go into the file as written, so changing a key's text or the order
				// of the calls changes the saved content.
				string sSetting = "";


				sSetting += PrepareSettingToSave("MetaTrader_GMT", MetaTrader_GMT);
				sSetting += PrepareSettingToSave("_ChartType", ChartType);

				sSetting += PrepareSettingToSave("TopPercent", Workspace.TopPercent);
				sSetting += PrepareSettingToSave("MajorPercent", Workspace.MajorPercent);
				sSetting += PrepareSettingToSave("MinorPercent", Workspace.MinorPercent);

				// File keys and source names differ in several places, e.g. TopValue_koef holds
				// Workspace.TopValue_k and _ChartTimeFrame holds TimeFrame_in_Minutes, so trace a
				// setting by its key text.
				sSetting += PrepareSettingToSave("TopValue_koef", Workspace.TopValue_k);

				sSetting += PrepareSettingToSave("COT", COT);
				sSetting += PrepareSettingToSave("COT_Color", COT_Color);
				sSetting += PrepareSettingToSave("COT_Border", COT_Border);
				sSetting += PrepareSettingToSave("COT_Bold", COT_Bold);

				sSetting += PrepareSettingToSave("_ChartTimeFrame", TimeFrame_in_Minutes);

				sSetting += PrepareSettingToSave("ChartTickMultiplier", Workspace.TickMultiplier);

				sSetting += PrepareSettingToSave("ChartCellWidthZoom", Workspace.HorizontZoom);
				sSetting += PrepareSettingToSave("ChartCellHeightZoom", Workspace.VerticalZoom);
				sSetting += PrepareSettingToSave("ChartCellFontZoom", Workspace.FontSize);

				sSetting += PrepareSettingToSave("Maximize_Mode", Maximize_Mode);

				sSetting += PrepareSettingToSave("_Online_Bar", Online_Bar);

				sSetting += PrepareSettingToSave("MarkOpenClose", MarkOpenClose);

// Replace of the Constants
				sSetting += PrepareSettingToSave("Reverse_6C_to_USDCAD", Reverse_6C_to_USDCAD);
				sSetting += PrepareSettingToSave("Reverse_6J_to_USDJPY", Reverse_6J_to_USDJPY);
				sSetting += PrepareSettingToSave("Reverse_6M_to_USDMXN", Reverse_6M_to_USDMXN);
				sSetting += PrepareSettingToSave("Reverse_6S_to_USDCHF", Reverse_6S_to_USDCHF);

// The Volume Profile
	// Delta type
				sSetting += PrepareSettingToSave("Cluster_Bull_Color", Workspace.BullColor);
				sSetting += PrepareSettingToSave("Cluster_Bear_Color", Workspace.BearColor);
				sSetting += PrepareSettingToSave("Cluster_Shadow_Color", Workspace.ShadowColor);

	// Background of the chart
				sSetting += PrepareSettingToSave("Background_Color", Workspace.BackgroundColor);

	// Data background and fonts
				sSetting += PrepareSettingToSave("Cluster_LowV_Background", Workspace.ClusterBackground);
				sSetting += PrepareSettingToSave("Cluster_LowV_FontColor", Workspace.ClusterFontColor);

				sSetting += PrepareSettingToSave("Cluster_MinorV_Background", Workspace.BackgroundVColor_Minor);
				sSetting += PrepareSettingToSave("Cluster_MajorV_Background", Workspace.BackgroundVColor_Major);
				sSetting += PrepareSettingToSave("Cluster_AboveMajorV_Background", Workspace.BackgroundVColor_AboveMajor);
				sSetting += PrepareSettingToSave("Cluster_TopV_Background", Workspace.BackgroundVColor_TopMajor);

				sSetting += PrepareSettingToSave("Cluster_Minor_Major_FontColor", Workspace.FontVColor_MinorMajor);
				sSetting += PrepareSettingToSave("Cluster_Above_Major_FontColor", Workspace.FontVColor_AboveMajor);
				sSetting += PrepareSettingToSave("Cluster_Top_Major_FontColor", Workspace.FontVColor_TopMajor);

				sSetting += PrepareSettingToSave("Cluster_Minor_Major_Font_Bold", Workspace.FontVBold_MinorMajor);
				sSetting += PrepareSettingToSave("Cluster_Above_Major_Font_Bold", Workspace.FontVBold_AboveMajor);
				sSetting += PrepareSettingToSave("Cluster_TopV_Font_Bold", Workspace.FontVBold_TopMajor);

				sSetting += PrepareSettingToSave("EvraLor_NMax_Background", Workspace.BackgroundDeltaNMaxColor);
				sSetting += PrepareSettingToSave("EvraLor_NMax_FontColor", Workspace.FontDeltaNMaxColor);
				sSetting += PrepareSettingToSave("EvraLor_Positive_FontBold", Workspace.FontDBold_Positive);

				sSetting += PrepareSettingToSave("EvraLor_Negative_Background", Workspace.BackgroundDeltaNColor);
				sSetting += PrepareSettingToSave("EvraLor_Negative_FontColor", Workspace.FontDeltaNColor);

				sSetting += PrepareSettingToSave("EvraLor_Positive_Background", Workspace.BackgroundDeltaPColor);
				sSetting += PrepareSettingToSave("EvraLor_Positive_FontColor", Workspace.FontDeltaPColor);

				sSetting += PrepareSettingToSave("EvraLor_PMax_Background", Workspace.BackgroundDeltaPMaxColor);
				sSetting += PrepareSettingToSave("EvraLor_PMax_FontColor", Workspace.FontDeltaPMaxColor);

				sSetting += PrepareSettingToSave("EvraLor_Negative_FontBold", Workspace.FontDBold_Negative);

	// Panels
				sSetting += PrepareSettingToSave("TimePanel_Background", Workspace.BackgroundColor_TimePanel);
				sSetting += PrepareSettingToSave("TimePanel_VolumeColor", Workspace.FontColor_TimePanel);
				sSetting += PrepareSettingToSave("TimePanel_Separators", Workspace.Separators_TimePanel);

				sSetting += PrepareSettingToSave("PricePanel_Background", Workspace.BackgroundColor_PricePanel);
				sSetting += PrepareSettingToSave("PricePanel_FontColor", Workspace.FontColor_PricePanel);

				sSetting += PrepareSettingToSave("PricePanel_CurrentPrice_Background", Workspace.Background_CurrentPrice);
				sSetting += PrepareSettingToSave("PricePanel_CurrentPrice_FontColor", Workspace.FontColor_CurrentPrice);

				sSetting += PrepareSettingToSave("PricePanel_Separators", Workspace.Separators_PricePanel);

				sSetting += PrepareSettingToSave("NavigationPanel_Background", Workspace.BackgroundColor_NavPanel);
				sSetting += PrepareSettingToSave("NavigationPanel_Window_Background", Workspace.BackgroundColor_NavWindow);
				sSetting += PrepareSettingToSave("NavigationPanel_Window_ActiveArea", Workspace.ActiveWindowColor_NavWindow);
				sSetting += PrepareSettingToSave("NagivationPanel_Window_ActiveRect", Workspace.ActiveWindowRect_NavWindow);
				sSetting += PrepareSettingToSave("NavigationPanel_Chart_Color", Workspace.ChartColor_NavPanel);
				sSetting += PrepareSettingToSave("NavigationPanel_Height", Workspace.NavPanelHeight);

// Lines
				sSetting += PrepareSettingToSave("Horizontal_Line_Color1", Horizontal_Line_Color1);
				sSetting += PrepareSettingToSave("Horizontal_Line_Color2", Horizontal_Line_Color2);
				sSetting += PrepareSettingToSave("Horizontal_Line_Color3", Horizontal_Line_Color3);

				sSetting += PrepareSettingToSave("BorderColor_HorizontalLine", BorderColor_HorizontalLine);

				sSetting += PrepareSettingToSave("Vertical_Line_Color1", Vertical_Line_Color1);
				sSetting += PrepareSettingToSave("Vertical_Line_Color2", Vertical_Line_Color2);
				sSetting += PrepareSettingToSave("Vertical_Line_Color3", Vertical_Line_Color3);

				sSetting += PrepareSettingToSave("BorderColor_VerticalLine", BorderColor_VerticalLine);

	// Volume and Delta Panel
				sSetting += PrepareSettingToSave("VD_Volume_Background", Workspace.PanelVolumeBG);
				sSetting += PrepareSettingToSave("VD_Delta_Background", Workspace.PanelDeltaBG);

				sSetting += PrepareSettingToSave("VD_CumDelta_Background", Workspace.PanelCumDeltaBG);

				sSetting += PrepareSettingToSave("VD_MinDelta_Background", Workspace.PanelMinDeltaBG);
				sSetting += PrepareSettingToSave("VD_MaxDelta_Background", Workspace.PanelMaxDeltaBG);

				sSetting += PrepareSettingToSave("VD_Panel_Volume_FontColor", Workspace.PanelVolumeColor);
				sSetting += PrepareSettingToSave("VD_Panel_Delta_Positive_FontColor", Workspace.PanelDeltaPositiveColor);
				sSetting += PrepareSettingToSave("VD_Panel_Delta_Negative_FontColor", Workspace.PanelDeltaNegativeColor);

				sSetting += PrepareSettingToSave("VD_Separator", Workspace.PanelVDSeparator);

	// Summary Indicator
				sSetting += PrepareSettingToSave("Summary_Indicator_Volumes", Summary_Volume);
				sSetting += PrepareSettingToSave("Summary_Indicator_Delta", Summary_Delta);
				sSetting += PrepareSettingToSave("Summary_Indicator_CumDelta", Summary_CumDelta);
				sSetting += PrepareSettingToSave("Summary_Indicator_DeltaMinMax", Summary_DeltaMinMax);
				sSetting += PrepareSettingToSave("Summary_Indicator_Date", Summary_Date);

				sSetting += PrepareSettingToSave("Reset_CumDelta_NewDay", Reset_CumDelta_NewDay);
				sSetting += PrepareSettingToSave("Reset_CumDelta_NewWeek", Reset_CumDelta_NewWeek);

// Imbalance
				sSetting += PrepareSettingToSave("Imbalance_Show", Imbalance_Show_onTheChart);

				sSetting += PrepareSettingToSave("Imbalance_Type_Data", Source_Data);
				sSetting += PrepareSettingToSave("Imbalance_Calculate_Mode", Calculatemode);

				sSetting += PrepareSettingToSave("Imbalance_Major_LowestValue", Imbalance_CustomMajorStrike);
				sSetting += PrepareSettingToSave("Imbalance_Minor_LowestValue", Imbalance_CustomMinorStrike);
				// The ratio is stored as a whole number of tenths. It is multiplied by 10 and the
				// int cast truncates toward zero, so 1.5 becomes 15 and 1.25 becomes 12.
				sSetting += PrepareSettingToSave("Imbalance_RatioK", (int) (Imbalance_Current_RatioK*10));

				sSetting += PrepareSettingToSave("Imbalance_Color_ASK", Imbalance_Color_ASK);
				sSetting += PrepareSettingToSave("Imbalance_Color_BID", Imbalance_Color_BID);

				sSetting += PrepareSettingToSave("Imbalance_OutBorder", Imbalance_OutBorder);
				sSetting += PrepareSettingToSave("Imbalance_InBorder", Imbalance_InBorder);
				sSetting += PrepareSettingToSave("Imbalance_Mark", Imbalance_Mark);

// Profile
				sSetting += PrepareSettingToSave("VolumeProfile_Show", VolumeProfile_Show_onTheChart);
				sSetting += PrepareSettingToSave("DeltaProfile_Show", DeltaProfile_Show_onTheChart);

				sSetting += PrepareSettingToSave("Profile_Data", ProfilePeriod);

				sSetting += PrepareSettingToSave("Custom_StartHour", CustomStartHour);
				sSetting += PrepareSettingToSave("Custom_StartMin", CustomStartMin);

				sSetting += PrepareSettingToSave("VolumeProfile_Histogram_Mode", VolumeProfile_Histogram_Mode);
				sSetting += PrepareSettingToSave("DeltaProfile_Histogram_Mode", DeltaProfile_Histogram_Mode);

				sSetting += PrepareSettingToSave("MarketProfileFont", MarketProfileFont);
				sSetting += PrepareSettingToSave("MarketProfileBackground", MarketProfileBackground);
				sSetting += PrepareSettingToSave("DeltaProfileBackground", DeltaProfileBackground);

				sSetting += PrepareSettingToSave("ProfilePointer_Color", ProfilePointer_Color);

				sSetting += PrepareSettingToSave("VolumeProfile_Width", VolumeProfile_width);
				sSetting += PrepareSettingToSave("DeltaProfile_Width", DeltaProfile_width);

				// Encoding.Default is UTF-8 on .NET Core and later, which MAUI runs on. The using
				// declaration disposes the stream when the try block ends, after the awaited save
				// is done with it.
				using var stream = new MemoryStream(Encoding.Default.GetBytes(sSetting));
				IFilePickerService filePicker = new FilePickerService();
				// orderflow.set is passed as the file name for the save. The result is a bool:
				// only true produces the success alert, and false ends the handler with no
				// message.
				var fileSaverResult = await filePicker.SaveFileAsync(new SaveFileOptions("orderflow.set", stream));


				if (fileSaverResult) Alert("Save Settings", "Settings successfully saved", " to the file ", false);
			}
			catch
			{
				// The bare catch shows the same message whatever failed, and the exception itself
				// is not kept.
				Alert("Save Settings", "An error encountered while", "saving the settings to a file", false);
			}

		}

    	/// <summary>
    	/// Hides the editor without touching currentColorPickerButton, so the button keeps the
    	/// color it had when the editor opened.
    	/// </summary>
    	private void CustomColorPickerCancel_Clicked(object sender, System.EventArgs e)
    	{
    		CustomColorPicker.IsVisible = false;
    	}

    	/// <summary>
    	/// Commits the edited color to the button stored by CustomColorPickerCancel_Init, so that
    	/// method must have run first for currentColorPickerButton to be set.
    	/// </summary>
    	private void CustomColorPickerOk_Clicked(object sender, System.EventArgs e)
    	{
			// The color is taken from the sliders, not the entries. Each double Value is truncated
			// by the int cast, so 200.9 gives 200. Alpha is fixed at 255, making the result fully
			// opaque.
			Microsoft.Maui.Graphics.Color newcolor = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

			currentColorPickerButton.BackgroundColor = newcolor;
			// Both the Color property and the Brush property are set so the two agree;
			// CustomColorPickerCancel_Init reads BackgroundColor back the next time this button
			// opens the editor.
			currentColorPickerButton.Background = newcolor;

			CustomColorPicker.IsVisible = false;
			// The button reaches CommonValueChange, with true, only after the editor is hidden and
			// the new color is on the button.
			CommonValueChange(currentColorPickerButton, true);
    	}


    	/// <summary>
    	/// Opens the editor. It records the sender as the button being edited and loads that
    	/// button's current color into every control before showing the overlay.
    	/// </summary>
    	private void CustomColorPickerCancel_Init(object sender, System.EventArgs e)
    	{
    		// The sender must be a Button: the as cast gives null otherwise, and BackgroundColor
    		// is read from it on the next line.
    		currentColorPickerButton = (sender as Button);

			Microsoft.Maui.Graphics.Color buttonColor = currentColorPickerButton.BackgroundColor;

	        byte red = 0, green = 0, blue = 0;
	        // ToRgb splits the color into byte channels from 0 to 255, the same range the sliders
	        // and number entries use.
	        buttonColor.ToRgb(out red, out green ,out blue);

	        RedValue.Text = red.ToString();
	        // Setting a slider Value here raises its ValueChanged event. DragStarted is false
	        // outside a drag, so those handlers return at once and do not overwrite the entries
	        // just filled.
	        RedSlider.Value = red;

	        GreenValue.Text = green.ToString();
	        GreenSlider.Value = green;

	        BlueValue.Text = blue.ToString();
	        BlueSlider.Value = blue;

	        // Substring(1) drops the leading '#' from ToHex so the entry holds only hex digits.
	        // Assigning Text fires TextChanged, which does nothing unless the hex entry has focus.
	        ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

	        // The overlay is shown last, once every control already reflects the button's color.
	        CustomColorPicker.IsVisible = true;

   		}

    	private void ColorPickerTextColor_TextChanged(object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    	{
			// Reacts only to typing. The focus test skips text set by code, and the length test
			// waits for exactly six characters, e.g. FF8000, before parsing.
			if (ColorPickerTextColor.IsFocused && ColorPickerTextColor.Text.Length == 6)
			{
				try
				{
					// With '#' prepended, FromArgb reads six digits as RRGGBB, so FF8000 gives red
					// 255, green 128 and blue 0. Any exception from parsing or the updates below
					// is swallowed by the empty catch.
					Microsoft.Maui.Graphics.Color buttonColor = Microsoft.Maui.Graphics.Color.FromArgb("#"+ColorPickerTextColor.Text);

			        byte red = 0, green = 0, blue = 0;
			        buttonColor.ToRgb(out red, out green ,out blue);

			        RedValue.Text = red.ToString();
			        // These slider assignments raise ValueChanged, which returns early unless a
			        // drag is in progress, so the hex text being typed is not rewritten under the
			        // user.
			        RedSlider.Value = red;

			        GreenValue.Text = green.ToString();
			        GreenSlider.Value = green;

			        BlueValue.Text = blue.ToString();
			        BlueSlider.Value = blue;

			        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);
				}
				catch
				{

				}
			}

    	}

    	/// <summary>
    	/// Live update while the red slider is dragged; the green and blue handlers below follow
    	/// the same steps for their own channel.
    	/// </summary>
    	private void RedSlider_ValueChanged(object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    	{
    		// DragStarted is set by Slider_DragStarted and cleared by the DragCompleted handlers.
    		// Without this guard, every Value change made by code from the entries or the hex box
    		// would echo back into them.
    		if (DragStarted == false)
    		{
    			return;
    		}

    		try
    		{
    			// Math.Round with 0 digits shows the nearest whole number, so 127.6 shows as 128.
    			// Its default rounds halves to even, so 126.5 shows as 126.
    			RedValue.Text = Math.Round(RedSlider.Value, 0).ToString();
    		}
    		catch
    		{

    		}

    		// The hex text is assigned only when it differs, which skips a TextChanged event when
    		// nothing has changed.
    		string rgb = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
    		if (ColorPickerTextColor.Text != rgb)
    		{
                ColorPickerTextColor.Text = rgb;
    		}

	        // The preview shape is repainted on every slider step during the drag, not only when
	        // it ends.
	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	private void GreenSlider_ValueChanged(object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    	{
    		// Same drag guard as the red handler: Value changes made by code are ignored here.
    		if (DragStarted == false)
    		{
    			return;
    		}

    		try
    		{
    			GreenValue.Text = Math.Round(GreenSlider.Value, 0).ToString();
    		}
    		catch
    		{

    		}

    		string rgb = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
    		if (ColorPickerTextColor.Text != rgb)
    		{
                ColorPickerTextColor.Text = rgb;
    		}

	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	private void BlueSlider_ValueChanged(object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    	{
    		// Same drag guard as the red handler: Value changes made by code are ignored here.
    		if (DragStarted == false)
    		{
    			return;
    		}

    		try
    		{
    			BlueValue.Text = Math.Round(BlueSlider.Value, 0).ToString();
    		}
    		catch
    		{

    		}

    		string rgb = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
    		if (ColorPickerTextColor.Text != rgb)
    		{
                ColorPickerTextColor.Text = rgb;
    		}

	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	/// <summary>
    	/// Applies a typed red value when its entry loses focus; green and blue below follow the
    	/// same steps.
    	/// </summary>
    	private void RedValue_Unfocused(object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    	{
    		try
    		{
    			// Convert.ToInt32 throws on text that is not a whole number, such as 12.5, letters
    			// or an empty entry. The empty catch then leaves the slider unchanged and the
    			// typed text in place.
    			int t = Convert.ToInt32(RedValue.Text);
    			// Only 0 through 255 inclusive reaches the slider. A value such as 300 or -1 puts
    			// the slider's current rounded value back into the entry instead.
    			if (t >= 0 && t <= 255)
    			{
    				RedSlider.Value = t;
    			}
    			else
    			{
    				RedValue.Text = Math.Round(RedSlider.Value, 0).ToString();
    			}
    		}
    		catch
    		{

    		}


    		// The hex box and preview are refreshed from the sliders whether or not the typed
    		// value was accepted, so afterwards they match the sliders.
    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);

	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	private void GreenValue_Unfocused(object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    	{
    		try
    		{
    			// Same parse and 0 to 255 check as the red entry, applied to the green slider.
    			int t = Convert.ToInt32(GreenValue.Text);
    			if (t >= 0 && t <= 255)
    			{
    				GreenSlider.Value = t;
    			}
    			else
    			{
    				GreenValue.Text = Math.Round(GreenSlider.Value, 0).ToString();
    			}
    		}
    		catch
    		{

    		}

    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);

	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	private void BlueValue_Unfocused(object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    	{
    		try
    		{
    			// Same parse and 0 to 255 check as the red entry, applied to the blue slider.
    			int t = Convert.ToInt32(BlueValue.Text);
    			if (t >= 0 && t <= 255)
    			{
    				BlueSlider.Value = t;
    			}
    			else
    			{
    				BlueValue.Text = Math.Round(BlueSlider.Value, 0).ToString();
    			}
    		}
    		catch
    		{

    		}

    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);

	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);

    	}

    	/// <summary>
    	/// Ends a red drag. The flag is cleared first, so ValueChanged ignores later changes; this
    	/// final write then shows the slider's resting value in the entry, hex box and preview.
    	/// </summary>
    	private void RedSlider_DragCompleted(object sender, EventArgs e)
    	{
    		DragStarted = false;

    		RedValue.Text = Math.Round(RedSlider.Value, 0).ToString();
    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);
    	}

    	private void GreenSlider_DragCompleted(object sender, EventArgs e)
    	{
    		// Clearing the flag stops live updates; the lines after it do the final sync for the
    		// green channel.
    		DragStarted = false;

    		GreenValue.Text = Math.Round(GreenSlider.Value, 0).ToString();
    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);
    	}

    	private void BlueSlider_DragCompleted(object sender, EventArgs e)
    	{
    		// Clearing the flag stops live updates; the lines after it do the final sync for the
    		// blue channel.
    		DragStarted = false;

    		BlueValue.Text = Math.Round(BlueSlider.Value, 0).ToString();
    		ColorPickerTextColor.Text = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255).ToHex().Substring(1);
	        colorpicker.Fill = Microsoft.Maui.Graphics.Color.FromRgba((int)RedSlider.Value, (int)GreenSlider.Value, (int)BlueSlider.Value, 255);
    	}

    	/// <summary>
    	/// Sets the shared DragStarted flag that lets the ValueChanged handlers update the entries
    	/// during a drag; each DragCompleted handler clears it again.
    	/// </summary>
    	private void Slider_DragStarted(object sender, EventArgs e)
    	{
    		DragStarted = true;
    	}

    }
}
