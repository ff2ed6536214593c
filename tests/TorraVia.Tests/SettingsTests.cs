/*
 * These tests exercise the settings window through Harness commands: range-checked entries with
 * their alert, the colour picker, the apply button, saving to a file or as the current settings,
 * and restoring defaults. Results are read from Workspace statics, page fields, "show"
 * descriptions and Picture pixel snapshots. The tests that call Restart check which values a fresh
 * page starts with.
 */
using Xunit;
using W = TorraVia.MainPage.Workspace;

namespace TorraVia.Tests;

public class SettingsTests
{
    /// <summary>
    /// This waits only for bars and a tick size, unlike the chart helper in InteractionTests, which
    /// also waits for layout.
    /// </summary>
    static void LoadChart(Harness app)
    {
        app.Run("select InstrumentList 9");
        Assert.True(app.WaitFor(p => p.IDX > 0 && p.ticksize > 0), "chart loaded");
    }

    [Fact]
    public void EntryAndApply_ReachWorkspaceAndRedrawnChart()
    {
        using var app = new Harness(null, Harness.Ticks);
        LoadChart(app);
        // Pixels of the first workspace child are captured before the change. Cell width level 40
        // must give BAR_CLUSTER_WIDTH 120, against 80 at the default level 20 elsewhere, which is
        // 2 px per level.
        var before = app.Picture("BgWorkspace/0");
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", "text Settings_ChartCellWidthZoom 40");
        Assert.True(app.WaitFor(() => app.OnUi(p => W.BAR_CLUSTER_WIDTH) == 120 && !app.Picture("BgWorkspace/0").SequenceEqual(before)), "cell width applied");
        var wider = app.Picture("BgWorkspace/0");
        Assert.NotEqual(before, wider);

        // CommonApplyButton stays hidden until the chart type changes. List index 1 corresponds to
        // type 2, and applying reloads the chart as that type with a new picture.
        Assert.Contains("visible=false", app.Run("show CommonApplyButton"));
        app.Run("select Settings_ChartType 1");
        Assert.Contains("visible=true", app.Run("show CommonApplyButton"));
        app.Run("tap CommonApplyButton");
        Assert.True(app.WaitFor(() => app.OnUi(p => W.CURRENT_CHARTTYPE == "2" && p._ChartType == 2 && p.IDX > 0 && p.ticksize > 0)
            && !app.Picture("BgWorkspace/0").SequenceEqual(wider)), "reloaded as delta chart");
        Assert.Equal(2, app.OnUi(p => p._ChartType));
        Assert.NotEqual(wider, app.Picture("BgWorkspace/0"));
        Assert.Contains("visible=false", app.Run("show CommonApplyButton"));
    }

