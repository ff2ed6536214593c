/*
 * Handles the chart page's pop-up windows, the hidden keyboard-command box and the toggles and
 * restarts of the chart's indicators. Key presses reach KeyboardCommand as text, are reduced to
 * one upper-case character and are sent to Process_KeyBoard. That method changes shared state such
 * as Workspace offsets, indicator flags and Online_Interactive, then redraws. The Summary_Show_*,
 * *_Indicator_Show and *_Change_* helpers turn stored flag values into calls to the matching
 * On/Off button handlers, so a flag and its button stay in step.
 * SaveWorkspaceAsDefaultSettingsProfile copies the live chart state the other way, into the
 * settings-profile fields.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Skia;
using Microsoft.Maui.Storage;
using SkiaSharp;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Net.Http;
using System.Net.NetworkInformation;
using Path = Microsoft.Maui.Controls.Shapes.Path;
using System.Runtime.InteropServices;

namespace TorraVia;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Centres the 640-unit-wide settings window horizontally over Bg, 70 units from the top, and
    /// clamps it to the left edge when Bg is narrower. For example, Bg.Width 1000 gives 500 - 320 =
    /// 180. It then calls Settings() after the window is made visible.
    /// </summary>
    public void SettingsWindowOpen()
    {
        double W = ( Bg.Width / 2 ) - ( 640 / 2 );
        if (W < 0) W = 0;
        SettingsWindow.Margin = new Thickness(W, 70, 0, 0);
        SettingsWindow.IsVisible = true;
        Settings();
    }
    private void Settings_Button_PreviewMouseUp(object sender, EventArgs e)
    {
        SettingsWindowOpen();
    }
    private void Indicators_Button_PreviewMouseUp(object sender, EventArgs e)
    {
        IndicatorsWindowOpen();
    }
    public void IndicatorsWindowOpen()
    {
        // Same centring as SettingsWindowOpen, with 640 / 2 done in integers as 320, but placed 30
        // units from the top before Indicators() runs.
        double W = (Bg.Width / 2) - (640 / 2);
        if (W < 0) W = 0;
        IndicatorsWindow.Margin = new Thickness(W, 30, 0, 0);
        IndicatorsWindow.IsVisible = true;
        Indicators();
    }

    /// <summary>
    /// A null reload only recomputes the summary coordinates; any non-null value also resizes the
    /// workspace.
    /// </summary>
    public void IndicatorsSummary_Restart(object reload)
    {
        Recalculate_Summary_Coordinates();
        if (reload == null) return;
        ResizeWorkspace(1);
    }

    /// <summary>
    /// A tap on the time panel sets one end of a custom market-profile range, so start and stop are
    /// picked with successive taps. It is ignored when IDX is -1, when the tap lies above the
    /// bottom TimeIndicator_Height pixels of TimeImage, or when neither the volume nor the delta
    /// profile is shown.
    /// </summary>
    private void GridTimePanel_MouseEvent(object sender, TappedEventArgs e)
    {
        if (IDX == -1) return;
        var pos = e.GetPosition(TimeImage).Value;
        if ((TimeImage.Height - pos.Y) > TimeIndicator_Height) return;
        if (!(VolumeProfile_Show_onTheChart || DeltaProfile_Show_onTheChart)) return;
        // The X position is truncated to an int before the integer division, so every pixel of a
        // bar maps to that bar. For example, x 95.7 with width 20 and timepanel_start_bar 100
        // gives 95 / 20 = 4, so bar 104.
        int bar = (int)pos.X / Workspace.BAR_CLUSTER_WIDTH + timepanel_start_bar;
        DateTime dstart;
        // A tap past the last bar is clamped to IDX and turned into midnight of the day after that
        // bar's open. Only hours and minutes are subtracted, so seconds stay. MP_startstop is
        // forced to 1 so this tap aims at the stop date, unless the check below moves it.
        if (bar > IDX)
        {
            bar = IDX;
            dstart = Clusters[ClusterINDEX(bar)].opentime;
            dstart = dstart.AddHours(-dstart.Hour);
            dstart = dstart.AddMinutes(-dstart.Minute);
            dstart = dstart.AddDays(1);
            MP_startstop = 1;
        }
        else
        {
            dstart = Clusters[ClusterINDEX(bar)].opentime;
        }
        // Period 5 is set before the handlers below run. MarketProfile_Change_Period maps no
        // button to it.
        ProfilePeriod = 5;
        // A date before the current start always moves the start, and a date after the stop always
        // moves the stop. A date inside the range moves whichever end MP_startstop points at, e.g.
        // with start Monday, stop Friday and MP_startstop 0, tapping Wednesday moves the start to
        // Wednesday.
        if (dstart < MP_startdate) MP_startstop = 0;
        else if (dstart > MP_stopdate) MP_startstop = 1;
        if (MP_startstop == 0) MP_startdate = dstart;
        else MP_stopdate = dstart;
        // Flips 0 and 1, so the next tap inside the range edits the other end.
        MP_startstop = 1 - MP_startstop;
        // The profile is recalculated before the chart is redrawn and before the user style is
        // applied.
        RecalculateLastLoadedProfile();
        RecalculateMarketProfile();
        ReDrawChart(1);
        ProfileUserStyle();
    }

    /// <summary>
    /// The indicator is re-initialised and both profile recalculations run whatever reload is. Only
    /// the workspace resize depends on a non-null reload. The point tip is refreshed last.
    /// </summary>
    public void IndicatorsMarketProfile_Restart(object reload)
    {
        MarketProfile_Init_Indicator();
        RecalculateLastLoadedProfile();
        RecalculateMarketProfile();
        if (reload != null) ResizeWorkspace(1);
        IndiMarketProfilePoint_Tip();
    }
    /// <summary>
    /// Centres the 720-unit-wide navigation layout (offset Bg.Width / 2 - 360, clamped at 0) 30
    /// units from the top. Any exception during layout is swallowed.
    /// </summary>
    private void HowToUseWindowOpen()
    {
        try
        {
            double W = (Bg.Width / 2) - (720 / 2);
            if (W < 0) W = 0;
            MyNavigationLayout.Margin = new Thickness(W, 30, 0, 0);
            MyNavigationLayout.IsVisible = true;
        }
        catch { }
    }
    private void CDLogo_Button_Clicked(object sender, EventArgs e)
    {
        HowToUseWindowOpen();
        // StartLayers runs after the navigation layout is shown. Its exceptions are ignored, so a
        // failure there leaves the layout open.
        try { StartLayers(); }
        catch { }
    }
    private void NavPanel_MouseLeave(object sender, EventArgs e)
    {
    }
    private void PricePanel_MouseLeave(object sender, EventArgs e)
    {
    }

    private async void Label_PreviewMouseUp(object sender, EventArgs e)
    {
        // Opens the fixed address in the system-preferred browser. The await keeps this async void
        // handler alive until the launch call returns.
        await Browser.Default.OpenAsync("https://charts.example/app", BrowserLaunchMode.SystemPreferred);

    }
    /// <summary>
    /// Chooses the InstrumentList row from substrings of the tapped button's text. Every check
    /// runs, so when several match, the last one wins. For example, "BANKNIFTY ..." first matches
    /// "NIFTY " (28) and then "BANKNIFTY" (29), ending on 29. Text that matches nothing leaves the
    /// selection unchanged.
    /// </summary>
    private void SelectedInstrumentFromMainWindow_Click(object sender, EventArgs e)
    {
        Button B = sender as Button;
        string s = B.Text;
        if (s.Contains("6A "))
        {
            InstrumentList.SelectedIndex = 0;
        }
        if (s.Contains("6B "))
        {
            InstrumentList.SelectedIndex = 1;
        }
        if (s.Contains("6C "))
        {
            InstrumentList.SelectedIndex = 2;
        }
        if (s.Contains("6E "))
        {
            InstrumentList.SelectedIndex = 3;
        }
        if (s.Contains("6J "))
        {
            InstrumentList.SelectedIndex = 4;
        }
        if (s.Contains("6M "))
        {
            InstrumentList.SelectedIndex = 5;
        }
        if (s.Contains("6N "))
        {
            InstrumentList.SelectedIndex = 6;
        }
        if (s.Contains("6S "))
        {
            InstrumentList.SelectedIndex = 7;
        }
        if (s.Contains("ES "))
        {
            InstrumentList.SelectedIndex = 9;
        }
        if (s.Contains("NQ "))
        {
            InstrumentList.SelectedIndex = 10;
        }
        if (s.Contains("YM "))
        {
            InstrumentList.SelectedIndex = 11;
        }
        if (s.Contains("FDAX "))
        {
            InstrumentList.SelectedIndex = 12;
        }
        if (s.Contains("FESX "))
        {
            InstrumentList.SelectedIndex = 13;
        }
        // Unlike most codes, DXY and BANKNIFTY are matched without a trailing space.
        if (s.Contains("DXY"))
        {
            InstrumentList.SelectedIndex = 14;
        }
        if (s.Contains("ZB "))
        {
            InstrumentList.SelectedIndex = 15;
        }
        if (s.Contains("GC "))
        {
            InstrumentList.SelectedIndex = 17;
        }
        if (s.Contains("SI "))
        {
            InstrumentList.SelectedIndex = 18;
        }
        if (s.Contains("CL "))
        {
            InstrumentList.SelectedIndex = 19;
        }
        if (s.Contains("BRN "))
        {
            InstrumentList.SelectedIndex = 20;
        }
        if (s.Contains("NG "))
        {
            InstrumentList.SelectedIndex = 21;
        }
        if (s.Contains("HG "))
        {
            InstrumentList.SelectedIndex = 22;
        }
        if (s.Contains("ZW "))
        {
            InstrumentList.SelectedIndex = 23;
        }
        if (s.Contains("BTC "))
        {
            InstrumentList.SelectedIndex = 25;
        }
        if (s.Contains("MBT "))
        {
            InstrumentList.SelectedIndex = 26;
        }
        if (s.Contains("ETH "))
        {
            InstrumentList.SelectedIndex = 27;
        }
        if (s.Contains("NIFTY "))
        {
            InstrumentList.SelectedIndex = 28;
        }
        if (s.Contains("BANKNIFTY"))
        {
            InstrumentList.SelectedIndex = 29;
        }
    }
    public void IndicatorsImbalance_Restart(object reload)
    {
        // Rebuilds clusters 0 through IDX and calls DrawBG whatever reload is. The chart is
        // redrawn only for a non-null reload.
        RegenerateClusters(0, IDX,0);
        DrawBG();
        if (reload == null) return;
        ReDrawChart(0);
    }
    private void TopPanel_MouseLeftButtonDown(object sender, EventArgs e)
    {
    }
    private void Button_Click_1(object sender, EventArgs e)
    {
        // Recentres on the middle bar and redraws in mode 0, the same as the space-bar command.
        PointToMiddleBar();
        ReDrawChart(0);
    }
    private void Window_ContentRendered(object sender, EventArgs e)
    {
        OnInit();
    }
    /// <summary>
    /// Only the last character typed is used, upper-cased, so letter commands work with either
    /// case. Clearing Text raises this event again with an empty string, and the check above turns
    /// that nested call into a no-op. Focus is restored afterwards so the next key lands here too.
    /// </summary>
    private void KeyboardCommand_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (KeyboardCommand.Text != "")
        {
            var key = KeyboardCommand.Text.ToUpper().Last<char>();
            KeyboardCommand.Text = "";
            Process_KeyBoard(sender, key);
            KeyboardCommand.Focus();
        }
    }
    /// <summary>
    /// Key is a single character, so at most one branch runs even though every test is a separate
    /// if. Punctuation keys also test their shifted forms ('&lt;', '&gt;', '_', '?'), because
    /// ToUpper leaves punctuation unchanged.
    /// </summary>
    private void Process_KeyBoard(object sender, char Key)
    {
        if ((Key == 'L'))
        {
            // Toggles the hello window and runs HelloWindowVisible only when the window has just
            // been shown.
            HelloWindow.IsVisible =!HelloWindow.IsVisible;
            if (HelloWindow.IsVisible == true) HelloWindowVisible();
            
        }
        if ((Key == 'A'))
        {
            HorizLine_Button_Click(sender, null);
        }
        if ((Key == 'I'))
        {
            IndicatorsWindowOpen();
        }
        if ((Key == 'V'))
        {
           VolumeProfile_Show_onTheChart = !VolumeProfile_Show_onTheChart;
           VolumeProfile_Indicator_Show(sender);
        }
        if ((Key == 'D'))
        {
            DeltaProfile_Show_onTheChart = !DeltaProfile_Show_onTheChart;
            DeltaProfile_Indicator_Show(sender);
        }
        if ((Key == 'M'))
        {
            Imbalance_Show_onTheChart = !Imbalance_Show_onTheChart;
            Imbalance_Indicator_Show(sender);
        }
        if ((Key == '['))
        {
            // The summary flags use 1 for on and anything else for off, so this maps 1 to 0 and
            // every other value to 1 before the matching button handler is called.
            Summary_CumDelta = Summary_CumDelta==1 ? 0:1;
            Summary_Show_CumDeltaIndicator(sender);
        }
        if ((Key == ']'))
        {
            Summary_DeltaMinMax = Summary_DeltaMinMax == 1 ? 0:1;
            Summary_Show_DeltaMinMaxIndicator(sender);
        }
        // Navigation keys also show AutoMode and clear Online_Interactive after moving the view.
        if ((Key == 'Q'))
        {
            ToFirstBar();
            AutoMode.IsVisible = true;
            Online_Interactive = false;

        }
        if ((Key == 'E'))
        {
            ToLastBar();
        }
        if ((Key == 'Z'))
        {
            // Scrolls left by two bar widths. A result below zero pins OffsetX at 0 and sets
            // LoadHistory. For example, OffsetX 30 with width 20 gives -10, so OffsetX becomes 0.
            // Otherwise the new offset is kept when it is below IDX * width or smaller than the
            // current offset.
            int NewOffSetX = MainPage.Workspace.OffsetX - MainPage.Workspace.BAR_CLUSTER_WIDTH * 2;
            if (NewOffSetX < 0)
            {
                LoadHistory = true;
                MainPage.Workspace.OffsetX = 0;
            }
            if (NewOffSetX >= 0)
            {
                if ((NewOffSetX < IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH) || (NewOffSetX < MainPage.Workspace.OffsetX))
                {
                    MainPage.Workspace.OffsetX = NewOffSetX;
                }
            }
            ReDrawChart(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == 'C'))
        {
            // Scrolls right by two bar widths. The new offset is accepted only while it stays
            // within IDX * width, e.g. 2000 for IDX 100 and width 20; past that, the offset stays
            // where it was but the chart is still redrawn.
            int NewOffSetX = MainPage.Workspace.OffsetX + MainPage.Workspace.BAR_CLUSTER_WIDTH * 2;
            if (NewOffSetX >= 0)
            {
                if ((NewOffSetX <= IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH) || (NewOffSetX < MainPage.Workspace.OffsetX))
                {
                    MainPage.Workspace.OffsetX = NewOffSetX;
                }
            }
            ReDrawChart(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == 'S'))
        {
            // Moves the view up by four price rows, then clamps it so its bottom edge does not
            // pass PricePanelHeight + PRICE_HEIGHT. The floor of 2 is applied last, so it wins
            // when the panel is shorter than the view.
            MainPage.Workspace.OffsetY -= MainPage.Workspace.PRICE_HEIGHT * 4;
            if ((MainPage.Workspace.OffsetY + MainPage.Workspace.Height) > (MainPage.Workspace.PricePanelHeight + MainPage.Workspace.PRICE_HEIGHT)) MainPage.Workspace.OffsetY = MainPage.Workspace.PricePanelHeight - MainPage.Workspace.Height - MainPage.Workspace.PRICE_HEIGHT;
            if ((MainPage.Workspace.OffsetY < 2)) MainPage.Workspace.OffsetY = 2;
            ReDrawChart(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == 'X'))
        {
            // Same clamping as 'S', moving four price rows the other way.
            MainPage.Workspace.OffsetY += MainPage.Workspace.PRICE_HEIGHT * 4;
            if ((MainPage.Workspace.OffsetY + MainPage.Workspace.Height) > (MainPage.Workspace.PricePanelHeight + MainPage.Workspace.PRICE_HEIGHT)) MainPage.Workspace.OffsetY = MainPage.Workspace.PricePanelHeight - MainPage.Workspace.Height - MainPage.Workspace.PRICE_HEIGHT;
            if ((MainPage.Workspace.OffsetY < 2)) MainPage.Workspace.OffsetY = 2;
            ReDrawChart(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == ',') || (Key=='<'))
        {
            Shift_PageUP();
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == '.') || (Key == '>'))
        {
            Shift_PageDown(0);
            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == 'K'))
        {
            // A timeframe that parses to 0 returns before any shift, which also avoids the
            // divisions below. The shift in pixels is bar width times the number of bars in a
            // span: 4 hours up to 5 minutes, 8 hours up to 30, 23 hours at exactly 60, and a week
            // for every other value, including 31 to 59. For example, 5 minutes with width 20
            // gives 20 * 240 / 5 = 960 pixels, or 48 bars.
            int timeframe = (int)StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME);
            if (timeframe == 0) return;

            if (timeframe <= 5 )
            {
                Shift_PageDown(MainPage.Workspace.BAR_CLUSTER_WIDTH * 4 * 60 / (int)StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME));
            }
            else if ( timeframe <= 30)
            {
                Shift_PageDown(MainPage.Workspace.BAR_CLUSTER_WIDTH * 8 * 60 / (int)StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME));
            }
            else if ( timeframe == 60)
            {
                Shift_PageDown(MainPage.Workspace.BAR_CLUSTER_WIDTH * 23 * 60 / (int)StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME));
            }
            else
            {
                Shift_PageDown(MainPage.Workspace.BAR_CLUSTER_WIDTH * 7 * 24 * 60 / (int)StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME));
            }

            AutoMode.IsVisible = true;
            Online_Interactive = false;
        }
        if ((Key == '-') || Key == '_')
        {
            // The zoom and compress helpers get false and are called without a redraw or any
            // AutoMode change.
            HZoomDown(false);
        }
        if ((Key == '+') || (Key == '='))
        {
            HZoomUp(false);
        }
        if ((Key == '/'))
        {
            PressDown(false);
        }
        if ((Key == '*') || (Key == '?'))
        {
            PressUp(false);
        }
        if ((Key == '\\'))
        {
            PreDefinedSettings();
        }
        if ((Key == ' '))
        {
            PointToMiddleBar();
            ReDrawChart(0);
        }
    }
    /// <summary>
    /// Each Summary_Show_* helper calls the On handler when its flag is exactly 1 and the Off
    /// handler otherwise, passing null event args.
    /// </summary>
    public void Summary_Show_VolumeIndicator(object sender)
    {
        if (Summary_Volume == 1) VolumesOnButton_Click(sender, null); else VolumesOffButton_Click(sender, null);
    }
    public void Summary_Show_DeltaIndicator(object sender)
    {
        if (Summary_Delta == 1) DeltaOnButton_Click(sender, null); else DeltaOffButton_Click(sender, null);
    }
    public void Summary_Show_CumDeltaIndicator(object sender)
    {
        if (Summary_CumDelta == 1) CumDeltaOnButton_Click(sender, null);else CumDeltaOffButton_Click(sender, null);
    }
    public void Summary_Show_DeltaMinMaxIndicator(object sender)
    {
        if (Summary_DeltaMinMax == 1) DeltaMinMaxOnButton_Click(sender, null); else DeltaMinMaxOffButton_Click(sender, null);
    }
    public void Summary_Show_DateIndicator(object sender)
    {
        if (Summary_Date == 1) DateOnButton_Click(sender, null); else DateOffButton_Click(sender, null);
    }
    /// <summary>
    /// Imbalance visibility goes through ActivateImbalance instead of an On/Off pair, so the
    /// handling of Imbalance_Show_onTheChart is left to that method.
    /// </summary>
    public void Imbalance_Indicator_Show(object sender)
    {
        ActivateImbalance(sender);
    }
    /// <summary>
    /// Picks the handler from the current bool; the 'V' key flips the bool just before calling
    /// this.
    /// </summary>
    public void VolumeProfile_Indicator_Show(object sender)
    {
        if (VolumeProfile_Show_onTheChart)
            VolumeProfileOnButton_Click(sender, null);
        else
            VolumeProfileOffButton_Click(sender, null);
    }

    public void DeltaProfile_Indicator_Show(object sender)
    {
        if (DeltaProfile_Show_onTheChart)
            DeltaProfileOnButton_Click(sender, null);
        else
            DeltaProfileOffButton_Click(sender, null);
    }
    /// <summary>
    /// The market profile shares the volume profile's switch, so this only calls
    /// VolumeProfile_Indicator_Show.
    /// </summary>
    public void MarketProfile_Indicator_Show(object sender)
    {
        VolumeProfile_Indicator_Show(sender);
    }
    /// <summary>
    /// Values 1 to 4 each call one period button handler. Any other value, including the 5 set by a
    /// time-panel tap, calls none.
    /// </summary>
    public void MarketProfile_Change_Period(object sender)
    {
        if (ProfilePeriod == 1) ProfileDayButton_Click(sender, null);
        if (ProfilePeriod == 2) ProfileWeekButton_Click(sender, null);
        if (ProfilePeriod == 3) ProfileChartButton_Click(sender, null);
        if (ProfilePeriod == 4) ProfileCustomButton_Click(sender, null);
    }

    /// <summary>
    /// Source_Data and Calculatemode are handled independently, so both a data-source handler and a
    /// calculation-mode handler can run. A value other than 0 or 1 leaves that option's buttons
    /// untouched.
    /// </summary>
    public void Imbalance_Change_Options(object sender)
    {
        if (Source_Data == 0) AskBidRatioButton_Click(sender, null);
        if (Source_Data == 1) ZeroSideButton_Click(sender, null);
        if (Calculatemode == 0) PriceAskEqualBidButton_Click(sender, null);
        if (Calculatemode == 1) PriceAskAboveBidButton_Click(sender, null);
    }
    public void DrawBG()
    {
    }
    /// <summary>
    /// Copies the live chart state into the fields that make up the default settings profile. Data
    /// flows one way only, from the live fields (many under MainPage.Workspace) into the profile
    /// fields, which mostly carry a leading underscore or a longer name.
    /// </summary>
    public void SaveWorkspaceAsDefaultSettingsProfile()
    {
        _MetaTrader_GMT = MetaTrader_GMT;
        _ChartType = ChartType;
        TopPercent = MainPage.Workspace.TopPercent;
        MajorPercent = MainPage.Workspace.MajorPercent;
        MinorPercent = MainPage.Workspace.MinorPercent;
        TopValue_koef = MainPage.Workspace.TopValue_k;
        _COT = COT;
        _COT_Color = COT_Color;
        _COT_Border = COT_Border;

        // Zoom, tick multiplier and timeframe values come from the workspace so the saved profile
        // matches the chart's current scale.
        ChartTickMultiplier = MainPage.Workspace.TickMultiplier;
        ChartCellWidthZoom = MainPage.Workspace.HorizontZoom;
        ChartCellHeightZoom = MainPage.Workspace.VerticalZoom;
        ChartCellFontZoom = MainPage.Workspace.FontSize;
        _TimeFrame_in_Minutes = TimeFrame_in_Minutes;
        _Maximize_Mode = Maximize_Mode;
        _Online_Bar = Online_Bar;
        _Reverse_6C_to_USDCAD = Reverse_6C_to_USDCAD;
        _Reverse_6J_to_USDJPY = Reverse_6J_to_USDJPY;
        _Reverse_6M_to_USDMXN = Reverse_6M_to_USDMXN;
        _Reverse_6S_to_USDCHF = Reverse_6S_to_USDCHF;
        // Cluster colour thresholds are copied one to one: low, minor, major, above-major and top
        // levels, each with its background and font colour.
        Cluster_Bull_Color = MainPage.Workspace.BullColor;
        Cluster_Bear_Color = MainPage.Workspace.BearColor;
        Cluster_Shadow_Color = MainPage.Workspace.ShadowColor;
        Background_Color = MainPage.Workspace.BackgroundColor;
        Cluster_LowV_Background = MainPage.Workspace.ClusterBackground;
        Cluster_LowV_FontColor = MainPage.Workspace.ClusterFontColor;
        Cluster_MinorV_Background = MainPage.Workspace.BackgroundVColor_Minor;
        Cluster_Minor_Major_FontColor = MainPage.Workspace.FontVColor_MinorMajor;
        Cluster_MajorV_Background = MainPage.Workspace.BackgroundVColor_Major;
        Cluster_AboveMajorV_Background = MainPage.Workspace.BackgroundVColor_AboveMajor;
        Cluster_Above_Major_FontColor = MainPage.Workspace.FontVColor_AboveMajor;
        Cluster_TopV_Background = MainPage.Workspace.BackgroundVColor_TopMajor;
        Cluster_Top_Major_FontColor = MainPage.Workspace.FontVColor_TopMajor;

        // The four delta colour bands (negative max, negative, positive, positive max) are copied
        // with their font colours.
        EvraLor_NMax_Background = MainPage.Workspace.BackgroundDeltaNMaxColor;
        EvraLor_NMax_FontColor = MainPage.Workspace.FontDeltaNMaxColor;
        EvraLor_Negative_Background = MainPage.Workspace.BackgroundDeltaNColor;
        EvraLor_Negative_FontColor = MainPage.Workspace.FontDeltaNColor;
        EvraLor_Positive_Background = MainPage.Workspace.BackgroundDeltaPColor;
        EvraLor_Positive_FontColor = MainPage.Workspace.FontDeltaPColor;
        EvraLor_PMax_Background = MainPage.Workspace.BackgroundDeltaPMaxColor;
        EvraLor_PMax_FontColor = MainPage.Workspace.FontDeltaPMaxColor;
        _MarkOpenClose = MarkOpenClose;

        Cluster_Minor_Major_Font_Bold = MainPage.Workspace.FontVBold_MinorMajor;
        Cluster_Above_Major_Font_Bold = MainPage.Workspace.FontVBold_AboveMajor;
        Cluster_TopV_Font_Bold = MainPage.Workspace.FontVBold_TopMajor;

        EvraLor_Negative_FontBold = MainPage.Workspace.FontDBold_Negative;
        EvraLor_Positive_FontBold = MainPage.Workspace.FontDBold_Positive;

        // Colours for the time panel, price panel and navigation panel are copied together with
        // the navigation panel's height.
        TimePanel_Background = MainPage.Workspace.BackgroundColor_TimePanel;
        TimePanel_VolumeColor = MainPage.Workspace.FontColor_TimePanel;
        TimePanel_Separators = MainPage.Workspace.Separators_TimePanel;
        PricePanel_Background = MainPage.Workspace.BackgroundColor_PricePanel;
        PricePanel_FontColor = MainPage.Workspace.FontColor_PricePanel;
        PricePanel_CurrentPrice_Background = MainPage.Workspace.Background_CurrentPrice;
        PricePanel_CurrentPrice_FontColor = MainPage.Workspace.FontColor_CurrentPrice;
        PricePanel_Separators = MainPage.Workspace.Separators_PricePanel;
        NavigationPanel_Background = MainPage.Workspace.BackgroundColor_NavPanel;
        NavigationPanel_Chart_Color = MainPage.Workspace.ChartColor_NavPanel;
        NavigationPanel_Window_Background = MainPage.Workspace.BackgroundColor_NavWindow;
        NavigationPanel_Window_ActiveArea = MainPage.Workspace.ActiveWindowColor_NavWindow;
        NavigationPanel_Window_ActiveRect = MainPage.Workspace.ActiveWindowRect_NavWindow;
        NavigationPanelHeight = MainPage.Workspace.NavPanelHeight;

        // Backgrounds and font colours for the volume/delta panel are copied as they are.
        VD_Volume_Background = MainPage.Workspace.PanelVolumeBG;
        VD_Delta_Background = MainPage.Workspace.PanelDeltaBG;
        VD_CumDelta_Background = MainPage.Workspace.PanelCumDeltaBG;
        VD_MinDelta_Background = MainPage.Workspace.PanelMinDeltaBG;
        VD_MaxDelta_Background = MainPage.Workspace.PanelMaxDeltaBG;
        VD_Panel_Volume_FontColor = MainPage.Workspace.PanelVolumeColor;
        VD_Panel_Delta_Negative_FontColor = MainPage.Workspace.PanelDeltaNegativeColor;
        VD_Panel_Delta_Positive_FontColor = MainPage.Workspace.PanelDeltaPositiveColor;
        VD_Separator = MainPage.Workspace.PanelVDSeparator;

        // The summary flags are saved with their 1/0 values, along with the cumulative-delta reset
        // options.
        Summary_Indicator_Volumes = Summary_Volume;
        Summary_Indicator_Delta = Summary_Delta;
        Summary_Indicator_CumDelta = Summary_CumDelta;
        Summary_Indicator_DeltaMinMax = Summary_DeltaMinMax;
        Summary_Indicator_Date = Summary_Date;
        _Reset_CumDelta_NewDay = Reset_CumDelta_NewDay;
        _Reset_CumDelta_NewWeek = Reset_CumDelta_NewWeek;

        // Imbalance settings keep their Source_Data and Calculatemode numbers, so
        // Imbalance_Change_Options can turn them back into button states.
        Imbalance_Show = Imbalance_Show_onTheChart;
        Imbalance_Type_Data = Source_Data;
        Imbalance_Calculate_Mode = Calculatemode;
        _Imbalance_Major_LowestValue = Imbalance_Major_LowestValue;
        Imbalance_DefaultMinor_Value = Imbalance_CustomMinorStrike;
        Imbalance_DefaultMajor_Value = Imbalance_CustomMajorStrike;
        Imbalance_RatioK = Imbalance_Current_RatioK;
        _Imbalance_Color_ASK = Imbalance_Color_ASK;
        _Imbalance_Color_BID = Imbalance_Color_BID;
        _Imbalance_OutBorder = Imbalance_OutBorder;
        _Imbalance_InBorder = Imbalance_InBorder;
        _Imbalance_Mark = Imbalance_Mark;

        // ProfilePeriod is saved as Profile_Data, so a saved value of 5 from a time-panel tap is
        // kept as 5.
        VolumeProfile_Show = VolumeProfile_Show_onTheChart;
        DeltaProfile_Show = DeltaProfile_Show_onTheChart;
        Profile_Data = ProfilePeriod;
        Custom_StartHour = CustomStartHour;
        Custom_StartMin = CustomStartMin;
        _VolumeProfile_Histogram_Mode = VolumeProfile_Histogram_Mode;
        _DeltaProfile_Histogram_Mode = DeltaProfile_Histogram_Mode;
        _MarketProfileBackground = MarketProfileBackground;
        _MarketProfileFont = MarketProfileFont;
        _DeltaProfileBackground = DeltaProfileBackground;
        _ProfilePointer_Color = ProfilePointer_Color;
        _VolumeProfile_width = VolumeProfile_width;
        _DeltaProfile_width = DeltaProfile_width;

        // Colours for the horizontal and vertical drawing lines and their borders are copied last.
        _Horizontal_Line_Color1 = Horizontal_Line_Color1;
        _Horizontal_Line_Color2 = Horizontal_Line_Color2;
        _Horizontal_Line_Color3 = Horizontal_Line_Color3;
        _Vertical_Line_Color1 = Vertical_Line_Color1;
        _Vertical_Line_Color2 = Vertical_Line_Color2;
        _Vertical_Line_Color3 = Vertical_Line_Color3;
        _BorderColor_HorizontalLine = BorderColor_HorizontalLine;
        _BorderColor_VerticalLine = BorderColor_VerticalLine;
    }
}
