/*
 * Loads footprint chart data for the current Instrument and keeps it current. SetData does a
 * blocking HTTP load of a week-aligned window, and GetUpdatesAsync re-requests the window around
 * last_loaded. GetOnlineStreamAsync holds a TCP subscription and hands what it receives to
 * GetFootprint. Both HTTP paths pass their text to GetData, which parses a header and bar rows
 * into the Clusters slots, passes opentimeIdx/clustersIdx to SortDictionary, and then refreshes
 * cumulative delta and profiles. GetUpdatesAsync skips its run while query_in_progress is set by
 * either path, and the STOP_* flags suspend parsing or streaming; ResetChartData returns all of
 * this state to empty so a following SetData starts from nothing.
 */
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Net;
using System.Data;
using SkiaSharp;

namespace TorraVia;
public partial class MainPage : Microsoft.Maui.Controls.ContentPage
{
    /// <summary>
    /// IDX = -1 means no bars are loaded. A default last_loaded makes the next GetData rewrite
    /// levels by index instead of merging them, and lets GetUpdatesAsync run whatever its age. The
    /// Clusters array keeps its length: only each slot's image and level arrays are dropped and the
    /// slot is hidden, so later loads reuse the slots from index 0.
    /// </summary>
    public void ResetChartData()
    {
        IDX = -1;
        Workspace.NavIDX = -1;
        Workspace.OffsetNavIDX = -1;
        Workspace.MinTime = new DateTime();
        Workspace.MaxTime = new DateTime();
        Workspace.Load_MaxTime = new DateTime();
        Workspace.Load_MinTime = new DateTime();
        // The start date and both calendar fields are set to the current time, so the next load is
        // anchored on today unless a caller picks another date.
        Workspace.StartDate = DateTime.Now;
        Calendar_SelectedDate = Workspace.StartDate;
        Calendar_Tempdate = Workspace.StartDate;
        Workspace.TopValueVolume = Minimum_TopValue;
        Workspace.TopValueDelta = 1;
        ticksize = 0;
        Workspace.OffsetX = 0;
        Workspace.OffsetY = 0;
        Workspace.HighestPrice = 0;
        Workspace.LowestPrice = 0;
        last_loaded = new DateTime();
        FuturesName = "";
        LoadHistory = false;
        DigitsAfterComa = 0;
        Workspace.TickSize = 0;
        ResetIndicatorsData();
        Workspace.TimePanelImg = null;
        Workspace.TimePanelInteractiveImg = null;
        Workspace.start_interactive_bar = 0;
        // Removes every child element from the chart background, so no image of a dropped cluster
        // stays on screen.
        BgWorkspace.Children.Clear();
        // Walks the whole Clusters array, not just up to IDX, so slots beyond the last bar of a
        // previous instrument are cleared too.
        for (int i = 0; i < ArraySize(Clusters); i++)
        {
            if (Clusters[i].Img != null) Clusters[i].Img = null;
            if (ArraySize(Clusters[i].prices) > 0) Clusters[i].prices = null;
            if (ArraySize(Clusters[i].ask) > 0) Clusters[i].ask = null;
            if (ArraySize(Clusters[i].bid) > 0) Clusters[i].bid = null;
            Clusters[i].need_regenerate_img = 0;
            Clusters[i].visible = false;
        }
    }
    /// <summary>
    /// Reads the size of Bg and, when it changed or firststart is nonzero, stores it in Workspace,
    /// moves AutoMode and redraws the background and chart. firststart is also passed to
    /// ReDrawChart as its priority, so SetData's call with 1 forces both the resize path and a
    /// priority redraw.
    /// </summary>
    public void ResizeWorkspace(int firststart = 0)
    {
        int chartwidth = Convert.ToInt32(Bg.Width);
        int chartheight = Convert.ToInt32(Bg.Height) + 1;

        // Width is -1 before the control has been laid out; nothing can be sized yet, so return.
        if (chartwidth == -1) return;

        // Skips the redraw when neither dimension changed, unless the caller forces it with
        // firststart.
        if (Workspace.chartheight == chartheight && Workspace.chartwidth == chartwidth && firststart == 0) return;

        double WindowHeight = TorraVia_Window.Height;

        double AvHeight = TopPanel.Height + TimeBg.Height + Workspace.PRICE_HEIGHT * 3 + NavBg.Height + 16;

        double AvWidth = (TorraVia_Window.Width - Workspace.BAR_CLUSTER_WIDTH * 3 - 16);

        double width = DEFAULT_PRICEPANEL_WIDTH + PriceWidth + (VolumeProfile_Show_onTheChart ? VolumeProfile_width : 0) + (DeltaProfile_Show_onTheChart ? DeltaProfile_width : 0);

        chartwidth = Convert.ToInt32(Bg.Width);
        chartheight = Convert.ToInt32(Bg.Height);

        // The stored height is one unit taller than Bg, matching the +1 in the comparison above,
        // so an unchanged control compares equal on the next call.
        Workspace.chartheight = chartheight + 1;
        Workspace.chartwidth = chartwidth;
        Workspace.Width = chartwidth;
        Workspace.Height = chartheight + 1;

        // AutoMode sits 42 units left of the right edge and 10 below the top of the chart area.
        AutoMode.Margin = new(Workspace.Width - 42, 10, 0, 0);


        // DrawBG runs before ReDrawChart on every accepted resize; both work from the Workspace
        // size just stored.
        DrawBG();
        ReDrawChart(firststart);
    }

