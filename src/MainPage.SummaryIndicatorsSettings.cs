namespace TorraVia;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Обработка кнопки Summary Indicators 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SummaryIndicatorsButton_Click(object sender, EventArgs e)
    {
        //Сброс всех кнопок About и скрытие настроек по-умолчению
        //Сбросить все кнопки и настройки в свойствах по-умолчанию
        AboutButtonsDefaultFalse();
        //Определить активное меню о пакете
        ActiveMenuPoint.Margin = new Thickness(8, 203, 0, 0);
        //Вызов функции генерирования списка цветов
        SummaryIndicatorsColorSettings();
        //Показать настройки выбранного пункта
        SummaryIndicatorsSettings.IsVisible = true;
    }

    //Команда кнопки о сбросе настроек в состояние по-умолчанию Summary Indicators
    private void SummaryIndicatorsSettingsButton_Click(object sender, EventArgs e)
    {
        //Применить настройки по-умолчанию
        SummaryIndicatorsResetSettings();
    }

    //Проверка изменений в интерфейсе пользователя 
    public void SummaryIndicatorsRestoreButtonState()
    {
        // With |= every comparison still runs, and one differing pair is enough to make the result
        // true. When all pairs match, the reset button is hidden.
        bool changed = false;

        // Each current setting is compared with its default. The pairs here must stay the same as
        // the pairs copied in SummaryIndicatorsResetSettings, or a reset would leave the button
        // visible, or a change would not show it.
        changed |= !(Summary_Volume == Summary_Indicator_Volumes);
        changed |= !(Summary_Delta == Summary_Indicator_Delta);
        changed |= !(Summary_CumDelta == Summary_Indicator_CumDelta);
        changed |= !(Summary_DeltaMinMax == Summary_Indicator_DeltaMinMax);
        changed |= !(Summary_Date == Summary_Indicator_Date);

        changed |= !(Workspace.PanelVolumeBG == VD_Volume_Background);
        changed |= !(Workspace.PanelDeltaBG == VD_Delta_Background);
        changed |= !(Workspace.PanelCumDeltaBG == VD_CumDelta_Background);
        changed |= !(Workspace.PanelMinDeltaBG == VD_MinDelta_Background);
        changed |= !(Workspace.PanelMaxDeltaBG == VD_MaxDelta_Background);

        changed |= !(Workspace.PanelVolumeColor == VD_Panel_Volume_FontColor);
        changed |= !(Workspace.PanelDeltaNegativeColor == VD_Panel_Delta_Negative_FontColor);
        changed |= !(Workspace.PanelDeltaPositiveColor == VD_Panel_Delta_Positive_FontColor);
        changed |= !(Workspace.PanelVDSeparator == VD_Separator);

        changed |= !(Reset_CumDelta_NewDay == _Reset_CumDelta_NewDay);
        changed |= !(Reset_CumDelta_NewWeek == _Reset_CumDelta_NewWeek);

        // The null check keeps this method from failing when the button is absent, and the flag
        // below is still updated in that case.
        if (SummaryIndicatorsSettingsButton != null)
        {
            SummaryIndicatorsSettingsButton.IsVisible = changed;
        }
        SummaryIndicatorsSettings_Changed = changed;
    }

    /// <summary>
    /// Функция установки значений и цветов в меню настроек  . 
    /// </summary>
    public void SummaryIndicatorsColorSettings()
    {
        // A true setting selects item 0 and a false setting selects item 1.
        Settings_CumDeltaResetNewDay.SelectedIndex = Reset_CumDelta_NewDay == true ? 0 : 1;
        Settings_CumDeltaResetNewWeek.SelectedIndex = Reset_CumDelta_NewWeek == true ? 0 : 1;
        // Only the value 1 selects item 0. Any other value, not just 2, selects item 1, so an
        // unexpected value shows as the second choice.
        Settings_VolumesIndicator.SelectedIndex = Summary_Volume == 1 ? 0 : 1; //1-Выключить объемы в индикаторе 2-отобразить объемы в индикаторе
        Settings_DeltaIndicator.SelectedIndex = Summary_Delta == 1 ? 0 : 1;//1-Выключить дельта объемов в индикаторе 2-отобразить дельту объемов в индикаторе
        Settings_CumDeltaIndicator.SelectedIndex = Summary_CumDelta == 1 ? 0 : 1;//1-Выключить расчет накопленной дельты в индикаторе 2-отобразить накопленную дельту объемов в индикаторе
        Settings_DeltaMinMaxIndicator.SelectedIndex = Summary_DeltaMinMax == 1 ? 0 : 1;//1-Выключить расчет дельты экстремуме в индикаторе 2-отобразить дельту в области экстремумов в индикаторе
        Settings_DateIndicator.SelectedIndex = Summary_Date == 1 ? 0 : 1;//1-Выключить отображение даты 2 - отображение даты

        //Окраска фона индикатора 
        Settings_VolumesIndicator_Background.Background = Workspace.PanelVolumeBG.ToColor();
        Settings_DeltaIndicator_Background.Background = Workspace.PanelDeltaBG.ToColor();
        Settings_CumDeltaIndicator_Background.Background = Workspace.PanelCumDeltaBG.ToColor();
        Settings_MinDeltaIndicator_Background.Background = Workspace.PanelMinDeltaBG.ToColor();
        Settings_MaxDeltaIndicator_Background.Background = Workspace.PanelMaxDeltaBG.ToColor();
        Settings_Volumes_FontColor.Background = Workspace.PanelVolumeColor.ToColor();
        Settings_DeltaNegative_FontColor.Background = Workspace.PanelDeltaNegativeColor.ToColor();
        Settings_DeltaPositive_FontColor.Background = Workspace.PanelDeltaPositiveColor.ToColor();
        Settings_Indicators_Separators.Background = Workspace.PanelVDSeparator.ToColor();

        Settings_VolumesIndicator_Background.BackgroundColor = Workspace.PanelVolumeBG.ToColor();
        Settings_DeltaIndicator_Background.BackgroundColor = Workspace.PanelDeltaBG.ToColor();
        Settings_CumDeltaIndicator_Background.BackgroundColor = Workspace.PanelCumDeltaBG.ToColor();
        Settings_MinDeltaIndicator_Background.BackgroundColor = Workspace.PanelMinDeltaBG.ToColor();
        Settings_MaxDeltaIndicator_Background.BackgroundColor = Workspace.PanelMaxDeltaBG.ToColor();
        Settings_Volumes_FontColor.BackgroundColor = Workspace.PanelVolumeColor.ToColor();
        Settings_DeltaNegative_FontColor.BackgroundColor = Workspace.PanelDeltaNegativeColor.ToColor();
        Settings_DeltaPositive_FontColor.BackgroundColor = Workspace.PanelDeltaPositiveColor.ToColor();
        Settings_Indicators_Separators.BackgroundColor = Workspace.PanelVDSeparator.ToColor();

        //Окраска кнопки SettingsButton
        SummaryIndicatorsRestoreButtonState();
    }

    /// <summary>
    /// Функция сброса пользовательских установок оформления индикатора о состоянии текущего бара и применения настроек по-умолчанию
    /// </summary>
    public void SummaryIndicatorsResetSettings()
    {
        //Начальные установки индикатора
        Summary_Volume = Summary_Indicator_Volumes;
        // After these assignments every pair compared in SummaryIndicatorsRestoreButtonState is
        // equal. The panel refresh at the end of this method therefore computes no change and
        // hides the reset button.
        Summary_Delta = Summary_Indicator_Delta;
        Summary_CumDelta = Summary_Indicator_CumDelta;
        Summary_DeltaMinMax = Summary_Indicator_DeltaMinMax;
        Summary_Date = Summary_Indicator_Date;

        //Начальные цвета индикатора Summary Indicators
        Workspace.PanelVolumeBG = VD_Volume_Background;
        Workspace.PanelDeltaBG = VD_Delta_Background;
        Workspace.PanelCumDeltaBG = VD_CumDelta_Background;
        Workspace.PanelMinDeltaBG = VD_MinDelta_Background;
        Workspace.PanelMaxDeltaBG = VD_MaxDelta_Background;
        Workspace.PanelVolumeColor = VD_Panel_Volume_FontColor;
        Workspace.PanelDeltaNegativeColor = VD_Panel_Delta_Negative_FontColor;
        Workspace.PanelDeltaPositiveColor = VD_Panel_Delta_Positive_FontColor;
        Workspace.PanelVDSeparator = VD_Separator;


        //Дополнительные настройки
        Reset_CumDelta_NewDay = _Reset_CumDelta_NewDay;
        Reset_CumDelta_NewWeek = _Reset_CumDelta_NewWeek;

        //Команды интерфейсу о применении изменений
        MainPage_Calls(2);

        //Обновление окраски цветов на панели настроек, сброшенных в состояние по-умолчанию
        SummaryIndicatorsColorSettings();
    }
}
