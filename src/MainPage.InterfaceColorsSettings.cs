/*
 * Keeps the interface colour settings page in step with the chart's current appearance. Current
 * values live partly on Workspace (time, price and navigation panel colours and the navigation
 * panel height) and partly in the page's own horizontal, vertical and border line colour fields,
 * each paired with a default counterpart. InterfaceColorsSettings copies the current values into
 * the swatches and the height box, then calls InterfaceColorsRestoreButtonState, which compares
 * every pair and shows the restore button only when one differs. InterfaceColorsResetSettings
 * writes every default back, calls MainPage_Calls(2), and finally repaints the page through
 * InterfaceColorsSettings.
 */
namespace TorraVia;

public partial class MainPage : ContentPage
{
    //Проверка изменений в интерфейсе пользователя 
    public void InterfaceColorsRestoreButtonState()
    {
        // Starts false and is OR-ed with the negation of each current-versus-default comparison,
        // so one mismatch anywhere leaves it true; for example, if only the navigation panel
        // height differs from NavigationPanelHeight, the button is shown. The |= operator on bool
        // does not short-circuit, so every comparison still runs.
        bool changed = false;

        //TimePanel 
        changed |= !(Workspace.BackgroundColor_TimePanel == TimePanel_Background);
        // The time panel font colour is paired with the default named TimePanel_VolumeColor; the
        // reset method copies the same pair.
        changed |= !(Workspace.FontColor_TimePanel == TimePanel_VolumeColor);
        changed |= !(Workspace.Separators_TimePanel == TimePanel_Separators);

        //PricePanel
        changed |= !(Workspace.BackgroundColor_PricePanel == PricePanel_Background);
        changed |= !(Workspace.FontColor_PricePanel == PricePanel_FontColor);
        changed |= !(Workspace.Background_CurrentPrice == PricePanel_CurrentPrice_Background);
        changed |= !(Workspace.FontColor_CurrentPrice == PricePanel_CurrentPrice_FontColor);
        changed |= !(Workspace.Separators_PricePanel == PricePanel_Separators);

        //NavigationPanel
        changed |= !(Workspace.BackgroundColor_NavPanel == NavigationPanel_Background);
        // The five navigation panel colours and the panel height checked here are the same six
        // values the reset method restores.
        changed |= !(Workspace.ChartColor_NavPanel == NavigationPanel_Chart_Color);
        changed |= !(Workspace.BackgroundColor_NavWindow == NavigationPanel_Window_Background);
        changed |= !(Workspace.ActiveWindowColor_NavWindow == NavigationPanel_Window_ActiveArea);
        changed |= !(Workspace.ActiveWindowRect_NavWindow == NavigationPanel_Window_ActiveRect);
        // The height is the only non-colour value in this check, so changing it alone is enough to
        // count as a change.
        changed |= !(Workspace.NavPanelHeight == NavigationPanelHeight);

        // These eight line colours are fields of the page rather than Workspace properties, each
        // compared with the field of the same name prefixed by an underscore.
        changed |= !(Horizontal_Line_Color1 == _Horizontal_Line_Color1);
        changed |= !(Horizontal_Line_Color2 == _Horizontal_Line_Color2);
        changed |= !(Horizontal_Line_Color3 == _Horizontal_Line_Color3);
        changed |= !(Vertical_Line_Color1 == _Vertical_Line_Color1);
        changed |= !(Vertical_Line_Color2 == _Vertical_Line_Color2);
        changed |= !(Vertical_Line_Color3 == _Vertical_Line_Color3);
        changed |= !(BorderColor_HorizontalLine == _BorderColor_HorizontalLine);
        changed |= !(BorderColor_VerticalLine == _BorderColor_VerticalLine);

        // If the button reference is null, only the flag below is updated.
        if (RestoreInterfaceSettingsButtons != null)
        {
            RestoreInterfaceSettingsButtons.IsVisible = changed;
        }
        // Holds the same result as the button's visibility and is set even when the button is
        // null.
        InterfaceSettings_Changed = changed;
    }

