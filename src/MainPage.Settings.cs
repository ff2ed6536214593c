using System;
using SkiaSharp;
using Color = Microsoft.Maui.Graphics.Color;
using Font = Microsoft.Maui.Graphics.Font;
using System.Timers;
using System.Text.Json;
using System.Runtime.Intrinsics.X86;
using System.Runtime.Versioning;
using System.Net.Sockets;
using System.Net.Http;

namespace TorraVia;

public partial class MainPage : ContentPage
{

    /// <summary>
    /// Writes every chart, colour and panel setting to MAUI Preferences under fixed string keys. A
    /// loader can read them back only by the same key strings, so a key must not be renamed without
    /// also handling values already saved under the old one.
    /// </summary>
    public void SaveCurrentSettingsToCloud()
    {
        // Any exception from a write ends the method silently. Keys written before it keep their
        // new values and later keys keep their old ones, and the success alert is not shown.
        try
        {
            // One buffer is reused for every value. All settings except MetaTrader_GMT below are
            // stored as strings, so the reading side has to parse text back into the original
            // type. MetaTrader_GMT goes through a typed Set overload and needs the matching typed
            // Get.
            string strSettings;

            // MetaTrader GMT
            Preferences.Set("MetaTrader_GMT", _MetaTrader_GMT);

            // ChartType
            strSettings = _ChartType.ToString();
            // ToString on the chart type fixes the stored text, so a loader that parses it back
            // needs the same names or numbers to still exist.
            Preferences.Set("ChartType", strSettings);

            // TopPercent
            strSettings = TopPercent.ToString();
            // Numbers are written with the current culture's formatting. Reading them back with a
            // different culture (for example a different decimal separator) may fail to parse or
            // give another value.
            Preferences.Set("TopPercent", strSettings);

            // MajorPercent
            strSettings = MajorPercent.ToString();
            Preferences.Set("MajorPercent", strSettings);

            // MinorPercent
            strSettings = MinorPercent.ToString();
            Preferences.Set("MinorPercent", strSettings);

            // TopValue_koef
            strSettings = TopValue_koef.ToString();
            Preferences.Set("TopValue_koef", strSettings);

            // COT
            strSettings = _COT.ToString();
            // From here on, fields with a leading underscore are saved under keys without it. The
            // key string, not the field name, is what a loader must match.
            Preferences.Set("COT", strSettings);

            strSettings = _COT_Color.ToString();
            Preferences.Set("COT_Color", strSettings);

            strSettings = _COT_Border.ToString();
            Preferences.Set("COT_Border", strSettings);

            strSettings = _COT_Bold.ToString();
            Preferences.Set("COT_Bold", strSettings);

            // TimeFrame_in_Minutes
            strSettings = _TimeFrame_in_Minutes.ToString();
            Preferences.Set("TimeFrame_in_Minutes", strSettings);

            // Maximize_Mode
            strSettings = _Maximize_Mode.ToString();
            Preferences.Set("Maximize_Mode", strSettings);

            // Online BAR
            strSettings = _Online_Bar.ToString();
            Preferences.Set("Online_Bar", strSettings);

            // Mark Open-Close
            strSettings = _MarkOpenClose.ToString();
            Preferences.Set("MarkOpenClose", strSettings);

            // Reverse_mode
            strSettings = _Reverse_6C_to_USDCAD.ToString();
            // Each of the four reverse flags has its own key, so they are saved and restored
            // independently of one another.
            Preferences.Set("Reverse_6C_to_USDCAD", strSettings);

            // Reverse_mode
            strSettings = _Reverse_6J_to_USDJPY.ToString();
            Preferences.Set("Reverse_6J_to_USDJPY", strSettings);

            // Reverse_mode
            strSettings = _Reverse_6M_to_USDMXN.ToString();
            Preferences.Set("Reverse_6M_to_USDMXN", strSettings);

            // Reverse_mode
            strSettings = _Reverse_6S_to_USDCHF.ToString();
            Preferences.Set("Reverse_6S_to_USDCHF", strSettings);


            // ChartTickMultiplier
            strSettings = ChartTickMultiplier.ToString();
            // The chart zoom values are written next to the tick multiplier. Like the other
            // numbers they rely on the same culture when parsed back.
            Preferences.Set("ChartTickMultiplier", strSettings);

            // ChartCellWidthZoom
            strSettings = ChartCellWidthZoom.ToString();
            Preferences.Set("ChartCellWidthZoom", strSettings);

            // ChartCellHeightZoom
            strSettings = ChartCellHeightZoom.ToString();
            Preferences.Set("ChartCellHeightZoom", strSettings);

            // ChartCellFontZoom
            strSettings = ChartCellFontZoom.ToString();
            Preferences.Set("ChartCellFontZoom", strSettings);

            // Цвет свечи Бычей
            strSettings = Cluster_Bull_Color.ToString();
            // Colours are stored as whatever text their type's ToString produces. A loader has to
            // parse exactly that form, and changing the colour type changes the format of newly
            // saved values.
            Preferences.Set("Cluster_Bull_Color", strSettings);

            // Цвет свечи Медвежей
            strSettings = Cluster_Bear_Color.ToString();
            Preferences.Set("Cluster_Bear_Color", strSettings);

            // Цвет фитилей свечи
            strSettings = Cluster_Shadow_Color.ToString();
            Preferences.Set("Cluster_Shadow_Color", strSettings);

            // Цвет фона свечи
            strSettings = Background_Color.ToString();
            Preferences.Set("Background_Color", strSettings);

            // Обычный уровень - фон
            strSettings = Cluster_LowV_Background.ToString();
            Preferences.Set("Cluster_LowV_Background", strSettings);

            // Обычный уровень - цвет шрифта
            strSettings = Cluster_LowV_FontColor.ToString();
            Preferences.Set("Cluster_LowV_FontColor", strSettings);

            // Минорный уровень - фон
            strSettings = Cluster_MinorV_Background.ToString();
            Preferences.Set("Cluster_MinorV_Background", strSettings);

            // Мажорный уровень - фон
            strSettings = Cluster_MajorV_Background.ToString();
            Preferences.Set("Cluster_MajorV_Background", strSettings);

            // Выше мажорных уровней - фон
            strSettings = Cluster_AboveMajorV_Background.ToString();
            Preferences.Set("Cluster_AboveMajorV_Background", strSettings);

            // ТОП уровень - фон
            strSettings = Cluster_TopV_Background.ToString();
            Preferences.Set("Cluster_TopV_Background", strSettings);

            // Цвет шрифта минорных/мажорных уровней
            strSettings = Cluster_Minor_Major_FontColor.ToString();
            Preferences.Set("Cluster_Minor_Major_FontColor", strSettings);

            // Цвет шрифта для уровней выше мажоров
            strSettings = Cluster_Above_Major_FontColor.ToString();
            Preferences.Set("Cluster_Above_Major_FontColor", strSettings);

            // Цвет шрифта для максимальных
            strSettings = Cluster_Top_Major_FontColor.ToString();
            Preferences.Set("Cluster_Top_Major_FontColor", strSettings);

            // Жирный шрифт для минорных/мажорных уровней и уровней выше мажоров
            strSettings = Cluster_Minor_Major_Font_Bold.ToString();
            // Bool settings are stored as "True" or "False", which bool.Parse accepts regardless
            // of case.
            Preferences.Set("Cluster_Minor_Major_Font_Bold", strSettings);

            // Жирный шрифт для уровней выше мажоров
            strSettings = Cluster_Above_Major_Font_Bold.ToString();
            Preferences.Set("Cluster_Above_Major_Font_Bold", strSettings);

            // Жирный шрифт для максимальных
            strSettings = Cluster_TopV_Font_Bold.ToString();
            Preferences.Set("Cluster_TopV_Font_Bold", strSettings);

            // ТОП уровень отрицательной Дельты - фон
            strSettings = EvraLor_NMax_Background.ToString();
            Preferences.Set("EvraLor_NMax_Background", strSettings);

            // ТОП уровень отрицательной Дельты - цвет шрифта
            strSettings = EvraLor_NMax_FontColor.ToString();
            Preferences.Set("EvraLor_NMax_FontColor", strSettings);

            // Уровень положительной Дельты - жирный шрифт
            strSettings = EvraLor_Positive_FontBold.ToString();
            Preferences.Set("EvraLor_Positive_FontBold", strSettings);

            // Уровень отрицательной Дельты - фон
            strSettings = EvraLor_Negative_Background.ToString();
            Preferences.Set("EvraLor_Negative_Background", strSettings);

            // Уровень отрицательной Дельты - цвет шрифта
            strSettings = EvraLor_Negative_FontColor.ToString();
            Preferences.Set("EvraLor_Negative_FontColor", strSettings);

            // Уровень положительной Дельты - фон
            strSettings = EvraLor_Positive_Background.ToString();
            Preferences.Set("EvraLor_Positive_Background", strSettings);

            // Уровень положительной Дельты - цвет шрифта
            strSettings = EvraLor_Positive_FontColor.ToString();
            Preferences.Set("EvraLor_Positive_FontColor", strSettings);

            // ТОП уровень положительной Дельты - фон
            strSettings = EvraLor_PMax_Background.ToString();
            Preferences.Set("EvraLor_PMax_Background", strSettings);

            // ТОП уровень положительной Дельты - цвет шрифта
            strSettings = EvraLor_PMax_FontColor.ToString();
            Preferences.Set("EvraLor_PMax_FontColor", strSettings);

            // Уровень отрицательной Дельты - жирный шрифт
            strSettings = EvraLor_Negative_FontBold.ToString();
            Preferences.Set("EvraLor_Negative_FontBold", strSettings);

            // VD Панель - Объем - фон
            strSettings = VD_Volume_Background.ToString();
            Preferences.Set("VD_Volume_Background", strSettings);

            // VD Панель - Дельта - фон
            strSettings = VD_Delta_Background.ToString();
            Preferences.Set("VD_Delta_Background", strSettings);

            // VD Панель - Кумулятивная дельта - фон
            strSettings = VD_CumDelta_Background.ToString();
            Preferences.Set("VD_CumDelta_Background", strSettings);

            // VD Панель - Минимальная дельта - фон
            strSettings = VD_MinDelta_Background.ToString();
            Preferences.Set("VD_MinDelta_Background", strSettings);

            // VD Панель - Максимальная - фон
            strSettings = VD_MaxDelta_Background.ToString();
            Preferences.Set("VD_MaxDelta_Background", strSettings);

            // VD Панель - Объем - цвет шрифт
            strSettings = VD_Panel_Volume_FontColor.ToString();
            Preferences.Set("VD_Panel_Volume_FontColor", strSettings);

            // VD Панель - Дельта - цвет положительного шрифта 
            strSettings = VD_Panel_Delta_Positive_FontColor.ToString();
            Preferences.Set("VD_Panel_Delta_Positive_FontColor", strSettings);

            // VD Панель - Дельта - цвет отрицательного шрифта
            strSettings = VD_Panel_Delta_Negative_FontColor.ToString();
            Preferences.Set("VD_Panel_Delta_Negative_FontColor", strSettings);

            // SEPARATOR - Разделительные линии под VD на всех панелях
            strSettings = VD_Separator.ToString();
            Preferences.Set("VD_Separator", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии из уровня цены Horizontal_Line_Color1
            strSettings = _Horizontal_Line_Color1.ToString();
            Preferences.Set("Horizontal_Line_Color1", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии из уровня цены Horizontal_Line_Color2
            strSettings = _Horizontal_Line_Color2.ToString();
            Preferences.Set("Horizontal_Line_Color2", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии из уровня цены Horizontal_Line_Color3
            strSettings = _Horizontal_Line_Color3.ToString();
            Preferences.Set("Horizontal_Line_Color3", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии 9:30 Vertical_Line_Color1
            strSettings = _Vertical_Line_Color1.ToString();
            Preferences.Set("Vertical_Line_Color1", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии 9:30 Vertical_Line_Color2
            strSettings = _Vertical_Line_Color2.ToString();
            Preferences.Set("Vertical_Line_Color2", strSettings);

            // ГЕОМЕТРИЯ - Цвет линии 9:30 Vertical_Line_Color3
            strSettings = _Vertical_Line_Color3.ToString();
            Preferences.Set("Vertical_Line_Color3", strSettings);

            // ГЕОМЕТРИЯ - Цвет Линий из уровня цены
            strSettings = _BorderColor_HorizontalLine.ToString();
            Preferences.Set("BorderColor_HorizontalLine", strSettings);

            // ГЕОМЕТРИЯ - Цвет Линий 9:30
            strSettings = _BorderColor_VerticalLine.ToString();
            Preferences.Set("BorderColor_VerticalLine", strSettings);

            // Imbalance_Show (Вычислять значения дисбаланса и отображать)
            strSettings = Imbalance_Show.ToString();
            Preferences.Set("Imbalance_Show", strSettings);

            // Imbalance_Type_Data
            strSettings = Imbalance_Type_Data.ToString();
            Preferences.Set("Imbalance_Type_Data", strSettings);

            // Imbalance_Calculate_Mode
            strSettings = Imbalance_Calculate_Mode.ToString();
            Preferences.Set("Imbalance_Calculate_Mode", strSettings);

            // Imbalance_Major_LowestValue
            strSettings = _Imbalance_Major_LowestValue.ToString();
            // The imbalance thresholds and ratio are numbers stored as text, so they share the
            // culture rule noted at TopPercent.
            Preferences.Set("Imbalance_Major_LowestValue", strSettings);

            // Imbalance_DefaultMajor_Value
            strSettings = Imbalance_DefaultMajor_Value.ToString();
            Preferences.Set("Imbalance_DefaultMajor_Value", strSettings);

            // Imbalance_DefaultMinor_Value
            strSettings = Imbalance_DefaultMinor_Value.ToString();
            Preferences.Set("Imbalance_DefaultMinor_Value", strSettings);

            // Imbalance_Color_ASK
            strSettings = _Imbalance_Color_ASK.ToString();
            Preferences.Set("Imbalance_Color_ASK", strSettings);

            // Imbalance_RatioK
            strSettings = Imbalance_RatioK.ToString();
            Preferences.Set("Imbalance_RatioK", strSettings);

            // Imbalance_Color_BID
            strSettings = _Imbalance_Color_BID.ToString();
            Preferences.Set("Imbalance_Color_BID", strSettings);

            // Imbalance_OutBorder
            strSettings = _Imbalance_OutBorder.ToString();
            Preferences.Set("Imbalance_OutBorder", strSettings);

            // Imbalance_InBorder
            strSettings = _Imbalance_InBorder.ToString();
            Preferences.Set("Imbalance_InBorder", strSettings);

            // Imbalance_Mark
            strSettings = _Imbalance_Mark.ToString();
            Preferences.Set("Imbalance_Mark", strSettings);

            // VolumeProfile_Show (Вычислять и отображать Volume Profile [Settings - Profiles])
            strSettings = VolumeProfile_Show.ToString();
            Preferences.Set("VolumeProfile_Show", strSettings);

            // DeltaProfile_Show (Вычислять и отображать Delta Profile [Settings - Profiles])
            strSettings = DeltaProfile_Show.ToString();
            Preferences.Set("DeltaProfile_Show", strSettings);

            // Profile_Data (Данные по которым считать профиль: Данные попадающие в интервал: 0 = текущий день, 1=текущая неделя, 2=календарный месяц, 3=кастомное время (пока как 00:00:00-00:00:00), 4=ручной перенос)
            strSettings = Profile_Data.ToString();
            // The stored value is the raw number that selects the profile interval. The loader has
            // to map it back to the same meanings listed above.
            Preferences.Set("Profile_Data", strSettings);

            // Custom_StartHour
            strSettings = Custom_StartHour.ToString();
            // Custom start hour and minute are saved separately, so each has to be restored before
            // a custom interval can be rebuilt.
            Preferences.Set("Custom_StartHour", strSettings);

            // Custom_StartMin
            strSettings = Custom_StartMin.ToString();
            Preferences.Set("Custom_StartMin", strSettings);

            // VolumeProfile_Histogram_Mode (Использовать режим гистограмма для Volume Profile: 0=Cluster, 1=Histogram)
            strSettings = _VolumeProfile_Histogram_Mode.ToString();
            Preferences.Set("VolumeProfile_Histogram_Mode", strSettings);

            // DeltaProfile_Histogram_Mode (Использовать режим гистограмма для Delta Profile: 0=Cluster, 1=Histogram)
            strSettings = _DeltaProfile_Histogram_Mode.ToString();
            Preferences.Set("DeltaProfile_Histogram_Mode", strSettings);


            // MarketProfileFont
            strSettings = _MarketProfileFont.ToString();
            Preferences.Set("MarketProfileFont", strSettings);

            // MarketProfileBackground
            strSettings = _MarketProfileBackground.ToString();
            Preferences.Set("MarketProfileBackground", strSettings);

            // DeltaProfileBackground
            strSettings = _DeltaProfileBackground.ToString();
            Preferences.Set("DeltaProfileBackground", strSettings);

            // ProfilePointer_Color
            strSettings = _ProfilePointer_Color.ToString();
            Preferences.Set("ProfilePointer_Color", strSettings);

            // VolumeProfile_width
            strSettings = _VolumeProfile_width.ToString();
            Preferences.Set("VolumeProfile_width", strSettings);

            // DeltaProfile_width
            strSettings = _DeltaProfile_width.ToString();
            Preferences.Set("DeltaProfile_width", strSettings);

            // Summary_Indicator_Volumes
            strSettings = Summary_Indicator_Volumes.ToString();
            Preferences.Set("Summary_Indicator_Volumes", strSettings);

            // Summary_Indicator_Delta
            strSettings = Summary_Indicator_Delta.ToString();
            Preferences.Set("Summary_Indicator_Delta", strSettings);

            // Summary_Indicator_CumDelta
            strSettings = Summary_Indicator_CumDelta.ToString();
            Preferences.Set("Summary_Indicator_CumDelta", strSettings);

            // Summary_Indicator_DeltaMinMax
            strSettings = Summary_Indicator_DeltaMinMax.ToString();
            Preferences.Set("Summary_Indicator_DeltaMinMax", strSettings);

            // Summary_Indicator_Date
            strSettings = Summary_Indicator_Date.ToString();
            Preferences.Set("Summary_Indicator_Date", strSettings);

            // TimePanel_Background (ВРЕМЕННАЯ Панель - СЕРЫЙ цвет фона под 0:00 - 23:59)
            strSettings = TimePanel_Background.ToString();
            Preferences.Set("TimePanel_Background", strSettings);

            // TimePanel_VolumeColor (ВРЕМЕННАЯ Панель - ЗЕЛЕНЫЙ цвет фона под значением объема свечи)
            strSettings = TimePanel_VolumeColor.ToString();
            Preferences.Set("TimePanel_VolumeColor", strSettings);

            // TimePanel_Separators (ВРЕМЕННАЯ Панель - ДОПОЛНИТЕЛЬНЫЕ Разделительные линии)
            strSettings = TimePanel_Separators.ToString();
            Preferences.Set("TimePanel_Separators", strSettings);

            // PricePanel_Background (ЦЕНОВАЯ Панель - СЕРЫЙ цвет фона)
            strSettings = PricePanel_Background.ToString();
            Preferences.Set("PricePanel_Background", strSettings);

            // PricePanel_FontColor (ЦЕНОВАЯ Панель - БЕЛЫЙ цвет шрифта)
            strSettings = PricePanel_FontColor.ToString();
            Preferences.Set("PricePanel_FontColor", strSettings);

            // PricePanel_CurrentPrice_Background (ЦЕНОВАЯ Панель - Фон для ЦЕНЫ)
            strSettings = PricePanel_CurrentPrice_Background.ToString();
            Preferences.Set("PricePanel_CurrentPrice_Background", strSettings);

            // PricePanel_CurrentPrice_FontColor (ЦЕНОВАЯ Панель - Цвет шрифта для ЦЕНЫ)
            strSettings = PricePanel_CurrentPrice_FontColor.ToString();
            Preferences.Set("PricePanel_CurrentPrice_FontColor", strSettings);

            // PricePanel_Separators (ЦЕНОВАЯ Панель - ДОПОЛНИТЕЛЬНЫЕ Разделительные линии)
            strSettings = PricePanel_Separators.ToString();
            Preferences.Set("PricePanel_Separators", strSettings);

            // NavigationPanel_Background (ЦВЕТ фона панели навигации)
            strSettings = NavigationPanel_Background.ToString();
            Preferences.Set("NavigationPanel_Background", strSettings);

            // NavigationPanel_Window_Background (ЦВЕТ фона окна на панели навигации)
            strSettings = NavigationPanel_Window_Background.ToString();
            Preferences.Set("NavigationPanel_Window_Background", strSettings);

            // NavigationPanel_Window_ActiveArea (ЦВЕТ фона зоны выделения на панели навигации)
            strSettings = NavigationPanel_Window_ActiveArea.ToString();
            Preferences.Set("NavigationPanel_Window_ActiveArea", strSettings);

            // NagivationPanel_Window_ActiveRect (ЦВЕТ фона кнопок лево/право)
            strSettings = NavigationPanel_Window_ActiveRect.ToString();
            // The key is spelled "NagivationPanel" while the property is NavigationPanel. Values
            // already saved exist only under this spelling, so the loader must use it as written.
            Preferences.Set("NagivationPanel_Window_ActiveRect", strSettings);

            // NavigationPanel_Chart_Color (ЦВЕТ свечей на панели навигации)
            strSettings = NavigationPanel_Chart_Color.ToString();
            Preferences.Set("NavigationPanel_Chart_Color", strSettings);

            // Height NavigationPanel [settings - Geometry]
            strSettings = NavigationPanelHeight.ToString();
            // The key adds an underscore that the property name lacks. Lookups must use
            // "NavigationPanel_Height", not the property name.
            Preferences.Set("NavigationPanel_Height", strSettings);

            // Reset_CumDelta_NewDay (Сбрасывать/Не Сбрасывать Кумулятивную Синюю линию в начале нового дня [Settings - Delta Zone])
            strSettings = _Reset_CumDelta_NewDay.ToString();
            Preferences.Set("Reset_CumDelta_NewDay", strSettings);

            // Reset_CumDelta_NewWeek (Сбрасывать/Не Сбрасывать Кумулятивную Синюю линию в начале новой недели [Settings - Delta Zone])
            strSettings = _Reset_CumDelta_NewWeek.ToString();
            Preferences.Set("Reset_CumDelta_NewWeek", strSettings);

            // Reached only if every write above returned normally. dialog is false, so only the
            // single OK button is offered.
            Alert("Save Settings", "Settings were successfuly saved", "", false);
        }
        catch
        {
        }

    }

    /// <summary>
    /// Shows the in-page alert overlay. With dialog false it offers one OK button that just closes
    /// it. With dialog true it offers OK and Cancel, and OK goes on to run
    /// DefaultProfileButton_OK_Click.
    /// </summary>
    public void Alert(string Title, string Text1, string Text2 = "", bool dialog = false)
    {
        AlertTitle.Text = Title;
        AlertText1.Text = Text1;
        // Text2 defaults to an empty string, so a call without it clears any second line left over
        // from an earlier alert.
        AlertText2.Text = Text2;
        // All three buttons are hidden first so that buttons from a previous alert or dialog never
        // stay visible. Only the set chosen below is then shown.
        AlertOkButton.IsVisible = false;
        DialogOkButton.IsVisible = false;
        DialogCancelButton.IsVisible = false;
        if (dialog == false)
        {
            AlertOkButton.IsVisible = true;
        }
        else
        {
            DialogOkButton.IsVisible = true;
            DialogCancelButton.IsVisible = true;
        }
        // The overlay is made visible last, after texts and buttons are set, so it never appears
        // with stale content.
        AlertDisplay.IsVisible = true;
    }

    /// <summary>
    /// Plain alerts carry no action, so OK only closes the overlay.
    /// </summary>
    private void AlertOkButton_Clicked(object sender, EventArgs e)
    {
        AlertDisplay.IsVisible = false;
    }

    private void DialogOkButton_Clicked(object sender, EventArgs e)
    {
        // The overlay is hidden before the action runs. If DefaultProfileButton_OK_Click raises a
        // new Alert, that alert stays visible instead of being closed by this handler.
        AlertDisplay.IsVisible = false;
        DefaultProfileButton_OK_Click();
    }

}
