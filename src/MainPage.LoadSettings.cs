/*
 * Resets and restores the page's chart settings. ResetSettingsToDefault writes fixed defaults into
 * MainPage fields and Workspace members. LoadSettings reads each value from MAUI Preferences and
 * routes it through a typed PassSettingsToVar overload into the same targets. Every overload turns
 * the boxed value into text, cuts it at the first NUL character, and converts it for the target
 * type; the numeric and color overloads swallow conversion failures, so the target keeps its
 * earlier value. After reading, LoadSettings clamps a few zoom, size and bar fields into range; it
 * does not call ResetSettingsToDefault, so unread targets keep whatever they held before.
 */
using Microsoft.Maui.Storage;

namespace TorraVia;

public partial class MainPage : ContentPage
{
    #region "System - Config"
    /// <summary>
    /// Overwrites every chart, panel, indicator and profile setting with hard-coded values, without
    /// touching Preferences. Colors are packed into a uint as top byte * 256^3 + second * 256^2 +
    /// third * 256 + low byte, so each line reads as four byte values in order. Several numbers
    /// here match the fallbacks LoadSettings uses when a stored value is out of range, so edit both
    /// places together.
    /// </summary>
    public void ResetSettingsToDefault()
    {
        // Specific Data Provider
        MetaTrader_GMT = "AUTO";
        // ChartType is an int code, and LoadSettings reads it through the int overload.
        ChartType = 1;
        // The four Workspace percentage and coefficient values are stored as given, and
        // LoadSettings applies no range check to them.
        Workspace.TopPercent = 85;
        Workspace.MajorPercent = 68;
        Workspace.MinorPercent = 1;
        Workspace.TopValue_k = 4;
        COT = false;
        // The u suffix makes the whole expression unsigned: 255u * 256^3 = 4278190080, which is
        // above int.MaxValue (2147483647) but fits in a uint. With a plain int literal the
        // constant would overflow and fail to compile.
        COT_Color = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;
        // Same packing with 255 in the top byte and 221 in each lower byte: 4278190080 + 221*65536
        // + 221*256 + 221 = 4292730333.
        COT_Border = 255u * 256 * 256 * 256 + 221 * 256 * 256 + 221 * 256 + 221;
        COT_Bold = true;
        // TickMultiplier 1, HorizontZoom 20, VerticalZoom 7 and FontSize 14 are the same values
        // LoadSettings substitutes when the loaded numbers fall outside its allowed ranges.
        Workspace.TickMultiplier = 1;
        Workspace.HorizontZoom = 20;
        Workspace.VerticalZoom = 7;
        Workspace.FontSize = 14;
        TimeFrame_in_Minutes = 15;
        Maximize_Mode = false;
        // The default is 5, above the floor of 2 that LoadSettings enforces.
        Online_Bar = 5;

        // Set Symbols map default 
        Reverse_6C_to_USDCAD = true;
        // These reverse flags are bools and are read back through the bool overload, which accepts
        // only "True" or "true" as true.
        Reverse_6J_to_USDJPY = true;
        Reverse_6M_to_USDMXN = true;
        Reverse_6S_to_USDCHF = true;
        // MarkOpenClose
        MarkOpenClose = 0;

        // ohlcCluster_block color_settings:
        Workspace.BullColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 128 * 256 + 0;
        // The packing is the same for every color below: four byte values shifted by 24, 16, 8 and
        // 0 bits and added together. No two terms can carry into each other, because each byte
        // value is at most 255.
        Workspace.BearColor = 255u * 256 * 256 * 256 + 240 * 256 * 256 + 0 * 256 + 0;
        // Equal values in the three lower bytes, here 170, give 4278190080 + 170*65793 =
        // 4289374890.
        Workspace.ShadowColor = 255u * 256 * 256 * 256 + 170 * 256 * 256 + 170 * 256 + 170;
        Workspace.BackgroundColor = 255u * 256 * 256 * 256 + 42 * 256 * 256 + 43 * 256 + 48;

        // Cluster background and font colors are read back from the keys Cluster_LowV_Background
        // and Cluster_LowV_FontColor, not from keys named after these members.
        Workspace.ClusterBackground = 255u * 256 * 256 * 256 + 250 * 256 * 256 + 250 * 256 + 210;
        Workspace.ClusterFontColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        // The minor and major font color is shared by one member, FontVColor_MinorMajor, while the
        // above-major and top tiers each get their own font color.
        Workspace.BackgroundVColor_Minor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 250 * 256 + 200;
        Workspace.FontVColor_MinorMajor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        // Each volume tier (minor, major, above-major, top) has its own background field, and each
        // has a separate Preferences key in LoadSettings.
        Workspace.BackgroundVColor_Major = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 153 * 256 + 0;
        Workspace.BackgroundVColor_AboveMajor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 127 * 256 + 0;
        Workspace.FontVColor_AboveMajor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        Workspace.BackgroundVColor_TopMajor = 255u * 256 * 256 * 256 + 128 * 256 * 256 + 128 * 256 + 255;
        Workspace.FontVColor_TopMajor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        // The four delta color pairs (NMax, N, P, PMax) are read back under the EvraLor_ keys in
        // LoadSettings.
        Workspace.BackgroundDeltaNMaxColor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 0 * 256 + 0;
        Workspace.FontDeltaNMaxColor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 255 * 256 + 255;

        Workspace.BackgroundDeltaNColor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 250 * 256 + 210;
        Workspace.FontDeltaNColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        Workspace.BackgroundDeltaPColor = 255u * 256 * 256 * 256 + 250 * 256 * 256 + 255 * 256 + 210;
        Workspace.FontDeltaPColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        Workspace.BackgroundDeltaPMaxColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 255 * 256 + 0;
        Workspace.FontDeltaPMaxColor = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 0 * 256 + 0;

        // Bold flags per volume tier; only the minor/major tier defaults to false.
        Workspace.FontVBold_MinorMajor = false;
        Workspace.FontVBold_AboveMajor = true;
        Workspace.FontVBold_TopMajor = true;

        // Positive and negative delta bold flags are loaded from separate keys at different points
        // in LoadSettings, but both default to true here.
        Workspace.FontDBold_Positive = true;
        Workspace.FontDBold_Negative = true;

        // Time and price panels share the same background and font byte values; only their field
        // names and Preferences keys differ.
        Workspace.BackgroundColor_TimePanel = 255u * 256 * 256 * 256 + 169 * 256 * 256 + 169 * 256 + 169;
        Workspace.FontColor_TimePanel = 255u * 256 * 256 * 256 + 32 * 256 * 256 + 32 * 256 + 32;
        Workspace.Separators_TimePanel = 255u * 256 * 256 * 256 + 80 * 256 * 256 + 80 * 256 + 80;

        Workspace.BackgroundColor_PricePanel = 255u * 256 * 256 * 256 + 169 * 256 * 256 + 169 * 256 + 169;
        Workspace.FontColor_PricePanel = 255u * 256 * 256 * 256 + 32 * 256 * 256 + 32 * 256 + 32;
        // Current-price colors are separate from the general price panel colors, so the current
        // price can be styled on its own.
        Workspace.Background_CurrentPrice = 255u * 256 * 256 * 256 + 119 * 256 * 256 + 119 * 256 + 119;
        Workspace.FontColor_CurrentPrice = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 255 * 256 + 255;
        Workspace.Separators_PricePanel = 255u * 256 * 256 * 256 + 80 * 256 * 256 + 80 * 256 + 80;

        // Navigation panel colors follow; LoadSettings reads them under NavigationPanel_ keys.
        Workspace.BackgroundColor_NavPanel = 255u * 256 * 256 * 256 + 85 * 256 * 256 + 85 * 256 + 85;
        Workspace.ChartColor_NavPanel = 255u * 256 * 256 * 256 + 114 * 256 * 256 + 253 * 256 + 114;
        // Unlike the other colors in this method, this one and the next put 119 in the top byte
        // instead of 255: 119 * 16777216 = 1996488704 before the lower bytes are added.
        Workspace.BackgroundColor_NavWindow = 119u * 256 * 256 * 256 + 64 * 256 * 256 + 128 * 256 + 175;
        Workspace.ActiveWindowColor_NavWindow = 119u * 256 * 256 * 256 + 144 * 256 * 256 + 192 * 256 + 224;
        // Back to a top byte of 255 for the active rectangle, unlike the two entries just above.
        Workspace.ActiveWindowRect_NavWindow = 255u * 256 * 256 * 256 + 136 * 256 * 256 + 187 * 256 + 255;
        // LoadSettings raises any height below 32 to 32, so this default of 33 passes its check
        // unchanged.
        Workspace.NavPanelHeight = 33; // 33px

        // ohlcCluster Horizontal & Vertical Lines
        Horizontal_Line_Color1 = 255u * 256 * 256 * 256 + 119 * 256 * 256 + 119 * 256 + 238;
        // Three horizontal and three vertical line colors, numbered 1 to 3. LoadSettings reads
        // each from a key matching its field name.
        Horizontal_Line_Color2 = 255u * 256 * 256 * 256 + 119 * 256 * 256 + 187 * 256 + 119;
        Horizontal_Line_Color3 = 255u * 256 * 256 * 256 + 238 * 256 * 256 + 119 * 256 + 119;
        Vertical_Line_Color1 = 255u * 256 * 256 * 256 + 85 * 256 * 256 + 85 * 256 + 85;
        Vertical_Line_Color2 = 255u * 256 * 256 * 256 + 194 * 256 * 256 + 239 * 256 + 179;
        Vertical_Line_Color3 = 255u * 256 * 256 * 256 + 187 * 256 * 256 + 136 * 256 + 136;
        // Both border colors start with the same packed value, but they are stored and loaded
        // independently.
        BorderColor_HorizontalLine = 255u * 256 * 256 * 256 + 170 * 256 * 256 + 170 * 256 + 170;
        BorderColor_VerticalLine = 255u * 256 * 256 * 256 + 170 * 256 * 256 + 170 * 256 + 170;

        // Volume/delta panel backgrounds and fonts. LoadSettings reads them under VD_ keys.
        Workspace.PanelVolumeBG = 255u * 256 * 256 * 256 + 204 * 256 * 256 + 255 * 256 + 204;
        Workspace.PanelDeltaBG = 255u * 256 * 256 * 256 + 204 * 256 * 256 + 255 * 256 + 255;
        Workspace.PanelCumDeltaBG = 255u * 256 * 256 * 256 + 153 * 256 * 256 + 204 * 256 + 255;
        Workspace.PanelMinDeltaBG = 255u * 256 * 256 * 256 + 224 * 256 * 256 + 240 * 256 + 255;
        Workspace.PanelMaxDeltaBG = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 240 * 256 + 224;
        Workspace.PanelVolumeColor = 255u * 256 * 256 * 256 + 32 * 256 * 256 + 32 * 256 + 32;
        Workspace.PanelDeltaNegativeColor = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 32 * 256 + 32;
        // The positive delta font color starts equal to the volume font color, while the negative
        // one differs in its second byte.
        Workspace.PanelDeltaPositiveColor = 255u * 256 * 256 * 256 + 32 * 256 * 256 + 32 * 256 + 32;
        Workspace.PanelVDSeparator = 255u * 256 * 256 * 256 + 96 * 256 * 256 + 96 * 256 + 96;

        // Specific Chart Indicator summaryVolumeDelta_blockHeader
        Summary_Volume = 1;
        // Summary flags are ints here (1 or 0) rather than bools, so they go through the int
        // overload when loaded.
        Summary_Delta = 1;
        Summary_CumDelta = 0;
        Summary_DeltaMinMax = 0;
        Summary_Date = 1;
        // Both reset flags start false.
        Reset_CumDelta_NewDay = false;
        Reset_CumDelta_NewWeek = false;

        // Systems Indicator DrawImbalanceIndicator_Delta_new
        Imbalance_Show_onTheChart = false;
        // Source_Data and Calculatemode are int codes. LoadSettings reads them from the keys
        // Imbalance_Type_Data and Imbalance_Calculate_Mode.
        Source_Data = 0;
        Calculatemode = 0; // Imbalance_Calculate_Mode 0, 1
        // Imbalance thresholds are ints. LoadSettings maps Imbalance_DefaultMinor_Value and
        // Imbalance_DefaultMajor_Value onto CustomMinorStrike and CustomMajorStrike.
        Imbalance_Major_LowestValue = 30;
        Imbalance_CustomMinorStrike = 1;
        Imbalance_CustomMajorStrike = 30;
        // The ratio is a double, so on load it goes through the double overload, which passes the
        // value through NormalizeDouble with 1.
        Imbalance_Current_RatioK = 4.0;
        Imbalance_Color_ASK = 255u * 256 * 256 * 256 + 0 * 256 * 256 + 144 * 256 + 0;
        Imbalance_Color_BID = 255u * 256 * 256 * 256 + 176 * 256 * 256 + 0 * 256 + 0;
        // Border and mark flags default to true and load through the bool overload.
        Imbalance_OutBorder = true;
        Imbalance_InBorder = true;
        Imbalance_Mark = true;

        //Profile
        VolumeProfile_Show_onTheChart = true;
        // Volume profile starts shown and delta profile hidden; each has its own Preferences key.
        DeltaProfile_Show_onTheChart = false;

        // ProfilePeriod is loaded from the Profile_Data key; CustomStartHour and CustomStartMin
        // come from Custom_StartHour and Custom_StartMin.
        ProfilePeriod = 1;
        CustomStartHour = 0;
        CustomStartMin = 0;
        VolumeProfile_Histogram_Mode = true;
        DeltaProfile_Histogram_Mode = true;
        // Profile colors use the same four-byte packing as above.
        MarketProfileBackground = 255u * 256 * 256 * 256 + 127 * 256 * 256 + 127 * 256 + 127;
        MarketProfileFont = 255u * 256 * 256 * 256 + 32 * 256 * 256 + 32 * 256 + 32;
        DeltaProfileBackground = 255u * 256 * 256 * 256 + 157 * 256 * 256 + 207 * 256 + 240;
        ProfilePointer_Color = 255u * 256 * 256 * 256 + 255 * 256 * 256 + 255 * 256 + 0;
        // Profile widths are loaded back without any range check in LoadSettings.
        VolumeProfile_width = 90;
        DeltaProfile_width = 60;

    } // end ResetSettingsToDefault-------------------------------------------------------------