    /// <summary>
    /// Redraws the chart layers in a fixed order: price panel, time panel, clusters, navigation
    /// panel, then the object move handler. priority_redraw goes to the price, time and navigation
    /// panels. The second TimePanel call passes IDX - 1, the position just before the newest bar,
    /// with priority 0.
    /// </summary>
    public void ReDrawChart(int priority_redraw = 0)
    {
        PricePanel(priority_redraw);
        TimePanel(priority_redraw);
        TimePanel(0, IDX - 1);
        DrawCluster();
        NavigatePanel(priority_redraw);
        NavigatePanelMove();
        NewObjectMove(-1, -1);

    }
    public void OnDeinit()
    {


    }
    /// <summary>
    /// Performs a blocking full load for Instrument over a window built from startDate, passes the
    /// response to GetData, and forces a resize and redraw. With mindays &gt;= 0 the window runs
    /// from startDate's trading day to the following Sunday plus mindays. With a negative mindays
    /// it ends the day after the date of Workspace.MinTime. Returns -1 when no instrument is set
    /// and 0 otherwise, including when the request or parsing fails.
    /// </summary>
    public int SetData(DateTime startDate, int mindays = 0)
    {

        // No request is made and the update timer is left untouched when no instrument is
        // selected.
        if (Instrument == "") return -1;

        DateTime dt = startDate;

        // The update timer is paused for the whole load and restarted near the end, even when the
        // request fails.
        getdata_timer.Stop();

        // Truncates to midnight, then moves Sunday back two days and Saturday back one, so dt is
        // always a weekday. A Sunday start opens the window at midnight of the preceding Friday.
        dt = dt.AddHours(-dt.Hour);
        dt = dt.AddMinutes(-dt.Minute);
        dt = dt.AddSeconds(-dt.Second);
        dt = dt.AddDays(dt.DayOfWeek == 0 ? -2 : dt.DayOfWeek == DayOfWeek.Saturday ? -1 : 0);



        DateTime dt_weekstart = dt;
        if (mindays >= 0)
        {

            // dt is a weekday here, so the second branch applies. A Wednesday start (DayOfWeek 3)
            // adds 7 - 3 + mindays days, giving Sunday midnight of the same week plus mindays.
            dt_weekstart = dt_weekstart.AddDays(dt_weekstart.DayOfWeek == DayOfWeek.Sunday || dt_weekstart.DayOfWeek == DayOfWeek.Saturday ? 7 + mindays : 7 - ((int)dt_weekstart.DayOfWeek) + mindays);

            // Timeframes above 60 pull the start back one week.
            if (StringToInteger(Workspace.CURRENT_TIMEFRAME) > 60) dt = dt.AddDays(-7);
            // For the weekly timeframe the start moves back a further 28 days plus its weekday,
            // landing on a Sunday. From a Wednesday, after the one-week step, 31 more days back is
            // a Sunday.
            if (StringToInteger(Workspace.CURRENT_TIMEFRAME) == 1 * 7 * 24 * 60) dt = dt.AddDays(-28 - (double)dt.DayOfWeek);
        }
        else
        {
            // With a negative mindays the end comes from the earliest loaded time:
            // Workspace.MinTime truncated to midnight plus one day. The load therefore ends at the
            // midnight that closes the first loaded day.
            dt_weekstart = Workspace.MinTime;
            var curwk_end = dt_weekstart.AddHours(-dt_weekstart.Hour);
            curwk_end = curwk_end.AddMinutes(-dt_weekstart.Minute);
            curwk_end = curwk_end.AddSeconds(-dt_weekstart.Second);
            dt_weekstart = curwk_end.AddDays(1);
        }

        // Authorisation and the expiration icon run on every full load, ahead of the request.
        Authorisation();
        ExpirationIcon(authExpirationDate);

        try
        {
            DateTime usertime = DateTime.Now;
            DateTime local_last_loaded = last_loaded;
            DateTime local_start_loading = dt;
            DateTime local_end_loading = dt_weekstart;

            // Marks a request as running, so a GetUpdatesAsync run that starts meanwhile returns
            // at once; the flag is cleared after parsing.
            query_in_progress = true;
            // The base address comes from the FootprintUrl preference. Parameters follow in
            // key=value form joined by '&', with times formatted yyyy.MM.dd HH:mm.
            var url = Preferences.Get("FootprintUrl", "https://evralor.com/mt4/premiumfootprint.php?") + "symbol=" + Instrument + "&" +
      "timeframe=" + Workspace.CURRENT_TIMEFRAME + "&" +
      "instrument=" + Instrument + "&" +
      "usertime=" + usertime.ToString("yyyy.MM.dd HH:mm") + "&" +
      "lastloaded=" + local_last_loaded.ToString("yyyy.MM.dd HH:mm") + "&" +
      "mtgmt=" + Workspace.CURRENT_APP_GMT + "&" +
      "premium=5.0&" +
      "ver=5.4&" +
      "days=0&" +
      "customstart=" + local_start_loading.ToString("yyyy.MM.dd HH:mm") + "&" +

      "customend=" + local_end_loading.ToString("yyyy.MM.dd HH:mm") + "&" +

      "company=WinApp_Footprint" + "&" +
      "account=0";
            string response = "";

            try
            {


                // Cancels any request still pending on the shared Client, such as an update
                // started by GetUpdatesAsync, before the full load starts.
                Client.CancelPendingRequests();
                // Waits synchronously on the result, so the calling thread is held until the
                // server answers or the request fails. A failure or a non-success status leaves
                // response empty.
                HttpResponseMessage rm = Client.GetAsync(url).Result;
                if (rm.IsSuccessStatusCode)
                {
                    response = rm.Content.ReadAsStringAsync().Result;

                }

            }
            catch { }

            // Parsing is re-enabled before GetData, which returns at once while STOP_DATA_LOADING
            // is set.
            STOP_DATA_LOADING = false;

            // An empty response makes GetData return 0 without touching the chart, but the flags
            // below are still cleared and the chart is still redrawn.
            GetData(response);
            TickMultiplier_LabelValue();

            STOP_ASYNC_LOADING = false;
            STOP_STREAM_LOADING = false;
            // Passing 1 forces ResizeWorkspace past its unchanged-size check and gives ReDrawChart
            // priority 1.
            ResizeWorkspace(1);


        }
        catch { }

        query_in_progress = false;
        // Resetting to tick 0 makes the stream loop send its subscription on its next pass, since
        // the current time is always more than a minute past it.
        LastSubscription_Time = new DateTime(0);

        getdata_timer.Start();


        // Starts the TCP stream only when none is running. GetOnlineStreamAsync sets
        // FootprintTokenSource back to null when it ends, which lets the next SetData start it
        // again. The task is not awaited, so SetData returns while the stream runs.
        if (FootprintTokenSource == null)
        {
            FootprintTokenSource = new CancellationTokenSource();
            Footprinttoken = FootprintTokenSource.Token;
            Task tg = GetOnlineStreamAsync();
        }

        return 0;
    }
    /// <summary>
    /// Re-requests the week window around last_loaded and merges the reply through GetData. It
    /// makes no request while query_in_progress or STOP_ASYNC_LOADING is set, or when last_loaded
    /// is 4 or more whole days old, unless nothing was ever loaded.
    /// </summary>
    private async Task GetUpdatesAsync()
    {
        if (query_in_progress || STOP_ASYNC_LOADING ) return;

        try
        {
            query_in_progress = true;
            string Received_Data = "";

            DateTime local_start_time = last_loaded;

            DateTime usertime = DateTime.Now;

            // TimeSpan.Days counts whole days, so 3 days 23 hours still passes. A default
            // last_loaded means nothing is loaded yet and also passes.
            if ((usertime - last_loaded).Days < 4 || last_loaded == new DateTime(0))
            {

                // Uses the same alignment as SetData: midnight, weekend moved back to Friday, and
                // the end set to the following Sunday midnight. With last_loaded on a Tuesday the
                // window runs from Tuesday midnight to Sunday midnight (7 - 2 = 5 days).
                local_start_time = local_start_time.AddHours(-local_start_time.Hour);
                local_start_time = local_start_time.AddMinutes(-local_start_time.Minute);
                local_start_time = local_start_time.AddSeconds(-local_start_time.Second);
                local_start_time = local_start_time.AddDays(local_start_time.DayOfWeek == 0 ? -2 : local_start_time.DayOfWeek == DayOfWeek.Saturday ? -1 : 0);


                DateTime dt_weekend = local_start_time;
                dt_weekend = dt_weekend.AddDays(dt_weekend.DayOfWeek == DayOfWeek.Sunday || dt_weekend.DayOfWeek == DayOfWeek.Saturday ? 7 : 7 - ((int)dt_weekend.DayOfWeek));

                if (Instrument != "")
                {
                    var url = Preferences.Get("FootprintUrl", "https://evralor.com/mt4/premiumfootprint.php?") + "symbol=" + Instrument + "&" +
             "timeframe=" + Workspace.CURRENT_TIMEFRAME + "&" +
             "instrument=" + Instrument + "&" +
             "usertime=" + usertime.ToString("yyyy.MM.dd HH:mm") + "&" +
             "lastloaded=" + last_loaded.ToString("yyyy.MM.dd HH:mm") + "&" +
             "mtgmt=" + Workspace.CURRENT_APP_GMT + "&" +
             "premium=5.0&" +
             "ver=5.4&" +
             "days=0&" +
             "customstart=" + local_start_time.ToString("yyyy.MM.dd HH:mm") + "&" +

             "customend=" + dt_weekend.ToString("yyyy.MM.dd HH:mm") + "&" +


             "company=WinApp_Footprint" + "&" +
             "account=0";



                    // Authorisation runs only when a request is actually made.
                    Authorisation();
                    ExpirationIcon(authExpirationDate);

                    try
                    {
                        // Unlike SetData this awaits the request, so the caller is not blocked. A
                        // CancelPendingRequests call from SetData makes it throw, which the empty
                        // catch turns into empty Received_Data.
                        HttpResponseMessage rm = await Client.GetAsync(url);
                        if (rm.IsSuccessStatusCode)
                        {
                            Received_Data = await rm.Content.ReadAsStringAsync();


                        }
                    }
                    catch { }



                    // Data is dropped if STOP_ASYNC_LOADING was set while the request was in
                    // flight, so a reply arriving after loading was stopped is not merged.
                    if (Received_Data.Length > 0 && STOP_ASYNC_LOADING == false)
                    {
                        GetData(Received_Data);



                    }
                }
            }
            // The flag is cleared both here and after the outer catch, so an exception during
            // parsing cannot leave it set and block every later update.
            query_in_progress = false;

        }
        catch { }

        query_in_progress = false;

    }
    /// <summary>
    /// Runs a TCP subscription on a pool thread until Footprinttoken is cancelled. Every 100 ms it
    /// renews the subscription if a minute has passed, reads whatever the server sent and passes
    /// the text to GetFootprint. Socket errors close the socket and reconnect to the same endpoint,
    /// but a failed first connect ends the task. On exit FootprintTokenSource is cleared.
    /// </summary>
    private async Task GetOnlineStreamAsync()
    {
        String stream = "";



        // The buffer holds 65535 bytes, but each Receive asks for at most 65000.
        Byte[] bytes = new Byte[ushort.MaxValue];

        try
        {





            await Task.Run(() =>
            {
                // Footprint_Server must be a literal IP address; otherwise IPAddress.Parse throws,
                // the outer catch swallows it and the task ends.
                IPAddress ipAddress = IPAddress.Parse(Footprint_Server);
                IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, Footprint_Port);
               
                Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // The first connect is outside the loop's try, so if it fails the task ends
                // without retrying.
                sender.Connect(remoteEndPoint);

                // Cancellation is checked only once per pass. A Receive that is waiting for data
                // holds the loop until bytes arrive or the socket fails.
                while (!Footprinttoken.IsCancellationRequested)
                {


                    try
                    {
                        // Blocks the pool thread for 100 ms between reads, which limits how often
                        // GetFootprint is called.
                        Task.Delay(TimeSpan.FromMilliseconds(100)).Wait();
                        // While streaming is paused the loop neither renews the subscription nor
                        // reads, so data the server keeps sending waits in the socket buffer.
                        if (STOP_STREAM_LOADING) continue;
                        // The subscription is one ASCII line: TICKER, the instrument, 1 and the
                        // client field, separated by colons and ending in a newline.
                        if (DateTime.Now > LastSubscription_Time.AddMinutes(1))
                        {

                            var data = Encoding.ASCII.GetBytes("TICKER:" + Instrument + ":1:" + evralor_client + "\n");
                            int sentBytes = sender.Send(data);

                            LastSubscription_Time = DateTime.Now;
                        }

                        // Each read returns whatever bytes have arrived, which need not line up
                        // with message boundaries. One GetFootprint call can therefore hold part
                        // of a message or several messages. A read of 0 bytes gives an empty
                        // string, which is skipped.
                        int bytesRec = sender.Receive(bytes, 65000, SocketFlags.None);
                        stream = Encoding.ASCII.GetString(bytes, 0, bytesRec);


                        if (stream.Length > 0 && STOP_STREAM_LOADING == false)
                        {
                            GetFootprint(stream);

                        }

                    }
                    catch (ArgumentNullException ane)
                    {


                    }
                    catch (SocketException se)
                    {

                        // Closes the broken socket; errors from closing an already failed socket
                        // are ignored.
                        try
                        {
                            sender.Shutdown(SocketShutdown.Both);
                            sender.Close();
                        }
                        catch { }
                        try
                        {
                            // Reconnects with a new socket. If that fails, the loop goes on after
                            // a 5 ms wait, the next Receive on the unconnected socket throws
                            // another SocketException, and the reconnect is tried again. The
                            // subscription goes out again only once a minute has passed since the
                            // last one.
                            sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                            sender.Connect(remoteEndPoint);


                        }
                        catch
                        {

                            Task.Delay(5).Wait();



                        }





                    }
                    catch (Exception e)
                    {

                    }



                }
                // Reached only after cancellation; closes the socket before the task completes.
                sender.Shutdown(SocketShutdown.Both);
                sender.Close();
                return;
            });
        }
        catch { } //два try убиают сообщение об ошибке 10054 ("удаленный хост принудительно разорвал существующее подключение)