    /// <summary>
    /// Функция установки значений и цветов в меню настроек  интерфейса пользователя.
    /// </summary>
    public void InterfaceColorsSettings()
    {
        // Each swatch receives its colour twice, first as its Background brush here and then as
        // BackgroundColor in the second block below; a new swatch has to be added to both blocks,
        // or the two properties will disagree.
        Settings_TimePanel_Background.Background = Workspace.BackgroundColor_TimePanel.ToColor();
        Settings_TimePanel_VolumeColor.Background = Workspace.FontColor_TimePanel.ToColor();
        Settings_TimePanel_Separators.Background = Workspace.Separators_TimePanel.ToColor();

        Settings_PricePanel_Background.Background = Workspace.BackgroundColor_PricePanel.ToColor();
        Settings_PricePanel_FontColor.Background = Workspace.FontColor_PricePanel.ToColor();
        Settings_PricePanel_CurrentPrice_Background.Background = Workspace.Background_CurrentPrice.ToColor();
        Settings_PricePanel_CurrentPrice_FontColor.Background = Workspace.FontColor_CurrentPrice.ToColor();
        Settings_PricePanel_Separators.Background = Workspace.Separators_PricePanel.ToColor();

        Settings_NavigationPanel_Background.Background = Workspace.BackgroundColor_NavPanel.ToColor();
        Settings_NavigationPanel_Chart_Color.Background = Workspace.ChartColor_NavPanel.ToColor();
        Settings_NavigationPanel_Window_Background.Background = Workspace.BackgroundColor_NavWindow.ToColor();
        Settings_NavigationPanel_Window_ActiveArea.Background = Workspace.ActiveWindowColor_NavWindow.ToColor();
        Settings_NavigationPanel_Window_ActiveRect.Background = Workspace.ActiveWindowRect_NavWindow.ToColor();

        //Чтение высоты навигационной панели
        Settings_NavigationPanelHeight.Text = Workspace.NavPanelHeight.ToString();

        // Line colours come from the page's fields rather than Workspace, in the same order as the
        // comparisons in InterfaceColorsRestoreButtonState.
        Settings_Horizontal_Line_Color1.Background = Horizontal_Line_Color1.ToColor();
        Settings_Horizontal_Line_Color2.Background = Horizontal_Line_Color2.ToColor();
        Settings_Horizontal_Line_Color3.Background = Horizontal_Line_Color3.ToColor();
        Settings_Vertical_Line_Color1.Background = Vertical_Line_Color1.ToColor();
        Settings_Vertical_Line_Color2.Background = Vertical_Line_Color2.ToColor();
        Settings_Vertical_Line_Color3.Background = Vertical_Line_Color3.ToColor();
        Settings_Horizontal_Border_Color.Background = BorderColor_HorizontalLine.ToColor();
        Settings_Vertical_Border_Color.Background = BorderColor_VerticalLine.ToColor();

        // Second pass over the same swatches, setting BackgroundColor from the same sources and in
        // the same order as the Background pass above.
        Settings_TimePanel_Background.BackgroundColor = Workspace.BackgroundColor_TimePanel.ToColor();
        Settings_TimePanel_VolumeColor.BackgroundColor = Workspace.FontColor_TimePanel.ToColor();
        Settings_TimePanel_Separators.BackgroundColor = Workspace.Separators_TimePanel.ToColor();

        Settings_PricePanel_Background.BackgroundColor = Workspace.BackgroundColor_PricePanel.ToColor();
        Settings_PricePanel_FontColor.BackgroundColor = Workspace.FontColor_PricePanel.ToColor();
        Settings_PricePanel_CurrentPrice_Background.BackgroundColor = Workspace.Background_CurrentPrice.ToColor();
        Settings_PricePanel_CurrentPrice_FontColor.BackgroundColor = Workspace.FontColor_CurrentPrice.ToColor();
        Settings_PricePanel_Separators.BackgroundColor = Workspace.Separators_PricePanel.ToColor();

        Settings_NavigationPanel_Background.BackgroundColor = Workspace.BackgroundColor_NavPanel.ToColor();
        Settings_NavigationPanel_Chart_Color.BackgroundColor = Workspace.ChartColor_NavPanel.ToColor();
        Settings_NavigationPanel_Window_Background.BackgroundColor = Workspace.BackgroundColor_NavWindow.ToColor();
        Settings_NavigationPanel_Window_ActiveArea.BackgroundColor = Workspace.ActiveWindowColor_NavWindow.ToColor();
        Settings_NavigationPanel_Window_ActiveRect.BackgroundColor = Workspace.ActiveWindowRect_NavWindow.ToColor();

        Settings_Horizontal_Line_Color1.BackgroundColor = Horizontal_Line_Color1.ToColor();
        Settings_Horizontal_Line_Color2.BackgroundColor = Horizontal_Line_Color2.ToColor();
        Settings_Horizontal_Line_Color3.BackgroundColor = Horizontal_Line_Color3.ToColor();
        Settings_Vertical_Line_Color1.BackgroundColor = Vertical_Line_Color1.ToColor();
        Settings_Vertical_Line_Color2.BackgroundColor = Vertical_Line_Color2.ToColor();
        Settings_Vertical_Line_Color3.BackgroundColor = Vertical_Line_Color3.ToColor();
        Settings_Horizontal_Border_Color.BackgroundColor = BorderColor_HorizontalLine.ToColor();
        // The restore button state is computed only after every swatch is set, and it compares the
        // stored values, not the swatches.
        Settings_Vertical_Border_Color.BackgroundColor = BorderColor_VerticalLine.ToColor();

        //Окраска кнопки RestoreInterfaceSettingsButton
        InterfaceColorsRestoreButtonState();
    }