    /// <summary>
    /// String overload, chosen when the ref target is a string. A null value leaves the target
    /// untouched. Otherwise the target is replaced with the value's text, trimmed at the first NUL
    /// if there is one.
    /// </summary>
    public void PassSettingsToVar(object? registry_value, ref string app_var)
    {
        if (registry_value != null)
        {
            // The target is assigned before trimming, so the text is stored even if the trim step
            // throws.
            app_var = registry_value.ToString();
            try
            {
                // If there is no NUL, IndexOf returns -1 and Remove(-1) throws
                // ArgumentOutOfRangeException. The empty catch then keeps the full text. Example:
                // "AUTO\0xx" becomes "AUTO", while "AUTO" stays "AUTO".
                app_var = app_var.Remove(app_var.IndexOf('\0'));
            }
            catch { }
        }
    } // end PassSettingsToVar---------------------

    /// <summary>
    /// Int overload. It works on a local copy of the text, so the target changes only when the
    /// conversion succeeds.
    /// </summary>
    public void PassSettingsToVar(object? registry_value, ref int app_var)
    {
        if (registry_value != null)
        {
            // Converting to a string first lets a stored int and a stored string of digits take
            // the same path.
            string input = registry_value.ToString();
            try
            {
                // Same NUL trim as in the string overload. When there is no NUL, the exception is
                // swallowed and the input is left whole.
                input = input.Remove(input.IndexOf('\0'));
            }
            catch { }
            try
            {
                // Example: "15" sets 15. "15.5", "" or "abc" throw FormatException, and
                // "99999999999" throws OverflowException. The catch keeps the previous value in
                // each of these cases.
                app_var = Convert.ToInt32(input);
            }
            catch { }
        }
    } // end PassSettingsToVar---------------------

