namespace TorraVia;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Обработка кнопки Imbalance Indicator
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ImbalanceIndicatorsButton_Click(object sender, EventArgs e)
    {
        //Сброс всех кнопок About и скрытие настроек по-умолчению
        //Сбросить все кнопки и настройки в свойствах по-умолчанию
        AboutButtonsDefaultFalse();
        //Определить активное меню о пакете
        ActiveMenuPoint.Margin = new Thickness(8, 228, 0, 0);
        //Вызов функции генерирования списка цветов
        ImbalanceIndicatorSettings();
        //Показать настройки выбранного пункта
        ImbalaceIndicatorSettings.IsVisible = true;
    }

    private void ImbalanceRestoreButton_Click(object sender, EventArgs e)
    {
        //Восстановление для Imbalanns всех настроек по-умолчанию
        ImbalanceIndicatorResetSettings();
    }

    //Проверка изменений в интерфейсе пользователя 
    public void ImbalanceRestoreButtonState()
    {
        // The restore button shows only while at least one imbalance setting differs from its
        // default. The same result is stored in ImbalanceIndicatorSettings_Changed.
        bool changed = false;

        // These checks mirror the assignments in ImbalanceIndicatorResetSettings. A setting added
        // to one must be added to the other, or a reset will not hide the button.
        changed |= !(Imbalance_Show_onTheChart == Imbalance_Show);
        changed |= !(Source_Data == Imbalance_Type_Data);
        changed |= !(Calculatemode == Imbalance_Calculate_Mode);
        changed |= !(Imbalance_Major_LowestValue == _Imbalance_Major_LowestValue);
        changed |= !(Imbalance_CustomMinorStrike == Imbalance_DefaultMinor_Value);
        changed |= !(Imbalance_CustomMajorStrike == Imbalance_DefaultMajor_Value);
        changed |= !(Imbalance_Current_RatioK == Imbalance_RatioK);
        changed |= !(Imbalance_Color_ASK == _Imbalance_Color_ASK);
        changed |= !(Imbalance_Color_BID == _Imbalance_Color_BID);
        changed |= !(Imbalance_OutBorder == _Imbalance_OutBorder);
        changed |= !(Imbalance_InBorder == _Imbalance_InBorder);
        changed |= !(Imbalance_Mark == _Imbalance_Mark);

        // The button may not exist yet when this runs, so it is only touched when present.
        if (ImbalanceRestoreButton != null)
        {
            ImbalanceRestoreButton.IsVisible = changed;
        }
        ImbalanceIndicatorSettings_Changed = changed;
    }

    /// <summary>
    /// Функция установки значений и цветов в меню настроек  ImbalanceIndicator. 
    /// </summary>
    public void ImbalanceIndicatorSettings()
    {
        //Установка настроек для Imbalance индикатора
        Settings_Imbalance_Show_OnTheChart.SelectedIndex = Imbalance_Show_onTheChart == true ? 0 : 1;
        // Any nonzero Source_Data or Calculatemode shows as the second option.
        Settings_Imbalance_TypeData.SelectedIndex = Source_Data == 0 ? 0 : 1;//0-Timeframe 1-Tick Period
        Settings_Imbalance_CalculateMode.SelectedIndex = Calculatemode == 0 ? 0 : 1;//0-Classic Calculation 1-Big Unfinished Auction
        Settings_Imbalance_CustomMinorStrike.Text = Imbalance_CustomMinorStrike.ToString();//Пользовательский минорный страйк
        Settings_Imbalance_Major_Lowest.Text = Imbalance_Major_LowestValue.ToString();//Наименьшее значение мажорного страйка
        Settings_Imbalance_CustomMinStrike.Text = Imbalance_CustomMajorStrike.ToString();//Пользовательский мажорный страйк
        Settings_Imbalance_RatioK.Text = Imbalance_Current_RatioK.ToString();//Коэффициент отношения 
        Settings_Imbalance_Color_Ask.Background = Imbalance_Color_ASK.ToColor();//Цвет покупательского давления
        Settings_Imbalance_Color_Bid.Background = Imbalance_Color_BID.ToColor();//Цвет продавце кого давления
        // Each swatch gets both Background and BackgroundColor from the same stored color.
        Settings_Imbalance_Color_Ask.BackgroundColor = Imbalance_Color_ASK.ToColor();
        Settings_Imbalance_Color_Bid.BackgroundColor = Imbalance_Color_BID.ToColor();

        Settings_Imbalance_OuterBorder.SelectedIndex = Imbalance_OutBorder == true ? 0 : 1;//0-Вкл 1-Выкл
        Settings_Imbalance_InnerBorder.SelectedIndex = Imbalance_InBorder == true ? 0 : 1;//0-Вкл 1-Выкл
        Settings_Imbalance_Mark.SelectedIndex = Imbalance_Mark == true ? 0 : 1;//0-Вкл 1-Выкл

        //Окраска кнопки SettingsButton
        ImbalanceRestoreButtonState();
    }

    /// <summary>
    /// Функция сброса пользовательских установок оформления индикатора ImbalanceIndicator и применения настроек по-умолчанию
    /// </summary>
    public void ImbalanceIndicatorResetSettings()
    {
        //Начальные установки индикатора
        Imbalance_Show_onTheChart = Imbalance_Show;
        // Each field gets the same default that ImbalanceRestoreButtonState compares it with. The
        // panel refresh at the end then finds nothing changed and hides the restore button.
        Source_Data = Imbalance_Type_Data;//0-Timeframe 1-Tick Period
        Calculatemode = Imbalance_Calculate_Mode;//0-Classic Calculation 1-Big Unfinished Auction
        Imbalance_Major_LowestValue = _Imbalance_Major_LowestValue;
        Imbalance_CustomMinorStrike = Imbalance_DefaultMinor_Value;//Пользовательский минорный страйк
        Imbalance_CustomMajorStrike = Imbalance_DefaultMajor_Value;//Пользовательский мажорный страйк
        Imbalance_Current_RatioK = Imbalance_RatioK;//Коэффициент отношения 
        Imbalance_Color_ASK = _Imbalance_Color_ASK;//Цвет покупательского давления
        Imbalance_Color_BID = _Imbalance_Color_BID;//Цвет продавце кого давления
        Imbalance_OutBorder = _Imbalance_OutBorder;//0-Вкл 1-Выкл
        Imbalance_InBorder = _Imbalance_InBorder;//0-Вкл 1-Выкл
        Imbalance_Mark = _Imbalance_Mark;//0-Вкл 1-Выкл

        //Дополнительные настройки
        Imbalance_External_Init = true;

        //Команды интерфейсу о применении изменений
        MainPage_Calls(3);

        //Обновление окраски цветов на панели настроек, сброшенных в состояние по-умолчанию
        ImbalanceIndicatorSettings();
    }
}