    /// <summary>
    /// Each row gives the pane, the entry, the typed text, the text the entry must show afterwards,
    /// and the range named in AlertText2. Null means the value is accepted and no alert appears.
    /// Refused values fall back, for example 121 to 20 and 86 to 68.
    /// </summary>
    [Theory]
    [InlineData("SettingsMenu_Common", "Settings_ChartCellWidthZoom", "", "20", "between 1 and 120")]
    [InlineData("SettingsMenu_Common", "Settings_ChartCellWidthZoom", "wide", "20", "between 1 and 120")]
    [InlineData("SettingsMenu_Common", "Settings_ChartCellWidthZoom", "121", "20", "between 1 and 120")]
    [InlineData("SettingsMenu_Common", "Settings_ChartCellWidthZoom", "120", "120", null)]
    [InlineData("SettingsMenu_Common", "Settings_MajorPercent", "86", "68", "between 1 and 85")]
    [InlineData("SettingsMenu_Common", "Settings_Online_Bar", "0", "5", "between 1 and 100")]
    [InlineData("SettingsMenu_Interface", "Settings_NavigationPanelHeight", "34", "33", "between 35 and 1000")]
    [InlineData("SettingsMenu_Imbalance", "Settings_Imbalance_RatioK", "10.5", "4", "between 1.5 and 10")]
    [InlineData("SettingsMenu_MarketProfile", "Settings_Custom_StartHour", "24", "0", "between 0 and 23")]
    public void InvalidEntry_IsRefusedWithItsRange(string pane, string entry, string value, string shown, string range)
    {
        using var app = new Harness();
        // The value is quoted so that an empty string still reaches the entry. A refused entry
        // must not disturb Settings_Online_Bar, which stays at 5.
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", $"tap {pane}", $"text {entry} \"{value}\"");
        Assert.Contains($"text=\"{shown}\"", app.Run($"show {entry}"));
        Assert.Contains(range == null ? "visible=false" : $"text=\"{range}\"", app.Run(range == null ? "show AlertDisplay" : "show AlertText2"));
        if (entry != "Settings_Online_Bar")
            Assert.Contains("text=\"5\"", app.Run("show Settings_Online_Bar"));
    }

    [Fact]
    public void ColourPicker_SlidersEntriesAndHexAgree_OkSetsSwatchAndSetting_CancelLeavesThem()
    {
        using var app = new Harness();
        // The default bull colour is 008000, so the green slider starts at 128.
        app.Run("tap SettingsButton", "tap SettingsMenu_ChartColors", "tap Settings_Cluster_Bull_Color");
        Assert.Contains("text=\"008000\"", app.Run("show ColorPickerTextColor"));
        Assert.Contains("value=128", app.Run("show GreenSlider"));
        // Slider, entries and hex stay in step. Red 200 with green 16 reads C81000, while the
        // out-of-range blue 300 leaves blue at 0. Cancel keeps both the swatch and W.BullColor at
        // FF008000.
        app.Run("slide RedSlider 200", "text BlueValue 300", "text GreenValue 16");
        Assert.Contains("text=\"200\"", app.Run("show RedValue"));
        Assert.Contains("text=\"0\"", app.Run("show BlueValue"));
        Assert.Contains("text=\"C81000\"", app.Run("show ColorPickerTextColor"));
        app.Run("tap ColorPickerCancel");
        Assert.Contains("background=#FF008000", app.Run("show Settings_Cluster_Bull_Color"));
        Assert.Equal(0xFF008000u, app.OnUi(p => W.BullColor));

        // Typing hex 112233 moves the sliders to 0x33 = 51 blue and 0x22 = 34 green. Red 200 then
        // gives C82233, which OK stores with alpha FF and which shows the restore button.
        app.Run("tap Settings_Cluster_Bull_Color", "text ColorPickerTextColor 112233");
        Assert.Contains("value=51", app.Run("show BlueSlider"));
        Assert.Contains("text=\"34\"", app.Run("show GreenValue"));
        app.Run("slide RedSlider 200", "tap ColorPickerOk");
        Assert.Contains("visible=false", app.Run("show CustomColorPicker"));
        Assert.Contains("background=#FFC82233", app.Run("show Settings_Cluster_Bull_Color"));
        Assert.Equal(0xFFC82233u, app.OnUi(p => W.BullColor));
        Assert.Contains("visible=true", app.Run("show RestoreChartColorButton"));

        // The same hex stored as the navigation window background gets alpha 7F instead of FF.
        app.Run("tap SettingsMenu_Interface", "tap Settings_NavigationPanel_Window_Background", "text ColorPickerTextColor 112233", "tap ColorPickerOk");
        Assert.Equal(0x7F112233u, app.OnUi(p => W.BackgroundColor_NavWindow));
    }

    [Fact]
    public void SaveToFile_ThenLoadFromFileOnAFreshPage_RestoresAndAppliesTheSettings()
    {
        using var app = new Harness(null, Harness.Ticks);
        // One setting is changed in each pane before saving. The file is written to app.Folder as
        // key=value lines ending in CRLF.
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", "text Settings_TimeFrame_in_Minutes 30", "text Settings_ChartCellWidthZoom 40",
            "select Settings_Reverse_6C_to_USDCAD 1", "tap SettingsMenu_MarketProfile", "text Settings_VolumeProfile_Width 120",
            "tap SettingsMenu_ChartColors", "tap Settings_Cluster_Bear_Color", "text ColorPickerTextColor 112233", "tap ColorPickerOk",
            "tap SettingsMenu_Imbalance", "text Settings_Imbalance_CustomMinorStrike 7", "tap SettingsMenu_Interface", "text Settings_NavigationPanelHeight 70",
            "tap SettingsMenu_LoadSave");
        Assert.Contains("file saved: ", app.Run("tap LoadSave_SaveToFile"));
        Assert.Contains("_ChartTimeFrame=30\r\n", File.ReadAllText(Path.Combine(app.Folder, "orderflow.set")));

        // After a restart, the page shows the defaults (15, 90, true, 20, 80), so none of the
        // unsaved edits carried over.
        app.Restart();
        LoadChart(app);
        Assert.Equal((15, 90, true, 20, 80), app.OnUi(p => (p.TimeFrame_in_Minutes, p.VolumeProfile_width, p.Reverse_6C_to_USDCAD, W.HorizontZoom, W.BAR_CLUSTER_WIDTH)));
        // Loading the picked file restores every saved value: list index 1 makes
        // Reverse_6C_to_USDCAD false, shown as "No". Cell width and panel height reach the chart
        // later, hence the wait.
        app.Run("tap SettingsButton", "pick orderflow.set", "tap LoadSave_LoadFromFile");
        Assert.Contains("text=\" loaded successfully\"", app.Run("show AlertText2"));
        Assert.Equal((30, 120, false, 0xFF112233u, 7), app.OnUi(p => (p.TimeFrame_in_Minutes, p.VolumeProfile_width, p.Reverse_6C_to_USDCAD, W.BearColor, p.Imbalance_CustomMinorStrike)));
        Assert.True(app.WaitFor(() => app.OnUi(p => W.HorizontZoom == 40 && W.BAR_CLUSTER_WIDTH == 120) && app.Run("show NavImage").Contains("height=70 ")),
            "loaded cell width and panel height reach the chart");
        Assert.Contains("height=70 ", app.Run("show NavImage"));
        Assert.Contains("item=\"No\"", app.Run("tap AlertOkButton", "tap SettingsMenu_Common", "show Settings_Reverse_6C_to_USDCAD"));
    }

    [Fact]
    public void SaveCurrentSettings_SurvivesARestart()
    {
        using var app = new Harness(null, Harness.Ticks);
        LoadChart(app);
        // Font-bold index 0 turns only the negative setting off. The panel height is awaited
        // before saving.
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", "text Settings_ChartCellWidthZoom 40",
            "tap SettingsMenu_ChartColors", "select Settings_EvraLor_Negative_FontBold 0",
            "tap SettingsMenu_Interface", "text Settings_NavigationPanelHeight 60");
        Assert.True(app.WaitFor(() => app.Run("show NavImage").Contains("height=60 ")), "panel takes the entered height");
        app.Run("tap SettingsMenu_LoadSave", "tap SaveCurrentSettings", "tap AlertOkButton");
        Assert.Equal((false, true), app.OnUi(p => (W.FontDBold_Negative, W.FontDBold_Positive)));
        Assert.Contains("visible=false", app.Run("tap SettingsMenu_ChartColors", "show RestoreChartColorButton"));

        // Saved values are already in Workspace before any chart loads. Afterwards the restore
        // buttons stay hidden and SaveCurrentSettings is disabled.
        app.Restart();
        Assert.Equal((40, 60, false, true), app.OnUi(p => (W.HorizontZoom, W.NavPanelHeight, W.FontDBold_Negative, W.FontDBold_Positive)));
        LoadChart(app);
        Assert.Contains("height=60 ", app.Run("show NavImage"));
        app.Run("tap SettingsButton", "tap SettingsMenu_ChartColors");
        Assert.Contains("selected=0", app.Run("show Settings_EvraLor_Negative_FontBold"));
        Assert.Contains("visible=false", app.Run("show RestoreChartColorButton"));
        Assert.Contains("visible=false", app.Run("tap SettingsMenu_Interface", "show RestoreInterfaceSettingsButtons"));
        Assert.Contains("enabled=false", app.Run("tap SettingsMenu_LoadSave", "show SaveCurrentSettings"));
    }

    [Fact]
    public void RestoreUndoAndDefaultProfile_BringTheDefaultsBack()
    {
        using var app = new Harness();
        // CommonRestoreButton and ResetCurrentSettings each bring the cell width level back to 20.
        app.Run("tap SettingsButton", "tap SettingsMenu_Common", "text Settings_ChartCellWidthZoom 40", "tap CommonRestoreButton");
        Assert.Equal(20, app.OnUi(p => W.HorizontZoom));
        Assert.Contains("text=\"20\"", app.Run("show Settings_ChartCellWidthZoom"));

        app.Run("text Settings_ChartCellWidthZoom 40", "tap SettingsMenu_LoadSave", "tap ResetCurrentSettings");
        Assert.Equal(20, app.OnUi(p => W.HorizontZoom));

        // Once 40 is saved, the default-profile dialog keeps it on Cancel and restores 20 on OK,
        // after which CommonRestoreButton is visible.
        app.Run("tap SettingsMenu_Common", "text Settings_ChartCellWidthZoom 40", "tap SettingsMenu_LoadSave", "tap SaveCurrentSettings", "tap AlertOkButton",
            "tap LoadSave_DefaultProfile", "tap DialogCancelButton");
        Assert.Equal(40, app.OnUi(p => W.HorizontZoom));
        app.Run("tap LoadSave_DefaultProfile", "tap DialogOkButton");
        Assert.Equal(20, app.OnUi(p => W.HorizontZoom));
        Assert.Contains("visible=true", app.Run("tap SettingsMenu_Common", "show CommonRestoreButton"));
    }
}