    /// <summary>
    /// Color overload for uint targets. The text is parsed as an unsigned number, converted to a
    /// Color through the ToColor extension, and rebuilt into a uint through FromColor. from_MT
    /// selects which channel order the rebuild uses; LoadSettings never passes it, so it stays
    /// false there.
    /// </summary>
    public void PassSettingsToVar(object? registry_value, ref uint app_var, bool from_MT = false)
    {
        if (registry_value != null)
        {
            // Same text conversion and NUL trim as the other overloads; only the parse below
            // differs.
            string input = registry_value.ToString();
            try
            {
                input = input.Remove(input.IndexOf('\0'));
            }
            catch { }
            try
            {
                // Parse failures, such as negative or non-numeric text, throw before app_var is
                // assigned, so the previous color survives.
                var color_frgb = Convert.ToUInt32(input).ToColor(); // uint = abgr 
                if (from_MT == false)
                {
                    // With from_MT false, the Color is rebuilt with red, green, blue and alpha in
                    // their own positions and then packed again with FromColor.
                    app_var = Color.FromRgba(color_frgb.Red, color_frgb.Green, color_frgb.Blue, color_frgb.Alpha).FromColor();
                }
                else
                {
                    // With from_MT true, the red and blue components swap places, the source alpha
                    // is ignored, and 255f is passed as the fourth argument.
                    app_var = Color.FromRgba(color_frgb.Blue, color_frgb.Green, color_frgb.Red, 255f).FromColor();
                }
            }
            catch { }
        }
    } // end PassSettingsToVar---------------------

