/*
 * Builds the chart page at startup and drives its periodic work. The constructor builds the XAML
 * controls and then runs OnInit. OnInit loads settings, applies workspace defaults, syncs the
 * pickers, runs authorisation, picks a footprint server, creates a 19 s data timer and starts a
 * 200 ms timer. On every 200 ms tick, Timer checks boolean "External" flags and CallBack_Flags
 * bits set by other code, clears each one and runs its handler, so deferred work runs on the
 * dispatcher once per request. Slider, entry and pan handlers feed values and drag state into this
 * same loop.
 */
namespace TorraVia;

using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

public partial class MainPage : ContentPage
{
    //--- user data from server
    public string EvraLor_Login = "";
    public string EvraLor_Pwd = "";
    public string EvraLor_PwdHash = "";
    /// <summary>
    /// Starts as the literal text "--.--", not a number.
    /// </summary>
    public string Balance = "--.--";
    public string AccessOnOff = "Off";

    public string authExpiration = "";
    /// <summary>
    /// DateTime.MinValue means no date has been set yet. OnInit passes this value to ExpirationIcon
    /// right after Authorisation runs.
    /// </summary>
    public DateTime authExpirationDate = DateTime.MinValue;

    public DateTime LastConnection = DateTime.MinValue;

    private int NavCandleWidth = 7;
    private int NavCandleSpace = 4;

    /// <summary>
    /// Only mirrors the slider into the text box, rounded to a whole number (12.6 shows as "13").
    /// The strike value is committed later by MinorValue_Unfocused, either on focus loss or at the
    /// end of a drag. The null check covers the case where either control reference is not yet
    /// assigned.
    /// </summary>
    private void MinorSlider_ValueChanged(System.Object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        if (MinorValue != null && MinorSlider != null)
        {
            MinorValue.Text = Math.Round(MinorSlider.Value, 0).ToString();
        }
    }

