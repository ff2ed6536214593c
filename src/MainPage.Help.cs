/*
 * Copies paired stored fields onto the profile panel's working values, then calls
 * MainPage_Calls(2) and MarketProfileColorSettings. The two click handlers each call
 * AboutButtonsDefaultFalse, move the ActiveMenuPoint marker by its top margin and show one panel.
 */
using SkiaSharp;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Maui.Graphics;
using LukeMauiFilePicker;
using System.Text.Json;
using Microsoft.Maui.Controls;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        //----------------------------------------------------------------------------------------------------------------------------
        //----------------------------------------------------------------------------------------------------------------------------
        // списать настройки на панель
        public void MarketProfileResetSettings()
        {
            // Each assignment overwrites a working value with its paired field, and nothing is
            // copied back, so the copy runs one way.
            VolumeProfile_Show_onTheChart = VolumeProfile_Show;
            DeltaProfile_Show_onTheChart = DeltaProfile_Show;

            ProfilePeriod = Profile_Data;
            CustomStartHour = Custom_StartHour;
            CustomStartMin = Custom_StartMin;

            VolumeProfile_Histogram_Mode = _VolumeProfile_Histogram_Mode;
            DeltaProfile_Histogram_Mode = _DeltaProfile_Histogram_Mode;

            
            MarketProfileBackground = _MarketProfileBackground;
            MarketProfileFont = _MarketProfileFont;
            DeltaProfileBackground = _DeltaProfileBackground;
            ProfilePointer_Color = _ProfilePointer_Color;
            VolumeProfile_width = _VolumeProfile_width;
            DeltaProfile_width = _DeltaProfile_width;

            // Both calls come after every assignment, so any values they read are already the
            // restored ones.
            MainPage_Calls(2);
            MarketProfileColorSettings();

        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();

            // Left 8, top 303 positions the marker; the Keyboard handler uses top 327, 24 units
            // lower.
            ActiveMenuPoint.Margin = new Thickness(8, 303, 0, 0);
            Help.IsVisible = true;
        }

        private void KeyboardButton_Click(object sender, EventArgs e)
        {
            AboutButtonsDefaultFalse();

            ActiveMenuPoint.Margin = new Thickness(8, 327, 0, 0);
            // Set after AboutButtonsDefaultFalse, so that call cannot undo this visibility.
            KeyboardSettings.IsVisible = true;
        }
    }
}