    /// <summary>
    /// Double overload. The trimmed text goes through StringToDouble and then NormalizeDouble with
    /// 1, and the result is assigned only if neither call throws.
    /// </summary>
    public void PassSettingsToVar(object? registry_value, ref double app_var)
    {
        if (registry_value != null)
        {
            // Conversion and trimming follow the same pattern as the int overload.
            string input = registry_value.ToString();
            try
            {
                input = input.Remove(input.IndexOf('\0'));
            }
            catch { }
            try
            {
                // Any exception from either helper is swallowed, leaving the earlier value in
                // place.
                app_var = NormalizeDouble(StringToDouble(input), 1);
            }
            catch { }
        }
    } // end PassSettingsToVar---------------------

    /// <summary>
    /// Bool overload. Unlike the others, it returns whether a value was present. LoadSettings
    /// ignores that return value.
    /// </summary>
    public bool PassSettingsToVar(object? registry_value, ref bool app_var)
    {
        if (registry_value != null)
        {
            // Same text conversion and NUL trim as the other overloads.
            string input = registry_value.ToString();
            try
            {
                input = input.Remove(input.IndexOf('\0'));
            }
            catch { }
            // Setting false first means any text other than the two accepted spellings turns the
            // flag off. For example, "TRUE", "1" or "yes" all yield false rather than keeping the
            // old value.
            app_var = false;
            // Only the exact strings "True" (the form bool.ToString produces) and "true" count as
            // true.
            if (input == "True" || input == "true")
            {
                app_var = true;
            }
            return true; // необходимо для индикации - получен параметр или нет
        }
        return false; // параметр не был получен из peестра
    } // end PassSettingsToVar---------------------

