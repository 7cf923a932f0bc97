/*
 * Runs the launcher's PKG install through nhl24.exe. RunPkgInfo returns the header info,
 * ExtractPkg starts the extraction, and Install waits until the process field is cleared and the
 * cancel button reads Close. The tests cover a base game followed by its patch in the -UPDATE
 * folder, packages the launcher refuses, the key=value reader Field, and extractions that fail or
 * are cancelled. The last test checks that Play saves the settings and closes the window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace NhlPort.Tests {
  public class PkgTests {
    /// <summary>
    /// Characters 7 to 15 of this content ID give the title CUSA37933.
    /// </summary>
    const string Cid = "UP0006-CUSA37933_00-NHL24TEST0000000";

    static string Field(string line, string key) {
      return (string)Kit.Call(null, "Field", line, key);
    }

    // info from nhl24.exe, then the extraction that a confirmed install starts; returns the info.
    static string Install(LauncherForm f, string pkg, string folder) {
      // The returned info starts with the pkg: line, which the tests split off and parse.
      string info = (string)Kit.Call(f, "RunPkgInfo", pkg, folder);
      Kit.Call(f, "ExtractPkg", pkg, folder);
      // Waits for both conditions: the process field is cleared and the button has switched from
      // Cancel to Close.
      Kit.WaitFor(() => Kit.Get<object>(f, "pkgProcess") == null && Kit.Get<FlatButton>(f, "progressCancel").Text == Loc.T("close"));
      return info;
    }

    [Fact]
    public void InstallPutsABaseGameAndItsPatchWhereTheReadyCheckFindsThem() {
      using (LauncherForm f = Kit.Fresh()) {
        string game = Path.Combine(Kit.Temp(), "game");
        Kit.Get<TextBox>(f, "gameFolderBox").Text = game;
        byte[] body = new byte[1536 * 1024];
        // A fixed seed keeps the body bytes the same on every run.
        new Random(7).NextBytes(body);
        string pkg = Kit.Pkg(Cid, "gd", "01.00", body);

        string pkgLine = Install(f, pkg, game).Split('\n')[0].Trim();
        Assert.Equal("CUSA37933", Field(pkgLine, "title_id"));
        Assert.Equal("base", Field(pkgLine, "kind"));
        Assert.Equal("01.00", Field(pkgLine, "app_ver"));
        Assert.Equal("Hockey Test", Field(pkgLine, "title"));
        // size is the length of the whole PKG file, not of its body.
        Assert.Equal(new FileInfo(pkg).Length.ToString(), Field(pkgLine, "size"));
        Assert.Equal(Loc.F("pkg_done", Loc.T("pkg_kind_base"), game), Kit.Get<TransparentLabel>(f, "progressTitle").Text);
        Assert.Equal(1000, Kit.Get<ProgressBar>(f, "progressBar").Value);
        Assert.Equal(body, File.ReadAllBytes(Path.Combine(game, "eboot.bin")));
        Assert.True(Kit.Get<CheckRow>(f, "rowGame").Ok);
        Assert.Equal(Loc.F("game_line", "CUSA37933 (US)", "01.00"), Kit.Get<TransparentLabel>(f, "gameVersionLabel").Text);

        // Category gp installs into the folder with -UPDATE appended, and the game line then shows
        // the update's version, 01.07.
        string info = Install(f, Kit.Pkg(Cid, "gp", "01.07", new byte[10]), game);
        Assert.Contains("target: " + game + "-UPDATE", info);
        Assert.Equal(Loc.F("pkg_done", Loc.T("pkg_kind_patch"), game + "-UPDATE"), Kit.Get<TransparentLabel>(f, "progressTitle").Text);
        Assert.Equal(Loc.F("game_line", "CUSA37933 (US)", "01.07"), Kit.Get<TransparentLabel>(f, "gameVersionLabel").Text);

        // Once the install is done, the same button closes the progress panel.
        Kit.Click(Kit.Get<FlatButton>(f, "progressCancel"));
        Assert.False(Kit.Get<GlassPanel>(f, "progressPanel").Visible);
      }
    }

    [Fact]
    public void PkgInfoShowsWhatTheLauncherRefuses() {
      using (LauncherForm f = Kit.Fresh()) {
        string game = Path.Combine(Kit.Temp(), "game");
        string other = (string)Kit.Call(f, "RunPkgInfo", Kit.Pkg("UP0001-CUSA00001_00-OTHERGAME0000000", "gd", "01.00", new byte[10]), game);
        // Title CUSA00001 is refused by IsSupportedTitleId, while CUSA37934 passes.
        Assert.False((bool)Kit.Call(null, "IsSupportedTitleId", Field(other, "title_id")));
        Assert.True((bool)Kit.Call(null, "IsSupportedTitleId", "CUSA37934"));
        // Category ac is neither gd nor gp, so kind reads other.
        string addon = (string)Kit.Call(f, "RunPkgInfo", Kit.Pkg(Cid, "ac", "01.00", new byte[10]), game);
        Assert.Equal("other", Field(addon, "kind"));
        // Info runs alone create no target folder.
        Assert.False(Directory.Exists(game));

        string notPkg = Path.Combine(Kit.Temp(), "readme.pkg");
        File.WriteAllText(notPkg, "just text");
        // A text file makes nhl24.exe fail, and RunPkgInfo returns its error line.
        Assert.StartsWith("error: not a PKG file", (string)Kit.Call(f, "RunPkgInfo", notPkg, game));
      }
    }

    [Fact]
    public void FieldReadsQuotedAndPlainValues() {
      // title is found even though title_id comes first on the line. A value with an opening quote
      // and no closing one reads to the end of the line, and a missing key gives an empty string.
      string line = "pkg: title_id=CUSA37933 kind=patch title=\"NHL 24 Deluxe\" size=42 note=\"open";
      Assert.Equal("NHL 24 Deluxe", Field(line, "title"));
      Assert.Equal("CUSA37933", Field(line, "title_id"));
      Assert.Equal("open", Field(line, "note"));
      Assert.Equal("", Field(line, "app_ver"));
      Assert.Equal("42", Field("x size=42", "size"));
    }

    [Fact]
    public void ExtractionErrorsStayOnScreenAndCancelStopsIt() {
      using (LauncherForm f = Kit.Fresh()) {
        string game = Path.Combine(Kit.Temp(), "game");
        TransparentLabel title = Kit.Get<TransparentLabel>(f, "progressTitle");
        // The header claims a 4096-byte body while only 10 bytes follow, so extraction fails and
        // its message stays in the progress title.
        Install(f, Kit.Pkg(Cid, "gd", "01.00", new byte[10], 4096), game);
        Assert.Equal(Loc.F("pkg_error", "the PKG body is cut short"), title.Text);

        Kit.Call(f, "ExtractPkg", Kit.Pkg(Cid, "gd", "01.00", new byte[10]), game);
        // Cancel while extraction runs ends the process, shows the cancelled caption and turns the
        // button into Close.
        Kit.Click(Kit.Get<FlatButton>(f, "progressCancel"));
        Kit.WaitFor(() => Kit.Get<object>(f, "pkgProcess") == null);
        Assert.Equal(Loc.T("cancelled"), title.Text);
        Assert.Equal(Loc.T("close"), Kit.Get<FlatButton>(f, "progressCancel").Text);
      }
    }

    [Fact]
    public void PlaySavesStartsTheGameAndClosesTheLauncher() {
      // No using block, because Play disposes the window itself.
      LauncherForm f = Kit.Fresh();
      Kit.Get<ComboBox>(f, "outputBox").Text = "1600 x 900";
      Kit.Click(Kit.Get<ImageButton>(f, "playButton"));
      Assert.True(f.IsDisposed);
      // The saved width shows that Play writes the settings before it starts the game.
      Assert.Equal(1600, Kit.SavedGpu()["window_width"]);
    }
  }
}
