using Microsoft.Maui.Controls.Shapes;
using System.Buffers.Text;
using Microsoft.Maui.Graphics.Platform;
using System.Drawing;
using System.Text.Json;
#if IOS || MACCATALYST
using Microsoft.Maui.Graphics.Platform;
using System.Runtime.Intrinsics.X86;
#endif
namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        //обработчик события разворачивания (или изменения размера) окна.
        private void TorraVia_SizeChanged(object sender, EventArgs e)
        {
            if (CalendarObject.IsVisible)
            {
                CalendarObject.Margin = new Thickness(0, Bg.Height - 240, 0, 0);
            }
        }
        //функция вывода уведомление об отказе в доступе.
        public void AccessDenied_Layers()
        {
            BasicAbout.IsVisible = false;
            HowToUseTorraVia.IsVisible = false;
            AccessDeniedAbsoluteLayout.IsVisible = true;
        }
        //проследовать к регистрации на сайте.
        private async void ProceedToRegistration_Clicked(object sender, EventArgs e)
        {
            await Browser.Default.OpenAsync("https://account.example/", BrowserLaunchMode.SystemPreferred);
        }
        //проследовать к депозиту на сайте.
        private async void ProceedToDeposit_Clicked(object sender, EventArgs e)
        {
            await Browser.Default.OpenAsync("https://account.example/shop", BrowserLaunchMode.SystemPreferred);
        }
        //ссылка на получение Индикатора EvraLor на некоторых ОС.
        private void OpenAuthorizer_Clicked(object sender, EventArgs e)
        {
            Authorizer_PreviewMouseUp(sender, e);
        }
        //функция вывода начального уведомления с маркетинговыми преимуществами.
        public void StartLayers()
        {
            AccessDeniedAbsoluteLayout.IsVisible = false;
            BasicAbout.IsVisible = true;
            HowToUseTorraVia.IsVisible = false;
        }
        //обработчик события нажатия на кнопку "найти простой способ установки".
        private void HowToStartOpen(object sender, EventArgs e)
        {
            AccessDeniedAbsoluteLayout.IsVisible = false;
            BasicAbout.IsVisible = false;
            HowToUseTorraVia.IsVisible = true;
        }
        //функция отображения окна с общими настройками.
        public void Settings()
        {
            AboutButtonsDefaultFalse();
            LoadSave.IsVisible = true;
            ActiveMenuPoint.Margin = new Thickness(8, 278, 0, 0);
        }
        //предварительное скрытие всех окон настроек.
        public void AboutButtonsDefaultFalse()
        {
            CommongSettings.IsVisible = false;
            ChartColorSettings.IsVisible = false;
            InterfaceSettings.IsVisible = false;
            SummaryIndicatorsSettings.IsVisible = false;
            ImbalaceIndicatorSettings.IsVisible = false;
            MarketProfileSettings.IsVisible = false;
            LoadSave.IsVisible = false;
            Help.IsVisible = false;
            KeyboardSettings.IsVisible = false;
        }
        //обработчик события нажатия на кнопку " вызова общего окна настроек".
        private void AboutButton_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();
            ActiveMenuPoint.Margin = new Thickness(8, 128, 0, 0);
            CommonSettings();
            CommongSettings.IsVisible = true;
        }
        //обработчик события нажатия на кнопку "сброса настроек".
        private void CommonRestoreButton_Click(object sender, EventArgs e)
        {
            CommonResetSettings();
        }
        //общие настройки.
        public void CommonSettings()
        {
            //различные настройки.
            if (MetaTrader_GMT == "AUTO")
            {
                //автоматический режим.
                Settings_MetaTrader_GMT.SelectedIndex = 0;
            }
            else
            {
                try
                {
                    int gmtOffset = Convert.ToInt32(MetaTrader_GMT);
                    if (gmtOffset >= -12 && gmtOffset <= 12)
                    {
                        //допустимый диапазон сдвига времени.
                        Settings_MetaTrader_GMT.SelectedIndex = gmtOffset + 13;
                    }
                }
                catch
                {
                    Settings_MetaTrader_GMT.SelectedIndex = -1;
                }
            }
            switch (ChartType)
            {
                case 1:
                    {
                        Settings_ChartType.SelectedIndex = 0;
                    }
                    break;
                case 2:
                    {
                        Settings_ChartType.SelectedIndex = 1;
                    }
                    break;
                case 3:
                    {
                        Settings_ChartType.SelectedIndex = 2;
                    }
                    break;
                case 4:
                    {
                        Settings_ChartType.SelectedIndex = 3;
                    }
                    break;
                case 6:
                    {
                        Settings_ChartType.SelectedIndex = 4;
                    }
                    break;
                case 7:
                    {
                        Settings_ChartType.SelectedIndex = 5;
                    }
                    break;
                case 8:
                    {
                        Settings_ChartType.SelectedIndex = 6;
                    }
                    break;
                case 9:
                    {
                        Settings_ChartType.SelectedIndex = 7;
                    }
                    break;
            }
            // Базовый процент переломных уровней.
            Settings_TopPercent.Text = Workspace.TopPercent.ToString();
            // Базовый процент крупных уровней.
            Settings_MajorPercent.Text = Workspace.MajorPercent.ToString();
            // Базовый процент значительных уровней.
            Settings_MinorPercent.Text = Workspace.MinorPercent.ToString();
            // Корректирующий коэффициент порогов перебалансировки.
            Settings_TopValue_Koef.Text = Workspace.TopValue_k.ToString();
            //detect and display Cluster open/close COT watermarks
            if (COT)
            {
                Settings_COT.SelectedIndex = 0;
            }
            else
            {
                Settings_COT.SelectedIndex = 1;
            }
            Settings_COT_Color.Background = COT_Color.ToColor();
            Settings_COT_Color.BackgroundColor = COT_Color.ToColor();
            Settings_COT_Border.Background = COT_Border.ToColor();
            Settings_COT_Border.BackgroundColor = COT_Border.ToColor();
            // Default chart timeframe in minutes
            Settings_TimeFrame_in_Minutes.Text = TimeFrame_in_Minutes.ToString();
            // Cluster Tick Multiplier.
            Settings_ChartTickMultiplier.Text = Workspace.TickMultiplier.ToString();
            // Cluster Horizontal Zooming.
            Settings_ChartCellWidthZoom.Text = Workspace.HorizontZoom.ToString();
            // Cluster Vertical Zooming.
            Settings_ChartCellHeightZoom.Text = Workspace.VerticalZoom.ToString();
            // Cluster Font Size Zooming.
            Settings_ChartCellFontZoom.Text = Workspace.FontSize.ToString();
            //detect and display Cluster maximize behaviour
            if (Maximize_Mode)
            {
                Settings_Maximize_Mode.SelectedIndex = 0;
            }
            else
            {
                Settings_Maximize_Mode.SelectedIndex = 1;
            }
            // Cluster online refresh interval.
            Settings_Online_Bar.Text = Online_Bar.ToString();
            //detect and display reverse 6C/USDCAD status.
            if (Reverse_6C_to_USDCAD)
            {
                Settings_Reverse_6C_to_USDCAD.SelectedIndex = 0;
            }
            else
            {
                Settings_Reverse_6C_to_USDCAD.SelectedIndex = 1;
            }
            //detect and display reverse 6J/USDJPY status.
            if (Reverse_6J_to_USDJPY)
            {
                Settings_Reverse_6J_to_USDJPY.SelectedIndex = 0;
            }
            else
            {
                Settings_Reverse_6J_to_USDJPY.SelectedIndex = 1;
            }
            //detect and display reverse 6M/USDMXN status.
            if (Reverse_6M_to_USDMXN)
            {
                Settings_Reverse_6M_to_USDMXN.SelectedIndex = 0;
            }
            else
            {
                Settings_Reverse_6M_to_USDMXN.SelectedIndex = 1;
            }
            //detect and display reverse 6S/USDCHF status.
            if (Reverse_6S_to_USDCHF)
            {
                Settings_Reverse_6S_to_USDCHF.SelectedIndex = 0;
            }
            else
            {
                Settings_Reverse_6S_to_USDCHF.SelectedIndex = 1;
            }
            CommonApplyButton.IsVisible = false;
            CommonRestoreButtonState();
        }
        //функция определения статуса кнопки сброса общих настроек.
        public void CommonRestoreButtonState()
        {
            bool _SETTINGS_CHANGED = false;
            CommonApplyButtonState();
            _SETTINGS_CHANGED |= CommonGlobal_Changed;
            _SETTINGS_CHANGED |= MetaTrader_GMT != _MetaTrader_GMT;
            _SETTINGS_CHANGED |= !(ChartType == _ChartType);
            // Базовый процент переломных уровней.
            _SETTINGS_CHANGED |= !(Workspace.TopPercent == TopPercent);
            // Базовый процент крупных уровней.
            _SETTINGS_CHANGED |= !(Workspace.MajorPercent == MajorPercent);
            // Базовый процент значительных уровней.
            _SETTINGS_CHANGED |= !(Workspace.MinorPercent == MinorPercent);
            // Корректирующий коэффициент порогов перебалансировки
            _SETTINGS_CHANGED |= !(Workspace.TopValue_k == TopValue_koef);
            _SETTINGS_CHANGED |= !(COT == _COT);
            _SETTINGS_CHANGED |= !(COT_Color == _COT_Color);
            _SETTINGS_CHANGED |= !(COT_Border == _COT_Border);
            // Cluster Tick Multiplier.
            _SETTINGS_CHANGED |= !(Workspace.TickMultiplier == ChartTickMultiplier);
            // Cluster Horizontal Zooming.
            _SETTINGS_CHANGED |= !(Workspace.HorizontZoom == ChartCellWidthZoom);
            // Cluster Vertical Zooming.
            _SETTINGS_CHANGED |= !(Workspace.VerticalZoom == ChartCellHeightZoom);
            // Cluster Font Size Zooming.
            _SETTINGS_CHANGED |= !(Workspace.FontSize == ChartCellFontZoom);
            _SETTINGS_CHANGED |= !(Online_Bar == _Online_Bar);
            _SETTINGS_CHANGED |= !(TimeFrame_in_Minutes == _TimeFrame_in_Minutes);
            _SETTINGS_CHANGED |= !(Maximize_Mode == _Maximize_Mode);
            _SETTINGS_CHANGED |= !(Reverse_6C_to_USDCAD == _Reverse_6C_to_USDCAD);
            _SETTINGS_CHANGED |= !(Reverse_6J_to_USDJPY == _Reverse_6J_to_USDJPY);
            _SETTINGS_CHANGED |= !(Reverse_6M_to_USDMXN == _Reverse_6M_to_USDMXN);
            _SETTINGS_CHANGED |= !(Reverse_6S_to_USDCHF == _Reverse_6S_to_USDCHF);
            if (CommonRestoreButton != null)
            {
                CommonRestoreButton.IsVisible = _SETTINGS_CHANGED;
            }
            CommonSettings_Changed = _SETTINGS_CHANGED;
        }
        //функция возврата настроек на позиции по умолчанию.
        public void CommonResetSettings()
        {
            // MetaTrader_GMT
            if (_MetaTrader_GMT == "AUTO")
            {
                //автоматический режим.
                Settings_MetaTrader_GMT.SelectedIndex = 0;
            }
            else
            {
                try
                {
                    int gmtOffset = Convert.ToInt32(_MetaTrader_GMT);
                    if (gmtOffset >= -12 && gmtOffset <= 12)
                    {
                        //допустимый диапазон сдвига времени.
                        Settings_MetaTrader_GMT.SelectedIndex = gmtOffset + 13;
                    }
                }
                catch
                {
                    Settings_MetaTrader_GMT.SelectedIndex = 0;
                }
            }
            // ChartType
            switch (_ChartType)
            {
                case 1:
                    {
                        Settings_ChartType.SelectedIndex = 0;
                    }
                    break;
                case 2:
                    {
                        Settings_ChartType.SelectedIndex = 1;
                    }
                    break;
                case 3:
                    {
                        Settings_ChartType.SelectedIndex = 2;
                    }
                    break;
                case 4:
                    {
                        Settings_ChartType.SelectedIndex = 3;
                    }
                    break;
                case 6:
                    {
                        Settings_ChartType.SelectedIndex = 4;
                    }
                    break;
                case 7:
                    {
                        Settings_ChartType.SelectedIndex = 5;
                    }
                    break;
                case 8:
                    {
                        Settings_ChartType.SelectedIndex = 6;
                    }
                    break;
                case 9:
                    {
                        Settings_ChartType.SelectedIndex = 7;
                    }
                    break;
            }
            int CustomCalls_CommonSet = 11;
            // Базовый процент переломных уровней.
            Workspace.TopPercent = TopPercent;
            // Базовый процент крупных уровней.
            Workspace.MajorPercent = MajorPercent;
            // Базовый процент значительных уровней.
            Workspace.MinorPercent = MinorPercent;
            // Корректирующий коэффициент порогов перебалансировки
            Workspace.TopValue_k = TopValue_koef;
            //detect and display Cluster open/close COT watermarks
            COT = _COT;
            COT_Color = _COT_Color;
            COT_Border = _COT_Border;
            // Cluster Tick Multiplier.
            if (Workspace.TickMultiplier != ChartTickMultiplier)
            {
                Workspace.TickMultiplier = ChartTickMultiplier;
                CustomCalls_CommonSet |= SET_PRESSUP;
            }
            // Cluster Horizontal Zooming.
            if (Workspace.HorizontZoom != ChartCellWidthZoom)
            {
                Workspace.HorizontZoom = ChartCellWidthZoom;
                CustomCalls_CommonSet |= 16;
            }
            // Cluster Vertical Zooming.
            if (Workspace.VerticalZoom != ChartCellHeightZoom)
            {
                Workspace.VerticalZoom = ChartCellHeightZoom;
                CustomCalls_CommonSet |= SET_VZOOMUP;
            }
            // Cluster Font Size Zooming.
            Workspace.FontSize = ChartCellFontZoom;
            // Default chart timeframe in minutes
            TimeFrame_in_Minutes = _TimeFrame_in_Minutes;
            // Cluster maximize behaviour
            Maximize_Mode = _Maximize_Mode;
            // Cluster online refresh interval.
            Online_Bar = _Online_Bar;
            //detect and display reverse 6C/USDCAD status.
            Reverse_6C_to_USDCAD = _Reverse_6C_to_USDCAD;
            //detect and display reverse 6J/USDJPY status.
            Reverse_6J_to_USDJPY = _Reverse_6J_to_USDJPY;
            //detect and display reverse 6M/USDMXN status.
            Reverse_6M_to_USDMXN = _Reverse_6M_to_USDMXN;
            //detect and display reverse 6S/USDCHF status.
            Reverse_6S_to_USDCHF = _Reverse_6S_to_USDCHF;
            MainPage_Calls(CustomCalls_CommonSet | 1 | 2);
            CommonSettings();
        }
        //функция определения статуса кнопки применения общих настроек.
        public void CommonApplyButtonState()
        {
            bool _GLOBAL_SETTINGS_CHANGED = false;
            _GLOBAL_SETTINGS_CHANGED |= !(ChartType == _ChartType);
            _GLOBAL_SETTINGS_CHANGED |= !(TimeFrame_in_Minutes == _TimeFrame_in_Minutes);
            _GLOBAL_SETTINGS_CHANGED |= MetaTrader_GMT != _MetaTrader_GMT;
            _GLOBAL_SETTINGS_CHANGED |= !(Reverse_6C_to_USDCAD == _Reverse_6C_to_USDCAD);
            _GLOBAL_SETTINGS_CHANGED |= !(Reverse_6J_to_USDJPY == _Reverse_6J_to_USDJPY);
            _GLOBAL_SETTINGS_CHANGED |= !(Reverse_6M_to_USDMXN == _Reverse_6M_to_USDMXN);
            _GLOBAL_SETTINGS_CHANGED |= !(Reverse_6S_to_USDCHF == _Reverse_6S_to_USDCHF);
            if (CommonApplyButton != null)
            {
                CommonApplyButton.IsVisible = _GLOBAL_SETTINGS_CHANGED;
            }
            CommonGlobal_Changed = _GLOBAL_SETTINGS_CHANGED;
        }
        //обработчик события нажатия на кнопку "вызова окна настроек цветовой схемы чарта".
        private void ButtonAccess_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();
            ActiveMenuPoint.Margin = new Thickness(8, 153, 0, 0);
            ChartColorsSettings();
            ChartColorSettings.IsVisible = true;
        }
        private void RestoreChartColorButton_Click(object sender, EventArgs e)
        {
            ChartColorResetSettings();
        }
        //функция определения статуса кнопки сброса настроек цветов.
        public void ChartColorsRestoreButtonState()
        {
            bool _ChartColorsSettings_Changed = false;
            _ChartColorsSettings_Changed |= !(Cluster_Bull_Color == Workspace.BullColor);
            _ChartColorsSettings_Changed |= !(Cluster_Bear_Color == Workspace.BearColor);
            _ChartColorsSettings_Changed |= !(Cluster_Shadow_Color == Workspace.ShadowColor);
            _ChartColorsSettings_Changed |= !(Workspace.BackgroundColor == Background_Color);
            _ChartColorsSettings_Changed |= !(Workspace.ClusterBackground == Cluster_LowV_Background);
            _ChartColorsSettings_Changed |= !(Workspace.ClusterFontColor == Cluster_LowV_FontColor);
            _ChartColorsSettings_Changed |= !(Workspace.BackgroundVColor_Minor == Cluster_MinorV_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontVColor_MinorMajor == Cluster_Minor_Major_FontColor);
            _ChartColorsSettings_Changed |= !(Workspace.BackgroundVColor_Major == Cluster_MajorV_Background);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundVColor_AboveMajor == Cluster_AboveMajorV_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontVColor_AboveMajor == Cluster_Above_Major_FontColor);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundVColor_TopMajor == Cluster_TopV_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontVColor_TopMajor == Cluster_Top_Major_FontColor);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundDeltaNMaxColor == EvraLor_NMax_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontDeltaNMaxColor == EvraLor_NMax_FontColor);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundDeltaNColor == EvraLor_Negative_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontDeltaNColor == EvraLor_Negative_FontColor);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundDeltaPColor == EvraLor_Positive_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontDeltaPColor == EvraLor_Positive_FontColor);

            _ChartColorsSettings_Changed |= !(Workspace.BackgroundDeltaPMaxColor == EvraLor_PMax_Background);
            _ChartColorsSettings_Changed |= !(Workspace.FontDeltaPMaxColor == EvraLor_PMax_FontColor);

            _ChartColorsSettings_Changed |= !(MarkOpenClose == _MarkOpenClose);

            _ChartColorsSettings_Changed |= !(Workspace.FontVBold_MinorMajor == Cluster_Minor_Major_Font_Bold);
            _ChartColorsSettings_Changed |= !(Workspace.FontVBold_AboveMajor == Cluster_Above_Major_Font_Bold);
            _ChartColorsSettings_Changed |= !(Workspace.FontVBold_TopMajor == Cluster_TopV_Font_Bold);
            _ChartColorsSettings_Changed |= !(Workspace.FontDBold_Positive == EvraLor_Positive_FontBold);
            _ChartColorsSettings_Changed |= !(Workspace.FontDBold_Negative == EvraLor_Negative_FontBold);
            if (RestoreChartColorButton != null)
            {
                RestoreChartColorButton.IsVisible = _ChartColorsSettings_Changed;
            }
            ChartColorsSettings_Changed = _ChartColorsSettings_Changed;
        }
        //функция установки начальных значений ручных настроек.
        public void ChartColorsSettings()
        {
            Settings_Cluster_Bull_Color.Background = Workspace.BullColor.ToColor();
            Settings_Cluster_Bear_Color.Background = Workspace.BearColor.ToColor();
            Settings_Cluster_Shadow_Color.Background = Workspace.ShadowColor.ToColor();
            Settings_Background_Color.Background = Workspace.BackgroundColor.ToColor();
            Settings_LowV_Background.Background = Workspace.ClusterBackground.ToColor();
            Settings_LowV_Font.Background = Workspace.ClusterFontColor.ToColor();
            Settings_MinorV_Background.Background = Workspace.BackgroundVColor_Minor.ToColor();
            Settings_MinorV_Font.Background = Workspace.FontVColor_MinorMajor.ToColor();

            Settings_MajorV_Background.Background = Workspace.BackgroundVColor_Major.ToColor();

            Settings_AboveMajorV_Background.Background = Workspace.BackgroundVColor_AboveMajor.ToColor();
            Settings_AboveMajorV_Font.Background = Workspace.FontVColor_AboveMajor.ToColor();
            Settings_TopV_Background.Background = Workspace.BackgroundVColor_TopMajor.ToColor();
            Settings_TopV_Font.Background = Workspace.FontVColor_TopMajor.ToColor();
            Settings_EvraLor_NMax_Background.Background = Workspace.BackgroundDeltaNMaxColor.ToColor();
            Settings_EvraLor_NMax_Font.Background = Workspace.FontDeltaNMaxColor.ToColor();
            Settings_EvraLor_Negative_Background.Background = Workspace.BackgroundDeltaNColor.ToColor();
            Settings_EvraLor_Negative_Font.Background = Workspace.FontDeltaNColor.ToColor();
            Settings_EvraLor_Positive_Background.Background = Workspace.BackgroundDeltaPColor.ToColor();
            Settings_EvraLor_Positive_Font.Background = Workspace.FontDeltaPColor.ToColor();
            Settings_EvraLor_PMax_Background.Background = Workspace.BackgroundDeltaPMaxColor.ToColor();
            Settings_EvraLor_PMax_Font.Background = Workspace.FontDeltaPMaxColor.ToColor();
            Settings_Cluster_Bull_Color.BackgroundColor = Workspace.BullColor.ToColor();
            Settings_Cluster_Bear_Color.BackgroundColor = Workspace.BearColor.ToColor();
            Settings_Cluster_Shadow_Color.BackgroundColor = Workspace.ShadowColor.ToColor();
            Settings_Background_Color.BackgroundColor = Workspace.BackgroundColor.ToColor();
            Settings_LowV_Background.BackgroundColor = Workspace.ClusterBackground.ToColor();
            Settings_LowV_Font.BackgroundColor = Workspace.ClusterFontColor.ToColor();
            Settings_MinorV_Background.BackgroundColor = Workspace.BackgroundVColor_Minor.ToColor();
            Settings_MinorV_Font.BackgroundColor = Workspace.FontVColor_MinorMajor.ToColor();

            Settings_MajorV_Background.BackgroundColor = Workspace.BackgroundVColor_Major.ToColor();

            Settings_AboveMajorV_Background.BackgroundColor = Workspace.BackgroundVColor_AboveMajor.ToColor();
            Settings_AboveMajorV_Font.BackgroundColor = Workspace.FontVColor_AboveMajor.ToColor();
            Settings_TopV_Background.BackgroundColor = Workspace.BackgroundVColor_TopMajor.ToColor();
            Settings_TopV_Font.BackgroundColor = Workspace.FontVColor_TopMajor.ToColor();
            Settings_EvraLor_NMax_Background.BackgroundColor = Workspace.BackgroundDeltaNMaxColor.ToColor();
            Settings_EvraLor_NMax_Font.BackgroundColor = Workspace.FontDeltaNMaxColor.ToColor();
            Settings_EvraLor_Negative_Background.BackgroundColor = Workspace.BackgroundDeltaNColor.ToColor();
            Settings_EvraLor_Negative_Font.BackgroundColor = Workspace.FontDeltaNColor.ToColor();
            Settings_EvraLor_Positive_Background.BackgroundColor = Workspace.BackgroundDeltaPColor.ToColor();
            Settings_EvraLor_Positive_Font.BackgroundColor = Workspace.FontDeltaPColor.ToColor();
            Settings_EvraLor_PMax_Background.BackgroundColor = Workspace.BackgroundDeltaPMaxColor.ToColor();
            Settings_EvraLor_PMax_Font.BackgroundColor = Workspace.FontDeltaPMaxColor.ToColor();
            // Unique market cluster price levels quiener mark.
            Settings_MarkOpenClose.SelectedIndex = MarkOpenClose;
            if (Workspace.FontVBold_MinorMajor == true)
            {
                Settings_Cluster_Minor_Major_Font_Bold.SelectedIndex = 1;
            }
            else
            {
                Settings_Cluster_Minor_Major_Font_Bold.SelectedIndex = 0;
            }
            if (Workspace.FontVBold_AboveMajor == true)
            {
                Settings_Cluster_Above_Major_Font_Bold.SelectedIndex = 1;
            }
            else
            {
                Settings_Cluster_Above_Major_Font_Bold.SelectedIndex = 0;
            }
            if (Workspace.FontVBold_TopMajor == true)
            {
                Settings_TopV_Font_Bold.SelectedIndex = 1;
            }
            else
            {
                Settings_TopV_Font_Bold.SelectedIndex = 0;
            }
            if (Workspace.FontDBold_Negative == true)
            {
                Settings_EvraLor_Negative_FontBold.SelectedIndex = 1;
            }
            else
            {
                Settings_EvraLor_Negative_FontBold.SelectedIndex = 0;
            }
            if (Workspace.FontDBold_Positive == true)
            {
                Settings_EvraLor_Positive_FontBold.SelectedIndex = 1;
            }
            else
            {
                Settings_EvraLor_Positive_FontBold.SelectedIndex = 0;
            }
            ChartColorsRestoreButtonState();
        }
        //функция возврата настроек цветовой схемы чарта на позиции по умолчанию.
        public void ChartColorResetSettings()
        {
            Workspace.BullColor = Cluster_Bull_Color;
            Workspace.BearColor = Cluster_Bear_Color;
            Workspace.ShadowColor = Cluster_Shadow_Color;
            Workspace.BackgroundColor = Background_Color;
            Workspace.ClusterBackground = Cluster_LowV_Background;
            Workspace.ClusterFontColor = Cluster_LowV_FontColor;
            Workspace.BackgroundVColor_Minor = Cluster_MinorV_Background;
            Workspace.FontVColor_MinorMajor = Cluster_Minor_Major_FontColor;

            Workspace.BackgroundVColor_Major = Cluster_MajorV_Background;
            Workspace.BackgroundVColor_AboveMajor = Cluster_AboveMajorV_Background;
            Workspace.FontVColor_AboveMajor = Cluster_Above_Major_FontColor;
            Workspace.BackgroundVColor_TopMajor = Cluster_TopV_Background;
            Workspace.FontVColor_TopMajor = Cluster_Top_Major_FontColor;
            Workspace.BackgroundDeltaNMaxColor = EvraLor_NMax_Background;
            Workspace.FontDeltaNMaxColor = EvraLor_NMax_FontColor;
            Workspace.BackgroundDeltaNColor = EvraLor_Negative_Background;
            Workspace.FontDeltaNColor = EvraLor_Negative_FontColor;
            Workspace.BackgroundDeltaPColor = EvraLor_Positive_Background;
            Workspace.FontDeltaPColor = EvraLor_Positive_FontColor;
            Workspace.BackgroundDeltaPMaxColor = EvraLor_PMax_Background;
            Workspace.FontDeltaPMaxColor = EvraLor_PMax_FontColor;
            // Unique market cluster price levels quiener mark.
            MarkOpenClose = _MarkOpenClose;
            Workspace.FontVBold_MinorMajor = Cluster_Minor_Major_Font_Bold;
            Workspace.FontVBold_AboveMajor = Cluster_Above_Major_Font_Bold;
            Workspace.FontVBold_TopMajor = Cluster_TopV_Font_Bold;
            Workspace.FontDBold_Positive = EvraLor_Positive_FontBold;
            Workspace.FontDBold_Negative = EvraLor_Negative_FontBold;
            MainPage_Calls(3);
            ChartColorsSettings();
        }
        //обработчик события нажатия на кнопку вызова настроек интерфейса.
        private void InterfaceButton_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();
            ActiveMenuPoint.Margin = new Thickness(8, 178, 0, 0);
            InterfaceColorsSettings();
            InterfaceSettings.IsVisible = true;
        }
        private void InterfaceSettingsButtons_Click(object sender, EventArgs e)
        {
            InterfaceColorsResetSettings();
        }
    }
}