    /// <summary>
    /// Reads every setting from Preferences into its field, then forces a few values into safe
    /// ranges. For each line, the second argument to Preferences.Get is returned when the key is
    /// missing, so that fallback field, not the target's current value, decides the result for
    /// absent keys. The overload used on each line is picked by the static type of the ref target.
    /// </summary>
    public void LoadSettings()
    {
        // A single try covers all reads, so an exception from any Preferences.Get or overload
        // stops the remaining reads. The fields not yet reached keep their earlier values.
        try
        {
            // Each line follows the same pattern: a key name, a fallback value, and the field that
            // receives the converted result.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MetaTrader_GMT", _MetaTrader_GMT), ref MetaTrader_GMT);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ChartType", _ChartType), ref ChartType);
            // Several keys differ from their targets' names (TopValue_koef feeds
            // Workspace.TopValue_k, and the ChartCell zoom keys feed HorizontZoom, VerticalZoom
            // and FontSize). Keep the key strings unchanged to stay compatible with stored
            // preferences.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TopPercent", TopPercent), ref Workspace.TopPercent);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MajorPercent", MajorPercent), ref Workspace.MajorPercent);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MinorPercent", MinorPercent), ref Workspace.MinorPercent);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TopValue_koef", TopValue_koef), ref Workspace.TopValue_k);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("COT", _COT), ref COT);
            // Color fields go through the uint overload with from_MT left false, so stored colors
            // are repacked without swapping channels.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("COT_Color", _COT_Color), ref COT_Color);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("COT_Border", _COT_Border), ref COT_Border);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("COT_Bold", _COT_Bold), ref COT_Bold);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TimeFrame_in_Minutes", _TimeFrame_in_Minutes), ref TimeFrame_in_Minutes);

            // These four Workspace values are range-checked after the try block, so a bad stored
            // number is corrected there rather than here.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ChartTickMultiplier", ChartTickMultiplier), ref Workspace.TickMultiplier);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ChartCellWidthZoom", ChartCellWidthZoom), ref Workspace.HorizontZoom);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ChartCellHeightZoom", ChartCellHeightZoom), ref Workspace.VerticalZoom);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ChartCellFontZoom", ChartCellFontZoom), ref Workspace.FontSize);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Maximize_Mode", _Maximize_Mode), ref Maximize_Mode);

            // Online_Bar is raised to at least 2 after the reads finish.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Online_Bar", _Online_Bar), ref Online_Bar);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MarkOpenClose", _MarkOpenClose), ref MarkOpenClose);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reverse_6C_to_USDCAD", _Reverse_6C_to_USDCAD), ref Reverse_6C_to_USDCAD);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reverse_6J_to_USDJPY", _Reverse_6J_to_USDJPY), ref Reverse_6J_to_USDJPY);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reverse_6M_to_USDMXN", _Reverse_6M_to_USDMXN), ref Reverse_6M_to_USDMXN);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reverse_6S_to_USDCHF", _Reverse_6S_to_USDCHF), ref Reverse_6S_to_USDCHF);

            // Cluster color keys are prefixed Cluster_ and map onto Workspace color members with
            // different names.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Bull_Color", Cluster_Bull_Color), ref Workspace.BullColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Bear_Color", Cluster_Bear_Color), ref Workspace.BearColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Shadow_Color", Cluster_Shadow_Color), ref Workspace.ShadowColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Background_Color", Background_Color), ref Workspace.BackgroundColor);

            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_LowV_Background", Cluster_LowV_Background), ref Workspace.ClusterBackground);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_LowV_FontColor", Cluster_LowV_FontColor), ref Workspace.ClusterFontColor);

            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_MinorV_Background", Cluster_MinorV_Background), ref Workspace.BackgroundVColor_Minor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_MajorV_Background", Cluster_MajorV_Background), ref Workspace.BackgroundVColor_Major);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_AboveMajorV_Background", Cluster_AboveMajorV_Background), ref Workspace.BackgroundVColor_AboveMajor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_TopV_Background", Cluster_TopV_Background), ref Workspace.BackgroundVColor_TopMajor);

            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Minor_Major_FontColor", Cluster_Minor_Major_FontColor), ref Workspace.FontVColor_MinorMajor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Above_Major_FontColor", Cluster_Above_Major_FontColor), ref Workspace.FontVColor_AboveMajor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Top_Major_FontColor", Cluster_Top_Major_FontColor), ref Workspace.FontVColor_TopMajor);

            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Minor_Major_Font_Bold", Cluster_Minor_Major_Font_Bold), ref Workspace.FontVBold_MinorMajor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_Above_Major_Font_Bold", Cluster_Above_Major_Font_Bold), ref Workspace.FontVBold_AboveMajor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Cluster_TopV_Font_Bold", Cluster_TopV_Font_Bold), ref Workspace.FontVBold_TopMajor);

            // The delta color and bold keys use the EvraLor_ prefix; the bold flags go through the
            // bool overload.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_NMax_Background", EvraLor_NMax_Background), ref Workspace.BackgroundDeltaNMaxColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_NMax_FontColor", EvraLor_NMax_FontColor), ref Workspace.FontDeltaNMaxColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Positive_FontBold", EvraLor_Positive_FontBold), ref Workspace.FontDBold_Positive);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Negative_Background", EvraLor_Negative_Background), ref Workspace.BackgroundDeltaNColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Negative_FontColor", EvraLor_Negative_FontColor), ref Workspace.FontDeltaNColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Positive_Background", EvraLor_Positive_Background), ref Workspace.BackgroundDeltaPColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Positive_FontColor", EvraLor_Positive_FontColor), ref Workspace.FontDeltaPColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_PMax_Background", EvraLor_PMax_Background), ref Workspace.BackgroundDeltaPMaxColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_PMax_FontColor", EvraLor_PMax_FontColor), ref Workspace.FontDeltaPMaxColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("EvraLor_Negative_FontBold", EvraLor_Negative_FontBold), ref Workspace.FontDBold_Negative);

            // The TimePanel_VolumeColor key feeds FontColor_TimePanel.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TimePanel_Background", TimePanel_Background), ref Workspace.BackgroundColor_TimePanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TimePanel_VolumeColor", TimePanel_VolumeColor), ref Workspace.FontColor_TimePanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("TimePanel_Separators", TimePanel_Separators), ref Workspace.Separators_TimePanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("PricePanel_Background", PricePanel_Background), ref Workspace.BackgroundColor_PricePanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("PricePanel_FontColor", PricePanel_FontColor), ref Workspace.FontColor_PricePanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("PricePanel_CurrentPrice_Background", PricePanel_CurrentPrice_Background), ref Workspace.Background_CurrentPrice);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("PricePanel_CurrentPrice_FontColor", PricePanel_CurrentPrice_FontColor), ref Workspace.FontColor_CurrentPrice);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("PricePanel_Separators", PricePanel_Separators), ref Workspace.Separators_PricePanel);

            // Navigation panel settings. Only the height gets a range check below.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NavigationPanel_Background", NavigationPanel_Background), ref Workspace.BackgroundColor_NavPanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NavigationPanel_Window_Background", NavigationPanel_Window_Background), ref Workspace.BackgroundColor_NavWindow);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NavigationPanel_Window_ActiveArea", NavigationPanel_Window_ActiveArea), ref Workspace.ActiveWindowColor_NavWindow);
            // This key string is spelled NagivationPanel here, unlike the other NavigationPanel
            // keys. It is the name under which this value is read, so renaming it would stop an
            // existing stored value from being found.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NagivationPanel_Window_ActiveRect", NavigationPanel_Window_ActiveRect), ref Workspace.ActiveWindowRect_NavWindow);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NavigationPanel_Chart_Color", NavigationPanel_Chart_Color), ref Workspace.ChartColor_NavPanel);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("NavigationPanel_Height", NavigationPanelHeight), ref Workspace.NavPanelHeight);

            // Line colors are read under keys matching their field names, with underscore-prefixed
            // fallback fields.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Horizontal_Line_Color1", _Horizontal_Line_Color1), ref Horizontal_Line_Color1);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Horizontal_Line_Color2", _Horizontal_Line_Color2), ref Horizontal_Line_Color2);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Horizontal_Line_Color3", _Horizontal_Line_Color3), ref Horizontal_Line_Color3);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Vertical_Line_Color1", _Vertical_Line_Color1), ref Vertical_Line_Color1);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Vertical_Line_Color2", _Vertical_Line_Color2), ref Vertical_Line_Color2);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Vertical_Line_Color3", _Vertical_Line_Color3), ref Vertical_Line_Color3);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("BorderColor_HorizontalLine", _BorderColor_HorizontalLine), ref BorderColor_HorizontalLine);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("BorderColor_VerticalLine", _BorderColor_VerticalLine), ref BorderColor_VerticalLine);

            // VD_ keys feed the Workspace panel background, font and separator colors.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Volume_Background", VD_Volume_Background), ref Workspace.PanelVolumeBG);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Delta_Background", VD_Delta_Background), ref Workspace.PanelDeltaBG);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_CumDelta_Background", VD_CumDelta_Background), ref Workspace.PanelCumDeltaBG);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_MinDelta_Background", VD_MinDelta_Background), ref Workspace.PanelMinDeltaBG);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_MaxDelta_Background", VD_MaxDelta_Background), ref Workspace.PanelMaxDeltaBG);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Panel_Volume_FontColor", VD_Panel_Volume_FontColor), ref Workspace.PanelVolumeColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Panel_Delta_Positive_FontColor", VD_Panel_Delta_Positive_FontColor), ref Workspace.PanelDeltaPositiveColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Panel_Delta_Negative_FontColor", VD_Panel_Delta_Negative_FontColor), ref Workspace.PanelDeltaNegativeColor);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VD_Separator", VD_Separator), ref Workspace.PanelVDSeparator);

            // Summary keys are named Summary_Indicator_*, but they fill the Summary_* fields.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Summary_Indicator_Volumes", Summary_Indicator_Volumes), ref Summary_Volume);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Summary_Indicator_Delta", Summary_Indicator_Delta), ref Summary_Delta);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Summary_Indicator_CumDelta", Summary_Indicator_CumDelta), ref Summary_CumDelta);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Summary_Indicator_DeltaMinMax", Summary_Indicator_DeltaMinMax), ref Summary_DeltaMinMax);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Summary_Indicator_Date", Summary_Indicator_Date), ref Summary_Date);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reset_CumDelta_NewDay", Reset_CumDelta_NewDay), ref Reset_CumDelta_NewDay);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Reset_CumDelta_NewWeek", Reset_CumDelta_NewWeek), ref Reset_CumDelta_NewWeek);

            // Imbalance keys follow. Note the minor and major strike keys are read in reverse
            // order compared with ResetSettingsToDefault, which does not matter because each read
            // is independent.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Show", Imbalance_Show), ref Imbalance_Show_onTheChart);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Type_Data", Imbalance_Type_Data), ref Source_Data);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Calculate_Mode", Imbalance_Calculate_Mode), ref Calculatemode);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Major_LowestValue", Imbalance_Major_LowestValue), ref Imbalance_Major_LowestValue);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_DefaultMajor_Value", Imbalance_DefaultMajor_Value), ref Imbalance_CustomMajorStrike);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_DefaultMinor_Value", Imbalance_DefaultMinor_Value), ref Imbalance_CustomMinorStrike);
            // The ratio goes through the double overload, which rounds through NormalizeDouble
            // with 1.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_RatioK", Imbalance_RatioK), ref Imbalance_Current_RatioK);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Color_ASK", Imbalance_Color_ASK), ref Imbalance_Color_ASK);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Color_BID", Imbalance_Color_BID), ref Imbalance_Color_BID);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_OutBorder", Imbalance_OutBorder), ref Imbalance_OutBorder);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_InBorder", Imbalance_InBorder), ref Imbalance_InBorder);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Imbalance_Mark", Imbalance_Mark), ref Imbalance_Mark);

            // Profile visibility, period, start time, modes, colors and widths; none of these are
            // range-checked afterwards.
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VolumeProfile_Show", VolumeProfile_Show), ref VolumeProfile_Show_onTheChart);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("DeltaProfile_Show", DeltaProfile_Show), ref DeltaProfile_Show_onTheChart);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Profile_Data", Profile_Data), ref ProfilePeriod);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Custom_StartHour", Custom_StartHour), ref CustomStartHour);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("Custom_StartMin", Custom_StartMin), ref CustomStartMin);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VolumeProfile_Histogram_Mode", VolumeProfile_Histogram_Mode), ref VolumeProfile_Histogram_Mode);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("DeltaProfile_Histogram_Mode", DeltaProfile_Histogram_Mode), ref DeltaProfile_Histogram_Mode);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MarketProfileFont", MarketProfileFont), ref MarketProfileFont);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("MarketProfileBackground", MarketProfileBackground), ref MarketProfileBackground);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("DeltaProfileBackground", DeltaProfileBackground), ref DeltaProfileBackground);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("ProfilePointer_Color", ProfilePointer_Color), ref ProfilePointer_Color);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("VolumeProfile_width", VolumeProfile_width), ref VolumeProfile_width);
            PassSettingsToVar(Microsoft.Maui.Storage.Preferences.Get("DeltaProfile_width", DeltaProfile_width), ref DeltaProfile_width);
        }
        catch { }

        // The clamps run after the try block, so they apply even when reading stopped early.
        // Example: 0 or 121 becomes 20, while 1 and 120 are kept.
        if (Workspace.HorizontZoom > 120 || Workspace.HorizontZoom < 1)
        {
            Workspace.HorizontZoom = 20;
        }
        // Example: 61 resets to 7, while 60 is kept.
        if (Workspace.VerticalZoom > 60 || Workspace.VerticalZoom < 1)
        {
            Workspace.VerticalZoom = 7;
        }
        // The valid range is 1..1000. Example: 1001 or 0 resets to 1.
        if (Workspace.TickMultiplier > 1000 || Workspace.TickMultiplier < 1)
        {
            Workspace.TickMultiplier = 1;
        }
        // The valid range is 1..80. Example: 0 or 81 resets to 14.
        if (Workspace.FontSize <= 0 || Workspace.FontSize > 80)
        {
            Workspace.FontSize = 14;
        }
        // This is a floor, not a reset to the default: 1 becomes 2, not 5.
        if (Online_Bar < 2)
        {
            Online_Bar = 2;
        }
        // This is also a floor: 20 becomes 32, while the default 33 and anything larger are kept.
        if (Workspace.NavPanelHeight < 32)
        {
            Workspace.NavPanelHeight = 32;
        }
        
    } // end LoadSettings---------------------------------------
    #endregion "System - Config"
}