        FootprintTokenSource = null;

    }

    /// <summary>
    /// Splits s on d, keeping empty entries, stores the parts in r and returns how many there are.
    /// "a;b;" gives 3 parts, the last one empty, and an empty string gives 1.
    /// </summary>
    public int StringSplit(String s, Char d,ref String[] r)
    {
        r = s.Split(d, StringSplitOptions.None);
        return r.Length;
    }
    /// <summary>
    /// Parses one server reply into the chart. Row 0 is a header of at least four space-separated
    /// fields. Later rows are messages (//! starts MessageFromServer, // appends to it), an Exp
    /// line, * rows with the running minute's levels for LastMinute, or bar rows. A bar row splits
    /// on '#': part 1 holds time;open;high;low;close with an optional range id and delta min/max,
    /// and part 2 holds price:ask:bid levels separated by ';'. Returns 0 when parsing is disabled,
    /// the reply is empty or it belongs to another instrument, and 1 otherwise.
    /// </summary>
    public int GetData(String response)
    {
        if (STOP_DATA_LOADING) return 0;

        String[] header_fields=null,row=null,row_parts=null,level_fields=null,prices=null,candle = null;
        int row_count = 0;


        int n,j,k,p,idx, barid, prices_count, end;
        Int64 ask_volume, bid_volume;
        String range_id;

        int bar_max_idx = -1;

        DateTime t1;
        DateTime maxt;
        DateTime last_processed_bar = new DateTime();
        int last_range_id = 0;
        double o, h, l, c;
        double level_price;
        int bar_delta_min = 0, bar_delta_max = 0;

        if (response.Length == 0) return 0;

        // maxt tracks the newest bar time seen in this reply; it becomes last_loaded only if some
        // bar carried levels.
        maxt = last_loaded;


        header_fields = null;
        row = null;
        row_parts = null;
        level_fields = null;
        prices = null;
        candle = null;

        try
        {
            row_count = StringSplit(response, '\n',ref row);
            if (row_count > 0)
            {
                FirstStringFromServer = row[0];
                // A reply whose first row starts with Alert triggers UserNotAuthorized, but
                // parsing still goes on with the remaining rows.
                if (StringSubstr(FirstStringFromServer,0,5) == "Alert")
                {
                    UserNotAuthorized();
                }
               
            }
            
        }
        catch
        {
            row_count = 0;
        }

        
        // Needs a header and at least one more row. A one-row reply skips parsing, and only the
        // sorting and recalculation below run.
        if (row_count > 1)
        {

            n = 0;
            
            try
            {
                n = StringSplit(row[0], ' ',ref header_fields);
            }
            catch
            {
                n = 0;
            }

            if (n >= 4) //parse the first string with format: FuturesCode Interval Timezone Server_GMT_Offset
            {
                // With fewer than four header fields no row is read. FuturesName is stored before
                // the check, so a reply for another instrument still overwrites it before GetData
                // returns 0.
                FuturesName = header_fields[0];
                
                if (Instrument != FuturesName) return 0;

                String tick_size = header_fields[1];
                DigitsAfterComa = 0;
                int digits = 0;
                try
                {
                    // digits is the index of '.', or -1 without one. Tick size "0.25" has '.' at
                    // index 1, giving 4 - 1 - 1 = 2 digits after the point.
                    digits = tick_size.IndexOf('.');
                }
                catch
                {
                    digits = 0;
                }

                // For these pairs with the reverse option on, every incoming price becomes its
                // reciprocal rounded to ForceRoundIncomingPrice digits. Ask and bid are swapped,
                // high and low change places, deltas change sign, and the tick size is replaced by
                // a fixed one.
                if ((FuturesName == "6S" && Workspace.Reverse_6S_to_USDCHF) || (FuturesName == "6C" && Workspace.Reverse_6C_to_USDCAD) )
                {
                    tick_size = "0.00001";
                    ForceRoundIncomingPrice = 5;
                }
                else if ((FuturesName == "6J" && Workspace.Reverse_6J_to_USDJPY) ) 
                {
                   
                    tick_size = "0.001";
                    ForceRoundIncomingPrice = 3;
                }
                else if ((FuturesName == "6M" && Workspace.Reverse_6M_to_USDMXN) )
                {

                    tick_size = "0.001";
                    ForceRoundIncomingPrice = 3;
                }
                else
                {
                    ForceRoundIncomingPrice = 0;
                }


                // Without a '.' (index -1), or with it at index 0, DigitsAfterComa stays 0.
                if (digits > 0) DigitsAfterComa = tick_size.Length - digits - 1;
                


                Workspace.TickSize = NormalizeDouble(StringToDouble(tick_size), DigitsAfterComa);
                // ticksize is the scaled step: TickSize 0.25 with TickMultiplier 4 gives 1.
                ticksize = NormalizeDouble(Workspace.TickSize * Workspace.TickMultiplier, 8);
                
                if (header_fields[2] == "TMS") //if we have timezone GMT settings we should recalculate gmt difference
                {
                   
                    // GMT takes the fourth header field; without TMS it keeps its earlier value.
                    GMT = Convert.ToInt32(StringToInteger(header_fields[3]));

                    
                }


                for (k = 1; k < row_count; k++)
                {
                    // Prefixes are tested from most to least specific, so //! is checked before
                    // //. A //! row replaces the message, and each following // row appends to it.
                    if (StringSubstr(row[k], 0, 3) == "//!")
                    {

                        MessageFromServer = StringSubstr(row[k], 3);

                    }
                    else if (StringSubstr(row[k], 0, 2) == "//")
                    {

                        MessageFromServer += StringSubstr(row[k], 2);
                    }
                    else if (StringSubstr(row[k], 0, 3) == "Exp")
                    {

                        // Expiration takes the text from index 4 on, past the Exp prefix and the
                        // character after it.
                        Expiration = StringSubstr(row[k], 4);

                    }
                    else if (StringSubstr(row[k], 0, 1) == "*") //incoming string has * at the beginning - it means the last minute bid/ask data for a new candle creation
                    {
                        n = StringSplit(row[k], '#',ref row_parts); //partition in two parts - candle details and prices

                        // Only time-based timeframes (value above 0) keep last-minute data. The
                        // levels sit in part 2, so rows with only two parts update nothing.
                        if (StringToInteger(Workspace.CURRENT_TIMEFRAME) > 0 && n >= 2)
                        {
                            p = StringSplit(row_parts[1], ';',ref candle);
                            if (p >= 5) // if we've found all details
                            {
                                t1 = StringToTime(candle[0]);
                                if (n >= 3)
                                {
                                    // Rows older than the stored minute are ignored. A newer
                                    // minute clears the arrays to 40 zero slots before merging,
                                    // while the same minute merges into what is already there.
                                    if (LastMinute.opentime <= t1)
                                    {
                                        end = StringSplit(row_parts[2], ';',ref prices);
                                        if (end > 0)
                                        {
                                            if (LastMinute.opentime < t1) //if we have a new candle - delete old bid/ask array
                                            {
                                                LastMinute.opentime = t1;


                                                ArrayResize(ref LastMinute.prices, 40);
                                                ArrayResize(ref LastMinute.ask, 40);
                                                ArrayResize(ref LastMinute.bid, 40);

                                                ArrayFill(ref LastMinute.prices, 0, 40, 0);
                                                ArrayFill(ref LastMinute.ask, 0, 40, 0);
                                                ArrayFill(ref LastMinute.bid, 0, 40, 0);


                                            }

                                            // Stops at end - 1, so the segment after the last ';'
                                            // is not read.
                                            for (prices_count = 0; prices_count < end - 1; prices_count++) //fill in the arrays
                                            {
                                                if (StringSplit(prices[prices_count], ':',ref level_fields) >= 2)
                                                {
                                                    level_price = NormalizeDouble(StringToDouble(level_fields[0]), DigitsAfterComa);
                                                    ask_volume = StringToInteger(level_fields[1]);
                                                    bid_volume = StringToInteger(level_fields[2]);

                                                    // For example, an incoming 0.9 becomes 1/0.9 rounded
                                                    // to 5 digits, 1.11111, and the first volume is
                                                    // taken as bid.
                                                    if (ForceRoundIncomingPrice != 0)
                                                    {
                                                        level_price = NormalizeDouble(1 / StringToDouble(level_fields[0]), ForceRoundIncomingPrice);
                                                        bid_volume = StringToInteger(level_fields[1]);
                                                        ask_volume = StringToInteger(level_fields[2]);
                                                    }


                                                    int new_price_id = 0;
                                                    // Linear search for the slot already holding this
                                                    // price or the first empty one. 0 marks an empty
                                                    // slot, so filled slots stay packed at the front.
                                                    for (new_price_id = 0; new_price_id < ArraySize(LastMinute.prices); new_price_id++)
                                                    {
                                                        if (LastMinute.prices[new_price_id] == 0 || LastMinute.prices[new_price_id] == level_price) break;
                                                    }

                                                    // With no match and no free slot, all three arrays
                                                    // grow by 40 zeroed slots, and new_price_id then
                                                    // points at the first new one.
                                                    if (new_price_id == ArraySize(LastMinute.prices))
                                                    {
                                                        ArrayResize(ref LastMinute.prices, new_price_id + 40);
                                                        ArrayResize(ref LastMinute.ask, new_price_id + 40);
                                                        ArrayResize(ref LastMinute.bid, new_price_id + 40);

                                                        ArrayFill(ref LastMinute.prices, new_price_id, 40, 0);
                                                        ArrayFill(ref LastMinute.ask, new_price_id, 40, 0);
                                                        ArrayFill(ref LastMinute.bid, new_price_id, 40, 0);
                                                    }

                                                    if (LastMinute.prices[new_price_id] == 0) LastMinute.prices[new_price_id] = level_price;
                                                    // Volumes are kept as the maximum seen for the
                                                    // level, so repeated snapshots of the same minute
                                                    // never lower a count.
                                                    if (LastMinute.ask[new_price_id] < ask_volume) LastMinute.ask[new_price_id] = ask_volume;
                                                    if (LastMinute.bid[new_price_id] < bid_volume) LastMinute.bid[new_price_id] = bid_volume;

                                                }

                                            }

                                        }
                                    }

                                    

                                }

                            }
                        }

                    }
                    else
                    {
                        n = StringSplit(row[k], '#',ref row_parts); //partition in two parts - candle details and prices
                        if (n >= 2)
                        {
                            p = StringSplit(row_parts[1], ';', ref candle);
                            
                            if (p >= 5) // if we've found all details
                            {



                                t1 = StringToTime(candle[0]);
                                o = NormalizeDouble(StringToDouble(candle[1]), DigitsAfterComa);
                                h = NormalizeDouble(StringToDouble(candle[2]), DigitsAfterComa);
                                l = NormalizeDouble(StringToDouble(candle[3]), DigitsAfterComa);
                                c = NormalizeDouble(StringToDouble(candle[4]), DigitsAfterComa);
                                if (ForceRoundIncomingPrice != 0)
                                {
                                    o = NormalizeDouble( 1e0 / StringToDouble(candle[1]) , ForceRoundIncomingPrice);
                                    // Inverting reverses the order of prices, so the new high is
                                    // the reciprocal of the incoming low and the new low that of
                                    // the incoming high. Low 0.8 and high 0.9 become high 1.25 and
                                    // low 1.11111 (5 digits).
                                    h = NormalizeDouble( 1e0 / StringToDouble(candle[3]), ForceRoundIncomingPrice);
                                    l = NormalizeDouble( 1e0 / StringToDouble(candle[2]), ForceRoundIncomingPrice);
                                    c = NormalizeDouble( 1e0 / StringToDouble(candle[4]), ForceRoundIncomingPrice);

                                }
                                range_id = "0";
                                if (p >= 6) //if we have rangetype regexp6 - extract it into "range_id" string from array of candle properties (candle)
                                {
                                    // last_range_id restarts at 0 when a bar's day of month
                                    // differs from the previous bar that carried a range id.
                                    // Together with the maximum taken below, it holds the highest
                                    // range id seen since the last day change.
                                    if (t1.Day != last_processed_bar.Day) last_range_id = 0;
                                    range_id = candle[5];
                                    last_processed_bar = t1;
                                }


                                // Fields 6 and 7 give the bar's delta min and max. For inverted
                                // pairs they are negated and swapped, so min -20 and max 35 become
                                // min -35 and max 20.
                                if (p >= 8) { bar_delta_min = Convert.ToInt32(StringToInteger(candle[6])); bar_delta_max = Convert.ToInt32(StringToInteger(candle[7]));
                                    if (ForceRoundIncomingPrice != 0) {
                                        bar_delta_max = 0 - Convert.ToInt32(StringToInteger(candle[6]));
                                        bar_delta_min = 0 - Convert.ToInt32(StringToInteger(candle[7]));
                                    }
                                }

                                if (maxt < t1) maxt = t1;

                                if (last_range_id < StringToInteger(range_id)) last_range_id = (int)StringToInteger(range_id);

                                // The default slot is IDX + 1, which appends a bar; the scan below
                                // replaces it with an existing slot when the bar is already known.
                                barid = IDX + 1; //new candle by default

                                int new_bar_to_insert = 1;
                                int cluster_id = 0;

                                // Linear scan over all loaded bars through ClusterINDEX, so a
                                // reply costs rows × loaded bars comparisons.
                                for (idx = 0; idx <= IDX; idx++)
                                {
                                    cluster_id = ClusterINDEX(idx);
                                    if (StringToInteger(Workspace.CURRENT_TIMEFRAME) < 0) //for range charts the bar is matched by its range id
                                    {
                                        // An open-time match on a bar marked onfly is taken
                                        // regardless of range id.
                                        if (Clusters[cluster_id].opentime == t1 && Clusters[cluster_id].onfly > 0)
                                        {
                                            barid = cluster_id;
                                            new_bar_to_insert = 0;
                                            break;
                                        }
                                        if (Clusters[cluster_id].opentime == t1 && Clusters[cluster_id].range_barid == range_id)
                                        {
                                            barid = cluster_id;
                                            new_bar_to_insert = 0;
                                            break;
                                        }
                                        continue; //new bar is not equal to nearest
                                    }
                                    if (Clusters[cluster_id].opentime == t1)
                                    {
                                        barid = cluster_id;
                                        new_bar_to_insert = 0;
                                        break;
                                    }
                                }

                                // IDX only grows, so updating an existing bar leaves the count
                                // unchanged.
                                if (IDX < barid) IDX = barid;
                                // Capacity grows in steps of 5000 across Clusters and both index
                                // arrays together, keeping their lengths equal.
                                if (IDX >= MAXIDX)
                                {
                                    MAXIDX = MAXIDX + 5000;

                                    Array.Resize(ref Clusters, MAXIDX);
                                    Array.Resize(ref opentimeIdx, MAXIDX);
                                    Array.Resize(ref clustersIdx, MAXIDX);

                                }

                                if (new_bar_to_insert == 1)
                                {
                                    // The sort key is the open time's yyMMddHHmm digits followed
                                    // by seven zeros, plus the range id, so bars in the same
                                    // minute are ordered by range id.
                                    String ym = t1.ToString("yyyy.MM.dd HH:mm");



                                    opentimeIdx[barid] = StringToInteger(StringSubstr(ym, 2, 2) +
                                        StringSubstr(ym, 5, 2) +
                                        StringSubstr(ym, 8, 2) +
                                        StringSubstr(ym, 11, 2) + StringSubstr(ym, 14, 2) + "0000000") + (int)StringToInteger(range_id); //timestamp yymmddhhmm000000000


                                    // clustersIdx records the slot for this key; both arrays go to
                                    // SortDictionary after parsing.
                                    clustersIdx[barid] = barid;

                                    // A new slot gets zeroed prices and volumes, 40 level slots
                                    // and a fresh Image. A matched bar keeps its data and is only
                                    // updated below.
                                    Clusters[barid].close = 0;
                                    Clusters[barid].dynamic_close = 0;
                                    Clusters[barid].high = 0;
                                    Clusters[barid].low = 0;
                                    ArrayResize(ref Clusters[barid].prices, 40);
                                    ArrayResize(ref Clusters[barid].ask, 40);
                                    ArrayResize(ref Clusters[barid].bid, 40);

                                    ArrayFill(ref Clusters[barid].prices, 0, ArraySize(Clusters[barid].prices), 0);
                                    ArrayFill(ref Clusters[barid].ask, 0, ArraySize(Clusters[barid].ask), 0);
                                    ArrayFill(ref Clusters[barid].bid, 0, ArraySize(Clusters[barid].bid), 0);

                                    Clusters[barid].total_ask = 0;
                                    Clusters[barid].total_bid = 0;
                                    Clusters[barid].cumdelta = 0;
                                    Clusters[barid].delta_max = 0;
                                    Clusters[barid].delta_min = 0;
                                    Clusters[barid].width = 0;
                                    Clusters[barid].height = 0;
                                    Clusters[barid].onfly = 0;
                                    Clusters[barid].need_regenerate_img = 0;
                                    Clusters[barid].range_barid = range_id;
                                    Clusters[barid].visible = false;
                                    Clusters[barid].Img = new Image();
                                }

                                //insert/refresh price/volume data
                                Clusters[barid].open = o;
                                if (Clusters[barid].close == 0) Clusters[barid].close = c;
                                if (Clusters[barid].dynamic_close == 0) Clusters[barid].close = c;
                                // High and low only widen, and 0 counts as unset, so the first row
                                // sets them.
                                if (Clusters[barid].high == 0 || Clusters[barid].high < h) Clusters[barid].high = h;
                                if (Clusters[barid].low == 0 || Clusters[barid].low > l) Clusters[barid].low = l;
                                Clusters[barid].opentime = t1;
                                // Delta extremes only widen here; the index path below resets them
                                // to this row's values.
                                if (bar_delta_max > Clusters[barid].delta_max) Clusters[barid].delta_max = bar_delta_max;
                                if (bar_delta_min < Clusters[barid].delta_min) Clusters[barid].delta_min = bar_delta_min;

                                if (n >= 3)
                                {



                                    end = StringSplit(row_parts[2], ';',ref prices);
                                    if (end > 0)
                                    {

                                        int recalculate = 0;

                                        // On time charts, once something has been loaded, bars at
                                        // or after last_loaded are merged level by level by price.
                                        // All other bars are rewritten by index from this row. A
                                        // repeated update of the newest bars can then only raise
                                        // volumes.
                                        if(Clusters[barid].opentime>= last_loaded && StringToInteger(Workspace.CURRENT_TIMEFRAME)>0 && last_loaded != new DateTime())
                                        {
                                            recalculate = 1;
                                        }
                                        else
                                        {
                                            // Makes room for end - 1 levels plus spare slots
                                            // before writing by index.
                                            if (end - 1 >= ArraySize(Clusters[barid].prices))
                                            {
                                                ArrayResize(ref Clusters[barid].prices, end + 40);
                                                ArrayResize(ref Clusters[barid].ask, end + 40);
                                                ArrayResize(ref Clusters[barid].bid, end + 40);

                                                ArrayFill(ref Clusters[barid].prices, end - 1, 41, 0);
                                                ArrayFill(ref Clusters[barid].ask, end - 1, 41, 0);
                                                ArrayFill(ref Clusters[barid].bid, end - 1, 41, 0);

                                            }
                                            //set volume totals to zero and recalculate
                                           
                                            Clusters[barid].total_ask = 0;
                                            // Totals restart at 0 and are summed again from the
                                            // levels below; the delta extremes come from this row
                                            // alone.
                                            Clusters[barid].total_bid = 0;
                                            Clusters[barid].cumdelta = 0;
                                            Clusters[barid].delta_max = bar_delta_max;
                                            Clusters[barid].delta_min = bar_delta_min;

                                        }



                                        for (prices_count = 0; prices_count < end - 1; prices_count++)
                                        {
                                            j = StringSplit(prices[prices_count], ':', ref level_fields);
                                            if (j >= 2)
                                            {
                                                level_price = NormalizeDouble(StringToDouble(level_fields[0]), DigitsAfterComa);
                                                ask_volume = StringToInteger(level_fields[1]);
                                                bid_volume = StringToInteger(level_fields[2]);

                                                if (ForceRoundIncomingPrice != 0)
                                                {
                                                    level_price = NormalizeDouble(1 / StringToDouble(level_fields[0]), ForceRoundIncomingPrice);
                                                    bid_volume = StringToInteger(level_fields[1]);
                                                    ask_volume = StringToInteger(level_fields[2]);
                                                }



                                            // Index mode writes level i of the row into slot i and
                                            // adds its volumes to the totals.
                                            if (recalculate == 0)
                                                {
                                                    Clusters[barid].prices[prices_count] = level_price;
                                                    Clusters[barid].ask[prices_count] = ask_volume;
                                                    Clusters[barid].bid[prices_count] = bid_volume;
                                                    Clusters[barid].total_ask = Clusters[barid].total_ask + ask_volume;
                                                    Clusters[barid].total_bid = Clusters[barid].total_bid + bid_volume;
                                                 }
                                                else
                                                {
                                                    //else  recalculate levels by price, not by array index

                                                    int new_price_id = 0;
                                                    for (new_price_id = 0; new_price_id < ArraySize(Clusters[barid].prices); new_price_id++)
                                                    {
                                                        if (Clusters[barid].prices[new_price_id] == 0 || Clusters[barid].prices[new_price_id] == level_price) break;


                                                    }
                                                    if (new_price_id >= ArraySize(Clusters[barid].prices))
                                                    {
                                                        ArrayResize(ref Clusters[barid].prices, new_price_id + 40);
                                                        ArrayResize(ref Clusters[barid].ask, new_price_id + 40);
                                                        ArrayResize(ref Clusters[barid].bid, new_price_id + 40);

                                                        ArrayFill(ref Clusters[barid].prices, new_price_id, 40, 0);
                                                        ArrayFill(ref Clusters[barid].ask, new_price_id, 40, 0);
                                                        ArrayFill(ref Clusters[barid].bid, new_price_id, 40, 0);
                                                    }
                                                    if (Clusters[barid].prices[new_price_id] == 0)
                                                    {
                                                        Clusters[barid].prices[new_price_id] = level_price;
                                                        Clusters[barid].ask[new_price_id] = 0;
                                                        Clusters[barid].bid[new_price_id] = 0;
                                                    }

                                                    // Merge mode raises a level only if the new volume
                                                    // is larger and adds just the difference to the
                                                    // total. A stored ask of 10 with an incoming 14 adds
                                                    // 4, while an incoming 8 changes nothing.
                                                    if (Clusters[barid].ask[new_price_id] < ask_volume)
                                                    {

                                                        Clusters[barid].total_ask = Clusters[barid].total_ask + (ask_volume - Clusters[barid].ask[new_price_id]);
                                                        Clusters[barid].ask[new_price_id] = ask_volume;

                                                    }
                                                    if (Clusters[barid].bid[new_price_id] < bid_volume)
                                                    {
                                                        Clusters[barid].total_bid = Clusters[barid].total_bid + (bid_volume - Clusters[barid].bid[new_price_id]);
                                                        Clusters[barid].bid[new_price_id] = bid_volume;


                                                    }
                                                }
                                                
                                                    


                                                //calculate bar's high and low except no trade prices
                                                if (level_price < Clusters[barid].low && (ask_volume + bid_volume) > 0) Clusters[barid].low = level_price;
                                                if (level_price > Clusters[barid].high && (ask_volume + bid_volume) > 0) Clusters[barid].high = level_price;

                                            }


                                        }
                                        Clusters[barid].need_regenerate_img = 1; // cluster was changed and need to ge drawn again
                                        // bar_max_idx records that at least one bar carried
                                        // levels; only then does last_loaded move forward.
                                        bar_max_idx = barid;
                                        // Once onfly is cleared, a later range row for this time
                                        // is matched by range id only.
                                        Clusters[barid].onfly = 0;


                                    }
                                }

                            }

                        }
                    }
                }
            }
        }

        // SortDictionary receives the keys and slot numbers of all IDX + 1 bars, including any
        // appended by this reply.
        SortDictionary(ref opentimeIdx,ref clustersIdx, IDX + 1);

        if (IDX >= 0)
        {

            Find_TopValue();

            // CURRENT_PRICE follows the newest bar's close only while that bar has no
            // dynamic_close set.
            if (Clusters[ClusterINDEX(IDX)].dynamic_close == 0) CURRENT_PRICE = Clusters[ClusterINDEX(IDX)].close;


            RecalculateCumDelta();

            // last_loaded and last_rangeid advance only when a bar with levels was processed in
            // this reply.
            if (IDX >= 0 && bar_max_idx >= 0)
            {

                last_loaded = maxt;
                last_rangeid = IntegerToString(last_range_id);


            }

            RecalculateLastLoadedProfile();
            RecalculateMarketProfile();


        }

        return 1;
    }
    /// <summary>
    /// Rebuilds the running delta over all bars in order, storing each bar's cumdelta and a link to
    /// the previous bar's slot in the same run. With bar deltas +5, -3 and +2, cumdelta is 5, 2, 4.
    /// If a new day starts at the third bar with Reset_CumDelta_NewDay set, the values are 5, 2, 2
    /// and that bar's previous_cluster is -1.
    /// </summary>
    public void RecalculateCumDelta()
    {
        int delta_cluster_id = -1;
        DateTime last_cluster_opentime = new DateTime();
        long delta_value = 0;
        for (int i = 0; i <= IDX; i++)
        {

            if (delta_cluster_id >= 0)
            {
                // Resets are checked only from the second bar of a run. A day change is any
                // difference in day of month, and a week change is a Monday bar following a
                // non-Monday bar.
                if (Reset_CumDelta_NewDay || Reset_CumDelta_NewWeek)
                {
                    DateTime d = Clusters[ClusterINDEX(i)].opentime;
                    if ((Reset_CumDelta_NewDay && d.Day != last_cluster_opentime.Day) || (Reset_CumDelta_NewWeek && d.DayOfWeek==DayOfWeek.Monday && last_cluster_opentime.DayOfWeek!=DayOfWeek.Monday))
                    {
                        //new day of week marks a reset of delta
                        delta_cluster_id = -1;
                        delta_value = 0;
                    }
                }
            }
            Clusters[ClusterINDEX(i)].previous_cluster = delta_cluster_id;
            delta_value += Clusters[ClusterINDEX(i)].total_ask - Clusters[ClusterINDEX(i)].total_bid;
            Clusters[ClusterINDEX(i)].cumdelta = delta_value;

            last_cluster_opentime = Clusters[ClusterINDEX(i)].opentime;
            delta_cluster_id = ClusterINDEX(i);
        }

    }
    /// <summary>
    /// Asks a hub for a server address. It resolves the HubHost preference, connects to the first
    /// address on the HubPort preference, sends one fixed request line and returns the text of a
    /// single Receive. Any failure, including DNS, connect or receive errors, gives an empty
    /// string.
    /// </summary>
    public String Find_Server()
    {
        Byte[] bytes = new Byte[1024];

        String server_reply = "";
        try
        {


            // Establish the remote endpoint for the socket.
            IPHostEntry ipHost = Dns.GetHostEntry(Preferences.Get("HubHost", "hub.tickfeed.example"));
            // Only the first resolved address is tried; an empty address list throws into the
            // outer catch.
            IPAddress ipAddress = ipHost.AddressList[0];
            IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, Preferences.Get("HubPort", 25550));


            // Creation TCP/IP Socket using Socket Class Costructor
            Socket sender = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);



            try
            {
                // Connect Socket to the remote endpoint using method Connect()
                sender.Connect(remoteEndPoint);

                // Creation of messagge that
                // we will send to Server
                byte[] messageSent = Encoding.ASCII.GetBytes("ORDERFLOW_WIN##:##\n");
                int byteSent = sender.Send(messageSent);

                // We receive the messagge using 
                // the method Receive(). This 
                // method returns number of bytes
                // received, that we'll use to 
                // convert them to string
                int byteRecv = sender.Receive(bytes);
                // Only one Receive is read, at most 1024 bytes, so any part of the reply arriving
                // later is not included.
                server_reply = Encoding.ASCII.GetString(bytes, 0, byteRecv);

                // Close Socket using 
                // the method Close()
                sender.Shutdown(SocketShutdown.Both);
                sender.Close();

            }

            // Manage of Socket's Exceptions
            catch (ArgumentNullException ane)
            {

            }

            catch (SocketException se)
            {

            }

            catch (Exception e)
            {
            }


        }
        catch (Exception e)
        {
        }

        // Empty when any step failed.
        return server_reply;

    }

}