    /// <summary>
    /// Commits the minor strike typed in the entry, or the value the slider was dragged to.
    /// </summary>
    private void MinorValue_Unfocused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        // This check still applies when called from a drag with null arguments: while the entry
        // has focus, nothing is committed.
        if (!MinorValue.IsFocused)
        {
            // If the text cannot be parsed, the exception is swallowed and the value stays 0,
            // which the clamp below then raises to the slider Minimum.
            double value = 0;
            try
            {
                value = Math.Round(StringToDouble(MinorValue.Text), 0);
            }
            catch
            {
            }

            // Clamps into the slider range. For example, with Maximum 500, typing "750" commits
            // 500 and rewrites the box to "500".
            if (value < MinorSlider.Minimum)
            {
                value = MinorSlider.Minimum;
            }

            if (value > MinorSlider.Maximum)
            {
                value = MinorSlider.Maximum;
            }

            MinorSlider.Value = value;
            MinorValue.Text = value.ToString();

            // Runs after the minor value has been clamped and written back, and before the stored
            // strike is compared.
            ImbalanceMajorValue_Check();

            // A restart is requested only when the whole-number strike actually changed and the
            // imbalance is shown on the chart. Timer consumes the flag on a later tick.
            if (value != Imbalance_CustomMinorStrike)
            {
                // The value is already rounded, so the conversion adds no rounding of its own.
                Imbalance_CustomMinorStrike = Convert.ToInt32(value);
                if (Imbalance_Show_onTheChart)
                {
                    Imbalance_External_Restart = true;
                }
            }
        }
    }


    private void MajorSlider_ValueChanged(System.Object sender, Microsoft.Maui.Controls.ValueChangedEventArgs e)
    {
        if (MajorValue != null && MajorSlider != null)
        {
            MajorValue.Text = Math.Round(MajorSlider.Value, 0).ToString();
        }
    }

    /// <summary>
    /// Same commit path as the minor entry, applied to the major slider and
    /// Imbalance_CustomMajorStrike.
    /// </summary>
    private void MajorValue_Unfocused(System.Object sender, Microsoft.Maui.Controls.FocusEventArgs e)
    {
        if (!MajorValue.IsFocused)
        {
            double value = 0;
            try
            {
                // Unparseable text leaves 0, which the clamp then lifts to MajorSlider.Minimum.
                value = Math.Round(StringToDouble(MajorValue.Text), 0);
            }
            catch
            {
            }

            if (value < MajorSlider.Minimum)
            {
                value = MajorSlider.Minimum;
            }

            if (value > MajorSlider.Maximum)
            {
                value = MajorSlider.Maximum;
            }

            MajorSlider.Value = value;
            MajorValue.Text = value.ToString();

            // Called here too, so a major change is checked the same way as a minor change before
            // the strike is stored.
            ImbalanceMajorValue_Check();

            if (value != Imbalance_CustomMajorStrike)
            {
                Imbalance_CustomMajorStrike = Convert.ToInt32(value);

                if (Imbalance_Show_onTheChart)
                {
                    Imbalance_External_Restart = true;
                }
            }
        }
    }

    /// <summary>
    /// Sets the button caption from the current show state and always requests a restart, both when
    /// showing and when removing. Timer handles that restart only once IDX and ticksize are both
    /// positive, so before data is loaded the request waits.
    /// </summary>
    public void ActivateImbalance(object sender)
    {
        if (Imbalance_Show_onTheChart)
        {
            ActivateOnChartButton.Text = "Remove From Chart";
        }
        else
        {
            ActivateOnChartButton.Text = "Activate On Chart";
        }

        Imbalance_External_Restart = true;
    }

    public void ActivateOnChartButton_Click(System.Object sender, EventArgs e)
    {
        // The toggle must happen before ActivateImbalance so the caption reflects the new state.
        Imbalance_Show_onTheChart = !Imbalance_Show_onTheChart;

        //--- activate Indicators_Restart
        ActivateImbalance(sender);
    }

    private void MajorSlider_DragCompleted(object sender, EventArgs e)
    {
        // Reuses the focus-loss commit path. The handler does not read its sender or arguments, so
        // passing nulls is enough.
        MajorValue_Unfocused(null, null);
    }

    private void RatioSlider_DragCompleted(object sender, EventArgs e)
    {
        // Commits the ratio value at the end of a drag through its focus-loss handler.
        RatioValue_Unfocused(null, null);
    }

    private void MinorSlider_DragCompleted(object sender, EventArgs e)
    {
        MinorValue_Unfocused(null, null);
    }

    public void NavigationCloseImageButton_Clicked(System.Object sender, System.EventArgs args)
    {
        MyNavigationLayout.IsVisible = false;
    }

    /// <summary>
    /// A window move starts only on the Started event and only if no navigator move or resize,
    /// profile resize, or cluster drag is active. Every pan event, including Started and Completed,
    /// is then passed to MouseMove_Event.
    /// </summary>
    private void AuthorizerWindow_PanUpdate(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize && !ClustersMove)
        {
            AuthorizerWindowMove = true;
        }

        MouseMove_Event(sender, e);
    }

    /// <summary>
    /// Same start rule as the authorizer window, but sets IndicatorsWindowMove.
    /// </summary>
    private void IndicatorsWindow_PanUpdate(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize && !ClustersMove)
        {
            IndicatorsWindowMove = true;
        }

        MouseMove_Event(sender, e);
    }

    /// <summary>
    /// Same start rule, but sets SettingsWindowMove.
    /// </summary>
    private void SettingsWindow_PanUpdate(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize && !ClustersMove)
        {
            SettingsWindowMove = true;
        }

        MouseMove_Event(sender, e);
    }

    /// <summary>
    /// Same start rule, but sets NavigationWindowMove.
    /// </summary>
    private void NavigationWindow_PanUpdate(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize && !ClustersMove)
        {
            NavigationWindowMove = true;
        }

        MouseMove_Event(sender, e);
    }

    /// <summary>
    /// Unlike the window handlers, this one does not test ClustersMove, because that is the flag it
    /// sets.
    /// </summary>
    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        if (e.StatusType == GestureStatus.Started && !NavigatePanelMovable && !NavigatePanelResizeUp && !PricePanelVolumeProfileResize && !PricePanelDeltaProfileResize)
        {
            ClustersMove = true;
        }

        MouseMove_Event(sender, e);
    }

    public MainPage()
    {
        // InitializeComponent must come first: OnInit reads named controls such as Bg,
        // BgWorkspace, TimeFrameList and the calendar pickers.
        InitializeComponent();
        OnInit();
    }

    /// <summary>
    /// Maps TimeFrame_in_Minutes to a picker index. The order is not ascending: indexes 0–4 are 1,
    /// 5, 15, 60 and 1440 minutes, and indexes 6–19 hold the others. For example, 30 gives 13,
    /// 10080 gives 19, and an unlisted value such as 45 falls to index 5.
    /// </summary>
    public void SetMenuDropDownList()
    {
        TimeFrameList.SelectedIndex = -1;
        switch (TimeFrame_in_Minutes)
        {
            case 1:
                TimeFrameList.SelectedIndex = 0;
                break;
            case 5:
                TimeFrameList.SelectedIndex = 1;
                break;
            case 15:
                TimeFrameList.SelectedIndex = 2;
                break;
            case 60:
                TimeFrameList.SelectedIndex = 3;
                break;
            case 60 * 24:
                TimeFrameList.SelectedIndex = 4;
                break;
            case 2:
                TimeFrameList.SelectedIndex = 6;
                break;
            case 3:
                TimeFrameList.SelectedIndex = 7;
                break;
            case 4:
                TimeFrameList.SelectedIndex = 8;
                break;
            case 6:
                TimeFrameList.SelectedIndex = 9;
                break;
            case 10:
                TimeFrameList.SelectedIndex = 10;
                break;
            case 12:
                TimeFrameList.SelectedIndex = 11;
                break;
            case 20:
                TimeFrameList.SelectedIndex = 12;
                break;
            case 30:
                TimeFrameList.SelectedIndex = 13;
                break;
            case 120:
                TimeFrameList.SelectedIndex = 14;
                break;
            case 180:
                TimeFrameList.SelectedIndex = 15;
                break;
            case 240:
                TimeFrameList.SelectedIndex = 16;
                break;
            case 360:
                TimeFrameList.SelectedIndex = 17;
                break;
            case 480:
                TimeFrameList.SelectedIndex = 18;
                break;
            case 60 * 24 * 7:
                TimeFrameList.SelectedIndex = 19;
                break;
            default:
                TimeFrameList.SelectedIndex = 5;
                break;
        }

        // There is no default case. An unlisted ChartType such as 5 leaves ChartTypeList at its
        // previous selection.
        switch (ChartType)
        {
            case 1:
                ChartTypeList.SelectedIndex = 0;
                break;
            case 2:
                ChartTypeList.SelectedIndex = 1;
                break;
            case 3:
                ChartTypeList.SelectedIndex = 2;
                break;
            case 4:
                ChartTypeList.SelectedIndex = 3;
                break;
            case 6:
                ChartTypeList.SelectedIndex = 4;
                break;
            case 7:
                ChartTypeList.SelectedIndex = 5;
                break;
            case 8:
                ChartTypeList.SelectedIndex = 6;
                break;
            case 9:
                ChartTypeList.SelectedIndex = 7;
                break;
        }
    }

    public void DefaultValues()
    {
        DefaultWorkspace();
    }

    /// <summary>
    /// The layer call's exceptions are swallowed, so a failure there does not stop OnInit.
    /// </summary>
    public void AccessDenied()
    {
        HowToUseWindowOpen();

        try
        {
            AccessDenied_Layers();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Centres a 1060 by 650 area on Bg, clamping each coordinate at 0. For example, a width of
    /// 1920 gives left 430, and a width of 900 gives -80, clamped to 0.
    /// </summary>
    public void HelloWindowVisible()
    {
        double left = Bg.Width / 2 - 530;
        if (left < 0)
        {
            left = 0;
        }

        double top = Bg.Height / 2 - 325;
        if (top < 0)
        {
            top = 0;
        }

        // Before layout, Bg.Width is still negative (the MAUI default of -1), so a fixed position
        // of 35, 40 is used instead.
        if (Bg.Width < 1)
        {
            left = 35;
            top = 40;
        }

        HelloWindow.Margin = new Thickness(left, top, 0, 0);
        HelloWindow.IsVisible = true;
    }

    /////////// --- OnInit ---
    public void OnInit()
    {
        // Order matters: defaults are reset, then loaded settings override them, and the workspace
        // is built from the result only after the profile save.
        ResetSettingsToDefault();
        LoadSettings();
        SaveWorkspaceAsDefaultSettingsProfile();
        DefaultValues();

        // Runs after DefaultValues, so the pickers show the loaded timeframe and chart type.
        SetMenuDropDownList();

        BgWorkspace.Background = MainPage.Workspace.BackgroundColor.ToColor();
        BgWorkspace.BackgroundColor = MainPage.Workspace.BackgroundColor.ToColor();

        ExpCanvas.Background = new SolidColorBrush(Color.FromArgb("#cccccc"));

        Authorisation();
        ExpirationIcon(authExpirationDate);

        // Any subscription other than 2 or 4 opens the denied state, but initialisation continues
        // either way.
        if (auth_subscription != 2 && auth_subscription != 4)
        {
            AccessDenied();
        }

        //--- footprint servers
        string server_list = Find_Server();

        // Expects "host:port", for example "host:9000", which gives server "host" and port 9000. A
        // missing colon throws on server_out[1] and is caught, and a port of 0 or less is ignored.
        // In both cases the earlier server settings remain.
        try
        {
            string[] server_out = null;
            int server_port = 0;
            StringSplit(server_list, ':', ref server_out);
            server_port = (int)StringToInteger(server_out[1]);

            if (server_port > 0)
            {
                Footprint_Server = server_out[0];
                Footprint_Port = server_port;
            }
        }
        catch
        {
        }

        // The tick awaits GetUpdatesAsync every 19 s. This timer is created here but not started.
        getdata_timer = TorraVia_Window.Dispatcher.CreateTimer();
        getdata_timer.Interval = TimeSpan.FromMilliseconds(19000);
        getdata_timer.Tick += async (s, a) =>
        {
            await GetUpdatesAsync();
        };

        //--- timer
        timer = TorraVia_Window.Dispatcher.CreateTimer();
        // Dispatcher timers tick on the UI thread, so Timer's body runs there every 200 ms.
        timer.Interval = TimeSpan.FromMilliseconds(200);
        timer.Tick += async (s, a) =>
        {
            await Timer();
        };
        timer.Start();
        TorraVia_Window.SizeChanged += TorraVia_SizeChanged;

        // Not awaited. LoadAsync polls Bg.Width on a thread-pool thread every 100 ms until it is
        // no longer -1, then calls TorraVia_SizeChanged from that thread.
        Task load_windows = LoadAsync();

        // Runs immediately, usually before layout, so the fallback position in HelloWindowVisible
        // may apply.
        HelloWindowVisible();
    }

    public async Task LoadAsync()
    {
        await Task.Run(() =>
        {
            while(Bg.Width == -1)
            {
                Task.Delay(TimeSpan.FromMilliseconds(100)).Wait();
            }

            TorraVia_SizeChanged(null, null);
        });
    }

    /// <summary>
    /// All work is synchronous, and the returned task is already complete. A fresh object stands in
    /// as the sender for handlers that take one.
    /// </summary>
    public Task Timer()
    {
        object sender = new object();

        // Everything through the CallBack_Flags block runs only when IDX and ticksize are both
        // positive. Flags set before that stay set and are handled on the first tick after both
        // become positive.
        if (IDX > 0)
        {
            if (ticksize > 0)
            {
                // The expected height is one more than Bg's. For example, with Bg at 800x600, the
                // workspace must be 800x601 or it is resized.
                if (MainPage.Workspace.Width != Convert.ToInt32(Bg.Width) || MainPage.Workspace.Height != Convert.ToInt32(Bg.Height) + 1)
                {
                    ResizeWorkspace(1);
                }

                // The current close price (dynamic_close, or close when that is 0) is held in
                // CURRENT_PRICE_CLUSTER only while the cluster and price panel redraw, then reset
                // to 0. Any exception is swallowed.
                if (Clusters[ClusterINDEX(IDX)].need_regenerate_img == 1)
                {
                    try
                    {
                        TimePanel(0, IDX - 1);

                        CURRENT_PRICE_CLUSTER = Clusters[ClusterINDEX(IDX)].dynamic_close;
                        if (CURRENT_PRICE_CLUSTER == 0)
                        {
                            CURRENT_PRICE_CLUSTER = Clusters[ClusterINDEX(IDX)].close;
                        }

                        DrawCluster(IDX - 1);

                        PricePanel(1);

                        CURRENT_PRICE_CLUSTER = 0;
                    }
                    catch
                    {
                    }
                }

                int cluster_height;

                //-- online
                if (Online_Interactive)
                {
                    try
                    {
                        // Pixel distance from the top of the chart to the last close. For example,
                        // HighestPrice 1.2050, close 1.2000 and ticksize 0.0005 give 10 ticks, and
                        // with PRICE_HEIGHT 20 that is 200.
                        cluster_height = (int)(MainPage.Workspace.PRICE_HEIGHT * MathRound(NormalizeDouble(MainPage.Workspace.HighestPrice - Clusters[ClusterINDEX(IDX)].close, DigitsAfterComa) / ticksize));

                        // Vertical auto-scroll applies only while the last bar's x position lies
                        // inside the visible horizontal range.
                        if (MainPage.Workspace.OffsetX + MainPage.Workspace.Width > IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH &&
                            MainPage.Workspace.OffsetX < IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH)
                        {
                            // If the close is within 3 rows of the bottom edge, the view scrolls
                            // so the close sits 6 rows above the bottom.
                            if (MainPage.Workspace.OffsetY + MainPage.Workspace.Height < cluster_height + MainPage.Workspace.PRICE_HEIGHT * 3)
                            {
                                MainPage.Workspace.OffsetY = cluster_height + MainPage.Workspace.PRICE_HEIGHT * 6 - MainPage.Workspace.Height;
                                ReDrawChart(1);
                            }

                            // If the close is within 2 rows of the top edge, the view scrolls so
                            // the close sits 6 rows below the top, with OffsetY kept at 2 or more.
                            if (MainPage.Workspace.OffsetY > cluster_height - MainPage.Workspace.PRICE_HEIGHT * 2)
                            {
                                MainPage.Workspace.OffsetY = cluster_height - MainPage.Workspace.PRICE_HEIGHT * 6;
                                if (MainPage.Workspace.OffsetY < 2)
                                {
                                    MainPage.Workspace.OffsetY = 2;
                                }

                                ReDrawChart(1);
                            }
                        }

                        // The empty right margin is Online_Bar bars, capped at half the visible
                        // bar count. For example, Width 1000 with bar width 20 caps it at 25.
                        int bars = Online_Bar;
                        if (bars > MainPage.Workspace.Width / MainPage.Workspace.BAR_CLUSTER_WIDTH / 2)
                        {
                            bars = MainPage.Workspace.Width / MainPage.Workspace.BAR_CLUSTER_WIDTH / 2;
                        }

                        // When the last bar is visible but fewer than bars+1 slots remain to its
                        // right, the view shifts left. For example, IDX 100, bar width 20, Width
                        // 1000 and bars 5 give OffsetX 2000-1000+100 = 1100.
                        if (MainPage.Workspace.OffsetX + MainPage.Workspace.Width > IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH &&
                            (IDX + bars + 1) *
                            MainPage.Workspace.BAR_CLUSTER_WIDTH > MainPage.Workspace.OffsetX + MainPage.Workspace.Width)
                        {
                            MainPage.Workspace.OffsetX = IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH -
                                                         MainPage.Workspace.Width + bars * MainPage.Workspace.BAR_CLUSTER_WIDTH;
                            if (MainPage.Workspace.OffsetX > IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH)
                            {
                                MainPage.Workspace.OffsetX = IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH;
                            }

                            ReDrawChart(1);
                        }
                        else
                        {
                            // When the last bar has moved past the right edge, auto-follow is
                            // switched off and AutoMode is shown.
                            if (MainPage.Workspace.OffsetX + MainPage.Workspace.Width < IDX * MainPage.Workspace.BAR_CLUSTER_WIDTH)
                            {
                                Online_Interactive = false;

                                AutoMode.IsVisible = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Timeframes above 60 minutes load history 4 days back at a time instead of 1.
                int days = 1;

                if (StringToInteger(MainPage.Workspace.CURRENT_TIMEFRAME) > 60)
                {
                    days = 4;
                }

                if (LoadHistory && ticksize != 0)
                {
                    // The dates are compared as yyyyMMdd strings, so only the day matters. If the
                    // days already match, LoadHistory stays true.
                    if (MainPage.Workspace.Load_MinTime.ToString("yyyyMMdd") != MainPage.Workspace.MinTime.AddDays(-days).ToString("yyyyMMdd"))
                    {
                        newDateTimeOffset = MainPage.Workspace.MinTime;
                        MainPage.Workspace.Load_MinTime = MainPage.Workspace.MinTime.AddDays(-days);

                        MainPage.Workspace.OffsetY = 0;

                        last_loaded = DateTime.MinValue;
                        // Setting ticksize to 0 skips the guarded block on later ticks for as long
                        // as it stays 0.
                        ticksize = 0;

                        SetData(MainPage.Workspace.Load_MinTime, -1);
                        LoadHistory = false;
                    }
                }

                //--- Indicators_External_Restart
                if (Indicators_External_Restart)
                {
                    // Each flag is cleared before its handler runs. If a handler sets its own flag
                    // again, it runs once more on the next tick instead of being lost.
                    Indicators_External_Restart = false;
                    IndicatorsSummary_Restart(sender);
                }

                if (MarketProfile_External_ChangePeriod)
                {
                    MarketProfile_External_ChangePeriod = false;
                    MarketProfile_Change_Period(sender);
                }

                if (Imbalance_External_Show)
                {
                    Imbalance_External_Show = false;
                    Imbalance_Indicator_Show(sender);
                }

                if (MarketProfile_External_Restart)
                {
                    MarketProfile_External_Restart = false;
                    IndicatorsMarketProfile_Restart(sender);
                }

                if (MarketProfile_External_VolumeProfile)
                {
                    MarketProfile_External_VolumeProfile = false;
                    VolumeProfile_Indicator_Show(sender);
                }

                if (MarketProfile_External_DeltaProfile)
                {
                    MarketProfile_External_DeltaProfile = false;
                    DeltaProfile_Indicator_Show(sender);
                }

                if (Imbalance_External_Init)
                {
                    Imbalance_External_Init = false;
                    Imbalance_Init_Indicator();
                }

                if (Imbalance_External_ChangeOptions)
                {
                    Imbalance_External_ChangeOptions = false;
                    Imbalance_Change_Options(sender);
                }

                // Runs after the init and options changes of the same tick, so the restart sees
                // both.
                if (Imbalance_External_Restart)
                {
                    Imbalance_External_Restart = false;
                    IndicatorsImbalance_Restart(sender);
                }

                if (ResizeWorkspace_External_Call)
                {
                    ResizeWorkspace_External_Call = false;
                    ResizeWorkspace(1);
                }

                //--- panel draw functions 
                if (RecalculateCumDelta_RedrawTimePanel)
                {
                    RecalculateCumDelta_RedrawTimePanel = false;
                    // The cumulative delta is recomputed before the time panel is redrawn from it.
                    RecalculateCumDelta();
                    TimePanel(1, 0);
                }

                if (External_VolumeIndicator_Show)
                {
                    External_VolumeIndicator_Show = false;
                    Summary_Show_VolumeIndicator(sender);
                }

                if (External_DeltaIndicator_Show)
                {
                    External_DeltaIndicator_Show = false;
                    Summary_Show_DeltaIndicator(sender);
                }

                if (External_CumDeltaIndicator_Show)
                {
                    External_CumDeltaIndicator_Show = false;
                    Summary_Show_CumDeltaIndicator(sender);
                }

                if (External_DeltaMinMaxIndicator_Show)
                {
                    External_DeltaMinMaxIndicator_Show = false;
                    Summary_Show_DeltaMinMaxIndicator(sender);
                }

                if (External_DateIndicator_Show)
                {
                    External_DateIndicator_Show = false;
                    Summary_Show_DateIndicator(sender);
                }

                if (Multi_External_Call)
                {
                    // The bits act only when this flag is also set. They run in a fixed order: top
                    // value, regenerate, zooms, press, cluster draw, chart redraw, then a jump to
                    // the last bar. For example, flags 6 draws cluster 0 and then redraws the
                    // chart.
                    Multi_External_Call = false;

                    if ((CallBack_Flags & 8) == 8)
                    {
                        Find_TopValue();
                    }

                    if ((CallBack_Flags & 1) == 1)
                    {
                        RegenerateClusters(0, IDX, 0);
                    }

                    if ((CallBack_Flags & 16) == 16)
                    {
                        HZoomUp(true);
                    }

                    if ((CallBack_Flags & SET_VZOOMUP) == SET_VZOOMUP)
                    {
                        VZoomUp(true);
                    }

                    if ((CallBack_Flags & SET_FZOOMUP) == SET_FZOOMUP)
                    {
                        FZoomUp(true);
                    }

                    if ((CallBack_Flags & SET_PRESSUP) == SET_PRESSUP)
                    {
                        PressUp(true);
                    }
                    
                    if ((CallBack_Flags & 4) == 4)
                    {
                        DrawCluster(0);
                    }

                    if ((CallBack_Flags & 2) == 2)
                    {
                        ReDrawChart(1);
                    }

                    if ((CallBack_Flags & SET_TOLASTBAR) == SET_TOLASTBAR)
                    {
                        ToLastBar();
                    }

                    // Cleared after all handlers run, so any bit added while they ran is cleared
                    // as well.
                    CallBack_Flags = 0;
                }
            }
        }

        // Outside the data guard, so these two requests run even before any data is loaded.
        if (SetMenuDropDownList_External_Call)
        {
            SetMenuDropDownList_External_Call = false;
            SetMenuDropDownList();
        }

        if (InstrumentList_External_Call)
        {
            InstrumentList_External_Call = false;
            InstrumentList_SelectionChanged(sender, null);
        }

        return Task.CompletedTask;
    }

    public int start()
    {
        return 0;
    }

    public UInt32 Color_ToARGB(UInt32 ChangeColor, Byte alpha)
    {
        // Rebuilds the colour with the given alpha and the original red, green and blue.
        // Convert.ToByte throws if a component exceeds 255.
        return ARGB(alpha, Convert.ToByte(Color_GetR(ChangeColor)), Convert.ToByte(Color_GetG(ChangeColor)),
            Convert.ToByte(Color_GetB(ChangeColor)));
    }

    public void DefaultWorkspace()
    {
        //--- clusters and idx
        Array.Resize(ref Clusters, MAXIDX);
        // The three arrays are sized to MAXIDX together.
        Array.Resize(ref opentimeIdx, MAXIDX);
        Array.Resize(ref clustersIdx, MAXIDX);


        MainPage.Workspace.PricePanelWidth = DEFAULT_PRICEPANEL_WIDTH;
        MainPage.Workspace.X = 0;
        MainPage.Workspace.Y = 15;
        MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH;
        MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT;
        MainPage.Workspace.TimePanelHeight = 61;
        MainPage.Workspace.PanelVolumeColor = VD_Panel_Volume_FontColor;
        MainPage.Workspace.PanelDeltaPositiveColor = VD_Panel_Delta_Positive_FontColor;
        MainPage.Workspace.PanelDeltaNegativeColor = VD_Panel_Delta_Negative_FontColor;

        MainPage.Workspace.PanelVolumeBG = VD_Volume_Background;
        MainPage.Workspace.PanelDeltaBG = VD_Delta_Background;
        MainPage.Workspace.PanelCumDeltaBG = VD_CumDelta_Background;
        MainPage.Workspace.PanelMinDeltaBG = VD_MinDelta_Background;
        MainPage.Workspace.PanelMaxDeltaBG = VD_MaxDelta_Background;

        MainPage.Workspace.PanelVDSeparator = VD_Separator;
        MainPage.Workspace.NavPanelHeight = NavigationPanelHeight;

        MainPage.Workspace.Y = 0;
        MainPage.Workspace.X = 0;
        MainPage.Workspace.chartheight = 0;
        MainPage.Workspace.chartwidth = 0;
        MainPage.Workspace.MINIMIZED_MODE = false;
        MainPage.Workspace.BackgroundColor = Background_Color;
        MainPage.Workspace.BearColor = Cluster_Bear_Color;
        MainPage.Workspace.BullColor = Cluster_Bull_Color;
        MainPage.Workspace.ShadowColor = Cluster_Shadow_Color;
        MainPage.Workspace.ClusterBackground = Cluster_LowV_Background;
        MainPage.Workspace.ClusterFontColor = Cluster_LowV_FontColor;
        MainPage.Workspace.BackgroundVColor_Minor = Cluster_MinorV_Background;
        MainPage.Workspace.BackgroundVColor_Major = Cluster_MajorV_Background;
        MainPage.Workspace.BackgroundVColor_AboveMajor = Cluster_AboveMajorV_Background;
        MainPage.Workspace.BackgroundVColor_TopMajor = Cluster_TopV_Background;
        MainPage.Workspace.FontVColor_MinorMajor = Cluster_Minor_Major_FontColor;
        MainPage.Workspace.FontVColor_AboveMajor = Cluster_Above_Major_FontColor;
        MainPage.Workspace.FontVColor_TopMajor = Cluster_Top_Major_FontColor;
        MainPage.Workspace.FontVBold_MinorMajor = Cluster_Minor_Major_Font_Bold;
        MainPage.Workspace.FontVBold_AboveMajor = Cluster_Above_Major_Font_Bold;
        MainPage.Workspace.FontVBold_TopMajor = Cluster_TopV_Font_Bold;
        MainPage.Workspace.BackgroundDeltaPColor = EvraLor_Positive_Background;
        MainPage.Workspace.BackgroundDeltaNColor = EvraLor_Negative_Background;
        MainPage.Workspace.BackgroundDeltaPMaxColor = EvraLor_PMax_Background;
        MainPage.Workspace.BackgroundDeltaNMaxColor = EvraLor_NMax_Background;
        MainPage.Workspace.FontDeltaPColor = EvraLor_Positive_FontColor;
        MainPage.Workspace.FontDeltaPMaxColor = EvraLor_PMax_FontColor;
        MainPage.Workspace.FontDeltaNColor = EvraLor_Negative_FontColor;
        MainPage.Workspace.FontDeltaNMaxColor = EvraLor_NMax_FontColor;
        MainPage.Workspace.FontDBold_Positive = EvraLor_Positive_FontBold;
        MainPage.Workspace.FontDBold_Negative = EvraLor_Negative_FontBold;
        MainPage.Workspace.Background_CurrentPrice = PricePanel_CurrentPrice_Background;
        MainPage.Workspace.FontColor_CurrentPrice = PricePanel_CurrentPrice_FontColor;
        MainPage.Workspace.BackgroundColor_PricePanel = PricePanel_Background;
        MainPage.Workspace.FontColor_PricePanel = PricePanel_FontColor;
        MainPage.Workspace.Separators_PricePanel = PricePanel_Separators;
        MainPage.Workspace.BackgroundColor_TimePanel = TimePanel_Background;
        MainPage.Workspace.FontColor_TimePanel = TimePanel_VolumeColor;
        MainPage.Workspace.Separators_TimePanel = TimePanel_Separators;
        MainPage.Workspace.BackgroundColor_NavWindow = NavigationPanel_Window_Background;
        MainPage.Workspace.ActiveWindowColor_NavWindow = NavigationPanel_Window_ActiveArea;
        MainPage.Workspace.ActiveWindowRect_NavWindow = NavigationPanel_Window_ActiveRect;
        MainPage.Workspace.BackgroundColor_NavPanel = NavigationPanel_Background;
        MainPage.Workspace.ChartColor_NavPanel = NavigationPanel_Chart_Color;
        MainPage.Workspace.TopValue_k = TopValue_koef;
        MainPage.Workspace.MinorPercent = MinorPercent;
        MainPage.Workspace.MajorPercent = MajorPercent;
        MainPage.Workspace.TopPercent = TopPercent;

        // Each zoom setting is used only if it lies within its range; otherwise a default applies.
        // Horizontal zoom accepts 1–120 (default 20), vertical 1–60 (default 7), tick multiplier
        // 1–1000 (default 1) and font 1–80 (default 14).
        MainPage.Workspace.HorizontZoom = 20;
        if (ChartCellWidthZoom >= 1 && ChartCellWidthZoom <= 120)
        {
            MainPage.Workspace.HorizontZoom = ChartCellWidthZoom;
        }

        MainPage.Workspace.VerticalZoom = 7;
        if (ChartCellHeightZoom >= 1 && ChartCellHeightZoom <= 60)
        {
            MainPage.Workspace.VerticalZoom = ChartCellHeightZoom;
        }

        MainPage.Workspace.TickMultiplier = 1;
        if (ChartTickMultiplier >= 1 && ChartTickMultiplier <= 1000)
        {
            MainPage.Workspace.TickMultiplier = ChartTickMultiplier;
        }

        MainPage.Workspace.FontSize = 14;
        if (ChartCellFontZoom > 0 && ChartCellFontZoom <= 80)
        {
            MainPage.Workspace.FontSize = ChartCellFontZoom;
        }

        MainPage.Workspace.FontName = "Calibri Light";
        // Online_Bar is raised to at least 2, which sets the minimum right margin the online view
        // keeps in Timer.
        if (Online_Bar < 2)
        {
            Online_Bar = 2;
        }

        // "AUTO" is stored first. The integer parse that follows then throws on it and is caught,
        // so "AUTO" remains. A numeric string such as "03" is stored as "3", and any other text
        // leaves the previous value unchanged.
        if (_MetaTrader_GMT == "AUTO")
        {
            MainPage.Workspace.CURRENT_APP_GMT = _MetaTrader_GMT;
        }

        try
        {
            MainPage.Workspace.CURRENT_APP_GMT = Convert.ToInt32(_MetaTrader_GMT).ToString();
        }
        catch
        {
        }

        MainPage.Workspace.Reverse_6C_to_USDCAD = _Reverse_6C_to_USDCAD;
        MainPage.Workspace.Reverse_6J_to_USDJPY = _Reverse_6J_to_USDJPY;
        MainPage.Workspace.Reverse_6S_to_USDCHF = _Reverse_6S_to_USDCHF;
        MainPage.Workspace.Reverse_6M_to_USDMXN = _Reverse_6M_to_USDMXN;

        Instrument = "";

        ResetChartData();

        // Each zoom step changes the cell size from its default: HorizontZoom 15 makes bars 5
        // pixels narrower, and VerticalZoom 5 makes rows 4 pixels shorter (2 per step).
        MainPage.Workspace.BAR_CLUSTER_WIDTH = DEFAULT_BAR_CLUSTER_WIDTH - (20 - MainPage.Workspace.HorizontZoom);
        MainPage.Workspace.PRICE_HEIGHT = DEFAULT_PRICE_HEIGHT - (7 - MainPage.Workspace.VerticalZoom) * 2;

        MainPage.Workspace.CURRENT_TIMEFRAME = IntegerToString(TimeFrame_in_Minutes);
        MainPage.Workspace.CURRENT_CHARTTYPE = IntegerToString(ChartType);

        // Chart types other than 1, 2, 5 and 7 get double-width bars.
        if (MainPage.Workspace.CURRENT_CHARTTYPE != "1" && MainPage.Workspace.CURRENT_CHARTTYPE != "2" &&
            MainPage.Workspace.CURRENT_CHARTTYPE != "5" && MainPage.Workspace.CURRENT_CHARTTYPE != "7")
        {
            MainPage.Workspace.BAR_CLUSTER_WIDTH = MainPage.Workspace.BAR_CLUSTER_WIDTH * 2;
        }

        Calendar_Months.SelectedIndex = DateTime.Now.Month - 1;

        Calendar_Years.Items.Clear();
        // Years run from 2022 to the current year, so the selected index always points to the last
        // entry.
        for (int i = 2022; i <= DateTime.Now.Year; i++)
        {
            Calendar_Years.Items.Add(i.ToString());
        }

        Calendar_Years.SelectedIndex = DateTime.Now.Year - 2022;

        if (WidthLevel_Label != null)
        {
            WidthLevel_Label.Text = MainPage.Workspace.HorizontZoom.ToString();
        }

        if (HeightLevel_Label != null)
        {
            HeightLevel_Label.Text = MainPage.Workspace.VerticalZoom.ToString();
        }

        if (FontLevel_Label != null)
        {
            FontLevel_Label.Text = MainPage.Workspace.FontSize.ToString();
        }

        // The last-minute buffers are reset to 40 zeroed price, ask and bid slots.
        LastMinute.opentime = DateTime.MinValue;
        LastMinute.total_ask = 0;
        LastMinute.total_bid = 0;
        ArrayResize(ref LastMinute.prices, 40);
        ArrayFill(ref LastMinute.prices, 0, 40, 0d);
        ArrayResize(ref LastMinute.ask, 40);
        ArrayFill(ref LastMinute.ask, 0, 40, 0L);
        ArrayResize(ref LastMinute.bid, 40);
        ArrayFill(ref LastMinute.bid, 0, 40, 0L);

        // The indicators are restarted with a null sender after all workspace values are set, and
        // the workspace is resized last.
        IndicatorsMarketProfile_Restart(null);
        IndicatorsImbalance_Restart(null);
        IndicatorsSummary_Restart(null);

        ResizeWorkspace(1);
    }
}