    /// <summary>
    /// Функция сброса пользовательских установок оформления интерфейса и применения настроек по-умолчанию
    /// </summary>
    public void InterfaceColorsResetSettings()
    {
        //Цвет фона панели времени
        Workspace.BackgroundColor_TimePanel = TimePanel_Background;
        //Цвет шрифтов объемной информации
        Workspace.FontColor_TimePanel = TimePanel_VolumeColor;
        //Цвет временных сепараторов
        Workspace.Separators_TimePanel = TimePanel_Separators;

        //Цвет фона панели цен
        Workspace.BackgroundColor_PricePanel = PricePanel_Background;
        //Цвет шрифта котировок
        Workspace.FontColor_PricePanel = PricePanel_FontColor;
        //Цвет фона текущей цены
        Workspace.Background_CurrentPrice = PricePanel_CurrentPrice_Background;
        //Цвет шрифта текущей цены
        Workspace.FontColor_CurrentPrice = PricePanel_CurrentPrice_FontColor;
        //Цвет сепараторов в панели цен
        Workspace.Separators_PricePanel = PricePanel_Separators;

        //Цвет фона навигационной панели
        Workspace.BackgroundColor_NavPanel = NavigationPanel_Background;
        //Цвет графика цен в навигационной панели
        Workspace.ChartColor_NavPanel = NavigationPanel_Chart_Color;
        //Цвет фона навигационного окна
        Workspace.BackgroundColor_NavWindow = NavigationPanel_Window_Background;
        //Цвет активной области навигационного окна
        Workspace.ActiveWindowColor_NavWindow = NavigationPanel_Window_ActiveArea;
        //Цвет активного прямоугольника навигационного окна
        Workspace.ActiveWindowRect_NavWindow = NavigationPanel_Window_ActiveRect;
        //Применить высоту навигационной панели по-умолчанию
        Workspace.NavPanelHeight = NavigationPanelHeight;


        //Цвет горизонтальных уровней   
        Horizontal_Line_Color1 = _Horizontal_Line_Color1;
        Horizontal_Line_Color2 = _Horizontal_Line_Color2;
        Horizontal_Line_Color3 = _Horizontal_Line_Color3;

        //Цвет вертикальных уровней   
        Vertical_Line_Color1 = _Vertical_Line_Color1;
        Vertical_Line_Color2 = _Vertical_Line_Color2;
        Vertical_Line_Color3 = _Vertical_Line_Color3;

        //Окраска границ горизонтальных и вертикальных линий
        BorderColor_HorizontalLine = _BorderColor_HorizontalLine;//Границы горизонтальных линий
        // Every default has to be assigned before InterfaceColorsSettings runs at the end, because
        // that method repaints the swatches from these same fields and then compares them with
        // their defaults; with every pair just copied, the check normally finds no change and
        // hides the restore button.
        BorderColor_VerticalLine = _BorderColor_VerticalLine;//Границы вертикальных линий

        //Команды интерфейсу о применении изменений
        MainPage_Calls(2);

        //Обновить цветовую навигацию
        InterfaceColorsSettings();
    }
}
