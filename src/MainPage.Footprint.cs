/*
 * Turns a text feed of footprint updates into clusters, one per timeframe bar, each holding ask
 * and bid volume per price, and then derives thresholds and redraw flags from them. GetFootprint
 * parses each matching line and opens a new cluster when a timestamp passes the current bar. It
 * diffs the feed's running per-minute totals against LastMinute to get increments and adds those
 * to the newest cluster. Clusters, clustersIdx, opentimeIdx, IDX and MAXIDX are shared state: IDX
 * is the newest cluster, and ClusterINDEX maps a position to its slot. Find_TopValue uses
 * Find_ClusterPOCValue, GroupPriceValue and getVolumeByPrice to set the Workspace volume and delta
 * thresholds, while RegenerateClusters only sets redraw flags.
 */
using Microsoft.Maui.Controls;
using SkiaSharp;
using System.Reflection.Metadata;
using System.Xml.Serialization;
using System;
using Microsoft.Maui.Controls.Shapes;
using System.Timers;
using Timer = System.Timers.Timer;
using DataTable = System.Data.DataTable;
using Microsoft.Maui.Storage;
using System.Globalization;
using System.Net.Sockets;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Each line is read as client:symbol:payload. The payload is split on '|': its first part
        /// is time;open;close and every later part is price;ask;bid. Ask and bid are handled as
        /// running totals for the current minute, not as increments. Lines are skipped silently if
        /// they belong to another client or symbol, have an unparsable time, are older than
        /// LastMinute, or fall on another day than the current cluster.
        /// </summary>
        public void GetFootprint(string ts_stream)
		{
			// Loading can be halted from outside through this flag; the whole batch is then
			// dropped.
			if (STOP_STREAM_LOADING)
				return;

            string[] lines = null;
			string[] p = null;
			string[] l = null;
			string[] m = null;

			string tm, open_str;
            string close_str = "";
			// Nothing is accepted until at least one cluster exists, because new bars are stepped
			// forward from the current cluster's opentime.
			if (IDX < 0)
				return;

			if (ts_stream.Length == 0)
				return;

			// Timeframe in minutes. With 0, no cluster is opened or filled, but LastMinute still
			// records levels.
			int tf = (int)StringToInteger(Workspace.CURRENT_TIMEFRAME);

            // ------------- stream processing -------------
            if (IDX == -1) return;

		    int total = StringSplit(ts_stream, '\n', ref lines);

            for (int li = 0; li < total; li++)
			if (StringSplit(lines[li], ':', ref p) >= 3 && p[0] == evralor_client && p[1].ToUpper() == FuturesName.ToUpper())
            {
                // When the workspace asks for the reversed pair, these symbols get inverted prices
                // (1/x) rounded to this many digits, with ask and bid swapped; 0 leaves prices as
                // received.
                if ((FuturesName == "6S" && Workspace.Reverse_6S_to_USDCHF) || (FuturesName == "6C" && Workspace.Reverse_6C_to_USDCAD))
                {
                    ForceRoundIncomingPrice = 5;
                } else
				if (FuturesName == "6J" && Workspace.Reverse_6J_to_USDJPY)
				{
					ForceRoundIncomingPrice = 3;
				} else
				if (FuturesName == "6M" && Workspace.Reverse_6M_to_USDMXN)
				{
					ForceRoundIncomingPrice = 3;
				} else
				{
					ForceRoundIncomingPrice = 0;
				}

				// These defaults hold until the header part supplies at least three fields; with
				// fewer, tm stays empty and the whole line is ignored.
				tm = "";
                open_str = "0";
                close_str = "0";
				int t = StringSplit(p[2], '|', ref l);
                if (t >= 1)
	                {
    	                int field_count = StringSplit(l[0], ';', ref m);
        	            if (field_count >= 3)
            	        {
							tm = m[0];
                        	open_str = m[1];
                        	close_str = m[2];
	                    }
    	            }
                if (tm != "")
				{
					DateTime dt;
                    try
                    {
                        dt = DateTime.ParseExact(tm, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    } catch
					{
						continue; // dirty input parameter, strange data
					}

                    // Lines older than the minute already tracked are dropped, so the LastMinute
                    // totals only move forward in time.
                    if (dt < LastMinute.opentime)
                        continue;

                    // Days are compared as yyyyMMdd strings. A time on Monday between 00:00 and
                    // 01:59 passes even when the current cluster belongs to another day.
                    if (dt.ToString("yyyyMMdd") != Clusters[ClusterINDEX(IDX)].opentime.ToString("yyyyMMdd") 
						&& !(dt.DayOfWeek == DayOfWeek.Monday && dt.Hour <= 1)
							) // another day (the normalized Monday start is still accepted)
					{
                        continue;
                    }

                    // A newer minute starts fresh totals in 40 zeroed slots. A 0 price marks the
                    // first free slot, so each level's first volume in the minute counts in full
                    // as its increment.
                    if (dt > LastMinute.opentime)
					{
						LastMinute.opentime = dt;

						ArrayResize(ref LastMinute.prices, 40);
						ArrayResize(ref LastMinute.ask, 40);
						ArrayResize(ref LastMinute.bid, 40);

			            ArrayFill(ref LastMinute.prices, 0, 40, 0);
			            ArrayFill(ref LastMinute.ask, 0, 40, 0);
			            ArrayFill(ref LastMinute.bid, 0, 40, 0);

                        LastMinute.delta_max = 0;
                        LastMinute.delta_min = 0;
					}
                    // checking for downstream data, loaded from history files, or switch from second stream into active minutes - we must to open a new cluster with the much higher timestamp
					if (Clusters[ClusterINDEX(IDX)].opentime.AddMinutes(tf) <= dt && tf > 0)
					{
						// Picks the latest start, stepped in tf from the current opentime, whose
						// bar still contains dt. For example, opentime 10:00, tf 5 and dt 10:17
						// try 10:05, then 10:10, then 10:15, which ends the loop since 10:20 >
						// 10:17. Empty bars in between get no cluster.
						DateTime opentime;

						int bars_count = 1;
						do
						{
							opentime = Clusters[ClusterINDEX(IDX)].opentime.AddMinutes(bars_count*tf);
							bars_count++;
						} while (opentime.AddMinutes(tf) <= dt);

						// Storage grows in steps of 5000, keeping the three parallel arrays as
						// long as MAXIDX.
						IDX++;
                        if (IDX >= MAXIDX)
						{
							MAXIDX = MAXIDX + 5000;
							Array.Resize(ref Clusters, MAXIDX);
							Array.Resize(ref opentimeIdx, MAXIDX);
							Array.Resize(ref clustersIdx, MAXIDX);
						}
					
	                    // opentimeIdx packs the bar start as two-digit year, month, day, hour and
	                    // minute followed by seven zeros, so later bars within a century give
	                    // larger numbers.
	                    string ots_ = opentime.ToString("yyyy.MM.dd HH:mm");
                        opentimeIdx[IDX] = StringToInteger(StringSubstr(ots_, 2, 2)+StringSubstr(ots_, 5, 2)+StringSubstr(ots_, 8, 2)+StringSubstr(ots_, 11, 2)+StringSubstr(ots_, 14, 2)+"0000000");
						// Slots written here map to themselves, so ClusterINDEX(IDX) returns IDX
						// for them.
						clustersIdx[IDX] = IDX;
						// The new bar starts from the header's open and close, inverted for
						// reversed symbols. High and low begin as the larger and smaller of the
						// two.
						Clusters[IDX].open = NormalizeDouble(StringToDouble(open_str), DigitsAfterComa);
                        Clusters[IDX].close = NormalizeDouble(StringToDouble(close_str), DigitsAfterComa);
						if (ForceRoundIncomingPrice > 0)
						{
							Clusters[IDX].open = NormalizeDouble(1.0 / StringToDouble(open_str), ForceRoundIncomingPrice);
							Clusters[IDX].close = NormalizeDouble(1.0 / StringToDouble(close_str), ForceRoundIncomingPrice);
						}

						Clusters[IDX].high = (Clusters[IDX].open >= Clusters[IDX].close) ? Clusters[IDX].open : Clusters[IDX].close;
                        Clusters[IDX].low = (Clusters[IDX].open >= Clusters[IDX].close) ? Clusters[IDX].close : Clusters[IDX].open;

						Clusters[IDX].opentime = opentime;

						Clusters[IDX].total_ask = 0;
						Clusters[IDX].total_bid = 0;
						Clusters[IDX].cumdelta = 0;
						Clusters[IDX].delta_max = 0;
                        Clusters[IDX].delta_min = 0;
                        Clusters[IDX].width = 0;
                        Clusters[IDX].height = 0;
                        Clusters[IDX].need_regenerate_img = 0;
                        Clusters[IDX].onfly = 0;
						Clusters[IDX].visible = false;
						Clusters[IDX].Img = null;
						// Links the preceding cluster so cumdelta can chain across bars. That
						// cluster is flagged for redraw because it is no longer the newest.
						Clusters[IDX].previous_cluster = ClusterINDEX(IDX - 1);

                        ArrayResize(ref Clusters[IDX].prices, 40);
                        ArrayResize(ref Clusters[IDX].ask, 40);
                        ArrayResize(ref Clusters[IDX].bid, 40);

			            ArrayFill(ref Clusters[IDX].prices, 0, ArraySize(Clusters[IDX].prices), 0);
			            ArrayFill(ref Clusters[IDX].ask, 0, ArraySize(Clusters[IDX].ask), 0);
			            ArrayFill(ref Clusters[IDX].bid, 0, ArraySize(Clusters[IDX].bid), 0);

						Clusters[ClusterINDEX(IDX - 1)].need_regenerate_img = 1;
					}

					// Parts from index 1 onward are price levels; the header at index 0 is
					// skipped.
					for (int t_counter = 1; t_counter < t; t_counter++)
                    {
                        int field_count = StringSplit(l[t_counter], ';', ref m);
                        if (field_count >= 3)
						{
                            double iPrice = NormalizeDouble(StringToDouble(m[0]), DigitsAfterComa);
		                    long iAsk = StringToInteger(m[1]);
        		            long iBid = StringToInteger(m[2]);
							// Reversed symbols swap ask and bid along with inverting the price.
							if (ForceRoundIncomingPrice > 0)
							{
								iPrice = NormalizeDouble(1.0 / StringToDouble(m[0]), ForceRoundIncomingPrice);
		                        iAsk = StringToInteger(m[2]);
        		                iBid = StringToInteger(m[1]);
							}
						// Levels with a zero price or a negative volume are ignored entirely,
						// including for LastMinute.
						if (iPrice != 0 && iAsk >= 0 && iBid >= 0)
                            {
                                // regenerate 1-st minute for online profit changes
                                int iLast = ArraySize(LastMinute.prices);
		                        int iM;
        		                // The search stops at the matching price or at the first zero
        		                // price, which ends the filled slots. On a match the incoming
        		                // totals are stored, and iAsk and iBid become increments; for
        		                // example, a stored ask of 120 and an incoming 135 leave 15 to
        		                // add.
        		                for (iM = 0; iM < iLast; iM++)
                                    if (LastMinute.prices[iM] == iPrice)
                                    {
                                        long iPriceAsk = iAsk;
                                        long iPriceBid = iBid;

                                        iAsk -= LastMinute.ask[iM];
                                        iBid -= LastMinute.bid[iM];

                                        LastMinute.ask[iM] = iPriceAsk;
                                        LastMinute.bid[iM] = iPriceBid;

                                        break;
                                    } else 
									if (LastMinute.prices[iM] == 0)
										break;
                                // With no match and no free slot, 40 zeroed slots are appended and
                                // the first of them is used.
                                if (iM >= iLast)
                                {
                                    ArrayResize(ref LastMinute.prices, iM + 40);
                                    ArrayResize(ref LastMinute.ask, iM + 40);
                                    ArrayResize(ref LastMinute.bid, iM + 40);

                                    ArrayFill(ref LastMinute.prices, iM, 40, 0);
                                    ArrayFill(ref LastMinute.ask, iM, 40, 0);
                                    ArrayFill(ref LastMinute.bid, iM, 40, 0);
                                }
                                // A new level stores its totals and keeps its full volume as the
                                // increment.
                                if (LastMinute.prices[iM] == 0)
                                {
                                    LastMinute.prices[iM] = iPrice;
                                    LastMinute.ask[iM] = iAsk;
                                    LastMinute.bid[iM] = iBid;
                                }
                                // -----------end of regeneration
                                int preIDX = ClusterINDEX(IDX);
                                // The current bar is fed only when dt falls before its end;
                                // otherwise the level only updates LastMinute.
                                if (Clusters[preIDX].opentime.AddMinutes(tf) > dt && tf > 0)
                                {
                                    int i;
                                    // Same slot search as for LastMinute: the matching price or
                                    // the first empty slot, growing by 40 when the array is full.
                                    for (i = 0; i < ArraySize(Clusters[ClusterINDEX(IDX)].prices); i++)
                                    {
                                        if (Clusters[ClusterINDEX(IDX)].prices[i] == iPrice || Clusters[ClusterINDEX(IDX)].prices[i] == 0)
                                            break;
									}

                                    if (i == ArraySize(Clusters[ClusterINDEX(IDX)].prices))
                                    {
	                                    ArrayResize(ref Clusters[ClusterINDEX(IDX)].prices, i + 40);
	                                    ArrayResize(ref Clusters[ClusterINDEX(IDX)].ask, i + 40);
	                                    ArrayResize(ref Clusters[ClusterINDEX(IDX)].bid, i + 40);

	                                    ArrayFill(ref Clusters[ClusterINDEX(IDX)].prices, i, 40, 0);
			   	                        ArrayFill(ref Clusters[ClusterINDEX(IDX)].ask, i, 40, 0);
					                    ArrayFill(ref Clusters[ClusterINDEX(IDX)].bid, i, 40, 0);
                                     }

                                    if (Clusters[ClusterINDEX(IDX)].prices[i] == 0)
									{
										Clusters[ClusterINDEX(IDX)].ask[i] = 0;
										Clusters[ClusterINDEX(IDX)].bid[i] = 0;
										Clusters[ClusterINDEX(IDX)].prices[i] = iPrice;
									}
                                    // A running total that dropped below the stored one yields a
                                    // negative increment. It is clamped to 0, so a level's cluster
                                    // volume never decreases.
                                    if (iAsk < 0)
                                        iAsk = 0;
                                    if (iBid < 0)
										iBid = 0;

									Clusters[ClusterINDEX(IDX)].ask[i] += iAsk;
									Clusters[ClusterINDEX(IDX)].bid[i] += iBid;

                                    Clusters[ClusterINDEX(IDX)].total_ask += iAsk;
                                    Clusters[ClusterINDEX(IDX)].total_bid += iBid;

                                    // The market profile receives increments, not running totals.
                                    MarketProfileOnlineData(Clusters[ClusterINDEX(IDX)].opentime, iPrice, iAsk, iBid);

									// Bar delta is total ask minus total bid. delta_min and
									// delta_max keep its extremes across this bar's updates, both
									// starting at 0 when the bar opens.
									long cumdelta = Clusters[ClusterINDEX(IDX)].total_ask - Clusters[ClusterINDEX(IDX)].total_bid;

									if (cumdelta < Clusters[ClusterINDEX(IDX)].delta_min)
										Clusters[ClusterINDEX(IDX)].delta_min = cumdelta;
									if (cumdelta > Clusters[ClusterINDEX(IDX)].delta_max)
										Clusters[ClusterINDEX(IDX)].delta_max = cumdelta;

                                    Clusters[ClusterINDEX(IDX)].cumdelta = cumdelta;

                                    // cumdelta then adds the previous bar's cumdelta so it runs
                                    // across bars; for example, a bar delta of -30 after a
                                    // previous cumdelta of 200 stores 170. Slot 0 does not chain.
                                    if (ClusterINDEX(IDX) > 0)
                                    {
										int ilast = Clusters[ClusterINDEX(IDX)].previous_cluster;
										if (ilast >= 0)
	                                        Clusters[ClusterINDEX(IDX)].cumdelta += Clusters[ilast].cumdelta;
                                    }

                                    if (iPrice > Clusters[ClusterINDEX(IDX)].high)
                                        Clusters[ClusterINDEX(IDX)].high = iPrice;
                                    if (iPrice < Clusters[ClusterINDEX(IDX)].low)
                                        Clusters[ClusterINDEX(IDX)].low = iPrice;

                                    Clusters[ClusterINDEX(IDX)].need_regenerate_img = 1;
                                    // Close follows the header's close, not the level price.
                                    // CURRENT_PRICE is set here and again after the loop.
                                    Clusters[ClusterINDEX(IDX)].close = NormalizeDouble(StringToDouble(close_str), DigitsAfterComa);
		                            Clusters[ClusterINDEX(IDX)].dynamic_close = Clusters[ClusterINDEX(IDX)].close;

                                    CURRENT_PRICE = NormalizeDouble(StringToDouble(close_str), DigitsAfterComa);
									if (ForceRoundIncomingPrice > 0)
									{
		                                Clusters[ClusterINDEX(IDX)].close = NormalizeDouble(1.0 / StringToDouble(close_str), ForceRoundIncomingPrice);
		                                Clusters[ClusterINDEX(IDX)].dynamic_close = Clusters[ClusterINDEX(IDX)].close;
                    					CURRENT_PRICE = NormalizeDouble(1.0 / StringToDouble(close_str), ForceRoundIncomingPrice);
									}
                                }
                            }
						}
					}

                    // The current bar is flagged for redraw even if no level was added to it.
                    Clusters[ClusterINDEX(IDX)].need_regenerate_img = 1;

                    if (close_str != "")
                    {
                            CURRENT_PRICE = NormalizeDouble(StringToDouble(close_str), DigitsAfterComa);
                            if (ForceRoundIncomingPrice > 0)
			                    CURRENT_PRICE = NormalizeDouble(1.0 / StringToDouble(close_str), ForceRoundIncomingPrice);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a cluster position to its slot in Clusters. -1 stays -1 and positions past IDX are
        /// clamped to the newest cluster; other arguments must be 0 or more.
        /// </summary>
        public int ClusterINDEX(int idx)
        {
            if (idx == -1) return -1;
            if (idx > IDX) idx = IDX;
            return clustersIdx[idx];
        }

        /// <summary>
        /// Sets Workspace.TopValueVolume and TopValueDelta to the mean of the K largest per-cluster
        /// values: each cluster's biggest grouped-level volume and biggest absolute delta. K is IDX
        /// * TopValue_k / 100, rounded and kept within 1..IDX; for example, IDX 199 and TopValue_k
        /// 10 give K = 20. Only the volume result is bounded, by Minimum_TopValue and, when
        /// positive and above that minimum, by Maximum_TopValue.
        /// </summary>
        public void Find_TopValue()
        {
			int[] volume_values = null;
			int[] delta_values = null;

			if (IDX < 0)
				return;

	        ArrayResize(ref volume_values, IDX + 1);
            ArrayFill(ref volume_values, 0, IDX, 0);
            
            ArrayResize(ref delta_values, IDX + 1);
            ArrayFill(ref delta_values, 0, IDX, 0);

			int volume_values_sum = 0;
			for (int i = 0; i <= IDX; i++)
                Find_ClusterPOCValue(i, ref volume_values[i], ref delta_values[i]);

			// Ascending sort puts the largest values last, so index IDX-i reads the (i+1)-th
			// largest.
			Array.Sort(volume_values);
			Array.Sort(delta_values);

            int K = (int)Math.Round(IDX * Workspace.TopValue_k / 100.0);
            if (K > IDX)
                K = IDX;
            if (K == 0)
                K = 1;

			volume_values_sum = 0;
			for (int i = 0; i < K; i++)
                volume_values_sum += volume_values[IDX-i];
            Workspace.TopValueVolume = (int)Math.Round(volume_values_sum * 1.0 / K);
            if (Workspace.TopValueVolume < Minimum_TopValue)
				Workspace.TopValueVolume = Minimum_TopValue;
            if (Maximum_TopValue > 0 && Maximum_TopValue > Minimum_TopValue && Workspace.TopValueVolume > Maximum_TopValue)
				Workspace.TopValueVolume = Maximum_TopValue;

			volume_values_sum = 0;
			for (int i = 0; i < K; i++)
                volume_values_sum += delta_values[IDX-i];
            Workspace.TopValueDelta = (int)Math.Round(1.0 * volume_values_sum / K);
        }

        /// <summary>
        /// Walks the cluster's levels from high down to low, one TickSize at a time, summing ask
        /// and bid over levels in the same price group. At each group boundary, and at the last
        /// level, the group's volume and absolute delta may raise maxvolume and maxdelta, which are
        /// never lowered. For example, high 1.1050, low 1.1040 and TickSize 0.0001 give 11 levels.
        /// Returns 0 without touching the outputs when TickSize is 0, otherwise 1.
        /// </summary>
        public int Find_ClusterPOCValue(int i, ref int maxvolume, ref int maxdelta)
        {
			if (Workspace.TickSize == 0)
                return 0;
            double next_price;

            int levels_count = 1 + (int)Math.Round(NormalizeDouble(Clusters[i].high - Clusters[i].low, DigitsAfterComa) / Workspace.TickSize);

            double price = Clusters[i].high;

            int Total_Ask = 0, Total_Bid = 0;

            int Vol_Ask = 0, Vol_Bid = 0;

            for (int iter = 0; iter < levels_count; iter++)
            {
                getVolumeByPrice(i, price, ref Vol_Ask, ref Vol_Bid);

                Total_Ask += Vol_Ask;
                Total_Bid += Vol_Bid;

                // Each step is normalized so the price can equal the stored one exactly, since
                // getVolumeByPrice compares with ==.
                next_price = NormalizeDouble(price - Workspace.TickSize, DigitsAfterComa);
                if (GroupPriceValue(next_price) != GroupPriceValue(price) || iter == levels_count - 1)
                {
                    if (maxvolume < Total_Ask + Total_Bid)
                        maxvolume = Total_Ask + Total_Bid;
                    if (maxdelta < Math.Abs(Total_Ask - Total_Bid))
                        maxdelta = Math.Abs(Total_Ask - Total_Bid);

                    Total_Ask = 0;
                    Total_Bid = 0;
                }
                price = next_price;
			}
			return 1;
        }

        /// <summary>
        /// Converts a price to its rounded tick count, then drops that count to a multiple of
        /// TickMultiplier to get the group key. For example, TickSize 0.25 and TickMultiplier 4
        /// turn 100.75 into 403 ticks, then 400, the same group as 100.00. TickMultiplier must not
        /// be 0, since % by zero throws.
        /// </summary>
        public int GroupPriceValue(double p)
        {
			if (Workspace.TickSize == 0)
                return 0;

			int D = (int)Math.Round(p / Workspace.TickSize);
            return (D - D % Workspace.TickMultiplier);
		}

    	/// <summary>
    	/// Linear exact-match search over the cluster's slots. Both outputs are 0 when the price is
    	/// absent, and found volumes are narrowed to int.
    	/// </summary>
    	public void getVolumeByPrice(int cluster_id, double price, ref int ask_volume, ref int bid_volume)
        {
            int n = ArraySize(Clusters[cluster_id].prices);
            ask_volume = 0;
            bid_volume = 0;
            for (int i = 0; i < n; i++)
            {
                if (Clusters[cluster_id].prices[i] == price)
                {
                    ask_volume = (int)Clusters[cluster_id].ask[i];
                    bid_volume = (int)Clusters[cluster_id].bid[i];
                    return;
                }
            }
        }
        
        /// <summary>
        /// Only flags clusters start..last inclusive for redraw; nothing is drawn here. It returns
        /// at once when there are no clusters or the bar width is 0, and both indices must lie
        /// within Clusters.
        /// </summary>
        public void RegenerateClusters(int start, int last, int visible_only = 0)
        {
            if (IDX == -1 || Workspace.BAR_CLUSTER_WIDTH == 0)
                return;

            for (int i = start; i <= last; i++)
            {
                Clusters[i].need_regenerate_img = 1;
            }
        }
    }
}
