/*
 * Drives the Market Profile settings page. Its menu click resets the other About panels, moves
 * ActiveMenuPoint, fills the page and shows it. MarketProfileColorSettings loads the volume and
 * delta profile options, start time, colours and widths into the controls, then calls
 * MarketProfileRestoreButtonState. That method compares thirteen current values with their
 * defaults and shows the restore button only if one differs. The restore button hands its work to
 * MarketProfileResetSettings.
 */
namespace TorraVia;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Обработка кнопки Market Profile
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MarketProfileButton_Click(object sender, EventArgs e)
    {
        //Сброс всех кнопок About и скрытие настроек по-умолчению
        //Сбросить все кнопки и настройки в свойствах по-умолчанию
        AboutButtonsDefaultFalse();
        //Определить активное меню о пакете
        ActiveMenuPoint.Margin = new Thickness(8, 253, 0, 0);
        //Вызов функции генерирования списка цветов
        MarketProfileColorSettings();
        //Показать настройки выбранного пункта
        MarketProfileSettings.IsVisible = true;
    }

    private void MarketProfileRestoreButton_Click(object sender, EventArgs e)
    {
        //Восстановление для MarketProfiles всех настроек по-умолчанию
        MarketProfileResetSettings();
    }

    //Проверка изменений в интерфейсе пользователя 
    public void MarketProfileRestoreButtonState()
    {
        // Accumulated with |= over every pair, so any single mismatch, such as VolumeProfile_width
        // differing from _VolumeProfile_width, makes the result true.
        bool changed = false;

        changed |= !(VolumeProfile_Show_onTheChart == VolumeProfile_Show);
        changed |= !(DeltaProfile_Show_onTheChart == DeltaProfile_Show);
        changed |= !(ProfilePeriod == Profile_Data);
        changed |= !(CustomStartHour == Custom_StartHour);
        changed |= !(CustomStartMin == Custom_StartMin);
        changed |= !(VolumeProfile_Histogram_Mode == _VolumeProfile_Histogram_Mode);
        changed |= !(DeltaProfile_Histogram_Mode == _DeltaProfile_Histogram_Mode);
        changed |= !(MarketProfileBackground == _MarketProfileBackground);
        changed |= !(MarketProfileFont == _MarketProfileFont);
        changed |= !(DeltaProfileBackground == _DeltaProfileBackground);
        changed |= !(ProfilePointer_Color == _ProfilePointer_Color);
        changed |= !(VolumeProfile_width == _VolumeProfile_width);
        changed |= !(DeltaProfile_width == _DeltaProfile_width);

        // Visibility is set only when the button reference is not null;
        // MarketProfileSettings_Changed is set either way.
        if (MarketProfileRestoreButton != null)
        {
            MarketProfileRestoreButton.IsVisible = changed;
        }
        MarketProfileSettings_Changed = changed;
    }


    /// <summary>
    /// Функция установки значений и цветов в меню настроек  Market Profile
    /// </summary>
    public void MarketProfileColorSettings()
    {
        //Установка настроек для Market Profile
        Settings_VolumeProfile_Show.SelectedIndex = VolumeProfile_Show_onTheChart == true ? 0 : 1;
        // Boolean options map true to index 0 and false to index 1, the same convention used for
        // the histogram modes below.
        Settings_DeltaProfile_Show.SelectedIndex = DeltaProfile_Show_onTheChart == true ? 0 : 1;
        // Converts ProfilePeriod to a list index by subtracting one and capping at 3:
        // ProfilePeriod 1 gives index 0, 4 gives 3, and 7 gives 6, which is above 3, so it also
        // becomes 3. Only the upper end is capped.
        Settings_Profile_Data.SelectedIndex = ProfilePeriod - 1 > 3 ? 3 : ProfilePeriod - 1;
        Settings_Custom_StartHour.Text = CustomStartHour.ToString();
        Settings_Custom_StartMin.Text = CustomStartMin.ToString();
        Settings_VolumeProfile_HistogramMode.SelectedIndex = VolumeProfile_Histogram_Mode == true ? 0 : 1;
        Settings_DeltaProfile_HistogramMode.SelectedIndex = DeltaProfile_Histogram_Mode == true ? 0 : 1;

        Settings_VolumeProfile_Background.Background = MarketProfileBackground.ToColor();
        Settings_VolumeProfile_FontColor.Background = MarketProfileFont.ToColor();
        Settings_DeltaProfile_Background.Background = DeltaProfileBackground.ToColor();
        Settings_Profile_PointerColor.Background = ProfilePointer_Color.ToColor();
        // Swatches receive the same colour again as BackgroundColor after the Background brush
        // above, so both properties agree.
        Settings_VolumeProfile_Background.BackgroundColor = MarketProfileBackground.ToColor();
        Settings_VolumeProfile_FontColor.BackgroundColor = MarketProfileFont.ToColor();
        Settings_DeltaProfile_Background.BackgroundColor = DeltaProfileBackground.ToColor();
        Settings_Profile_PointerColor.BackgroundColor = ProfilePointer_Color.ToColor();

        Settings_VolumeProfile_Width.Text = VolumeProfile_width.ToString();
        Settings_DeltaProfile_Width.Text = DeltaProfile_width.ToString();

        //Окраска кнопки SettingsButton
        MarketProfileRestoreButtonState();
    }
}
