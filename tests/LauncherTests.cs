/*
 * Drives the real LauncherForm through Kit's reflection helpers. Each window test opens the form
 * on the launcher folder, changes controls or private fields as a user's action would, and then
 * checks labels, mirrored controls and the files written under user/. Most tests begin with
 * Kit.Fresh, which deletes user/ and game/. A later Kit.Open on the same folder then checks what a
 * restart reads back. Expected captions are built with Loc.T and Loc.F, so they match whichever
 * language Loc.Lang holds when the assertion runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NhlPort.Tests {
  public class LauncherTests {
    /// <summary>
    /// Points at the same user/config.json under Kit.BaseDir that Kit.SavedGpu parses.
    /// </summary>
    static string ConfigPath { get { return Path.Combine(Kit.BaseDir, "user", "config.json"); } }

    [Fact]
    public void StartShowsTheVersionOfNhl24AndTheChosenView() {
      using (LauncherForm f = Kit.Fresh()) {
        // Both the window title and the version line are expected to carry the version string
        // 1.0.4s.
        Assert.Equal("NHL24 PC v1.0.4s", f.Text);
        Assert.Equal(Loc.F("version_line", "1.0.4s"), Kit.Get<TransparentLabel>(f, "versionLabel").Text);
        Assert.True(Kit.Get<Panel>(f, "simpleView").Visible);
      }
      // Skips Fresh, so the user/ folder left by the first window stays. Passing true asks for the
      // advanced view at start.
      using (LauncherForm f = Kit.Open(true))
        Assert.True(Kit.Get<GlassPanel>(f, "advancedView").Visible);
    }

    [Fact]
    public void ReadyCheckFollowsTheGameFolder() {
      using (LauncherForm f = Kit.Fresh()) {
        // A game folder named hra, holding eboot.bin and a param.sfo with title CUSA37934 and
        // version 01.00.
        string game = Kit.Game(Path.Combine(Kit.Temp(), "hra"), "CUSA37934", "01.00");
        // One save folder under savedata/CUSA37934 is what makes the saves row report a count of
        // 1.
        Directory.CreateDirectory(Path.Combine(Kit.BaseDir, "user", "home", "1000", "savedata", "CUSA37934", "SAVE01"));
        TextBox box = Kit.Get<TextBox>(f, "gameFolderBox");
        CheckRow rowGame = Kit.Get<CheckRow>(f, "rowGame");
        TransparentLabel gameLine = Kit.Get<TransparentLabel>(f, "gameVersionLabel");
        // Setting Text alone re-runs the ready check, with no click, so the rows can be read right
        // after.
        box.Text = game;
        Assert.True(rowGame.Ok);
        Assert.Equal(Loc.F("game_ok", "01.00", game), rowGame.Text);
        // The game line adds a region tag to the title ID, here (EU) for CUSA37934, while PkgTests
        // expects (US) for CUSA37933.
        Assert.Equal(Loc.F("game_line", "CUSA37934 (EU)", "01.00"), gameLine.Text);
        Assert.Equal(Loc.F("saves_ok", 1, Path.Combine("user", "home", "1000", "savedata", "CUSA37934")), Kit.Get<CheckRow>(f, "rowSaves").Text);
        Assert.Equal(Loc.T("gpu_unknown"), Kit.Get<CheckRow>(f, "rowGpu").Text);
        Assert.Equal(Loc.T("controls_default"), Kit.Get<CheckRow>(f, "rowControls").Text);
        // pkg_req names only the last folder of the path, hra, not the whole path.
        Assert.Equal(Loc.F("pkg_req", "hra"), Kit.Get<TransparentLabel>(f, "pkgReqLabel").Text);

        // a blank box falls back to the launcher's game folder, which is empty
        box.Text = "";
        Assert.False(rowGame.Ok);
        Assert.Equal(Loc.T("game_missing"), rowGame.Text);
        Assert.Equal(Loc.T("game_line_none"), gameLine.Text);
        // The saves row turns not-ok as well, even though the save folder made above still exists.
        Assert.False(Kit.Get<CheckRow>(f, "rowSaves").Ok);

        // an update beside the game shows its own version on the game line
        Kit.Game(game + "-UPDATE", "CUSA37934", "01.05");
        // Setting the same path again re-runs the check, which now sees the -UPDATE folder. The
        // ready row keeps the base version 01.00 and appends the update's 01.05, while the game
        // line shows 01.05 alone.
        box.Text = game;
        Assert.Equal(Loc.F("game_ok", "01.00", game) + Loc.F("game_upd", "01.05"), rowGame.Text);
        Assert.Equal(Loc.F("game_line", "CUSA37934 (EU)", "01.05"), gameLine.Text);
      }
    }

    [Fact]
    public void GameFolderIsKeptOnlyWhenItIsNotAStandardOne() {
      // A temp folder outside the launcher folder counts as a non-standard game folder. It is
      // empty, so eboot.bin need not exist for the path to be saved.
      string game = Kit.Temp();
      string gamePath = Path.Combine(Kit.BaseDir, "user", "game_path.txt");
      using (LauncherForm f = Kit.Fresh()) {
        Kit.Get<TextBox>(f, "gameFolderBox").Text = game;
        Kit.Click(Kit.Find<FlatButton>(f, Loc.T("save")));
        // game_path.txt stores the path of eboot.bin inside the chosen folder, followed by CRLF,
        // not the folder itself.
        Assert.Equal(Path.Combine(game, "eboot.bin") + "\r\n", File.ReadAllText(gamePath));
      }
      using (LauncherForm f = Kit.Open()) {
        TextBox box = Kit.Get<TextBox>(f, "gameFolderBox");
        // On restart, the stored eboot.bin path is turned back into its folder in the box.
        Assert.Equal(game, box.Text);
        box.Text = Path.Combine(Kit.BaseDir, "game");
        Kit.Click(Kit.Find<FlatButton>(f, Loc.T("save")));
        // Saving with the launcher's own game folder selected deletes game_path.txt instead of
        // writing it.
        Assert.False(File.Exists(gamePath));
      }
    }

    [Fact]
    public void QuickSettingsMirrorIntoTheAdvancedViewAndTheSummary() {
      using (LauncherForm f = Kit.Fresh()) {
        // Output size and window resolution are two combo boxes kept equal; setting Text on one
        // copies it to the other.
        Kit.Get<ComboBox>(f, "outputBox").Text = "2560 x 1440";
        Assert.Equal("2560 x 1440", Kit.Get<ComboBox>(f, "resolutionBox").Text);

        ComboBox mode = Kit.Get<ComboBox>(f, "displayModeBox");
        // Display mode 2, exclusive full screen, maps to the full screen box checked plus full
        // screen mode index 1.
        mode.SelectedIndex = 2;
        Assert.Equal(2, mode.SelectedIndex);
        Assert.True(Kit.Get<CheckBox>(f, "fullscreenBox").Checked);
        Assert.Equal(1, Kit.Get<ComboBox>(f, "fullscreenModeBox").SelectedIndex);

        ComboBox upscaler = Kit.Get<ComboBox>(f, "upscalerBox");
        GlassSlider sharp = Kit.Get<GlassSlider>(f, "sharpBar");
        // Upscaler 2 checks both FSR and RCAS and enables the sharpness slider. Upscaler 1 keeps
        // FSR, unchecks RCAS and disables the slider.
        upscaler.SelectedIndex = 2;
        Assert.Equal(2, upscaler.SelectedIndex);
        Assert.True(Kit.Get<CheckBox>(f, "fsrBox").Checked);
        Assert.True(Kit.Get<CheckBox>(f, "rcasBox").Checked);
        Assert.True(sharp.Enabled);
        // The glass slider and the track bar carry the same value, here 600.
        sharp.Value = 600;
        Assert.Equal(600, Kit.Get<TrackBar>(f, "sharpnessBar").Value);
        upscaler.SelectedIndex = 1;
        Assert.False(sharp.Enabled);
        Assert.False(Kit.Get<CheckBox>(f, "rcasBox").Checked);

        Kit.Get<CheckBox>(f, "vsyncQuick").Checked = true;
        Assert.True(Kit.Get<CheckBox>(f, "vsyncBox").Checked);
        // The summary joins resolution, display mode, upscaler and vsync with bullet separators
        // and upper-cases the whole line, which is why the resolution reads 2560 X 1440. The
        // upscaler shows ups_fsr because its index was set back to 1 above.
        Assert.Equal(string.Join("   •   ", "2560 X 1440", Loc.T("exclusive"), Loc.T("ups_fsr"), Loc.T("vsync") + " ✓").ToUpperInvariant(),
          Kit.Get<TransparentLabel>(f, "summaryLabel").Text);
      }
    }

    [Fact]
    public void DisplayTabMirrorsBackIntoTheQuickSettings() {
      // Opens in the advanced view and changes the Display tab controls, checking that the quick
      // settings follow.
      using (LauncherForm f = Kit.Fresh(true)) {
        Kit.Get<ComboBox>(f, "resolutionBox").Text = "1600 x 900";
        Assert.Equal("1600 x 900", Kit.Get<ComboBox>(f, "outputBox").Text);

        ComboBox mode = Kit.Get<ComboBox>(f, "displayModeBox");
        // Checking full screen alone gives display mode 1, switching the full screen mode to 1
        // gives mode 2, and unchecking full screen returns mode 0 whatever the full screen mode
        // index is.
        Kit.Get<CheckBox>(f, "fullscreenBox").Checked = true;
        Assert.Equal(1, mode.SelectedIndex);
        Kit.Get<ComboBox>(f, "fullscreenModeBox").SelectedIndex = 1;
        Assert.Equal(2, mode.SelectedIndex);
        Kit.Get<CheckBox>(f, "fullscreenBox").Checked = false;
        Assert.Equal(0, mode.SelectedIndex);

        ComboBox upscaler = Kit.Get<ComboBox>(f, "upscalerBox");
        // FSR alone gives upscaler 1; adding RCAS gives 2.
        Kit.Get<CheckBox>(f, "fsrBox").Checked = true;
        Assert.Equal(1, upscaler.SelectedIndex);
        Kit.Get<CheckBox>(f, "rcasBox").Checked = true;
        Assert.Equal(2, upscaler.SelectedIndex);

        Kit.Get<TrackBar>(f, "sharpnessBar").Value = 900;
        Assert.Equal(900, Kit.Get<GlassSlider>(f, "sharpBar").Value);
        Kit.Get<CheckBox>(f, "vsyncBox").Checked = true;
        Assert.True(Kit.Get<CheckBox>(f, "vsyncQuick").Checked);
      }
    }

    [Fact]
    public void LanguageChangeSavesAndRebuildsTheWindow() {
      using (LauncherForm f = Kit.Fresh()) {
        // Index 0 switches Loc.Lang to Slovak and relabels the window, so the Save button now
        // reads Uložiť. It also writes "language": 0 to config.json.
        Kit.Get<ComboBox>(f, "langBox").SelectedIndex = 0;
        Assert.Equal(0, Loc.Lang);
        Assert.NotNull(Kit.Find<FlatButton>(f, "Uložiť"));
        Assert.Equal("Ovládanie: predvolené klávesy", Kit.Get<CheckRow>(f, "rowControls").Text);
        // The language box keeps index 0 after the window is rebuilt.
        Assert.Equal(0, Kit.Get<ComboBox>(f, "langBox").SelectedIndex);
        Assert.Contains("\"language\": 0", File.ReadAllText(ConfigPath));
      }
      // Setting Lang back to 1 before reopening shows that the new window takes its language from
      // config.json, not from the static field.
      Loc.Lang = 1;
      using (LauncherForm f = Kit.Open())
        Assert.Equal(0, Loc.Lang);
    }

    [Fact]
    public void PadPointOrRowThenKeyRebindsAnAction() {
      using (LauncherForm f = Kit.Fresh(true)) {
        Dictionary<string, string> bindings = Kit.Get<Dictionary<string, string>>(f, "bindings");
        Label capture = Kit.Get<Label>(f, "captureLabel");
        // Image coordinates 1030, 551 plus two float slots. ImageToBox fills the slots through its
        // out parameters, and Invoke copies them back into this array; true is expected for this
        // point.
        object[] cross = { 1030, 551, 0f, 0f };
        Assert.True((bool)Kit.Call(f, "ImageToBox", cross));
        // Clicking that box point starts key capture for the cross action, captioned Kríž (X).
        Kit.Raise(Kit.Get<PictureBox>(f, "padBox"), "OnMouseClick",
          new MouseEventArgs(MouseButtons.Left, 1, (int)(float)cross[2], (int)(float)cross[3], 0));
        Assert.Equal(Loc.F("press_key", "Kríž (X)"), capture.Text);

        // F13 has no key name, as the key-name test shows, so capture stays open with
        // key_unusable. F3 is then bound as f3.
        Kit.Raise(f, "OnKeyDown", new KeyEventArgs(Keys.F13));
        Assert.Equal(Loc.T("key_unusable"), capture.Text);
        Kit.Raise(f, "OnKeyDown", new KeyEventArgs(Keys.F3));
        Assert.Equal("f3", bindings["cross"]);
        // Cross is the first row of the list.
        Assert.Equal("f3", Kit.Get<ListView>(f, "bindList").Items[0].SubItems[1].Text);
        Assert.Equal(Loc.T("controls_custom"), Kit.Get<CheckRow>(f, "rowControls").Text);

        // a double-clicked row captures too, and Escape leaves its key alone
        ListView list = Kit.Get<ListView>(f, "bindList");
        // Row 1 is circle. Escape clears the capture label and leaves circle on its default key b.
        list.Items[1].Selected = true;
        Kit.Raise(list, "OnDoubleClick", EventArgs.Empty);
        Assert.Equal(Loc.F("press_key", "Kruh (O)"), capture.Text);
        Kit.Raise(f, "OnKeyDown", new KeyEventArgs(Keys.Escape));
        Assert.Equal("", capture.Text);
        Assert.Equal("b", bindings["circle"]);

        // Default keys puts cross back on n and the controls row back to default.
        Kit.Click(Kit.Find<FlatButton>(f, Loc.T("defaults")));
        Assert.Equal("n", bindings["cross"]);
        Assert.Equal(Loc.T("controls_default"), Kit.Get<CheckRow>(f, "rowControls").Text);
      }
    }

    [Fact]
    public void SaveWritesTheSettingsThatARestartReadsBack() {
      using (LauncherForm f = Kit.Fresh()) {
        // The saved values and the reopened box show this size brought into range as 640 x 4320.
        Kit.Get<ComboBox>(f, "outputBox").Text = "100 x 99999";
        // Display mode 1 saves full_screen true with full_screen_mode "Windowed", and vsync saves
        // present_mode "Fifo".
        Kit.Get<ComboBox>(f, "displayModeBox").SelectedIndex = 1;
        Kit.Get<ComboBox>(f, "upscalerBox").SelectedIndex = 2;
        Kit.Get<GlassSlider>(f, "sharpBar").Value = 700;
        Kit.Get<CheckBox>(f, "vsyncQuick").Checked = true;
        Kit.Get<CheckBox>(f, "mergeQuick").Checked = true;
        // A binding written straight into the field, without the capture UI, still reaches
        // default.ini on save.
        Kit.Get<Dictionary<string, string>>(f, "bindings")["l1"] = "lshift";
        Kit.Click(Kit.Find<FlatButton>(f, Loc.T("save")));
        Assert.Equal(Loc.T("saved") + ": " + ConfigPath, Kit.Get<TransparentLabel>(f, "statusLabel").Text);
      }
      string json = File.ReadAllText(ConfigPath);
      // The GPU key sits on its own line with a two-space indent, the layout of PrettyJson rather
      // than the serializer's compact output.
      Assert.Contains("\n  \"GPU\": {", json);
      Dictionary<string, object> gpu = Kit.SavedGpu();
      Assert.Equal(640, gpu["window_width"]);
      Assert.Equal(4320, gpu["window_height"]);
      Assert.Equal(true, gpu["full_screen"]);
      Assert.Equal("Windowed", gpu["full_screen_mode"]);
      Assert.Equal("Fifo", gpu["present_mode"]);
      Assert.Equal(700, gpu["rcas_attenuation"]);
      Assert.Contains("l1 = lshift\r\n", File.ReadAllText(Path.Combine(Kit.BaseDir, "user", "input_config", "default.ini")).Replace(Environment.NewLine, "\r\n"));

      using (LauncherForm f = Kit.Open()) {
        Assert.Equal("640 x 4320", Kit.Get<ComboBox>(f, "outputBox").Text);
        Assert.Equal(1, Kit.Get<ComboBox>(f, "displayModeBox").SelectedIndex);
        Assert.Equal(2, Kit.Get<ComboBox>(f, "upscalerBox").SelectedIndex);
        Assert.Equal(700, Kit.Get<GlassSlider>(f, "sharpBar").Value);
        Assert.True(Kit.Get<CheckBox>(f, "vsyncQuick").Checked);
        Assert.True(Kit.Get<CheckBox>(f, "mergeQuick").Checked);
        Assert.Equal("lshift", Kit.Get<Dictionary<string, string>>(f, "bindings")["l1"]);
      }
    }

    [Fact]
    public void BrokenSettingsFilesFallBackToDefaults() {
      // The empty using only runs Fresh's cleanup of user/ and game/.
      using (Kit.Fresh()) { }
      Directory.CreateDirectory(Path.Combine(Kit.BaseDir, "user", "input_config"));
      File.WriteAllText(ConfigPath, "{ not json");
      File.WriteAllText(Path.Combine(Kit.BaseDir, "user", "input_config", "default.ini"),
        "cross = f1\n# Keyboard bindings\ncircle = f2\nnobody = f3\nbroken line\n# Controller bindings\nsquare = square\n");
      using (LauncherForm f = Kit.Open()) {
        Dictionary<string, string> bindings = Kit.Get<Dictionary<string, string>>(f, "bindings");
        Assert.Equal("n", bindings["cross"]);
        Assert.Equal("f2", bindings["circle"]);
        Assert.Equal("v", bindings["square"]);
        Assert.False(bindings.ContainsKey("nobody"));
        // An unreadable config.json leaves the default 1280 x 720 size and English.
        Assert.Equal("1280 x 720", Kit.Get<ComboBox>(f, "outputBox").Text);
        Assert.Equal(1, Loc.Lang);
      }
    }

    [Fact]
    public void SimpleAndAdvancedButtonsSwitchTheViews() {
      using (LauncherForm f = Kit.Fresh()) {
        FlatButton simple = Kit.Get<FlatButton>(f, "simpleBtn"), advanced = Kit.Get<FlatButton>(f, "advancedBtn");
        // Accent marks the button of the view that is showing.
        Kit.Click(advanced);
        Assert.True(Kit.Get<GlassPanel>(f, "advancedView").Visible);
        Assert.False(Kit.Get<Panel>(f, "simpleView").Visible);
        Assert.True(advanced.Accent);
        Kit.Click(simple);
        Assert.True(Kit.Get<Panel>(f, "simpleView").Visible);
        Assert.False(Kit.Get<GlassPanel>(f, "advancedView").Visible);
        Assert.False(advanced.Accent);
      }
    }

    [Fact]
    public void KeyNamesCoverEachGroupAndRefuseTheRest() {
      // Invoking on a null target works only because KeyName is static. ControlKey maps to lctrl,
      // OemPipe to backslash, and F13 gives null.
      Func<Keys, string> name = k => (string)Kit.Call(null, "KeyName", k);
      Assert.Equal("a", name(Keys.A));
      Assert.Equal("5", name(Keys.D5));
      Assert.Equal("f12", name(Keys.F12));
      Assert.Equal("kp7", name(Keys.NumPad7));
      Assert.Equal("lctrl", name(Keys.ControlKey));
      Assert.Equal("backslash", name(Keys.OemPipe));
      Assert.Null(name(Keys.F13));
    }

    [Fact]
    public void ParamSfoGivesStringsNumbersAndNothingForABadFile() {
      string path = Path.Combine(Kit.Temp(), "param.sfo");
      // PARENTAL_LEVEL is an int, so Kit.Sfo stores it as format 0x0404, and it reads back as the
      // string 9.
      File.WriteAllBytes(path, Kit.Sfo("APP_VER", "01.05", "PARENTAL_LEVEL", 9, "TITLE", "Hokej – test"));
      Func<string, string> read = key => (string)Kit.Call(null, "ReadSfoString", path, key);
      Assert.Equal("01.05", read("APP_VER"));
      Assert.Equal("9", read("PARENTAL_LEVEL"));
      Assert.Equal("Hokej – test", read("TITLE"));
      // A missing key and a file that is not an SFO both give null rather than throwing.
      Assert.Null(read("TITLE_ID"));
      File.WriteAllText(path, "not an sfo file at all");
      Assert.Null(read("APP_VER"));
    }

    [Fact]
    public void PrettyJsonIndentsOutsideStringsOnly() {
      // The string value holds a comma, a brace, an escaped quote and an escaped backslash, and
      // all of them stay inline. The empty object still gets one line holding only its indent.
      string pretty = (string)Kit.Call(null, "PrettyJson", "{\"a\":[1,2],\"b\":\"x,{\\\"y\\\\\",\"c\":{}}");
      Assert.Equal("{\n  \"a\": [\n    1,\n    2\n  ],\n  \"b\": \"x,{\\\"y\\\\\",\n  \"c\": {\n    \n  }\n}",
        pretty.Replace(Environment.NewLine, "\n"));
    }
  }
}
