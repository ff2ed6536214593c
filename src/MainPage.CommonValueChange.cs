/*
 * Takes a change from a settings control and routes it into the matching field of the page or of
 * Workspace. CommonValueChange checks whether the sender is an Entry, a Picker or a Button. It
 * finds the control whose Id equals the sender's, turns that control's text, selected index or
 * background colour into a value, and hands it, with a reference to the target field, to a
 * Process_Variable overload. Entry branches also pass the control, two bound values and a label,
 * while picker and button branches pass only the converted value and a settings group. The bool
 * that Process_Variable returns goes back to the caller and, in several branches, decides whether
 * follow-up work runs, such as a MainPage_Calls request or raising shared flags. Exceptions inside
 * each sender branch are swallowed, so an unknown or failing control yields false.
 */
using TorraVia;
// Общая процедура для элементов типа Entry, Picker и Button
namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Returns false when the sender is none of the three control types, when no known control
        /// Id matches, or when any step throws. Otherwise it returns exactly what the chosen
        /// Process_Variable call reports. set_value defaults to false and is forwarded unchanged to
        /// every Process_Variable call; the method itself never reads it.
        /// </summary>
        bool CommonValueChange(object sender, bool set_value = false)
        {
            // Entry обрабатывается
            if (sender is Entry entry)
            {
                // Any exception thrown while reading or processing an Entry is caught by the empty
                // handler below. The Picker and Button checks cannot match an Entry, so control
                // then reaches the final return false.
                try
                {
                    // Text can be null for an Entry that was never filled. The raw string, null
                    // included, goes to Process_Variable unchanged in every entry branch except
                    // the imbalance ratio, which parses it first.
                    String? value = entry.Text;
                    // Controls are told apart by comparing their Id with the Id of each known
                    // settings control, not by reference. Every matching branch returns at once,
                    // so only the first match runs, and branch order has no effect as long as the
                    // Ids are distinct.
                    if (entry.Id == Settings_TopPercent.Id)
                    {
                        // The two values after the control are the lower and upper bounds handed
                        // to Process_Variable. Top Level is bracketed by the current MajorPercent
                        // and the constant 100. With this branch and the next two, the bounds form
                        // the chain 0, Minor, Major, Top, 100. For example, with Major at 40, a
                        // Top entry of 30 lies below its lower bound.
                        return Process_Variable(ref Workspace.TopPercent,
                                             value,
                                             Settings_TopPercent,
                                             Workspace.MajorPercent,
                                             100,
                                             5, "Top Level", set_value, CommonSettingsBlock);
                    }
                    // Major Level takes both bounds from its neighbours, MinorPercent below and
                    // TopPercent above, read at the moment of the call. Changing Top or Minor
                    // first therefore widens or narrows the range Major may take on its next edit.
                    if (entry.Id == Settings_MajorPercent.Id)
                    {
                        return Process_Variable(ref Workspace.MajorPercent,
                                             value,
                                             Settings_MajorPercent,
                                             Workspace.MinorPercent,
                                             Workspace.TopPercent,
                                             5, "Major Level", set_value, CommonSettingsBlock);
                    }

                    // Minor Level is bounded below by the constant 0 and above by the current
                    // MajorPercent, closing the bottom of the percent chain.
                    if (entry.Id == Settings_MinorPercent.Id)
                    {
                        return Process_Variable(ref Workspace.MinorPercent,
                                             value,
                                             Settings_MinorPercent,
                                             0,
                                             Workspace.MajorPercent,
                                             5, "Minor Level", set_value, CommonSettingsBlock);
                    }
                    // The average coefficient has fixed bounds of 0 and 100 and, unlike the three
                    // percent entries, its range does not depend on any other field.
                    if (entry.Id == Settings_TopValue_Koef.Id)
                    {
                        return Process_Variable(ref Workspace.TopValue_k,
                                             value,
                                             Settings_TopValue_Koef,
                                             0,
                                             100,
                                             13, "Average koef", set_value, CommonSettingsBlock);
                    }
                    // TimeFrame_in_Minutes is a field of the page itself, not of Workspace. Its
                    // bounds run from 1 to 10080, and 10080 is 7 × 24 × 60, the number of minutes
                    // in a week.
                    if (entry.Id == Settings_TimeFrame_in_Minutes.Id)
                    {
                        // The result is returned directly, with no follow-up call, so a new time
                        // frame is only stored here.
                        return Process_Variable(ref TimeFrame_in_Minutes,
                                             value,
                                             Settings_TimeFrame_in_Minutes,
                                             1,
                                             10080,
                                             0, "TimeFrame", set_value, CommonSettingsBlock);
                    }
                    // Each chart-scale entry keeps the result in Response, so the MainPage_Calls
                    // request after it can depend on success before Response is returned.
                    if (entry.Id == Settings_ChartTickMultiplier.Id)
                    {
                        // The tick multiplier accepts values from 1 to 1000 and writes into
                        // Workspace.TickMultiplier.
                        bool Response = Process_Variable(ref Workspace.TickMultiplier,
                                                        value,
                                                        Settings_ChartTickMultiplier,
                                                        1,
                                                        1000,
                                                        8, "Tick Multiplier", set_value, CommonSettingsBlock);
                        // MainPage_Calls(SET_PRESSUP) runs only when Process_Variable reported
                        // success, so a rejected or unchanged value sends no request.
                        if (Response) MainPage_Calls(SET_PRESSUP);

                        return Response;
                    }
                    // Cell width writes Workspace.HorizontZoom, bounded by 1 and 120.
                    if (entry.Id == Settings_ChartCellWidthZoom.Id)
                    {
                        bool Response = Process_Variable(ref Workspace.HorizontZoom,
                                                        value,
                                                        Settings_ChartCellWidthZoom,
                                                        1,
                                                        120,
                                                        0, "Cell Width", set_value, CommonSettingsBlock);
                        // The request code passed to MainPage_Calls here is the literal 16, and it
                        // is sent only when Response is true.
                        if (Response) MainPage_Calls(16);

                        return Response;
                    }
                    // Cell height writes Workspace.VerticalZoom, bounded by 1 and 60, half the
                    // cell-width limit.
                    if (entry.Id == Settings_ChartCellHeightZoom.Id)
                    {
                        bool Response = Process_Variable(ref Workspace.VerticalZoom,
                                                        value,
                                                        Settings_ChartCellHeightZoom,
                                                        1,
                                                        60,
                                                        0, "Cell Height", set_value, CommonSettingsBlock);
                        // SET_VZOOMUP goes to MainPage_Calls only after a successful update,
                        // mirroring the width branch.
                        if (Response) MainPage_Calls(SET_VZOOMUP);

                        return Response;
                    }
                    // Font size writes Workspace.FontSize, bounded by 1 and 80.
                    if (entry.Id == Settings_ChartCellFontZoom.Id)
                    {
                        bool Response = Process_Variable(ref Workspace.FontSize,
                                                        value,
                                                        Settings_ChartCellFontZoom,
                                                        1,
                                                        80,
                                                        0, "Font Size", set_value, CommonSettingsBlock);
                        // SET_FZOOMUP is requested only when the new font size was accepted.
                        if (Response) MainPage_Calls(SET_FZOOMUP);

                        return Response;
                    }
                    // Online_Bar is a field of the page, not of Workspace, and accepts values from
                    // 1 to 100.
                    if (entry.Id == Settings_Online_Bar.Id)
                    {
                        bool Response = Process_Variable(ref Online_Bar,
                                                        value,
                                                        Settings_Online_Bar,
                                                        1,
                                                        100,
                                                        0, "Online Bar Shift", set_value, CommonSettingsBlock);
                        // On success the horizontal offset is recomputed before the scroll
                        // request, so MainPage_Calls(SET_TOLASTBAR) runs with the new OffsetX
                        // already in place.
                        if (Response)
                        {
                            // OffsetX becomes IDX bar widths minus one view width. For example,
                            // with IDX 200, BAR_CLUSTER_WIDTH 40 and Width 1000, it is 200 · 40 −
                            // 1000 = 7000, so the visible span ends at 8000 = IDX ·
                            // BAR_CLUSTER_WIDTH. Online_Bar itself does not enter this formula.
                            Workspace.OffsetX = IDX * Workspace.BAR_CLUSTER_WIDTH - Workspace.Width;
                            // The scroll request comes after OffsetX is assigned; in the reverse
                            // order it would see the old offset.
                            MainPage_Calls(SET_TOLASTBAR);
                        }

                        return Response;
                    }
                    // Navigation panel height is saved under InterfaceSettingsBlock rather than
                    // CommonSettingsBlock, with bounds from 35 to 1000.
                    if (entry.Id == Settings_NavigationPanelHeight.Id)
                    {
                        bool Response = Process_Variable(ref Workspace.NavPanelHeight,
                                                        value,
                                                        Settings_NavigationPanelHeight,
                                                        35,
                                                        1000,
                                                        0, "Navigation Height", set_value, InterfaceSettingsBlock);
                        if (Response)
                        {
                            // After a successful update, the stored height is raised to 32 if it
                            // is lower. This floor is applied directly to
                            // Workspace.NavPanelHeight, outside Process_Variable.
                            if (Workspace.NavPanelHeight < 32)
                            {
                                Workspace.NavPanelHeight = 32;
                            }
                            // The resize itself is not carried out here. The branch only sets
                            // ResizeWorkspace_External_Call to true, and only on success.
                            ResizeWorkspace_External_Call = true;
                        }

                        return Response;
                    }
                    // The imbalance, profile and custom-time entries name their group with the
                    // literal string "SummaryIndicatorsSettings" instead of a block field. Minor
                    // Strike accepts values from 0 to 10000.
                    if (entry.Id == Settings_Imbalance_CustomMinorStrike.Id)
                    {
                        bool Response = Process_Variable(ref Imbalance_CustomMinorStrike,
                                                        value,
                                                        Settings_Imbalance_CustomMinorStrike,
                                                        0,
                                                        10000,
                                                        0, "Minor Strike", set_value, "SummaryIndicatorsSettings");
                        if (Response)
                        {
                            // Both imbalance flags are raised together and only on success. Every
                            // imbalance entry below sets the same pair.
                            Imbalance_External_Init = true;
                            Imbalance_External_Show = true;
                        }
                        return Response;
                    }
                    // Major Strike Lowest writes Imbalance_Major_LowestValue, bounded by 1 and
                    // 100000.
                    if (entry.Id == Settings_Imbalance_Major_Lowest.Id)
                    {
                        bool Response = Process_Variable(ref Imbalance_Major_LowestValue,
                                value,
                                Settings_Imbalance_Major_Lowest,
                                1,
                                100000,
                                0, "Major Strike Lowest", set_value, "SummaryIndicatorsSettings");
                        if (Response)
                        {
                            Imbalance_External_Init = true;
                            Imbalance_External_Show = true;
                            // Refreshes the text of the Current Strike entry from
                            // Imbalance_CustomMajorStrike, the field that entry writes in the next
                            // branch. In MAUI, assigning Text raises that Entry's TextChanged
                            // event when the text actually differs.
                            Settings_Imbalance_CustomMinStrike.Text = Imbalance_CustomMajorStrike.ToString();
                        }
                        return Response;
                    }
                    // The control named Settings_Imbalance_CustomMinStrike is paired with the
                    // field Imbalance_CustomMajorStrike. The names differ, but this pairing is the
                    // one the code uses, and the branch above relies on it.
                    if (entry.Id == Settings_Imbalance_CustomMinStrike.Id)
                    {
                        // Current Strike accepts values from 1 to 100000, the same upper bound as
                        // Major Strike Lowest.
                        bool Response = Process_Variable(ref Imbalance_CustomMajorStrike,
                                             value,
                                             Settings_Imbalance_CustomMinStrike,
                                             1,
                                             100000,
                                             0, "Current Strike", set_value, "SummaryIndicatorsSettings");
                        if (Response)
                        {
                            Imbalance_External_Init = true;
                            Imbalance_External_Show = true;
                        }

                        return Response;
                    }
                    // The imbalance ratio is the only entry that parses its text itself and passes
                    // a double to Process_Variable instead of the string.
                    if (entry.Id == Settings_Imbalance_RatioK.Id)
                    {
                        // Starts from the current ratio, so unparsable text leaves the value sent
                        // to Process_Variable equal to what is already stored.
                        double Value = Imbalance_Current_RatioK;
                        try
                        {
                            // The result of StringToDouble is rounded to one decimal place, so
                            // "3.14" becomes 3.1. Any exception from parsing is swallowed by the
                            // empty catch, and the fallback from above stays in Value.
                            Value = Math.Round(StringToDouble(value), 1);
                        }
                        catch (Exception)
                        {
                        };
                        // Bounds here are 1.5 and 10.0. For text "abc", Process_Variable receives
                        // the existing Imbalance_Current_RatioK.
                        bool Response = Process_Variable(ref Imbalance_Current_RatioK,
                                             Value,
                                             Settings_Imbalance_RatioK,
                                             1.5,
                                             10.0,
                                             0, "Imbalance Ratio", set_value, "SummaryIndicatorsSettings");
                        if (Response)
                        {
                            Imbalance_External_Init = true;
                            Imbalance_External_Show = true;
                        }

                        return Response;
                    }
                    // Volume profile width accepts values from 20 to 1000.
                    if (entry.Id == Settings_VolumeProfile_Width.Id)
                    {
                        bool Response = Process_Variable(ref VolumeProfile_width,
                                                        value,
                                                        Settings_VolumeProfile_Width,
                                                        20,
                                                        1000,
                                                        0, "Volume Profile Width", set_value, "SummaryIndicatorsSettings");
                        // MarketProfile_External_Restart is only set to true, and only when the
                        // new width was accepted.
                        if (Response) MarketProfile_External_Restart = true;
                        return Response;
                    }
                    // Delta profile width mirrors the volume profile entry: same bounds, same
                    // restart flag on success.
                    if (entry.Id == Settings_DeltaProfile_Width.Id)
                    {
                        bool Response = Process_Variable(ref DeltaProfile_width,
                                                        value,
                                                        Settings_DeltaProfile_Width,
                                                        20,
                                                        1000,
                                                        0, "Delta Profile Width", set_value, "SummaryIndicatorsSettings");
                        if (Response) MarketProfile_External_Restart = true;
                        return Response;
                    }
                    // The custom start hour is bounded by 0 and 23, the hours of a day on a
                    // 24-hour clock.
                    if (entry.Id == Settings_Custom_StartHour.Id)
                    {
                        bool Response = Process_Variable(ref CustomStartHour,
                                                        value,
                                                        Settings_Custom_StartHour,
                                                        0,
                                                        23,
                                                        0, "Custom Hour", set_value, "SummaryIndicatorsSettings");
                        // An accepted hour sets the same restart flag the profile widths use.
                        if (Response) MarketProfile_External_Restart = true;
                        return Response;
                    }
                    // The custom start minute is bounded by 0 and 59. Together with the hour, the
                    // start time runs from 00:00 to 23:59.
                    if (entry.Id == Settings_Custom_StartMin.Id)
                    {
                        bool Response = Process_Variable(ref CustomStartMin,
                                                        value,
                                                        Settings_Custom_StartMin,
                                                        0,
                                                        59,
                                                        0, "Custom Min", set_value, "SummaryIndicatorsSettings");
                        // An accepted minute also sets MarketProfile_External_Restart.
                        if (Response) MarketProfile_External_Restart = true;
                        return Response;
                    }
                }
                catch (Exception)
                {
                };
            }

            // Picker обрабатывается
            if (sender is Picker picker)
            {
                // Exceptions during picker handling are dropped by the empty handler, and the
                // method then falls through to return false.
                try
                {
                    // SelectedIndex is -1 when nothing is selected. Each branch below maps that
                    // case either explicitly or through its own default.
                    int index = picker.SelectedIndex;
                    // The GMT picker turns an index into a text offset before storing it.
                    if (picker.Id == Settings_MetaTrader_GMT.Id)
                    {
                        // "AUTO" is the default, and it stays in place for index 0, for -1 and for
                        // any index above 25.
                        String str = "AUTO";
                        try
                        {
                            // Indexes 1 to 25 map to offsets −12 to +12 by subtracting 13. Index 1
                            // gives "-12", index 13 gives "0" and index 25 gives "12".
                            if (index >= 1 && index <= 25) str = Convert.ToString(index - 13);
                        }
                        catch (Exception)
                        {
                        }
                        ;
                        // Picker branches call the shorter Process_Variable form: the target
                        // field, the converted value, an integer argument, set_value and the
                        // settings group. No control, bounds or label are passed.
                        return Process_Variable(ref MetaTrader_GMT,
                                                str,
                                                0, set_value, CommonSettingsBlock);
                    }
                    // The chart-type picker maps list positions to stored type codes that are not
                    // contiguous.
                    if (picker.Id == Settings_ChartType.Id)
                    {
                        // value stays 0 when the index falls outside 0 to 7, including -1 when
                        // nothing is selected.
                        int value = 0;
                        switch (index)
                        {
                            case 0: value = 1; break;
                            case 1: value = 2; break;
                            case 2: value = 3; break;
                            case 3: value = 4; break;
                            // The mapping skips 5. Indexes 0 to 3 give 1 to 4, and indexes 4 to 7
                            // give 6 to 9, so index 4 stores 6.
                            case 4: value = 6; break;
                            case 5: value = 7; break;
                            case 6: value = 8; break;
                            case 7: value = 9; break;
                        };
                        return Process_Variable(ref ChartType,
                                                value,
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_Maximize_Mode.Id)
                    {
                        // Index 0 means true, and every other index, -1 included, means false. The
                        // COT and Reverse pickers below use the same rule.
                        return Process_Variable(ref Maximize_Mode,
                                                (index == 0 ? true : false),
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_COT.Id)
                    {
                        // COT follows the first-item-is-true rule and is stored under
                        // CommonSettingsBlock.
                        return Process_Variable(ref COT,
                                                (index == 0 ? true : false),
                                                5, set_value, CommonSettingsBlock);
                    }
                    // The four Reverse pickers share one form: first item true, anything else
                    // false. Each writes its own bool field.
                    if (picker.Id == Settings_Reverse_6C_to_USDCAD.Id)
                    {
                        return Process_Variable(ref Reverse_6C_to_USDCAD,
                                                (index == 0 ? true : false),
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_Reverse_6J_to_USDJPY.Id)
                    {
                        return Process_Variable(ref Reverse_6J_to_USDJPY,
                                                (index == 0 ? true : false),
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_Reverse_6M_to_USDMXN.Id)
                    {
                        return Process_Variable(ref Reverse_6M_to_USDMXN,
                                                (index == 0 ? true : false),
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_Reverse_6S_to_USDCHF.Id)
                    {
                        return Process_Variable(ref Reverse_6S_to_USDCHF,
                                                (index == 0 ? true : false),
                                                0, set_value, CommonSettingsBlock);
                    }
                    if (picker.Id == Settings_MarkOpenClose.Id)
                    {
                        // MarkOpenClose receives the raw index, so a -1 for an empty selection
                        // reaches Process_Variable unchanged.
                        return Process_Variable(ref MarkOpenClose,
                                                index,
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_Cluster_Minor_Major_Font_Bold.Id)
                    {
                        // The bold pickers use the opposite polarity to those above. Index 0 gives
                        // false, and any other index, -1 included, gives true.
                        return Process_Variable(ref Workspace.FontVBold_MinorMajor,
                                                (index == 0 ? false : true),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_Cluster_Above_Major_Font_Bold.Id)
                    {
                        return Process_Variable(ref Workspace.FontVBold_AboveMajor,
                                                (index == 0 ? false : true),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_TopV_Font_Bold.Id)
                    {
                        return Process_Variable(ref Workspace.FontVBold_TopMajor,
                                                (index == 0 ? false : true),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_EvraLor_Negative_FontBold.Id)
                    {
                        // The negative and positive delta bold pickers follow the same
                        // index-0-is-false rule and are saved to ChartColorsSettingsBlock.
                        return Process_Variable(ref Workspace.FontDBold_Negative,
                                                (index == 0 ? false : true),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_EvraLor_Positive_FontBold.Id)
                    {
                        return Process_Variable(ref Workspace.FontDBold_Positive,
                                                (index == 0 ? false : true),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (picker.Id == Settings_CumDeltaResetNewDay.Id)
                    {
                        bool value = Process_Variable(ref Reset_CumDelta_NewDay,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        // RecalculateCumDelta_RedrawTimePanel is set whether or not
                        // Process_Variable succeeded, unlike the Entry branches, which test the
                        // result first.
                        RecalculateCumDelta_RedrawTimePanel = true;

                        return value;
                    }
                    if (picker.Id == Settings_CumDeltaResetNewWeek.Id)
                    {
                        bool value = Process_Variable(ref Reset_CumDelta_NewWeek,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        // The weekly reset sets the same recalculation flag as the daily reset,
                        // also regardless of the result.
                        RecalculateCumDelta_RedrawTimePanel = true;

                        return value;
                    }
                    if (picker.Id == Settings_VolumesIndicator.Id)
                    {
                        // The nested conditional reduces to: index 0 stores 1, and any other index
                        // stores 0. Index 0 first yields false, and false ? 0 : 1 gives 1. Index 1
                        // yields true, then 0. An empty selection of -1 also stores 0.
                        bool value = Process_Variable(ref Summary_Volume,
                                                (index == 0 ? false : true) ? 0 : 1,
                                                0, set_value, "SummaryIndicatorsSettings");
                        // The show flag for the volume indicator is raised after the call,
                        // whatever it returned.
                        External_VolumeIndicator_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_DeltaIndicator.Id)
                    {
                        // Same inverted index-to-number mapping as the volume indicator: index 0
                        // stores 1 in Summary_Delta.
                        bool value = Process_Variable(ref Summary_Delta,
                                                (index == 0 ? false : true) ? 0 : 1,
                                                0, set_value, "SummaryIndicatorsSettings");
                        External_DeltaIndicator_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_CumDeltaIndicator.Id)
                    {
                        // Cumulative delta uses the same mapping, and its show flag is set
                        // unconditionally.
                        bool value = Process_Variable(ref Summary_CumDelta,
                                                (index == 0 ? false : true) ? 0 : 1,
                                                0, set_value, "SummaryIndicatorsSettings");
                        External_CumDeltaIndicator_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_DeltaMinMaxIndicator.Id)
                    {
                        // Min/max delta follows the same pattern for Summary_DeltaMinMax.
                        bool value = Process_Variable(ref Summary_DeltaMinMax,
                                                (index == 0 ? false : true) ? 0 : 1,
                                                0, set_value, "SummaryIndicatorsSettings");
                        External_DeltaMinMaxIndicator_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_DateIndicator.Id)
                    {
                        // The date indicator completes the group of five summary pickers that
                        // share one mapping and one unconditional flag each.
                        bool value = Process_Variable(ref Summary_Date,
                                                (index == 0 ? false : true) ? 0 : 1,
                                                0, set_value, "SummaryIndicatorsSettings");
                        External_DateIndicator_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_Imbalance_Show_OnTheChart.Id)
                    {
                        bool value = Process_Variable(ref Imbalance_Show_onTheChart,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        // Imbalance_External_Show is raised even when the show setting was not
                        // accepted.
                        Imbalance_External_Show = true;

                        return value;
                    }
                    if (picker.Id == Settings_Imbalance_OuterBorder.Id)
                    {
                        // The outer border, inner border and mark pickers only store a bool, with
                        // index 0 meaning true. No flag follows.
                        return Process_Variable(ref Imbalance_OutBorder,
                                                (index == 0 ? true : false),
                                                5, set_value, "SummaryIndicatorsSettings");
                    }
                    if (picker.Id == Settings_Imbalance_InnerBorder.Id)
                    {
                        return Process_Variable(ref Imbalance_InBorder,
                                                (index == 0 ? true : false),
                                                5, set_value, "SummaryIndicatorsSettings");
                    }
                    if (picker.Id == Settings_Imbalance_Mark.Id)
                    {
                        return Process_Variable(ref Imbalance_Mark,
                                                (index == 0 ? true : false),
                                                5, set_value, "SummaryIndicatorsSettings");
                    }
                    if (picker.Id == Settings_VolumeProfile_Show.Id)
                    {
                        bool isshow = Process_Variable(ref VolumeProfile_Show_onTheChart,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        // MarketProfile_External_VolumeProfile is set even when Process_Variable
                        // returns false. The delta profile branch below does the same with its own
                        // flag.
                        MarketProfile_External_VolumeProfile = true;

                        return isshow;
                    }
                    if (picker.Id == Settings_DeltaProfile_Show.Id)
                    {
                        bool isshow = Process_Variable(ref DeltaProfile_Show_onTheChart,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        MarketProfile_External_DeltaProfile = true;

                        return isshow;
                    }
                    if (picker.Id == Settings_Profile_Data.Id)
                    {
                        // The picker index is shifted to start at 1, so index 0 stores period 1
                        // and index 2 stores 3. With no selection, -1 + 1 stores 0.
                        bool period_res = Process_Variable(ref ProfilePeriod,
                                                        index + 1,
                                                        0, set_value, "SummaryIndicatorsSettings");
                        // The period-change flag is raised regardless of period_res.
                        MarketProfile_External_ChangePeriod = true;

                        return period_res;
                    }
                    if (picker.Id == Settings_VolumeProfile_HistogramMode.Id)
                    {
                        bool isshow = Process_Variable(ref VolumeProfile_Histogram_Mode,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        // The histogram mode pickers set the restart flag used by the width and
                        // start-time entries, rather than a per-profile show flag.
                        MarketProfile_External_Restart = true;

                        return isshow;
                    }
                    if (picker.Id == Settings_DeltaProfile_HistogramMode.Id)
                    {
                        bool isshow = Process_Variable(ref DeltaProfile_Histogram_Mode,
                                                (index == 0 ? true : false),
                                                0, set_value, "SummaryIndicatorsSettings");
                        MarketProfile_External_Restart = true;

                        return isshow;
                    }
                    if (picker.Id == Settings_Imbalance_TypeData.Id)
                    {
                        // Source_Data receives the raw picker index, so -1 passes through when
                        // nothing is selected.
                        bool data_res = Process_Variable(ref Source_Data,
                                                index,
                                                0, set_value, "SummaryIndicatorsSettings");
                        // Imbalance_External_ChangeOptions is set after the call without checking
                        // data_res.
                        Imbalance_External_ChangeOptions = true;


                        return data_res;
                    }
                    if (picker.Id == Settings_Imbalance_CalculateMode.Id)
                    {
                        // Calculatemode also takes the raw index, and it raises the same options
                        // flag as the data-type picker.
                        bool calculate_res = Process_Variable(ref Calculatemode,
                                                index,
                                                0, set_value, "SummaryIndicatorsSettings");
                        // пересчет данных
                        Imbalance_External_ChangeOptions = true;

                        return calculate_res;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Button обрабатывается
            if (sender is Button button)
            {
                // A throw in any colour branch is swallowed, and the method ends with false.
                try
                {
                    // The colour comes from the button's BackgroundColor, so the chosen colour
                    // must already be applied to the button before this method runs. The value may
                    // be null and is passed to FromColor as it is.
                    Microsoft.Maui.Graphics.Color? value = button.BackgroundColor;
                    if (button.Id == Settings_COT_Color.Id)
                    {
                        // Every button branch converts the MAUI colour with the FromColor
                        // extension and stores the result. No button branch sets a flag or makes a
                        // follow-up call.
                        return Process_Variable(ref COT_Color,
                                                value.FromColor(),
                                                5, set_value, CommonSettingsBlock);
                    }
                    if (button.Id == Settings_COT_Border.Id)
                    {
                        // The COT colours go to CommonSettingsBlock. The cluster and delta colours
                        // that follow go to ChartColorsSettingsBlock.
                        return Process_Variable(ref COT_Border,
                                                value.FromColor(),
                                                5, set_value, CommonSettingsBlock);
                    }
                    if (button.Id == Settings_Cluster_Bull_Color.Id)
                    {
                        // Bull, bear and shadow colours write into Workspace, alongside the other
                        // chart colours.
                        return Process_Variable(ref Workspace.BullColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_Cluster_Bear_Color.Id)
                    {
                        return Process_Variable(ref Workspace.BearColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_Cluster_Shadow_Color.Id)
                    {
                        return Process_Variable(ref Workspace.ShadowColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_Background_Color.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_LowV_Background.Id)
                    {
                        // The low-volume background and font buttons write ClusterBackground and
                        // ClusterFontColor, not fields with "LowV" in their names.
                        return Process_Variable(ref Workspace.ClusterBackground,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_LowV_Font.Id)
                    {
                        return Process_Variable(ref Workspace.ClusterFontColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_MinorV_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundVColor_Minor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_MinorV_Font.Id)
                    {
                        // The MinorV font button writes FontVColor_MinorMajor, a field whose name
                        // covers both minor and major levels. There is no separate MajorV font
                        // button in this method.
                        return Process_Variable(ref Workspace.FontVColor_MinorMajor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_MajorV_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundVColor_Major,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_AboveMajorV_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundVColor_AboveMajor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_AboveMajorV_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontVColor_AboveMajor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_TopV_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundVColor_TopMajor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_TopV_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontVColor_TopMajor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_NMax_Background.Id)
                    {
                        // The delta colour buttons come in background and font pairs for
                        // negative-maximum, negative, positive and positive-maximum, each pair
                        // writing its own two Workspace fields.
                        return Process_Variable(ref Workspace.BackgroundDeltaNMaxColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_NMax_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontDeltaNMaxColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_Negative_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundDeltaNColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_Negative_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontDeltaNColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_Positive_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundDeltaPColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_Positive_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontDeltaPColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_PMax_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundDeltaPMaxColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_EvraLor_PMax_Font.Id)
                    {
                        return Process_Variable(ref Workspace.FontDeltaPMaxColor,
                                                value.FromColor(),
                                                5, set_value, ChartColorsSettingsBlock);
                    }
                    if (button.Id == Settings_TimePanel_Background.Id)
                    {
                        // Time panel, price panel, navigation and line colours are saved under
                        // InterfaceSettingsBlock.
                        return Process_Variable(ref Workspace.BackgroundColor_TimePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_TimePanel_VolumeColor.Id)
                    {
                        return Process_Variable(ref Workspace.FontColor_TimePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_TimePanel_Separators.Id)
                    {
                        return Process_Variable(ref Workspace.Separators_TimePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_PricePanel_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundColor_PricePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_PricePanel_FontColor.Id)
                    {
                        return Process_Variable(ref Workspace.FontColor_PricePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_PricePanel_CurrentPrice_Background.Id)
                    {
                        return Process_Variable(ref Workspace.Background_CurrentPrice,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_PricePanel_CurrentPrice_FontColor.Id)
                    {
                        return Process_Variable(ref Workspace.FontColor_CurrentPrice,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_PricePanel_Separators.Id)
                    {
                        return Process_Variable(ref Workspace.Separators_PricePanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_NavigationPanel_Background.Id)
                    {
                        return Process_Variable(ref Workspace.BackgroundColor_NavPanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_NavigationPanel_Chart_Color.Id)
                    {
                        return Process_Variable(ref Workspace.ChartColor_NavPanel,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_NavigationPanel_Window_Background.Id)
                    {
                        // The navigation window fill is forced to half opacity before conversion,
                        // whatever alpha the button had: an opaque colour is stored at alpha 0.5.
                        // The null-forgiving operator only silences the compiler warning. A null
                        // colour throws NullReferenceException here, and the catch turns that into
                        // false.
                        value = value!.WithAlpha(0.5f);
                        return Process_Variable(ref Workspace.BackgroundColor_NavWindow,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_NavigationPanel_Window_ActiveArea.Id)
                    {
                        // The active area gets the same fixed 0.5 alpha. The active rectangle
                        // below keeps the alpha of the button's own colour.
                        value = value!.WithAlpha(0.5f);
                        return Process_Variable(ref Workspace.ActiveWindowColor_NavWindow,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_NavigationPanel_Window_ActiveRect.Id)
                    {
                        return Process_Variable(ref Workspace.ActiveWindowRect_NavWindow,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Horizontal_Line_Color1.Id)
                    {
                        // The horizontal and vertical line colours are fields of the page, not
                        // Workspace members, but are saved under InterfaceSettingsBlock like the
                        // panel colours.
                        return Process_Variable(ref Horizontal_Line_Color1,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Horizontal_Line_Color2.Id)
                    {
                        return Process_Variable(ref Horizontal_Line_Color2,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Horizontal_Line_Color3.Id)
                    {
                        return Process_Variable(ref Horizontal_Line_Color3,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Horizontal_Border_Color.Id)
                    {
                        // The border colours for horizontal and vertical lines are stored in
                        // BorderColor_HorizontalLine and BorderColor_VerticalLine, whose naming
                        // order differs from their controls'.
                        return Process_Variable(ref BorderColor_HorizontalLine,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Vertical_Line_Color1.Id)
                    {
                        return Process_Variable(ref Vertical_Line_Color1,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Vertical_Line_Color2.Id)
                    {
                        return Process_Variable(ref Vertical_Line_Color2,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Vertical_Line_Color3.Id)
                    {
                        return Process_Variable(ref Vertical_Line_Color3,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_Vertical_Border_Color.Id)
                    {
                        return Process_Variable(ref BorderColor_VerticalLine,
                                                value.FromColor(),
                                                2, set_value, InterfaceSettingsBlock);
                    }
                    if (button.Id == Settings_VolumesIndicator_Background.Id)
                    {
                        // The indicator panel colours use the literal group
                        // "SummaryIndicatorsSettings", matching the indicator pickers above.
                        return Process_Variable(ref Workspace.PanelVolumeBG,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_DeltaIndicator_Background.Id)
                    {
                        return Process_Variable(ref Workspace.PanelDeltaBG,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_CumDeltaIndicator_Background.Id)
                    {
                        return Process_Variable(ref Workspace.PanelCumDeltaBG,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_MinDeltaIndicator_Background.Id)
                    {
                        return Process_Variable(ref Workspace.PanelMinDeltaBG,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_MaxDeltaIndicator_Background.Id)
                    {
                        return Process_Variable(ref Workspace.PanelMaxDeltaBG,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_Volumes_FontColor.Id)
                    {
                        return Process_Variable(ref Workspace.PanelVolumeColor,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_DeltaNegative_FontColor.Id)
                    {
                        return Process_Variable(ref Workspace.PanelDeltaNegativeColor,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_DeltaPositive_FontColor.Id)
                    {
                        return Process_Variable(ref Workspace.PanelDeltaPositiveColor,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_Indicators_Separators.Id)
                    {
                        return Process_Variable(ref Workspace.PanelVDSeparator,
                                                value.FromColor(),
                                                2, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_Imbalance_Color_Ask.Id)
                    {
                        // The ask and bid imbalance colours are stored without raising any
                        // imbalance flag, unlike the imbalance entries and pickers.
                        return Process_Variable(ref Imbalance_Color_ASK,
                                                value.FromColor(),
                                                5, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_Imbalance_Color_Bid.Id)
                    {
                        return Process_Variable(ref Imbalance_Color_BID,
                                                value.FromColor(),
                                                5, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_VolumeProfile_Background.Id)
                    {
                        // Profile background, font and pointer colours are page fields saved with
                        // the summary indicator group.
                        return Process_Variable(ref MarketProfileBackground,
                                                value.FromColor(),
                                                4, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_VolumeProfile_FontColor.Id)
                    {
                        return Process_Variable(ref MarketProfileFont,
                                                value.FromColor(),
                                                4, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_DeltaProfile_Background.Id)
                    {
                        return Process_Variable(ref DeltaProfileBackground,
                                                value.FromColor(),
                                                4, set_value, "SummaryIndicatorsSettings");
                    }
                    if (button.Id == Settings_Profile_PointerColor.Id)
                    {
                        return Process_Variable(ref ProfilePointer_Color,
                                                value.FromColor(),
                                                4, set_value, "SummaryIndicatorsSettings");
                    }
                }
                catch (Exception)
                {
                }
            }
            // Reached when the sender is not an Entry, Picker or Button, when its Id matches none
            // of the listed controls, or after any swallowed exception.
            return false;
        }
    }
}
