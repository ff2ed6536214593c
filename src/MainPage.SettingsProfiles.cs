/*
 * Handles the settings pages: it validates and applies edits, tracks which settings blocks have
 * changed, and loads a profile from a key=value text file or writes settings into that format.
 * Each Process_Variable overload writes an accepted value into a workspace field, refreshes that
 * block's restore button through RestoreButton, and queues a redraw through MainPage_Calls.
 * MainPage_Calls ORs the flags into a shared static mask and raises Multi_External_Call. Loading a
 * file sends each key through ParseConfigString into its field, then rebuilds every settings panel
 * and raises the same flags that reset and default-profile actions raise.
 */
using System.Text;
using System;
using System.IO;
using System.Linq;
using LukeMauiFilePicker;
using Platform = Microsoft.Maui.ApplicationModel.Platform;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Maps a block name to the methods that refresh that block's restore-button state; a name
        /// that matches none does nothing. The literal "SummaryIndicatorsSettings" refreshes three
        /// blocks: summary indicators, imbalance and market profile.
        /// </summary>
        public void RestoreButton(string Settings)
        {
            if (Settings == CommonSettingsBlock)
                CommonRestoreButtonState();
            if (Settings == ChartColorsSettingsBlock)
                ChartColorsRestoreButtonState();
            if (Settings == InterfaceSettingsBlock)
                InterfaceColorsRestoreButtonState();
            if (Settings == "SummaryIndicatorsSettings")
                SummaryIndicatorsRestoreButtonState();
            if (Settings == "SummaryIndicatorsSettings")
                ImbalanceRestoreButtonState();
            if (Settings == "SummaryIndicatorsSettings")
                MarketProfileRestoreButtonState();
        }
        /// <summary>
        /// Called after any accepted change. The background is re-read from
        /// Workspace.BackgroundColor on each call, so a colour change shows at once.
        /// </summary>
        public void MainPage_Calls(int CallBack_Flags)
        {
            BgWorkspace.Background = Workspace.BackgroundColor.ToColor();
            BgWorkspace.BackgroundColor = Workspace.BackgroundColor.ToColor();
            // The parameter hides the static field, so the field is named through the class. Bits
            // only ever accumulate here: a call with 1 and then a call with 2 leaves 3 in the
            // mask.
            MainPage.CallBack_Flags |= CallBack_Flags;
            Multi_External_Call = true;
        }
        /// <summary>
        /// The set flag chooses between applying and only checking. With set false nothing changes
        /// and the method returns true, because no check can fail for an unbounded value.
        /// </summary>
        public bool Process_Variable(ref UInt32 Workspace_Var, UInt32 New_Value, int CallBack_Flags, bool set, string Settings_Block)
        {
            try
            {
                // An equal value is skipped, so the restore button is not refreshed and no redraw
                // flags are raised unless the value really changes.
                if (set == true && New_Value != Workspace_Var)
                {
                    Workspace_Var = New_Value;
                    RestoreButton(Settings_Block);
                    MainPage_Calls(CallBack_Flags);
                }
                return true;
            }
            catch
            { 
            }
            // Reached only if the assignment or one of the follow-up calls throws.
            return false;
        }
        public bool Process_Variable(ref int Workspace_Var, int New_Value, int CallBack_Flags, bool set, string Settings_Block)
        {
            try
            {
                if (set == true && New_Value != Workspace_Var)
                {
                    Workspace_Var = New_Value;
                    RestoreButton(Settings_Block);
                    MainPage_Calls(CallBack_Flags);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
        public bool Process_Variable(ref bool Workspace_Var, bool New_Value, int CallBack_Flags, bool set, string Settings_Block)
        {
            try
            {
                if (set == true && New_Value != Workspace_Var)
                {
                    Workspace_Var = New_Value;
                    RestoreButton(Settings_Block);
                    MainPage_Calls(CallBack_Flags);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// String comparison here is by value, so writing the same text again counts as no change.
        /// </summary>
        public bool Process_Variable(ref string Workspace_Var, string New_Value, int CallBack_Flags, bool set, string Settings_Block)
        {
            try
            {
                if (set == true && New_Value != Workspace_Var)
                {
                    Workspace_Var = New_Value;
                    RestoreButton(Settings_Block);
                    MainPage_Calls(CallBack_Flags);
                }
                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Parses text from an Entry and accepts it only within MinValue..MaxValue inclusive. For
        /// example, with 1..100, "150" is rejected and "abc" throws a FormatException that is
        /// caught; both end in the error path below. When set is false this is a silent check that
        /// returns true or false.
        /// </summary>
        public bool Process_Variable(ref int Workspace_Var, string New_Value, Entry ReturnObject, int MinValue, int MaxValue, int CallBack_Flags, string Var_Desc, bool set, string Settings_Block)
        {
            try
            {
                // Convert.ToInt32 returns 0 for a null string, so null passes whenever 0 lies in
                // the range.
                int New_Value_FromText = Convert.ToInt32(New_Value);
                if (New_Value_FromText >= MinValue && New_Value_FromText <= MaxValue)
                {
                    if (set == true && New_Value_FromText != Workspace_Var)
                    {
                        Workspace_Var = New_Value_FromText;
                        RestoreButton(Settings_Block);
                        MainPage_Calls(CallBack_Flags);
                    }
                    // Returns true for any in-range value, whether or not it was stored.
                    return true;
                }
            }
            catch
            {
            }
            // The alert and the rollback happen only in apply mode, so a check with set false
            // never shows a message or changes the Entry.
            if (set == true)
            {
                Alert("Error", Var_Desc + " value must be", "between " + MinValue.ToString() + " and " + MaxValue.ToString(), false);
                // Puts the current value back into the Entry, so the control never keeps showing a
                // rejected entry.
                ReturnObject.Text = Workspace_Var.ToString();
            }
            return false;
        }
        /// <summary>
        /// Same rules as the integer overload, but the value arrives already numeric, so nothing is
        /// parsed. A NaN fails both comparisons and is rejected like any out-of-range number.
        /// </summary>
        public bool Process_Variable(ref double Workspace_Var, double New_Value, Entry ReturnObject, double MinValue, double MaxValue, int CallBack_Flags, string Var_Desc, bool set, string Settings_Block)
        {
            try
            {
                if (New_Value >= MinValue && New_Value <= MaxValue)
                {
                    if (set == true && New_Value != Workspace_Var)
                    {
                        Workspace_Var = New_Value;
                        RestoreButton(Settings_Block);
                        MainPage_Calls(CallBack_Flags);
                    }
                    return true;
                }
            }
            catch
            {
            }
            if (set == true)
            {
                Alert("Error", Var_Desc + " value must be", "between " + MinValue.ToString() + " and " + MaxValue.ToString(), false);
                ReturnObject.Text = Workspace_Var.ToString();
            }
            return false;
        }

        private void Settings_MetaTrader_GMT_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void Settings_TopPercent_Unfocused(object sender, FocusEventArgs e)
        {
        }
        /// <summary>
        /// Both edit events send the control into CommonValueChange with the same second argument,
        /// so picker selections and text edits go through one path.
        /// </summary>
        private void Settings_ComboBox_SelectionChanged(object sender, EventArgs e)
        {
            CommonValueChange(sender, true);
        }
        private void Settings_Entry_LostFocus(object sender, FocusEventArgs e)
        {
            CommonValueChange(sender, true);
        }
        /// <summary>
        /// Clears the current bar index and tick size, then decides whether the chart must reload
        /// by comparing each underscore-prefixed field, which holds the value last applied, with
        /// the current setting.
        /// </summary>
        private void CommonApplyButton_Click(object sender, EventArgs e)
        {
            IDX = -1;
            ticksize = 0.0;
            Workspace.NavIDX = -1;
            Workspace.OffsetNavIDX = -1;
            Workspace.TickSize = 0.0;
            SetMenuDropDownList_External_Call = true;
            // A reload is needed only if the GMT setting, a currency-reverse flag, the chart type
            // or the timeframe has changed since the last apply.
            if (_MetaTrader_GMT != MetaTrader_GMT || _Reverse_6C_to_USDCAD != Reverse_6C_to_USDCAD || _Reverse_6J_to_USDJPY != Reverse_6J_to_USDJPY || _Reverse_6M_to_USDMXN != Reverse_6M_to_USDMXN || _Reverse_6S_to_USDCHF != Reverse_6S_to_USDCHF || ChartType != _ChartType || TimeFrame_in_Minutes != _TimeFrame_in_Minutes)
            {
                // With no instrument selected nothing is recorded, so the same differences are
                // found again on the next apply.
                if (Instrument != "")
                {
                    // Raises the stop flags for data, async and stream loading before the reverse
                    // flags change, so loaders do not go on with the old instrument mapping.
                    STOP_DATA_LOADING = true;
                    STOP_ASYNC_LOADING = true;
                    STOP_STREAM_LOADING = true;
                    Workspace.Reverse_6C_to_USDCAD = Reverse_6C_to_USDCAD;
                    Workspace.Reverse_6J_to_USDJPY = Reverse_6J_to_USDJPY;
                    Workspace.Reverse_6M_to_USDMXN = Reverse_6M_to_USDMXN;
                    Workspace.Reverse_6S_to_USDCHF = Reverse_6S_to_USDCHF;
                    // Records the applied values so that a later apply with no further edits finds
                    // no difference.
                    _Reverse_6C_to_USDCAD = Reverse_6C_to_USDCAD;
                    _Reverse_6J_to_USDJPY = Reverse_6J_to_USDJPY;
                    _Reverse_6M_to_USDMXN = Reverse_6M_to_USDMXN;
                    _Reverse_6S_to_USDCHF = Reverse_6S_to_USDCHF;
                    _MetaTrader_GMT = MetaTrader_GMT;
                    _ChartType = ChartType;
                    _TimeFrame_in_Minutes = TimeFrame_in_Minutes;
                    // "AUTO" is stored as it stands. The conversion below then throws on it, so
                    // CURRENT_APP_GMT stays "AUTO".
                    if (MetaTrader_GMT == "AUTO")
                        Workspace.CURRENT_APP_GMT = MetaTrader_GMT;
                    try
                    {
                        // Numeric text is normalised through int, so "03" or "+3" is stored as
                        // "3". Text that is not a number leaves the previous value.
                        Workspace.CURRENT_APP_GMT = Convert.ToInt32(MetaTrader_GMT).ToString();
                    }
                    catch
                    { }
                    InstrumentList_External_Call = true;
                }
            }
            // Refreshed last, so the restore button reflects the underscore fields that were just
            // updated.
            CommonRestoreButtonState();
        }
        /// <summary>
        /// Saves the profile locally and to the cloud, then refreshes the restore state of each of
        /// the six blocks and the Save/Reset buttons so they match the saved state.
        /// </summary>
        private void SaveCurrentSettings_Click(object sender, EventArgs e)
        {
            SaveWorkspaceAsDefaultSettingsProfile();
            SaveCurrentSettingsToCloud();
            Alert("Settings saved", "Settings were successfully saved !", "", false);
            CommonRestoreButtonState();
            ChartColorsRestoreButtonState();
            InterfaceColorsRestoreButtonState();
            SummaryIndicatorsRestoreButtonState();
            ImbalanceRestoreButtonState();
            MarketProfileRestoreButtonState();
            SaveResetButtonState();
        }

        /// <summary>
        /// Opens the load/save panel, moves the active-menu marker to that menu row, and refreshes
        /// each block's restore state so the Save and Reset buttons are correct when the panel
        /// first appears.
        /// </summary>
        private void LoadSaveButton_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();
            ActiveMenuPoint.Margin = new Thickness(8, 278, 0, 0);
            LoadSave.IsVisible = true;
            CommonRestoreButtonState();
            ChartColorsRestoreButtonState();
            InterfaceColorsRestoreButtonState();
            SummaryIndicatorsRestoreButtonState();
            ImbalanceRestoreButtonState();
            MarketProfileRestoreButtonState();
            SaveResetButtonState();
        }
        /// <summary>
        /// Save and Reset are enabled together, and only while at least one of the six blocks
        /// reports a change.
        /// </summary>
        public void SaveResetButtonState()
        {
            if (CommonSettings_Changed || ChartColorsSettings_Changed || InterfaceSettings_Changed || SummaryIndicatorsSettings_Changed || ImbalanceIndicatorSettings_Changed || MarketProfileSettings_Changed)
            {
                SaveCurrentSettings.IsEnabled = true;
                ResetCurrentSettings.IsEnabled = true;
            }
            else
            {
                SaveCurrentSettings.IsEnabled = false;
                ResetCurrentSettings.IsEnabled = false;
            }
        }
        /// <summary>
        /// Resets only the blocks whose changed flag is set, so blocks that were not edited keep
        /// their values.
        /// </summary>
        private void ResetCurrentSettings_Click(object sender, EventArgs e)
        {
            if (CommonSettings_Changed)
                CommonResetSettings();
            if (ChartColorsSettings_Changed)
                ChartColorResetSettings();
            if (InterfaceSettings_Changed)
                InterfaceColorsResetSettings();
            if (SummaryIndicatorsSettings_Changed)
                SummaryIndicatorsResetSettings();
            if (ImbalanceIndicatorSettings_Changed)
                ImbalanceIndicatorResetSettings();
            if (MarketProfileSettings_Changed)
                MarketProfileResetSettings();
            // Runs after the resets so the buttons see the cleared change flags.
            SaveResetButtonState();
            MainPage_Calls(249);
            Settings_Imbalance_CustomMinStrike.Text = Imbalance_CustomMajorStrike.ToString();

            // Keeps the navigation panel at least 32 high; a reset value of 20, for example,
            // becomes 32.
            if (Workspace.NavPanelHeight  < 32)
                Workspace.NavPanelHeight = 32;

            // Asks the imbalance and market-profile code to initialise again and to show, so they
            // pick up the restored values.
            Imbalance_External_Init = true;
            Imbalance_External_Show = true;
            MarketProfile_External_Restart = true;

            MainPage_Calls(11);
            // Called with null sender and args, which the handler does not use; this reloads the
            // chart if the reset changed a value that needs a reload.
            CommonApplyButton_Click(null, null);
        }

        private void DefaultProfileButton_Click(object sender, EventArgs e)
        {
            // The final true argument makes this a confirmation alert; the reset itself runs in
            // DefaultProfileButton_OK_Click.
            Alert("Reset Changes To Default", "Do you confirm reset all", "settings to default profile ?", true);
        }
        /// <summary>
        /// Has no event signature, so it is called directly. It loads defaults into every field,
        /// rebuilds all six panels from them, and raises the same refresh flags as a reset. Unlike
        /// ResetCurrentSettings_Click it does not apply the chart settings through
        /// CommonApplyButton_Click.
        /// </summary>
        private void DefaultProfileButton_OK_Click()
        {
            ResetSettingsToDefault();
            CommonSettings();
            ChartColorsSettings();
            InterfaceColorsSettings();
            SummaryIndicatorsColorSettings();
            ImbalanceIndicatorSettings();
            MarketProfileColorSettings();
            SaveResetButtonState();
            MainPage_Calls(249);
            Settings_Imbalance_CustomMinStrike.Text = Imbalance_CustomMajorStrike.ToString();

            Imbalance_External_Init = true;
            Imbalance_External_Show = true;
            MarketProfile_External_Restart = true;
            if (Workspace.NavPanelHeight < 32)
                Workspace.NavPanelHeight = 32;

            MainPage_Calls(11);
        }
        /// <summary>
        /// Writes one key=value pair from a profile file into its field. The switch has no default,
        /// so unknown keys are ignored, and a key repeated later in the file overwrites the earlier
        /// value. Colour keys pass an extra true argument to PassSettingsToVar.
        /// </summary>
        private void ParseConfigString(string var, string value)
        {
            switch (var)
            {
                case "MetaTrader_GMT":
                    PassSettingsToVar(value, ref MetaTrader_GMT);
                    break;
                // Some file keys differ from the field names; "_ChartType" fills ChartType and
                // "TopValue_koef" fills Workspace.TopValue_k.
                case "_ChartType":
                    PassSettingsToVar(value, ref ChartType);
                    break;
                case "TopPercent":
                    PassSettingsToVar(value, ref Workspace.TopPercent);
                    break;
                case "MajorPercent":
                    PassSettingsToVar(value, ref Workspace.MajorPercent);
                    break;
                case "MinorPercent":
                    PassSettingsToVar(value, ref Workspace.MinorPercent);
                    break;
                case "TopValue_koef":
                    PassSettingsToVar(value, ref Workspace.TopValue_k);
                    break;
                case "COT":
                    PassSettingsToVar(value, ref COT);
                    break;
                case "COT_Color":
                    PassSettingsToVar(value, ref COT_Color,true);
                    break;
                case "COT_Border":
                    PassSettingsToVar(value, ref COT_Border, true);
                    break;
                case "COT_Bold":
                    PassSettingsToVar(value, ref COT_Bold);
                    break;
                case "_ChartTimeFrame":
                    // Parsed into a local that starts at 0, and applied only if the result is not
                    // 0, so a 0 in the file leaves the current timeframe unchanged.
                    int CurrentTimeFrame = 0;
                    PassSettingsToVar(value, ref CurrentTimeFrame);
                    if (CurrentTimeFrame != 0)
                        TimeFrame_in_Minutes = CurrentTimeFrame;
                    break;
                case "ChartTickMultiplier":
                    PassSettingsToVar(value, ref Workspace.TickMultiplier);
                    break;
                case "ChartCellWidthZoom":
                    PassSettingsToVar(value, ref Workspace.HorizontZoom);
                    break;
                case "ChartCellHeightZoom":
                    PassSettingsToVar(value, ref Workspace.VerticalZoom);
                    break;
                case "ChartCellFontZoom":
                    PassSettingsToVar(value, ref Workspace.FontSize);
                    break;
                case "Maximize_Mode":
                    PassSettingsToVar(value, ref Maximize_Mode);
                    break;
                case "_Online_Bar":
                    PassSettingsToVar(value, ref Online_Bar);
                    break;
                case "MarkOpenClose":
                    PassSettingsToVar(value, ref MarkOpenClose);
                    break;
                case "Reverse_6C_to_USDCAD":
                    PassSettingsToVar(value, ref Reverse_6C_to_USDCAD);
                    break;
                case "Reverse_6J_to_USDJPY":
                    PassSettingsToVar(value, ref Reverse_6J_to_USDJPY);
                    break;
                case "Reverse_6M_to_USDMXN":
                    PassSettingsToVar(value, ref Reverse_6M_to_USDMXN);
                    break;
                case "Reverse_6S_to_USDCHF":
                    PassSettingsToVar(value, ref Reverse_6S_to_USDCHF);
                    break;
                case "Background_Color":
                    PassSettingsToVar(value, ref Workspace.BackgroundColor,true);
                    break;
                case "Cluster_Bull_Color":
                    PassSettingsToVar(value, ref Workspace.BullColor, true);
                    break;
                case "Cluster_Bear_Color":
                    PassSettingsToVar(value, ref Workspace.BearColor, true);
                    break;
                case "Cluster_Shadow_Color":
                    PassSettingsToVar(value, ref Workspace.ShadowColor, true);
                    break;
                case "Cluster_LowV_Background":
                    PassSettingsToVar(value, ref Workspace.ClusterBackground, true);
                    break;
                case "Cluster_LowV_FontColor":
                    PassSettingsToVar(value, ref Workspace.ClusterFontColor, true);
                    break;
                case "Cluster_MinorV_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundVColor_Minor, true);
                    break;
                case "Cluster_MajorV_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundVColor_Major, true);
                    break;
                case "Cluster_AboveMajorV_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundVColor_AboveMajor, true);
                    break;
                case "Cluster_TopV_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundVColor_TopMajor, true);
                    break;
                case "Cluster_Minor_Major_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontVColor_MinorMajor, true);
                    break;
                case "Cluster_Above_Major_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontVColor_AboveMajor, true);
                    break;
                case "Cluster_Top_Major_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontVColor_TopMajor, true);
                    break;
                case "Cluster_Minor_Major_Font_Bold":
                    PassSettingsToVar(value, ref Workspace.FontVBold_MinorMajor);
                    break;
                case "Cluster_Above_Major_Font_Bold":
                    PassSettingsToVar(value, ref Workspace.FontVBold_AboveMajor);
                    break;
                case "Cluster_TopV_Font_Bold":
                    PassSettingsToVar(value, ref Workspace.FontVBold_TopMajor);
                    break;
                case "EvraLor_NMax_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundDeltaNMaxColor, true);
                    break;
                case "EvraLor_NMax_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontDeltaNMaxColor, true);
                    break;
                case "EvraLor_Positive_FontBold":
                    PassSettingsToVar(value, ref Workspace.FontDBold_Positive);
                    break;
                case "EvraLor_Negative_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundDeltaNColor, true);
                    break;
                case "EvraLor_Negative_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontDeltaNColor, true);
                    break;
                case "EvraLor_Positive_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundDeltaPColor, true);
                    break;
                case "EvraLor_Positive_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontDeltaPColor, true);
                    break;
                case "EvraLor_PMax_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundDeltaPMaxColor, true);
                    break;
                case "EvraLor_PMax_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontDeltaPMaxColor, true);
                    break;
                case "EvraLor_Negative_FontBold":
                    PassSettingsToVar(value, ref Workspace.FontDBold_Negative);
                    break;
                case "TimePanel_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundColor_TimePanel, true);
                    break;
                case "TimePanel_VolumeColor":
                    PassSettingsToVar(value, ref Workspace.FontColor_TimePanel, true);
                    break;
                case "TimePanel_Separators":
                    PassSettingsToVar(value, ref Workspace.Separators_TimePanel, true);
                    break;
                case "PricePanel_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundColor_PricePanel, true);
                    break;
                case "PricePanel_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontColor_PricePanel, true);
                    break;
                case "PricePanel_CurrentPrice_Background":
                    PassSettingsToVar(value, ref Workspace.Background_CurrentPrice, true);
                    break;
                case "PricePanel_CurrentPrice_FontColor":
                    PassSettingsToVar(value, ref Workspace.FontColor_CurrentPrice, true);
                    break;
                case "PricePanel_Separators":
                    PassSettingsToVar(value, ref Workspace.Separators_PricePanel, true);
                    break;
                case "NavigationPanel_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundColor_NavPanel, true);
                    break;
                case "NavigationPanel_Window_Background":
                    PassSettingsToVar(value, ref Workspace.BackgroundColor_NavWindow, true);
                    break;
                case "NavigationPanel_Window_ActiveArea":
                    PassSettingsToVar(value, ref Workspace.ActiveWindowColor_NavWindow, true);
                    break;
                // The key is spelled "Nagivation" here, and a file must use that spelling to set
                // this colour.
                case "NagivationPanel_Window_ActiveRect":
                    PassSettingsToVar(value, ref Workspace.ActiveWindowRect_NavWindow, true);
                    break;
                case "NavigationPanel_Chart_Color":
                    PassSettingsToVar(value, ref Workspace.ChartColor_NavPanel, true);
                    break;
                case "NavigationPanel_Height":
                    PassSettingsToVar(value, ref Workspace.NavPanelHeight);
                    break;
                case "Horizontal_Line_Color1":
                    PassSettingsToVar(value, ref Horizontal_Line_Color1, true);
                    break;
                case "Horizontal_Line_Color2":
                    PassSettingsToVar(value, ref Horizontal_Line_Color2, true);
                    break;
                case "Horizontal_Line_Color3":
                    PassSettingsToVar(value, ref Horizontal_Line_Color3, true);
                    break;
                case "Vertical_Line_Color1":
                    PassSettingsToVar(value, ref Vertical_Line_Color1, true);
                    break;
                case "Vertical_Line_Color2":
                    PassSettingsToVar(value, ref Vertical_Line_Color2, true);
                    break;
                case "Vertical_Line_Color3":
                    PassSettingsToVar(value, ref Vertical_Line_Color3, true);
                    break;
                case "BorderColor_HorizontalLine":
                    PassSettingsToVar(value, ref BorderColor_HorizontalLine, true);
                    break;
                case "BorderColor_VerticalLine":
                    PassSettingsToVar(value, ref BorderColor_VerticalLine, true);
                    break;
                case "VD_Volume_Background":
                    PassSettingsToVar(value, ref Workspace.PanelVolumeBG, true);
                    break;
                case "VD_Delta_Background":
                    PassSettingsToVar(value, ref Workspace.PanelDeltaBG, true);
                    break;
                case "VD_CumDelta_Background":
                    PassSettingsToVar(value, ref Workspace.PanelCumDeltaBG, true);
                    break;
                case "VD_MinDelta_Background":
                    PassSettingsToVar(value, ref Workspace.PanelMinDeltaBG, true);
                    break;
                case "VD_MaxDelta_Background":
                    PassSettingsToVar(value, ref Workspace.PanelMaxDeltaBG, true);
                    break;
                case "VD_Panel_Volume_FontColor":
                    PassSettingsToVar(value, ref Workspace.PanelVolumeColor, true);
                    break;
                case "VD_Panel_Delta_Positive_FontColor":
                    PassSettingsToVar(value, ref Workspace.PanelDeltaPositiveColor, true);
                    break;
                case "VD_Panel_Delta_Negative_FontColor":
                    PassSettingsToVar(value, ref Workspace.PanelDeltaNegativeColor, true);
                    break;
                case "VD_Separator":
                    PassSettingsToVar(value, ref Workspace.PanelVDSeparator, true);
                    break;
                case "Summary_Indicator_Volumes":
                    PassSettingsToVar(value, ref Summary_Volume);
                    break;
                case "Summary_Indicator_Delta":
                    PassSettingsToVar(value, ref Summary_Delta);
                    break;
                case "Summary_Indicator_CumDelta":
                    PassSettingsToVar(value, ref Summary_CumDelta);
                    break;
                case "Summary_Indicator_DeltaMinMax":
                    PassSettingsToVar(value, ref Summary_DeltaMinMax);
                    break;
                case "Summary_Indicator_Date":
                    PassSettingsToVar(value, ref Summary_Date);
                    break;
                case "Reset_CumDelta_NewDay":
                    PassSettingsToVar(value, ref Reset_CumDelta_NewDay);
                    break;
                case "Reset_CumDelta_NewWeek":
                    PassSettingsToVar(value, ref Reset_CumDelta_NewWeek);
                    break;
                case "Imbalance_Show":
                    PassSettingsToVar(value, ref Imbalance_Show_onTheChart);
                    break;
                case "Imbalance_Type_Data":
                    PassSettingsToVar(value, ref Source_Data);
                    break;
                case "Imbalance_Calculate_Mode":
                    PassSettingsToVar(value, ref Calculatemode);
                    break;
                // One key fills two fields: the major lowest value and the custom major strike
                // both get this number.
                case "Imbalance_Major_LowestValue":
                    PassSettingsToVar(value, ref Imbalance_Major_LowestValue);
                    PassSettingsToVar(value, ref Imbalance_CustomMajorStrike);
                    break;
                // This key fills the custom minor strike; there is no separate minor lowest-value
                // field.
                case "Imbalance_Minor_LowestValue":
                    PassSettingsToVar(value, ref Imbalance_CustomMinorStrike);
                    break;
                // The file stores ten times the ratio. A file value of 30 becomes 3 after the
                // division.
                case "Imbalance_RatioK":
                    PassSettingsToVar(value, ref Imbalance_Current_RatioK);
                    Imbalance_Current_RatioK = Imbalance_Current_RatioK / 10;
                    break;
                case "Imbalance_Color_ASK":
                    PassSettingsToVar(value, ref Imbalance_Color_ASK, true);
                    break;
                case "Imbalance_Color_BID":
                    PassSettingsToVar(value, ref Imbalance_Color_BID, true);
                    break;
                case "Imbalance_OutBorder":
                    PassSettingsToVar(value, ref Imbalance_OutBorder);
                    break;
                case "Imbalance_InBorder":
                    PassSettingsToVar(value, ref Imbalance_InBorder);
                    break;
                case "Imbalance_Mark":
                    PassSettingsToVar(value, ref Imbalance_Mark);
                    break;
                case "VolumeProfile_Show":
                    PassSettingsToVar(value, ref VolumeProfile_Show_onTheChart);
                    break;
                case "DeltaProfile_Show":
                    PassSettingsToVar(value, ref DeltaProfile_Show_onTheChart);
                    break;
                case "Profile_Data":
                    PassSettingsToVar(value, ref ProfilePeriod);
                    break;
                case "Custom_StartHour":
                    PassSettingsToVar(value, ref CustomStartHour);
                    break;
                case "Custom_StartMin":
                    PassSettingsToVar(value, ref CustomStartMin);
                    break;
                case "VolumeProfile_Histogram_Mode":
                    PassSettingsToVar(value, ref VolumeProfile_Histogram_Mode);
                    break;
                case "DeltaProfile_Histogram_Mode":
                    PassSettingsToVar(value, ref DeltaProfile_Histogram_Mode);
                    break;
                case "MarketProfileFont":
                    PassSettingsToVar(value, ref MarketProfileFont, true);
                    break;
                case "MarketProfileBackground":
                    PassSettingsToVar(value, ref MarketProfileBackground, true);
                    break;
                case "DeltaProfileBackground":
                    PassSettingsToVar(value, ref DeltaProfileBackground, true);
                    break;
                case "ProfilePointer_Color":
                    PassSettingsToVar(value, ref ProfilePointer_Color, true);
                    break;
                case "VolumeProfile_Width":
                    PassSettingsToVar(value, ref VolumeProfile_width);
                    break;
                case "DeltaProfile_Width":
                    PassSettingsToVar(value, ref DeltaProfile_width);
                    break;
            }
        }

        /// <summary>
        /// Lets the user pick a file, reads it all as UTF-8, and splits it on CRLF, CR or LF, so
        /// files with any of these line endings load. Any failure outside the per-line parsing,
        /// such as one in the picker or the stream, shows the "not loaded" alert.
        /// </summary>
        private async void LoadFromFile_Click(object sender, EventArgs e)
        {
            try
            {
                IFilePickerService FilePicker = new FilePickerService();
                var result = await FilePicker.PickFileAsync("Select Settings File", null);
                // A cancelled picker returns null and the method returns without any alert.
                if (result == null)
                    return;
                using Stream stream = await result.OpenReadAsync();
                using MemoryStream memoryStream = new MemoryStream();
                // A synchronous copy into memory, so the whole file is buffered before it is
                // decoded.
                stream.CopyTo(memoryStream);
                string str_result = Encoding.UTF8.GetString(memoryStream.ToArray());
                String[] arr = str_result.Split(new[] { "\r\n", "\r", "\n" },StringSplitOptions.None);

                for (int i = 0; i < arr.Count(); i++)
                {
                    try
                    {
                        // Only the text before the first '=' is the key and only the text between
                        // the first and second '=' is the value. A line with no '=', such as the
                        // empty line after a final line break, throws an index error that is
                        // caught, and the line is skipped.
                        String[] String_Split_Result = arr[i].Split('=');
                        ParseConfigString(String_Split_Result[0], String_Split_Result[1]);
                    }
                    catch { }
                }
                // Runs after every line has been read, so each panel is built from the full set of
                // loaded values rather than from a partial state.
                CommonSettings();
                ChartColorsSettings();
                InterfaceColorsSettings();
                SummaryIndicatorsColorSettings();
                ImbalanceIndicatorSettings();
                MarketProfileColorSettings();
                SaveResetButtonState();
                MainPage_Calls(249);
                Imbalance_External_Init = true;
                Imbalance_External_Show = true;
                Settings_Imbalance_CustomMinStrike.Text = Imbalance_CustomMajorStrike.ToString();
                MarketProfile_External_Restart = true;
                MainPage_Calls(11);
                try
                {
                    // Has its own try, so a failure while building this message cannot reach the
                    // outer catch and report the load as failed.
                    Alert("Loading settings", "Settings from file " + result.FileName, " loaded successfully", false);
                }
                catch { };
            }
            catch
            {
                Alert("Load settings", "Settings from file is not loaded", "", false);
            }
        }
        /// <summary>
        /// Each overload writes one "name=value" line ending in CRLF, the format LoadFromFile_Click
        /// reads back.
        /// </summary>
        private String PrepareSettingToSave(String var_name, String var_value)
        {
            return var_name + "=" + var_value + "\r\n";
        }
        private String PrepareSettingToSave(String var_name, int var_value)
        {
            return var_name + "=" + var_value.ToString() + "\r\n";
        }
        private String PrepareSettingToSave(String var_name, bool var_value)
        {
            // Booleans are written in lowercase, as "true" or "false".
            return var_name + "=" + (var_value == true ? "true" : "false") + "\r\n";
        }
        /// <summary>
        /// Unpacks the packed colour into red, green and blue, and packs it again with blue in the
        /// red position and red in the blue position, with alpha 0. The written number therefore
        /// has red and blue swapped compared with the value in memory.
        /// </summary>
        private String PrepareSettingToSave(String var_name, UInt32 var_value)
        {
            UInt32 var_value_1 = 0;
            byte var_value_R = 0, var_value_G = 0, var_value_B = 0;
            var_value.ToColor().ToRgb(out var_value_R, out var_value_G, out var_value_B);
            var_value_1 = Microsoft.Maui.Graphics.Color.FromRgba(var_value_B, var_value_G, var_value_R, (byte)0).FromColor();
            return var_name + "=" + var_value_1.ToString() + "\r\n";
        }
    }
}
