/*
 * Runs a Windows Forms launcher for a game executable (gameExe) that sits next to it under
 * baseDir. At startup it reads user/config.json, the key bindings in user/input_config/default.ini
 * and an optional user/game_path.txt into shared state (config, bindings, actions). It then builds
 * a simple view and an advanced view whose controls mirror each other through paired change
 * handlers. A readiness check looks for the installed game, its saves, the GPU and the bindings.
 * PKG files are installed by running gameExe with --extract-pkg: first a header-only info call,
 * then a background extraction whose output lines drive a progress panel. Save and Play write both
 * files back, and Play then starts the game and closes the launcher.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace NhlPort
{
    /// <summary>
    /// Main and only window. All settings live in its fields and in the config dictionary until
    /// SaveAll writes them out. The constructor has to load data before it builds the UI, and build
    /// the UI before it fills the UI.
    /// </summary>
    public class LauncherForm : Form
    {
        /// <summary>
        /// Shown in the title and version line unless the constructor can read a nonzero file
        /// version from gameExe.
        /// </summary>
        const string FallbackVersion = "0.9.3b";
        /// <summary>
        /// Used when param.sfo gives no TITLE_ID: it picks the save folder and the label, and
        /// WithRegion tags it as US.
        /// </summary>
        const string DefaultTitleId = "CUSA37933";

        /// <summary>
        /// A PKG is offered for install only if its title_id is in this list (see
        /// IsSupportedTitleId).
        /// </summary>
        static readonly string[] SupportedTitleIds = { "CUSA37933", "CUSA37934" };
        string PortVersion = FallbackVersion;

        readonly string baseDir;
        readonly string configPath;
        readonly string inputPath;
        readonly string gamePathFile;
        /// <summary>
        /// The same executable is started to play (RunGame) and, with --extract-pkg arguments, to
        /// read and unpack PKG files.
        /// </summary>
        readonly string gameExe;
        Image background;
        Image playImage;
        Image padImage;

        /// <summary>
        /// Top-level JSON sections. LoadConfig makes sure GPU, Launcher, General and Input exist as
        /// dictionaries, so the accessor properties cast without checks. Any other keys in the file
        /// are kept and written back unchanged by SaveConfig.
        /// </summary>
        Dictionary<string, object> config;

        // ----- zobrazenia UI
        Panel simpleView;
        GlassPanel readyPanel;
        GlassPanel quickPanel;
        GlassPanel progressPanel;
        CheckRow rowGame, rowSaves, rowGpu, rowControls;
        TextBox gameFolderBox;
        ComboBox outputBox, displayModeBox, upscalerBox, langBox;
        GlassSlider sharpBar;
        TransparentLabel sharpValue;
        TransparentLabel pkgReqLabel;
        TransparentLabel summaryLabel;
        TransparentLabel versionLabel, gameVersionLabel, statusLabel;
        CheckBox vsyncQuick, mergeQuick;
        ImageButton playButton;
        FlatButton simpleBtn, advancedBtn;
        // progress inštalácie PKG
        TransparentLabel progressTitle, progressFile, progressNumbers;
        ProgressBar progressBar;
        FlatButton progressCancel;
        /// <summary>
        /// Non-null only while an extraction started by ExtractPkg is running. OnPkgExited and
        /// CancelOrClosePkg use null to mean no process.
        /// </summary>
        System.Diagnostics.Process pkgProcess;
        /// <summary>
        /// Set from the info call in InstallPkg and updated from the extraction's own output;
        /// OnPkgLine uses it for the final message.
        /// </summary>
        string pkgTarget;
        string pkgKind;

        GlassPanel advancedView;
        PictureBox padBox;
        ListView bindList;
        Label captureLabel;
        /// <summary>
        /// The action waiting for a key press. While it is set, OnKeyDown swallows every key; null
        /// lets keys through normally.
        /// </summary>
        PadAction capturing;
        ComboBox resolutionBox;
        CheckBox fullscreenBox;
        ComboBox fullscreenModeBox;
        CheckBox vsyncBox;
        CheckBox fsrBox;
        CheckBox rcasBox;
        TrackBar sharpnessBar;
        Label sharpnessLabel;
        readonly bool startAdvanced;

        /// <summary>
        /// The list order is the order of the binding list, of the keyboard section in default.ini
        /// and of the dots drawn on the pad.
        /// </summary>
        readonly List<PadAction> actions = new List<PadAction>();
        /// <summary>
        /// Keyed by action Id. LoadBindings first puts in every action's default, so later lookups
        /// with bindings[a.Id] always find a value.
        /// </summary>
        readonly Dictionary<string, string> bindings = new Dictionary<string, string>();

        public LauncherForm(bool advanced)
        {
            startAdvanced = advanced;
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            configPath = Path.Combine(baseDir, "user", "config.json");
            inputPath = Path.Combine(baseDir, "user", "input_config", "default.ini");
            gamePathFile = Path.Combine(baseDir, "user", "game_path.txt");
            gameExe = Path.Combine(baseDir, "nhl24.exe");

            // Each image may be null if it is not found or cannot be loaded; OnPaintBackground,
            // ImageToBox and PadPaint check for that.
            background = LoadImage("background.png");
            playImage = LoadImage("btn.png");
            padImage = LoadImage("ps4_pad.png");

            // The order matters: LoadBindings fills defaults from the list DefineActions builds,
            // and LauncherValue reads the config, which needs LoadConfig first. Language 1 is the
            // default when no value is stored.
            DefineActions();
            LoadBindings();
            LoadConfig();
            Loc.Lang = Convert.ToInt32(LauncherValue("language", 1));

            // Verzia sa načíta zo samotného nhl24.exe.
            try
            {
                if (File.Exists(gameExe))
                {
                    System.Diagnostics.FileVersionInfo fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(gameExe);
                    if (fv.FileMajorPart + fv.FileMinorPart + fv.FileBuildPart > 0)
                    {
                        PortVersion = fv.FileMajorPart + "." + fv.FileMinorPart + "." + fv.FileBuildPart;
                        string pv = fv.ProductVersion ?? "";
                        if (pv.StartsWith(PortVersion) && pv.Length > PortVersion.Length
                            && char.IsLetter(pv[PortVersion.Length]))
                            PortVersion = pv;
                    }
                }
            }
            catch (Exception)
            {
            }

            Text = "NHL24 PC v" + PortVersion;
            ClientSize = new Size(1180, 885);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(10, 16, 26);
            // KeyPreview lets OnKeyDown see key presses even when a child control such as the
            // binding list has focus, which key capture depends on.
            KeyPreview = true;
            KeyDown += OnKeyDown;
            // Double buffering and painting everything in WM_PAINT keep the scaled background from
            // flickering on repaint.
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer, true);
            DoubleBuffered = true;

            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (Exception) { }

            // BuildUi creates the controls that RefreshReadyCheck and RefreshBindList write to, so
            // it has to run first.
            BuildUi();
            if (startAdvanced) ShowAdvanced(); else ShowSimple();
            RefreshReadyCheck();
            RefreshBindList();
        }

        /// ----- obrázky
        Image LoadImage(string name)
        {
            // Returns null if the file is missing or cannot be decoded, so a missing image never
            // stops the launcher from starting.
            string path = FindFile(name);
            if (path == null) return null;
            try { return Image.FromFile(path); } catch (Exception) { return null; }
        }

        string FindFile(string name)
        {
            // Looks in baseDir, then in its parent, then in its grandparent; the first hit wins
            // and comes back as a full path with the ".." parts resolved.
            string[] candidates = {
                Path.Combine(baseDir, name),
                Path.Combine(baseDir, "..", name),
                Path.Combine(baseDir, "..", "..", name),
            };
            foreach (string c in candidates)
                if (File.Exists(c)) return Path.GetFullPath(c);
            return null;
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Without an image, the form falls back to the normal background fill in BackColor.
            if (background == null) { base.OnPaintBackground(e); return; }
            // Cover scaling: the larger ratio makes the image fill the client area, and the
            // overflow is cropped evenly. Example: a 1920x1080 image in 1180x885 gives scale =
            // max(0.615, 0.819) = 0.819, so w = 1573 and h = 885, drawn at x = -196.
            float scale = Math.Max((float)ClientSize.Width / background.Width,
                                   (float)ClientSize.Height / background.Height);
            int w = (int)(background.Width * scale), h = (int)(background.Height * scale);
            e.Graphics.InterpolationMode =
                System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            e.Graphics.DrawImage(background, (ClientSize.Width - w) / 2,
                                 (ClientSize.Height - h) / 2, w, h);
        }

        /// ----- priečinok hry
        string GameFolder
        {
            get
            {
                // Falls back to DefaultGameFolder when the box is empty or not yet created,
                // because RefreshReadyCheck and others may read this before BuildSimpleView runs.
                if (gameFolderBox != null && gameFolderBox.Text.Trim().Length > 0)
                    return gameFolderBox.Text.Trim();   // keď je pole prázdne, platí štandardný priečinok
                return DefaultGameFolder();
            }
        }

        string DefaultGameFolder()
        {
            try
            {
                // The first line of game_path.txt holds a path to eboot.bin (SaveConfig writes it
                // that way), so the folder is that path's directory.
                if (File.Exists(gamePathFile))
                {
                    string[] lines = File.ReadAllLines(gamePathFile);
                    if (lines.Length > 0 && lines[0].Trim().Length > 0)
                        return Path.GetDirectoryName(lines[0].Trim());
                }
            }
            catch (Exception) { }
            // Without a saved path, the first candidate that has an eboot.bin wins. The candidates
            // are the same three that SaveConfig treats as defaults.
            string[] candidates = {
                Path.Combine(baseDir, "game"),
                Path.Combine(baseDir, "..", "GAME_FILE", "uroot"),
                Path.Combine(baseDir, "..", "..", "GAME_FILE", "uroot"),
            };
            foreach (string c in candidates)
                if (File.Exists(Path.Combine(c, "eboot.bin"))) return Path.GetFullPath(c);
            // Returned even if it does not exist, so callers always get a folder to show.
            return Path.Combine(baseDir, "game");
        }

        /// Čítanie hodnoty zo súboru PS4 param.sfo (Title ID, verzia).
        static string ReadSfoString(string sfoPath, string wantedKey)
        {
            // SFO layout as read here: a 20-byte header with the magic at 0, the key table offset
            // at 8, the data table offset at 12 and the entry count at 16. Then come 16-byte
            // entries from offset 20. Example: entry 2 starts at 20 + 2*16 = 52.
            try
            {
                byte[] d = File.ReadAllBytes(sfoPath);
                // Anything shorter than the header, or without the expected magic, is rejected
                // before any offsets are read.
                if (d.Length < 20 || BitConverter.ToUInt32(d, 0) != 0x46535000) return null;
                uint keyTable = BitConverter.ToUInt32(d, 8);
                uint dataTable = BitConverter.ToUInt32(d, 12);
                uint count = BitConverter.ToUInt32(d, 16);
                for (uint i = 0; i < count; i++)
                {
                    int e = 20 + (int)i * 16;
                    // Per entry: the key offset (16-bit, relative to the key table) at +0, the
                    // format at +2, the data length at +4 and the data offset (relative to the
                    // data table) at +12.
                    ushort keyOff = BitConverter.ToUInt16(d, e);
                    ushort fmt = BitConverter.ToUInt16(d, e + 2);
                    uint len = BitConverter.ToUInt32(d, e + 4);
                    uint off = BitConverter.ToUInt32(d, e + 12);
                    // Keys are ASCII strings ended by a zero byte, scanned until the zero or the
                    // end of the file.
                    int ks = (int)keyTable + keyOff, ke = ks;
                    while (ke < d.Length && d[ke] != 0) ke++;
                    string key = Encoding.ASCII.GetString(d, ks, ke - ks);
                    if (key != wantedKey) continue;
                    // Format 0x0404 is read as a 32-bit integer and returned as decimal text; any
                    // other format is read as UTF-8 text.
                    if (fmt == 0x0404) return BitConverter.ToUInt32(d, (int)dataTable + (int)off).ToString();
                    // Text stops at the first zero byte, at the stored length or at the end of the
                    // file, whichever comes first.
                    int vs = (int)dataTable + (int)off, ve = vs;
                    while (ve < vs + len && ve < d.Length && d[ve] != 0) ve++;
                    return Encoding.UTF8.GetString(d, vs, ve - vs);
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Null means no eboot.bin, so no game. "?" means the game is there but the version could
        /// not be read, and callers still count that as installed.
        /// </summary>
        string InstalledVersion(string folder)
        {
            if (!File.Exists(Path.Combine(folder, "eboot.bin"))) return null;
            return ReadSfoString(Path.Combine(folder, "sce_sys", "param.sfo"), "APP_VER") ?? "?";
        }

        /// <summary>
        /// Null both when there is no game and when param.sfo gives no TITLE_ID; callers substitute
        /// DefaultTitleId.
        /// </summary>
        string InstalledTitleId(string folder)
        {
            if (!File.Exists(Path.Combine(folder, "eboot.bin"))) return null;
            return ReadSfoString(Path.Combine(folder, "sce_sys", "param.sfo"), "TITLE_ID");
        }

        /// <summary>
        /// Adds a region suffix for the two known ids, for display only; any other id is shown
        /// unchanged.
        /// </summary>
        static string WithRegion(string titleId)
        {
            if (titleId == DefaultTitleId) return titleId + " (US)";
            if (titleId == "CUSA37934") return titleId + " (EU)";
            return titleId;
        }

        static bool IsSupportedTitleId(string titleId)
        {
            return Array.IndexOf(SupportedTitleIds, titleId) >= 0;
        }

        /// <summary>
        /// Rebuilds the four readiness rows, the game line and the PKG hint from disk. It runs on
        /// every edit of the folder box, after key capture, after a binding reset and after a PKG
        /// finishes, so it reads everything fresh each time.
        /// </summary>
        void RefreshReadyCheck()
        {
            string folder = GameFolder;

            // základná hra + update
            string version = InstalledVersion(folder);
            string installedTitle = InstalledTitleId(folder);
            if (version != null)
            {
                string line = Loc.F("game_ok", version, folder);
                // An update is looked for in a sibling folder with "-UPDATE" appended; for
                // example, folder C:\g\game is checked against C:\g\game-UPDATE.
                string upd = InstalledVersion(folder + "-UPDATE");
                if (upd != null) line += Loc.F("game_upd", upd);
                rowGame.Text = line;
                rowGame.Ok = true;
                // The header line shows the update's version when there is one, otherwise the base
                // version.
                gameVersionLabel.Text = Loc.F("game_line", WithRegion(installedTitle ?? DefaultTitleId), upd ?? version);
            }
            else
            {
                rowGame.Text = Loc.T("game_missing");
                rowGame.Ok = false;
                gameVersionLabel.Text = Loc.T("game_line_none");
            }
            rowGame.Invalidate();

            // uložené hry - adresáre v užívateľskom priestore emulátora
            int saves = 0;
            string titleId = installedTitle ?? DefaultTitleId;
            // Saves are counted as subfolders of the savedata folder for the title id. A missing
            // or unreadable folder counts as zero.
            string saveDir = Path.Combine(baseDir, "user", "home", "1000", "savedata", titleId);
            try { if (Directory.Exists(saveDir)) saves = Directory.GetDirectories(saveDir).Length; }
            catch (Exception) { }
            // The same location is shown relative to baseDir, to keep the row text short.
            string savesRel = Path.Combine("user", "home", "1000", "savedata", titleId);
            if (saves > 0)
            {
                rowSaves.Text = Loc.F("saves_ok", saves, savesRel);
                rowSaves.Ok = true;
            }
            else
            {
                rowSaves.Text = Loc.F("saves_none", savesRel);
                rowSaves.Ok = false;
            }
            rowSaves.Invalidate();

            // GPU
            string gpu = DetectGpu();
            if (gpu != null)
            {
                rowGpu.Text = Loc.F("gpu", gpu);
                rowGpu.Ok = true;
            }
            else
            {
                rowGpu.Text = Loc.T("gpu_unknown");
                rowGpu.Ok = false;
            }
            rowGpu.Invalidate();

            // ovládanie
            bool nonDefault = false;
            // The controls row is always OK; it only says whether any binding differs from its
            // default.
            foreach (PadAction a in actions)
                if (bindings[a.Id] != a.Default) nonDefault = true;
            rowControls.Text = Loc.T(nonDefault ? "controls_custom" : "controls_default");
            rowControls.Ok = true;
            rowControls.Invalidate();

            // TrimEnd keeps a trailing slash from making GetFileName return an empty name.
            pkgReqLabel.Text = Loc.F("pkg_req", Path.GetFileName(folder.TrimEnd('\\', '/')));
            // The summary follows too, because RefreshReadyCheck is also how the bottom bar gets
            // its first text.
            RefreshSummary();
        }

        /// Názov videokarty a pamäť (Windows WMI).
        static string DetectGpu()
        {
            try
            {
                // Picks the adapter with the most video memory. bestRam starts at -1, so an
                // adapter reporting 0 still counts, and on a tie the first one listed stays.
                using (ManagementObjectSearcher s = new ManagementObjectSearcher(
                    "SELECT Name, AdapterRAM, PNPDeviceID FROM Win32_VideoController"))
                {
                    string best = null;
                    long bestRam = -1;
                    foreach (ManagementObject o in s.Get())
                    {
                        string name = Convert.ToString(o["Name"]);
                        long ram = 0;
                        try { ram = Convert.ToInt64(o["AdapterRAM"]); } catch (Exception) { }
                        // WMI AdapterRAM je len 32-bitová – pamäť nad 4 GiB v nej nie je správne.
                        // Správnu hodnotu dá register (HardwareInformation.qwMemorySize).
                        long real = RegistryVram(name);
                        // The registry value, when found, replaces the WMI figure, whatever the
                        // WMI figure was.
                        if (real > 0) ram = real;
                        if (ram > bestRam) { bestRam = ram; best = name; }
                    }
                    if (best == null) return null;
                    // Memory is shown in whole MiB; for example, 8589934592 bytes gives ", 8192
                    // MiB". With no known memory, only the name is shown.
                    return bestRam > 0 ? best + ", " + (bestRam / 1048576) + " MiB" : best;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// Pamäť videa z registra Windows (obchádza limit 4 GiB vo WMI).
        static long RegistryVram(string name)
        {
            try
            {
                // Each subkey of this class key describes one adapter. A subkey matches when its
                // DriverDesc equals the WMI name exactly.
                const string cls = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(cls))
                {
                    if (root == null) return 0;
                    foreach (string sub in root.GetSubKeyNames())
                    {
                        using (RegistryKey k = root.OpenSubKey(sub))
                        {
                            if (k == null) continue;
                            string desc = Convert.ToString(k.GetValue("DriverDesc"));
                            if (desc != name) continue;
                            object v = k.GetValue("HardwareInformation.qwMemorySize");
                            // The first matching subkey that has the value wins. Returning 0 tells
                            // DetectGpu to keep the WMI figure.
                            if (v != null) return Convert.ToInt64(v);
                        }
                    }
                }
            }
            catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Each action has an Id (the key name in default.ini), a label, a default key, and X/Y in
        /// ps4_pad.png pixels that ImageToBox maps onto the pad control.
        /// </summary>
        void DefineActions()
        {
            // pozícia v súradniciach obrázka ps4_pad.png
            actions.Add(new PadAction("cross", "Kríž (X)", "n", 1030, 551));
            actions.Add(new PadAction("circle", "Kruh (O)", "b", 1120, 457));
            actions.Add(new PadAction("square", "Štvorec", "v", 936, 457));
            actions.Add(new PadAction("triangle", "Trojuholník", "c", 1030, 367));
            actions.Add(new PadAction("l1", "L1", "q", 237, 251));
            actions.Add(new PadAction("r1", "R1", "u", 1012, 251));
            actions.Add(new PadAction("l2", "L2", "e", 237, 205));
            actions.Add(new PadAction("r2", "R2", "o", 1012, 205));
            actions.Add(new PadAction("l3", "L3 (stlačenie ľavej páčky)", "x", 421, 627));
            actions.Add(new PadAction("r3", "R3 (stlačenie pravej páčky)", "m", 833, 627));
            actions.Add(new PadAction("options", "OPTIONS", "enter", 882, 331));
            actions.Add(new PadAction("back", "SHARE", "backspace", 372, 331));
            actions.Add(new PadAction("touchpad_center", "Touchpad", "space", 627, 394));
            actions.Add(new PadAction("pad_up", "D-pad hore", "up", 228, 331));
            actions.Add(new PadAction("pad_down", "D-pad dole", "down", 228, 582));
            actions.Add(new PadAction("pad_left", "D-pad vľavo", "left", 103, 457));
            actions.Add(new PadAction("pad_right", "D-pad vpravo", "right", 354, 457));
            actions.Add(new PadAction("axis_left_y_minus", "Ľavá páčka hore", "w", 421, 560));
            actions.Add(new PadAction("axis_left_y_plus", "Ľavá páčka dole", "s", 421, 694));
            actions.Add(new PadAction("axis_left_x_minus", "Ľavá páčka vľavo", "a", 354, 627));
            actions.Add(new PadAction("axis_left_x_plus", "Ľavá páčka vpravo", "d", 488, 627));
            actions.Add(new PadAction("axis_right_y_minus", "Pravá páčka hore", "i", 833, 560));
            actions.Add(new PadAction("axis_right_y_plus", "Pravá páčka dole", "k", 833, 694));
            actions.Add(new PadAction("axis_right_x_minus", "Pravá páčka vľavo", "j", 766, 627));
            actions.Add(new PadAction("axis_right_x_plus", "Pravá páčka vpravo", "l", 900, 627));
        }

        /// ----- ovládanie: user/input_config/default.ini
        void LoadBindings()
        {
            // Defaults go in first, so actions missing from the file, or a missing file, still
            // have keys.
            foreach (PadAction a in actions) bindings[a.Id] = a.Default;
            if (!File.Exists(inputPath)) return;
            bool keyboard = false;
            foreach (string line in File.ReadAllLines(inputPath))
            {
                string l = line.Trim();
                // Only lines between the keyboard header and the controller header are read. These
                // are the same header lines SaveBindings writes, which lets the file round-trip.
                if (l.StartsWith("# Keyboard bindings")) { keyboard = true; continue; }
                if (l.StartsWith("# Controller bindings")) { keyboard = false; continue; }
                if (!keyboard || l.Length == 0 || l.StartsWith("#")) continue;
                // Lines look like "cross = n": the text before the first '=' is the Id and the
                // rest is the key. Lines without '=' and unknown Ids are skipped, and key values
                // are taken as written.
                int eq = l.IndexOf('=');
                if (eq < 0) continue;
                string id = l.Substring(0, eq).Trim(), key = l.Substring(eq + 1).Trim();
                if (bindings.ContainsKey(id)) bindings[id] = key;
            }
        }

        /// <summary>
        /// Regenerates the whole file from bindings every time. Only the keyboard section comes
        /// from user choices; the controller section, deadzones and color line are fixed text.
        /// </summary>
        void SaveBindings()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# NHL24 PC – ovládanie (generované launcherom)");
            sb.AppendLine();
            sb.AppendLine("# Keyboard bindings");
            sb.AppendLine();
            foreach (PadAction a in actions)
                sb.AppendLine(a.Id + " = " + bindings[a.Id]);
            sb.AppendLine();
            sb.AppendLine("# Controller bindings");
            sb.AppendLine();
            // Each controller input maps to the entry of the same name; touchpad_center is the
            // exception and is written as "back" below.
            foreach (string s in new string[] { "triangle", "cross", "square", "circle", "l1", "l2", "l3",
                "r1", "r2", "r3", "options", "pad_up", "pad_down", "pad_left", "pad_right", "axis_left_x",
                "axis_left_y", "axis_right_x", "axis_right_y" })
                sb.AppendLine(s + " = " + s);
            sb.AppendLine("touchpad_center = back");
            sb.AppendLine();
            sb.AppendLine("# Range of deadzones: 1 (almost none) to 127 (max)");
            sb.AppendLine("analog_deadzone = leftjoystick, 5, 127");
            sb.AppendLine("analog_deadzone = rightjoystick, 5, 127");
            sb.AppendLine();
            sb.AppendLine("override_controller_color = false, 0, 0, 255");
            // The folder is created first so that saving works on a fresh install. UTF-8 is
            // written without a BOM.
            Directory.CreateDirectory(Path.GetDirectoryName(inputPath));
            File.WriteAllText(inputPath, sb.ToString(), new UTF8Encoding(false));
        }

        /// ----- nastavenia: user/config.json
        void LoadConfig()
        {
            // Any read or parse failure leaves config null here, and the launcher then starts from
            // an empty configuration instead of failing.
            config = null;
            if (File.Exists(configPath))
            {
                try
                {
                    JavaScriptSerializer ser = new JavaScriptSerializer();
                    config = ser.Deserialize<Dictionary<string, object>>(File.ReadAllText(configPath));
                }
                catch (Exception) { config = null; }
            }
            if (config == null) config = new Dictionary<string, object>();
            // A section that is missing, or that holds something other than an object, is replaced
            // by an empty one, so the casts in the accessor properties below cannot fail.
            if (!config.ContainsKey("GPU") || !(config["GPU"] is Dictionary<string, object>))
                config["GPU"] = new Dictionary<string, object>();
            if (!config.ContainsKey("Launcher") || !(config["Launcher"] is Dictionary<string, object>))
                config["Launcher"] = new Dictionary<string, object>();
            if (!config.ContainsKey("General") || !(config["General"] is Dictionary<string, object>))
                config["General"] = new Dictionary<string, object>();
            if (!config.ContainsKey("Input") || !(config["Input"] is Dictionary<string, object>))
                config["Input"] = new Dictionary<string, object>();
        }

        Dictionary<string, object> Gpu { get { return (Dictionary<string, object>)config["GPU"]; } }
        Dictionary<string, object> Launcher { get { return (Dictionary<string, object>)config["Launcher"]; } }
        Dictionary<string, object> General { get { return (Dictionary<string, object>)config["General"]; } }
        Dictionary<string, object> Input { get { return (Dictionary<string, object>)config["Input"]; } }

        /// <summary>
        /// Returns the raw deserialized object or the fallback; callers convert it with
        /// Convert.To*, so a stored number or string works either way.
        /// </summary>
        object GpuValue(string key, object fallback)
        {
            object v;
            return Gpu.TryGetValue(key, out v) ? v : fallback;
        }

        object LauncherValue(string key, object fallback)
        {
            object v;
            return Launcher.TryGetValue(key, out v) ? v : fallback;
        }

        /// <summary>
        /// Reads the advanced-view controls, which the mirror handlers keep equal to the simple
        /// view, copies them into the config sections and writes config.json and game_path.txt.
        /// </summary>
        void SaveConfig()
        {
            // Parses text like "1920 x 1080" by splitting on 'x'. Text that does not give exactly
            // two parts keeps 1280x720. A part that does not parse becomes 0 through TryParse and
            // is then clamped, so "abc x 720" saves 640x720.
            string[] parts = resolutionBox.Text.Split('x');
            int w = 1280, h = 720;
            if (parts.Length == 2)
            {
                int.TryParse(parts[0].Trim(), out w);
                int.TryParse(parts[1].Trim(), out h);
            }
            w = Math.Max(640, Math.Min(7680, w));
            h = Math.Max(360, Math.Min(4320, h));

            Gpu["window_width"] = w;
            Gpu["window_height"] = h;
            Gpu["internal_screen_width"] = 1920;   // hra sa vždy renderuje v 1080p
            Gpu["internal_screen_height"] = 1080;
            Gpu["full_screen"] = fullscreenBox.Checked;
            // Exclusive mode (advanced index 1) is stored as "Fullscreen" and borderless as
            // "Windowed"; full_screen says whether either applies. BuildSimpleView maps these back
            // to the three display modes.
            Gpu["full_screen_mode"] = fullscreenModeBox.SelectedIndex == 1 ? "Fullscreen" : "Windowed";
            // VSync on is stored as "Fifo" and off as "Mailbox"; BuildSimpleView reads "Fifo" back
            // as on.
            Gpu["present_mode"] = vsyncBox.Checked ? "Fifo" : "Mailbox";
            Gpu["fsr_enabled"] = fsrBox.Checked;
            Gpu["rcas_enabled"] = rcasBox.Checked;
            // Slider range 0..1000, the same range both sliders use.
            Gpu["rcas_attenuation"] = sharpnessBar.Value;
            Gpu["vblank_frequency"] = 60;

            Launcher["language"] = Loc.Lang;
            General.Remove("redzone_patches");   // starý config môže kľúč mať
            Input["merge_controllers"] = mergeQuick.Checked;

            JavaScriptSerializer ser = new JavaScriptSerializer();
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            // The serializer writes the whole dictionary, including sections and keys this
            // launcher does not edit. PrettyJson only adds line breaks and indentation.
            File.WriteAllText(configPath, PrettyJson(ser.Serialize(config)), new UTF8Encoding(false));

            // game_path.txt – len pre vlastný (neštandardný) priečinok hry
            string folder = gameFolderBox.Text.Trim();
            bool isDefault = folder.Length == 0;
            foreach (string c in new string[] {
                Path.Combine(baseDir, "game"),
                Path.Combine(baseDir, "..", "GAME_FILE", "uroot"),
                Path.Combine(baseDir, "..", "..", "GAME_FILE", "uroot"),
            })
                if (!isDefault && string.Equals(Path.GetFullPath(folder), Path.GetFullPath(c),
                                                StringComparison.OrdinalIgnoreCase))
                    isDefault = true;
            if (isDefault)
            {
                if (File.Exists(gamePathFile)) File.Delete(gamePathFile);
            } else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(gamePathFile));
                // Stores the eboot.bin path instead of the folder, which is the format
                // DefaultGameFolder reads back with GetDirectoryName.
                File.WriteAllText(gamePathFile, Path.Combine(folder, "eboot.bin") + "\r\n", new UTF8Encoding(false));
            }
        }

        /// JSON s odsadením, riadok po riadku.
        static string PrettyJson(string json)
        {
            // Works on serializer output with no existing whitespace. Example: {"a":1,"b":[2]}
            // becomes "{", then "  \"a\": 1,", then "  \"b\": [", then "    2", then "  ]", then
            // "}", one per line.
            StringBuilder sb = new StringBuilder();
            int indent = 0;
            bool inString = false;
            bool escaped = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                // A quote switches in or out of string mode unless the character before it was an
                // escaping backslash; inside strings, every character is copied as is, so commas
                // and braces there are not touched.
                if (c == '"' && !escaped) inString = !inString;
                // A backslash escapes only the next character, so "\\" followed by a quote still
                // ends the string.
                escaped = inString && c == '\\' && !escaped;
                if (inString) { sb.Append(c); continue; }
                switch (c)
                {
                    case '[':
                    case '{':
                        sb.Append(c);
                        sb.AppendLine();
                        indent++;
                        sb.Append(new string(' ', indent * 2));
                        break;
                    case ']':
                    case '}':
                        sb.AppendLine();
                        // Closing brackets go on their own line at the outer indent. An empty {}
                        // therefore comes out as three lines with a blank indented middle line.
                        indent--;
                        sb.Append(new string(' ', indent * 2));
                        sb.Append(c);
                        break;
                    case ',':
                        sb.Append(c);
                        sb.AppendLine();
                        sb.Append(new string(' ', indent * 2));
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        /// ----- budovanie UI
        void BuildUi()
        {
            // Creates every control from scratch; Relayout calls it again after clearing the form.
            // The simple view is built before the advanced one because the advanced controls take
            // their starting values from the simple controls.
            SuspendLayout();

            versionLabel = new TransparentLabel
            {
                Left = 46, Top = 172, Width = 400, Height = 22,
                Font = Theme.Body, Text = Loc.F("version_line", PortVersion)
            };
            gameVersionLabel = new TransparentLabel
            {
                Left = 46, Top = 194, Width = 500, Height = 22, Font = Theme.Body
            };
            Controls.Add(versionLabel);
            Controls.Add(gameVersionLabel);

            simpleBtn = new FlatButton { Left = 962, Top = 30, Width = 100, Height = 34, Text = Loc.T("simple") };
            advancedBtn = new FlatButton { Left = 1062, Top = 30, Width = 100, Height = 34, Text = Loc.T("advanced") };
            // The two buttons only toggle visibility. Both views exist all the time, and the
            // mirror handlers keep them in step.
            simpleBtn.Click += (s, e) => ShowSimple();
            advancedBtn.Click += (s, e) => ShowAdvanced();
            Controls.Add(simpleBtn);
            Controls.Add(advancedBtn);

            FlatButton support = new FlatButton
            {
                Left = 752, Top = 30, Width = 196, Height = 34, Text = Loc.T("support"),
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                BackColor = Theme.KoFi
            };
            support.FlatAppearance.BorderColor = Theme.KoFi;
            support.FlatAppearance.MouseOverBackColor = Color.FromArgb(255, 125, 122);
            support.FlatAppearance.MouseDownBackColor = Color.FromArgb(220, 70, 68);
            support.Click += (s, e) => OpenSupportPage();
            Controls.Add(support);

            // BuildSimpleView hooks handlers that write to advanced controls. BuildAdvancedView
            // creates those controls right after, and nothing changes a simple control in between.
            // The progress panel is built last and brought to front so that it covers both views.
            BuildSimpleView();
            BuildAdvancedView();
            BuildBottomBar();
            BuildProgressPanel();
            ResumeLayout();
        }

        /// ----- jednoduchý pohľad: pripravenosť a rýchle nastavenia
        void BuildSimpleView()
        {
            // Holds the readiness panel and the quick settings; the text of the readiness rows is
            // filled in later by RefreshReadyCheck.
            simpleView = new Panel
            {
                Left = 0, Top = 236, Width = 1180, Height = 520, BackColor = Color.Transparent
            };
            Controls.Add(simpleView);

            readyPanel = new GlassPanel { Left = 30, Top = 0, Width = 440, Height = 515 };
            simpleView.Controls.Add(readyPanel);
            readyPanel.Controls.Add(new SectionTitle
            {
                Left = 16, Top = 18, Width = 400, Text = Loc.T("ready")
            });

            rowGame = new CheckRow { Left = 24, Top = 84, Width = 396, Font = Theme.Body };
            rowSaves = new CheckRow { Left = 24, Top = 140, Width = 396, Font = Theme.Body };
            rowGpu = new CheckRow { Left = 24, Top = 196, Width = 396, Font = Theme.Body };
            rowControls = new CheckRow { Left = 24, Top = 252, Width = 396, Font = Theme.Body };
            readyPanel.Controls.Add(rowGame);
            readyPanel.Controls.Add(rowSaves);
            readyPanel.Controls.Add(rowGpu);
            readyPanel.Controls.Add(rowControls);

            FlatButton openBtn = new FlatButton { Left = 28, Top = 318, Width = 160, Height = 36, Text = Loc.T("open_folder") };
            openBtn.Click += (s, e) => OpenFolder();
            readyPanel.Controls.Add(openBtn);

            readyPanel.Controls.Add(new TransparentLabel
            {
                Left = 28, Top = 380, Width = 390, Height = 60, Font = Theme.Small,
                ForeColor = Color.FromArgb(200, 210, 225), Text = Loc.T("hint")
            });

            quickPanel = new GlassPanel { Left = 490, Top = 0, Width = 660, Height = 515 };
            simpleView.Controls.Add(quickPanel);
            quickPanel.Controls.Add(new SectionTitle
            {
                Left = 16, Top = 18, Width = 600, Text = Loc.T("quick")
            });

            int y = 82;
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = 28, Top = y, Width = 300, Height = 20, Font = Theme.Label, Text = Loc.T("game_folder")
            });
            y += 22;
            gameFolderBox = new TextBox { Left = 28, Top = y, Width = 480, Height = 30 };
            Theme.Style(gameFolderBox);
            // The text is set before TextChanged is hooked, because RefreshReadyCheck writes
            // pkgReqLabel, which is created further down. After that, every edit or Browse choice
            // re-runs the readiness check.
            gameFolderBox.Text = DefaultGameFolder();
            gameFolderBox.TextChanged += (s, e) => RefreshReadyCheck();
            quickPanel.Controls.Add(gameFolderBox);
            FlatButton browseBtn = new FlatButton { Left = 518, Top = y - 2, Width = 112, Height = 32, Text = Loc.T("browse") };
            browseBtn.Click += (s, e) => BrowseGameFolder();
            quickPanel.Controls.Add(browseBtn);
            y += 40;

            FlatButton pkgBtn = new FlatButton { Left = 28, Top = y, Width = 170, Height = 34, Text = Loc.T("install_pkg") };
            pkgBtn.Click += (s, e) => InstallPkg();
            quickPanel.Controls.Add(pkgBtn);
            pkgReqLabel = new TransparentLabel
            {
                Left = 208, Top = y - 2, Width = 430, Height = 40, Font = Theme.Small,
                ForeColor = Color.FromArgb(200, 210, 225)
            };
            quickPanel.Controls.Add(pkgReqLabel);
            y += 52;

            int col1 = 28, col2 = 344, colW = 290;
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col1, Top = y, Width = colW, Height = 20, Font = Theme.Label, Text = Loc.T("output")
            });
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col2, Top = y, Width = colW, Height = 20, Font = Theme.Label, Text = Loc.T("display_mode")
            });
            y += 22;
            // DropDown lets the user type any size; SaveConfig parses and clamps it.
            outputBox = new ComboBox { Left = col1, Top = y, Width = colW, DropDownStyle = ComboBoxStyle.DropDown };
            Theme.Style(outputBox);
            outputBox.Items.AddRange(new object[] {
                "1280 x 720", "1600 x 900", "1920 x 1080", "2560 x 1440", "3440 x 1440", "3840 x 2160"
            });
            // Builds text such as "1920 x 1080" from the saved window size, or "1280 x 720" if
            // none is saved.
            outputBox.Text = GpuValue("window_width", 1280) + " x " + GpuValue("window_height", 720);
            quickPanel.Controls.Add(outputBox);

            displayModeBox = new ComboBox { Left = col2, Top = y, Width = colW, DropDownStyle = ComboBoxStyle.DropDownList };
            Theme.Style(displayModeBox);
            displayModeBox.Items.AddRange(new object[] { Loc.T("windowed"), Loc.T("borderless"), Loc.T("exclusive") });
            bool fullScreen = Convert.ToBoolean(GpuValue("full_screen", false));
            // Maps the two saved GPU keys to the three modes: not full screen gives 0 (windowed),
            // "Fullscreen" gives 2 (exclusive), anything else gives 1 (borderless).
            displayModeBox.SelectedIndex = !fullScreen ? 0
                : Convert.ToString(GpuValue("full_screen_mode", "Windowed")) == "Fullscreen" ? 2 : 1;
            quickPanel.Controls.Add(displayModeBox);
            y += 44;

            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col1, Top = y, Width = colW, Height = 20, Font = Theme.Label, Text = Loc.T("upscaler")
            });
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col2, Top = y, Width = colW, Height = 20, Font = Theme.Label, Text = Loc.T("sharpness")
            });
            y += 22;
            upscalerBox = new ComboBox { Left = col1, Top = y, Width = colW, DropDownStyle = ComboBoxStyle.DropDownList };
            Theme.Style(upscalerBox);
            upscalerBox.Items.AddRange(new object[] { Loc.T("ups_off"), Loc.T("ups_fsr"), Loc.T("ups_fsr_rcas") });
            bool fsr = Convert.ToBoolean(GpuValue("fsr_enabled", false));
            bool rcas = Convert.ToBoolean(GpuValue("rcas_enabled", true));
            // Maps the two flags to three modes: fsr off gives 0 whatever rcas is, fsr on without
            // rcas gives 1, and both on gives 2. RCAS defaults to on, so a config with only
            // fsr_enabled=true shows mode 2.
            upscalerBox.SelectedIndex = !fsr ? 0 : rcas ? 2 : 1;
            quickPanel.Controls.Add(upscalerBox);

            sharpBar = new GlassSlider
            {
                Left = col2 - 8, Top = y - 1, Width = colW - 60, Minimum = 0, Maximum = 1000,
                Value = Math.Max(0, Math.Min(1000, Convert.ToInt32(GpuValue("rcas_attenuation", 250))))
            };
            quickPanel.Controls.Add(sharpBar);
            sharpValue = new TransparentLabel
            {
                Left = col2 + colW - 60, Top = y + 4, Width = 60, Height = 20, Font = Theme.Label,
                Text = sharpBar.Value.ToString()
            };
            sharpBar.ValueChanged += (s, e) => sharpValue.Text = sharpBar.Value.ToString();
            // Sharpness applies only to mode 2; the upscaler handler below keeps this in step.
            sharpBar.Enabled = upscalerBox.SelectedIndex == 2;
            quickPanel.Controls.Add(sharpValue);
            y += 52;

            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col1, Top = y, Width = colW, Height = 20, Font = Theme.Label, Text = Loc.T("lang")
            });
            y += 22;
            langBox = new ComboBox { Left = col1, Top = y, Width = colW, DropDownStyle = ComboBoxStyle.DropDownList };
            Theme.Style(langBox);
            langBox.Items.AddRange(new object[] { "Slovenčina", "English" });
            // Loc.Lang is used as an index into the two items, so it must be 0 or 1 here.
            langBox.SelectedIndex = Loc.Lang;
            // A real change saves everything and rebuilds the whole window in the new language;
            // this box is replaced during the rebuild.
            langBox.SelectedIndexChanged += (s, e) =>
            {
                if (langBox.SelectedIndex != Loc.Lang)
                {
                    Loc.Lang = langBox.SelectedIndex;
                    Relayout();
                }
            };
            quickPanel.Controls.Add(langBox);

            vsyncQuick = new CheckBox
            {
                Left = col2, Top = y + 2, Width = colW, Height = 24, Font = Theme.Body,
                ForeColor = Color.White, BackColor = Color.Transparent, Text = Loc.T("vsync"),
                Checked = Convert.ToString(GpuValue("present_mode", "Mailbox")) == "Fifo"
            };
            quickPanel.Controls.Add(vsyncQuick);
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col2, Top = y + 28, Width = colW, Height = 40, Font = Theme.Small,
                ForeColor = Color.FromArgb(200, 210, 225), Text = Loc.T("vsync_desc")
            });
            y += 70;

            object merge;
            // Only a stored JSON true turns merging on; a missing key, a string or a number leaves
            // it off.
            bool merged = Input.TryGetValue("merge_controllers", out merge) && merge is bool && (bool)merge;
            mergeQuick = new CheckBox
            {
                Left = col1, Top = y, Width = 600, Height = 24, Font = Theme.Body,
                ForeColor = Color.White, BackColor = Color.Transparent, Text = Loc.T("merge"),
                Checked = merged
            };
            quickPanel.Controls.Add(mergeQuick);
            quickPanel.Controls.Add(new TransparentLabel
            {
                Left = col1, Top = y + 26, Width = 600, Height = 44, Font = Theme.Small,
                ForeColor = Color.FromArgb(200, 210, 225), Text = Loc.T("merge_desc")
            });

            // zosúladenie s pokročilým pohľadom
            outputBox.TextChanged += (s, e) =>
            {
                // Copies into the advanced box. The advanced handler then finds the texts equal
                // and does not write back, which ends the loop.
                resolutionBox.Text = outputBox.Text;
                RefreshSummary();
            };
            displayModeBox.SelectedIndexChanged += (s, e) =>
            {
                // The index is read once: the mirror handlers may change it in between.
                int mode = displayModeBox.SelectedIndex;
                // Example, going from 0 to exclusive (2): checking fullscreenBox makes syncDisplay
                // see index 0 and set this box to 1, and a nested run of this handler follows.
                // Then fullscreenModeBox is set to 1 from the saved mode, syncDisplay sets this
                // box to 2, and both controls end up agreeing on 2.
                fullscreenBox.Checked = mode != 0;
                fullscreenModeBox.SelectedIndex = mode == 2 ? 1 : 0;
                RefreshSummary();
            };
            upscalerBox.SelectedIndexChanged += (s, e) =>
            {
                int mode = upscalerBox.SelectedIndex;
                // Like the display handler: on a jump from 0 to 2, checking fsrBox briefly sets
                // the box to 1 through syncUpscaler. Setting rcasBox then restores 2, and the
                // enabled state of the slider ends on the saved mode.
                fsrBox.Checked = mode != 0;
                rcasBox.Checked = mode == 2;
                sharpBar.Enabled = mode == 2;
                RefreshSummary();
            };
            // Both sliders have range 0..1000, so the value can be copied without clamping; the
            // reverse handler only writes when the values differ.
            sharpBar.ValueChanged += (s, e) => sharpnessBar.Value = sharpBar.Value;
            vsyncQuick.CheckedChanged += (s, e) =>
            {
                vsyncBox.Checked = vsyncQuick.Checked;
                RefreshSummary();
            };
        }

        /// ----- pokročilý pohľad: karty Ovládanie a Zobrazenie
        void BuildAdvancedView()
        {
            // Hidden at first; ShowAdvanced swaps it with the simple view. All its starting values
            // are copied from the simple controls built just before.
            advancedView = new GlassPanel { Left = 30, Top = 236, Width = 1120, Height = 515, Visible = false };
            Controls.Add(advancedView);

            TabControl tabs = new TabControl { Left = 12, Top = 12, Width = 1096, Height = 491 };
            TabPage controlsTab = new TabPage(Loc.T("tab_controls")) { BackColor = Color.FromArgb(24, 31, 42) };
            TabPage displayTab = new TabPage(Loc.T("tab_display")) { BackColor = Color.FromArgb(24, 31, 42) };
            tabs.TabPages.Add(controlsTab);
            tabs.TabPages.Add(displayTab);

            padBox = new PictureBox
            {
                Left = 10, Top = 10, Width = 440, Height = 440,
                SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.FromArgb(24, 31, 42)
            };
            if (padImage != null) padBox.Image = padImage;
            padBox.Paint += PadPaint;
            padBox.MouseClick += PadClick;
            controlsTab.Controls.Add(padBox);

            controlsTab.Controls.Add(new Label
            {
                Left = 460, Top = 10, Width = 610, Height = 44,
                ForeColor = Color.FromArgb(200, 210, 225), BackColor = Color.Transparent,
                Font = Theme.Small, Text = Loc.T("pad_hint")
            });

            bindList = new ListView
            {
                Left = 460, Top = 58, Width = 610, Height = 340,
                View = View.Details, FullRowSelect = true, HideSelection = false,
                BackColor = Theme.Field, ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle, Font = Theme.Label
            };
            bindList.Columns.Add(Loc.T("col_action"), 330);
            bindList.Columns.Add(Loc.T("col_key"), 240);
            // Double-clicking a row starts key capture for the PadAction stored in the item's Tag
            // by RefreshBindList.
            bindList.DoubleClick += (s, e) =>
            {
                if (bindList.SelectedItems.Count > 0) BeginCapture((PadAction)bindList.SelectedItems[0].Tag);
            };
            controlsTab.Controls.Add(bindList);

            captureLabel = new Label
            {
                Left = 460, Top = 404, Width = 610, Height = 24,
                Font = new Font("Segoe UI", 10F, FontStyle.Bold),
                ForeColor = Theme.Orange, BackColor = Color.Transparent, Text = ""
            };
            controlsTab.Controls.Add(captureLabel);

            FlatButton defaultsBtn = new FlatButton { Left = 460, Top = 428, Width = 180, Height = 30, Text = Loc.T("defaults") };
            // Resets every action to its default in memory only; nothing is written until Save or
            // Play.
            defaultsBtn.Click += (s, e) =>
            {
                foreach (PadAction a in actions) bindings[a.Id] = a.Default;
                RefreshBindList();
                padBox.Invalidate();
                RefreshReadyCheck();
            };
            controlsTab.Controls.Add(defaultsBtn);

            int y = 20;
            displayTab.Controls.Add(new Label
            {
                Left = 20, Top = y, Width = 300, ForeColor = Color.White,
                BackColor = Color.Transparent, Font = Theme.Body, Text = Loc.T("resolution")
            });
            resolutionBox = new ComboBox { Left = 330, Top = y - 3, Width = 200, DropDownStyle = ComboBoxStyle.DropDown };
            Theme.Style(resolutionBox);
            resolutionBox.Items.AddRange(new object[] {
                "1280 x 720", "1600 x 900", "1920 x 1080", "2560 x 1440", "3440 x 1440", "3840 x 2160"
            });
            // Gets its text from the simple view, so the config is read once, by BuildSimpleView.
            resolutionBox.Text = outputBox.Text;
            displayTab.Controls.Add(resolutionBox);
            y += 40;

            fullscreenBox = new CheckBox
            {
                Left = 20, Top = y, Width = 300, ForeColor = Color.White,
                BackColor = Color.Transparent, Font = Theme.Body,
                Text = Loc.T("borderless").Split('(')[0].Trim(),
                Checked = displayModeBox.SelectedIndex != 0
            };
            displayTab.Controls.Add(fullscreenBox);
            fullscreenModeBox = new ComboBox { Left = 330, Top = y - 3, Width = 260, DropDownStyle = ComboBoxStyle.DropDownList };
            Theme.Style(fullscreenModeBox);
            fullscreenModeBox.Items.AddRange(new object[] { Loc.T("borderless"), Loc.T("exclusive") });
            // In this box, index 0 is borderless and index 1 is exclusive, so simple mode 2 maps
            // to 1 and simple modes 0 and 1 map to 0.
            fullscreenModeBox.SelectedIndex = displayModeBox.SelectedIndex == 2 ? 1 : 0;
            displayTab.Controls.Add(fullscreenModeBox);
            y += 40;

            vsyncBox = new CheckBox
            {
                Left = 20, Top = y, Width = 500, ForeColor = Color.White,
                BackColor = Color.Transparent, Font = Theme.Body,
                Text = Loc.T("vsync") + " – " + Loc.T("vsync_desc"),
                Checked = vsyncQuick.Checked
            };
            displayTab.Controls.Add(vsyncBox);
            y += 50;

            GroupBox fsrGroup = new GroupBox
            {
                Left = 20, Top = y, Width = 640, Height = 150,
                ForeColor = Color.White, Font = Theme.Body, Text = Loc.T("fsr_group")
            };
            fsrBox = new CheckBox
            {
                Left = 15, Top = 25, Width = 400, ForeColor = Color.White,
                Text = Loc.T("fsr_box"), Checked = upscalerBox.SelectedIndex != 0
            };
            rcasBox = new CheckBox
            {
                Left = 15, Top = 55, Width = 400, ForeColor = Color.White,
                Text = Loc.T("rcas_box"), Checked = upscalerBox.SelectedIndex == 2
            };
            sharpnessBar = new TrackBar
            {
                Left = 15, Top = 85, Width = 400, Minimum = 0, Maximum = 1000,
                TickFrequency = 100, Value = sharpBar.Value, BackColor = Color.FromArgb(24, 31, 42)
            };
            sharpnessLabel = new Label { Left = 430, Top = 90, Width = 180, ForeColor = Color.White };
            // The label shows the shared sharpness text plus the value, and it is also set once
            // below because ValueChanged has not fired yet.
            sharpnessBar.ValueChanged += (s, e) => sharpnessLabel.Text = Loc.T("sharpness") + ": " + sharpnessBar.Value;
            sharpnessLabel.Text = Loc.T("sharpness") + ": " + sharpnessBar.Value;
            fsrGroup.Controls.Add(fsrBox);
            fsrGroup.Controls.Add(rcasBox);
            fsrGroup.Controls.Add(sharpnessBar);
            fsrGroup.Controls.Add(sharpnessLabel);
            displayTab.Controls.Add(fsrGroup);
            y += 170;

            displayTab.Controls.Add(new Label
            {
                Left = 20, Top = y, Width = 1000, Height = 80,
                ForeColor = Color.FromArgb(200, 210, 225), BackColor = Color.Transparent,
                Font = Theme.Small, Text = Loc.T("display_note")
            });

            // zosúladenie s jednoduchým pohľadom
            resolutionBox.TextChanged += (s, e) =>
            {
                // The equality check stops the ping-pong with the simple view's TextChanged
                // handler.
                if (outputBox.Text != resolutionBox.Text) outputBox.Text = resolutionBox.Text;
            };
            EventHandler syncDisplay = (s, e) =>
            {
                // The reverse mapping of the display handler: unchecked gives 0, exclusive gives
                // 2, borderless gives 1. It only writes on a difference, which is what ends the
                // mirror loop.
                int mode = !fullscreenBox.Checked ? 0 : fullscreenModeBox.SelectedIndex == 1 ? 2 : 1;
                if (displayModeBox.SelectedIndex != mode) displayModeBox.SelectedIndex = mode;
            };
            fullscreenBox.CheckedChanged += syncDisplay;
            fullscreenModeBox.SelectedIndexChanged += syncDisplay;
            EventHandler syncUpscaler = (s, e) =>
            {
                // The same rule as the upscaler combo: fsr off gives 0, fsr with rcas gives 2, fsr
                // alone gives 1.
                int mode = !fsrBox.Checked ? 0 : rcasBox.Checked ? 2 : 1;
                if (upscalerBox.SelectedIndex != mode) upscalerBox.SelectedIndex = mode;
            };
            fsrBox.CheckedChanged += syncUpscaler;
            rcasBox.CheckedChanged += syncUpscaler;
            sharpnessBar.ValueChanged += (s, e) =>
            {
                if (sharpBar.Value != sharpnessBar.Value) sharpBar.Value = sharpnessBar.Value;
            };
            vsyncBox.CheckedChanged += (s, e) =>
            {
                if (vsyncQuick.Checked != vsyncBox.Checked) vsyncQuick.Checked = vsyncBox.Checked;
            };

            advancedView.Controls.Add(tabs);
        }

        /// ----- spodný pruh okna (zhrnutie, uloženie, spustenie)
        void BuildBottomBar()
        {
            // A strip along the bottom edge that shows the settings summary and status, with the
            // Save and Play buttons.
            GlassPanel bar = new GlassPanel
            {
                Left = 0, Top = 770, Width = 1180, Height = 115,
                Radius = 1, Fill = Color.FromArgb(215, 6, 10, 18),
                Border = Color.FromArgb(80, 255, 255, 255)
            };
            Controls.Add(bar);

            summaryLabel = new TransparentLabel
            {
                Left = 46, Top = 40, Width = 640, Height = 26,
                Font = new Font("Segoe UI", 11F, FontStyle.Bold),
                ForeColor = Color.FromArgb(230, 235, 245)
            };
            bar.Controls.Add(summaryLabel);

            statusLabel = new TransparentLabel
            {
                Left = 46, Top = 72, Width = 660, Height = 22,
                AutoEllipsis = true, Font = Theme.Small,
                ForeColor = Color.FromArgb(180, 190, 205)
            };
            bar.Controls.Add(statusLabel);

            FlatButton saveBtn = new FlatButton { Left = 720, Top = 40, Width = 110, Height = 36, Text = Loc.T("save") };
            // The status text changes only when both files were written; on failure, SaveAll has
            // already shown a message.
            saveBtn.Click += (s, e) => { if (SaveAll()) statusLabel.Text = Loc.T("saved") + ": " + configPath; };
            bar.Controls.Add(saveBtn);

            playButton = new ImageButton(playImage)
            {
                Left = 850, Top = 8, Width = 310, Height = 100, Text = Loc.T("play")
            };
            // Play saves first and does not start the game if saving fails, so the game always
            // starts with the settings shown.
            playButton.Click += (s, e) => { if (SaveAll()) RunGame(); };
            bar.Controls.Add(playButton);

            statusLabel.Text = File.Exists(gameExe)
                ? "nhl24.exe: " + gameExe
                : Loc.F("no_exe", gameExe);
        }

        /// ----- panel priebehu inštalácie PKG (prekrýva okno)
        void BuildProgressPanel()
        {
            // An overlay over the middle of the window; ExtractPkg shows it and CancelOrClosePkg
            // hides it after the run ends.
            progressPanel = new GlassPanel
            {
                Left = 290, Top = 330, Width = 600, Height = 230,
                Visible = false, Fill = Color.FromArgb(240, 8, 12, 20),
                Border = Theme.Orange
            };
            Controls.Add(progressPanel);
            progressPanel.BringToFront();

            progressPanel.Controls.Add(new SectionTitle
            {
                Left = 16, Top = 14, Width = 560, Text = Loc.T("pkg_title")
            });

            progressTitle = new TransparentLabel
            {
                Left = 28, Top = 72, Width = 544, Height = 24, Font = Theme.Body
            };
            progressFile = new TransparentLabel
            {
                Left = 28, Top = 98, Width = 544, Height = 22, Font = Theme.Small,
                ForeColor = Color.FromArgb(200, 210, 225), AutoEllipsis = true
            };
            // The bar's range is per mille, so OnPkgLine can set written*1000/total directly.
            progressBar = new ProgressBar
            {
                Left = 28, Top = 126, Width = 544, Height = 22, Minimum = 0, Maximum = 1000
            };
            progressNumbers = new TransparentLabel
            {
                Left = 28, Top = 154, Width = 544, Height = 22, Font = Theme.Small
            };
            progressCancel = new FlatButton
            {
                Left = 452, Top = 184, Width = 120, Height = 32, Text = Loc.T("cancel")
            };
            progressCancel.Click += (s, e) => CancelOrClosePkg();

            progressPanel.Controls.Add(progressTitle);
            progressPanel.Controls.Add(progressFile);
            progressPanel.Controls.Add(progressBar);
            progressPanel.Controls.Add(progressNumbers);
            progressPanel.Controls.Add(progressCancel);
        }

        /// ----- obnovenie UI v inom jazyku (nastavenia sa najprv uložia)
        void Relayout()
        {
            // The rebuilt controls read their values from the config dictionary, which SaveConfig
            // updates. A failed save is shown and the window is not rebuilt, so no value is lost.
            if (!SaveAll()) return;
            // The old controls are released, with the fonts made for them. The Theme fonts and the
            // form's own font are shared and stay.
            List<Font> fonts = new List<Font>();
            // The fonts are collected before disposing, while the control tree can still be
            // walked.
            foreach (Control c in Controls) CollectFonts(c, fonts);
            Control[] old = new Control[Controls.Count];
            Controls.CopyTo(old, 0);
            Controls.Clear();
            foreach (Control c in old) c.Dispose();
            foreach (Font f in fonts) f.Dispose();
            // The rebuilt controls take the saved values and the new Loc.Lang. The simple view is
            // shown again because the language box lives there.
            BuildUi();
            ShowSimple();
            RefreshReadyCheck();
            RefreshBindList();
        }

        /// <summary>
        /// Walks the whole control tree. Any font that is not the form's font or one of the three
        /// shared Theme fonts is treated as created for that control.
        /// </summary>
        void CollectFonts(Control c, List<Font> fonts)
        {
            if (c.Font != Font && c.Font != Theme.Body && c.Font != Theme.Small && c.Font != Theme.Label)
                fonts.Add(c.Font);
            foreach (Control child in c.Controls) CollectFonts(child, fonts);
        }

        /// ----- prepínanie pohľadov
        void ShowSimple()
        {
            simpleView.Visible = true;
            advancedView.Visible = false;
            simpleBtn.SetAccent(true);
            advancedBtn.SetAccent(false);
        }

        void ShowAdvanced()
        {
            simpleView.Visible = false;
            advancedView.Visible = true;
            simpleBtn.SetAccent(false);
            advancedBtn.SetAccent(true);
        }

        /// ----- zhrnutie nastavení v spodnom pruhu
        void RefreshSummary()
        {
            // Handlers can fire before BuildBottomBar has created the label, or before the simple
            // view exists; in those cases this does nothing.
            if (summaryLabel == null || outputBox == null) return;
            List<string> parts = new List<string>();
            parts.Add(outputBox.Text.ToUpperInvariant());
            parts.Add(displayModeBox.SelectedIndex >= 0 ? (string)displayModeBox.Items[displayModeBox.SelectedIndex] : "");
            parts.Add(upscalerBox.SelectedIndex >= 0 ? (string)upscalerBox.Items[upscalerBox.SelectedIndex] : "");
            parts.Add(Loc.T("vsync") + (vsyncQuick.Checked ? " ✓" : " ✗"));
            // Example: "1920 X 1080   •   BORDERLESS   •   ..." with the vsync mark at the end;
            // the whole line is upper-cased, including the "x" in the size.
            summaryLabel.Text = string.Join("   •   ", parts.ToArray()).ToUpperInvariant();
        }

        /// ----- akcie tlačidiel
        void OpenFolder()
        {
            // Opens the game folder in Explorer if it exists, otherwise the launcher folder; the
            // path is quoted so spaces survive.
            string folder = Directory.Exists(GameFolder) ? GameFolder : baseDir;
            try { System.Diagnostics.Process.Start("explorer.exe", "\"" + folder + "\""); }
            catch (Exception) { }
        }

        void OpenSupportPage()
        {
            try
            {
                // UseShellExecute hands the address to the shell, which opens it in the default
                // browser; failures are ignored.
                System.Diagnostics.ProcessStartInfo psi =
                    new System.Diagnostics.ProcessStartInfo("https://ko-fi.com/example-dev");
                psi.UseShellExecute = true;
                System.Diagnostics.Process.Start(psi);
            }
            catch (Exception) { }
        }

        void BrowseGameFolder()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.SelectedPath = Directory.Exists(GameFolder) ? GameFolder : baseDir;
                dlg.ShowNewFolderButton = true;
                // Setting the text triggers the folder box's TextChanged, which re-runs the
                // readiness check.
                if (dlg.ShowDialog(this) == DialogResult.OK) gameFolderBox.Text = dlg.SelectedPath;
            }
        }

        /// ----- inštalácia PS4 PKG: najprv metadáta z hlavičky (bez rozbaľovania),
        /// po potvrdení rozbalenie na pozadí s priebehom. PKG inej hry sa odmietne.
        void InstallPkg()
        {
            // PKG reading and extraction both run through gameExe, so nothing can be done without
            // it.
            if (!File.Exists(gameExe))
            {
                MessageBox.Show(this, Loc.F("no_exe", gameExe), "NHL24 PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string pkgFile;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = "PS4 package (*.pkg)|*.pkg|All files (*.*)|*.*";
                dlg.Title = Loc.T("install_pkg");
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                pkgFile = dlg.FileName;
            }
            string folder = GameFolder;
            if (folder.Length == 0) folder = Path.Combine(baseDir, "game");
            // The chosen folder is written back into the box so that the readiness check and
            // game_path.txt use the same place.
            gameFolderBox.Text = folder;
            // A trailing backslash is removed because, in Windows command-line parsing, a
            // backslash right before the closing quote would escape that quote.
            string folderArg = folder.TrimEnd('\\');

            // 1) metadáta len z hlavičky (okamžite)
            string info = RunPkgInfo(pkgFile, folderArg);
            if (info == null) return;
            string pkgLine = null;            // typ pkg riadka
            string target = folderArg;        // kam skutočne ide
            foreach (string raw in info.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("pkg: ")) pkgLine = line;
                else if (line.StartsWith("target: ")) target = line.Substring(8).Trim();
                else if (line.StartsWith("error: "))
                {
                    MessageBox.Show(this, Loc.F("pkg_error", line.Substring(7)), Loc.T("pkg_title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // Output with neither a pkg line nor an error line is shown whole as the error text.
            if (pkgLine == null)
            {
                MessageBox.Show(this, Loc.F("pkg_error", info.Trim()), Loc.T("pkg_title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 2) kontrola PKG – len podľa metadát, bez rozbaľovania
            string titleId = Field(pkgLine, "title_id");
            string kind = Field(pkgLine, "kind");
            string appVer = Field(pkgLine, "app_ver");
            string title = Field(pkgLine, "title");
            long size = 0;
            long.TryParse(Field(pkgLine, "size"), out size);
            // Only base games and patches of a listed title are accepted; anything else gets a
            // warning naming what the package says it is.
            if (!IsSupportedTitleId(titleId) || (kind != "base" && kind != "patch"))
            {
                string what = title.Length > 0 ? title : Loc.T("pkg_kind_other");
                MessageBox.Show(this, Loc.F("pkg_wrong", titleId, what), Loc.T("pkg_title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string kindLabel = kind == "base" ? Loc.T("pkg_kind_base") : Loc.T("pkg_kind_patch");
            // The confirmation shows the size in whole MiB; for example, size=52428800 shows 50.
            if (MessageBox.Show(this, Loc.F("pkg_confirm", kindLabel, title, appVer, size / 1048576, target),
                                Loc.T("pkg_title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // 3) rozbalenie na pozadí so sledovaním riadkov
            pkgTarget = target;
            pkgKind = kind;
            progressTitle.Text = kindLabel + ": " + title + " v" + appVer;
            ExtractPkg(pkgFile, folderArg);
        }

        /// <summary>
        /// Runs gameExe with the same arguments as the info call, minus --pkg-info, and lets it run
        /// in the background. Output lines and the exit event are marshalled to the UI thread with
        /// BeginInvoke, so handlers can touch controls directly.
        /// </summary>
        void ExtractPkg(string pkgFile, string folderArg)
        {
            progressFile.Text = Path.GetFileName(pkgFile);
            progressNumbers.Text = "";
            progressBar.Value = 0;
            progressCancel.Text = Loc.T("cancel");
            progressPanel.Visible = true;
            progressPanel.BringToFront();

            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(gameExe);
            psi.Arguments = "--extract-pkg " + QuoteArg(pkgFile) + " --extract-to " + QuoteArg(folderArg);
            psi.WorkingDirectory = baseDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.StandardOutputEncoding = Encoding.UTF8;
            try
            {
                pkgProcess = new System.Diagnostics.Process { StartInfo = psi, EnableRaisingEvents = true };
                pkgProcess.OutputDataReceived += (s, e) =>
                {
                    // A null Data marks the end of the stream and is not passed on.
                    if (e.Data != null) BeginInvoke(new Action<string>(OnPkgLine), e.Data);
                };
                pkgProcess.Exited += (s, e) => BeginInvoke(new Action(OnPkgExited));
                pkgProcess.Start();
                pkgProcess.BeginOutputReadLine();
                // Standard error is read but no handler is attached. Draining it stops the child
                // from blocking on a full pipe.
                pkgProcess.BeginErrorReadLine();
            }
            catch (Exception e)
            {
                // If starting fails, the panel stays visible in its finished state, and Close is
                // the only action left.
                pkgProcess = null;
                progressTitle.Text = Loc.F("pkg_error", e.Message);
                progressCancel.Text = Loc.T("close");
            }
        }

        /// cesta v úvodzovkách ako jeden argument (úvodzovky v ceste Windows byť nemôžu)
        static string QuoteArg(string value)
        {
            // Removes quotes and trailing backslashes before wrapping, so the value cannot end the
            // quoted argument early. For example, C:\games\ becomes "C:\games".
            return "\"" + value.Replace("\"", "").TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Runs synchronously on the UI thread with a wait cursor. ReadToEnd returns only when the
        /// child closes its output, and then the process gets up to 60 seconds to exit before it is
        /// killed. Whatever was read is returned even after a kill; null means the process could
        /// not be started.
        /// </summary>
        string RunPkgInfo(string pkgFile, string folderArg)
        {
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(gameExe);
            psi.Arguments = "--extract-pkg " + QuoteArg(pkgFile) + " --extract-to " + QuoteArg(folderArg) + " --pkg-info";
            psi.WorkingDirectory = baseDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;
            psi.StandardOutputEncoding = Encoding.UTF8;
            try
            {
                Cursor = Cursors.WaitCursor;
                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
                {
                    string outTxt = p.StandardOutput.ReadToEnd();
                    if (!p.WaitForExit(60000)) { try { p.Kill(); } catch (Exception) { } }
                    return outTxt;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(this, Loc.F("pkg_error", e.Message), Loc.T("pkg_title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
            finally { Cursor = Cursors.Default; }
        }

        /// <summary>
        /// Reads key=value pairs from a "pkg:" line. A key has to be preceded by a space, so "kind"
        /// does not match inside another key ending in those letters. Example: in "pkg: kind=base
        /// title=\"My Game\" size=10", Field("title") gives "My Game" and Field("kind") gives
        /// "base".
        /// </summary>
        static string Field(string line, string key)
        {
            int i = line.IndexOf(" " + key + "=", StringComparison.Ordinal);
            if (i < 0) return "";
            i += key.Length + 2;
            // A quoted value runs to the next quote, or to the end of the line if there is no
            // closing quote. An unquoted value runs to the next space.
            if (i < line.Length && line[i] == '"')
            {
                int e = line.IndexOf('"', i + 1);
                return e >= 0 ? line.Substring(i + 1, e - i - 1) : line.Substring(i + 1);
            }
            int sp = line.IndexOf(' ', i);
            return sp >= 0 ? line.Substring(i, sp - i) : line.Substring(i);
        }

        /// <summary>
        /// Handles the extraction's line protocol. The button text becoming the close text marks
        /// that a final state (error, done or cancelled) has been shown, which OnPkgExited checks.
        /// </summary>
        void OnPkgLine(string line)
        {
            if (line.StartsWith("pkg: "))
            {
                // The extraction's own header line can change the kind chosen during the info
                // step; the done message uses this value.
                pkgKind = Field(line, "kind");      // upresnenie podľa obsahu hlavičky
                return;
            }
            if (line.StartsWith("target: "))
            {
                pkgTarget = line.Substring(8).Trim();
                progressFile.Text = pkgTarget;
                return;
            }
            if (line.StartsWith("progress "))
            {
                // Splits into at most six parts so that a file name with spaces stays whole in
                // p[5]. Example: "progress 12 3 52428800 104857600 a b.bin" gives 50 of 100 MiB,
                // 12 files, 3 folders and a bar value of 500.
                string[] p = line.Split(new char[] { ' ' }, 6);
                if (p.Length < 6) return;
                long files, dirs, written, total;
                long.TryParse(p[1], out files);
                long.TryParse(p[2], out dirs);
                long.TryParse(p[3], out written);
                long.TryParse(p[4], out total);
                progressFile.Text = Loc.F("pkg_extracting", p[5]);
                progressNumbers.Text = Loc.F("pkg_progress", written / 1048576, total / 1048576, files, dirs);
                // The per-mille value is capped at 1000. A total of zero leaves the bar empty and
                // avoids dividing by zero. A number that fails to parse becomes 0.
                progressBar.Value = total > 0 ? (int)Math.Min(1000, written * 1000 / total) : 0;
                return;
            }
            if (line.StartsWith("error: "))
            {
                progressTitle.Text = Loc.F("pkg_error", line.Substring(7));
                progressCancel.Text = Loc.T("close");
                return;
            }
            if (line == "done")
            {
                progressBar.Value = 1000;
                progressTitle.Text = Loc.F("pkg_done", pkgKind == "patch" ? Loc.T("pkg_kind_patch") : Loc.T("pkg_kind_base"), pkgTarget);
                progressFile.Text = "";
                progressCancel.Text = Loc.T("close");
                // Re-checks readiness at once so that the new version shows before the process
                // exits.
                RefreshReadyCheck();
            }
        }

        void OnPkgExited()
        {
            // Null means the run was never started or was already handled, so a second Exited
            // event does nothing.
            if (pkgProcess == null) return;
            int code = -1;
            // An unreadable exit code counts as -1, which is treated as failure.
            try { code = pkgProcess.ExitCode; } catch (Exception) { }
            pkgProcess.Dispose();
            pkgProcess = null;
            // A nonzero exit is reported only if no error, done or cancel state was shown already,
            // so a crash without a last line still ends the panel in a closed state.
            if (code != 0 && progressCancel.Text != Loc.T("close"))
            {
                // pád alebo zrušenie bez riadku error/done
                progressTitle.Text = Loc.T("cancelled");
                progressCancel.Text = Loc.T("close");
            }
            RefreshReadyCheck();
        }

        /// <summary>
        /// One button with two roles: while a process runs it kills it and switches to the close
        /// text; once no process is set, it hides the panel. pkgProcess is cleared by OnPkgExited,
        /// not here.
        /// </summary>
        void CancelOrClosePkg()
        {
            if (pkgProcess != null)
            {
                try { pkgProcess.Kill(); } catch (Exception) { }
                progressTitle.Text = Loc.T("cancelled");
                progressCancel.Text = Loc.T("close");
            } else
            {
                progressPanel.Visible = false;
            }
        }

        /// ----- Advanced: karta Ovládanie
        void RefreshBindList()
        {
            // Rebuilt from scratch in action order; each item carries its PadAction in Tag for the
            // double-click handler.
            bindList.Items.Clear();
            foreach (PadAction a in actions)
            {
                ListViewItem item = new ListViewItem(a.Label);
                item.Tag = a;
                item.SubItems.Add(bindings[a.Id]);
                bindList.Items.Add(item);
            }
        }

        /// prepočet súradnice z priestoru ps4_pad.png do ovládacieho plátna
        bool ImageToBox(int ix, int iy, out float bx, out float by)
        {
            // Reproduces PictureBox Zoom placement: a uniform scale by the smaller ratio,
            // centered. Example with a 1250x800 image in the 440x440 box: scale 0.352, offX 0,
            // offY 79.2, so image point (1030, 551) lands at about (362.6, 273.2).
            bx = by = 0;
            // Without the pad image there is no mapping, and callers skip every dot.
            if (padImage == null) return false;
            float scale = Math.Min((float)padBox.Width / padImage.Width, (float)padBox.Height / padImage.Height);
            float offX = (padBox.Width - padImage.Width * scale) / 2f;
            float offY = (padBox.Height - padImage.Height * scale) / 2f;
            bx = offX + ix * scale;
            by = offY + iy * scale;
            return true;
        }

        void PadPaint(object sender, PaintEventArgs e)
        {
            if (padImage == null)
            {
                e.Graphics.DrawString("ps4_pad.png ?", Font, Brushes.Red, 10, 10);
                return;
            }
            // The label font is created and disposed on each paint.
            using (Font f = new Font("Segoe UI", 8F, FontStyle.Bold))
            {
                foreach (PadAction a in actions)
                {
                    float bx, by;
                    if (!ImageToBox(a.X, a.Y, out bx, out by)) continue;
                    // The action waiting for a key is drawn orange; all others are light green.
                    bool active = (capturing == a);
                    Brush dot = active ? Brushes.Orange : Brushes.LightGreen;
                    e.Graphics.FillEllipse(dot, bx - 6, by - 6, 12, 12);
                    e.Graphics.DrawEllipse(Pens.Black, bx - 6, by - 6, 12, 12);
                    string key = bindings[a.Id];
                    SizeF ts = e.Graphics.MeasureString(key, f);
                    // The key name sits on a white box just right of the dot and is centered
                    // vertically on it.
                    e.Graphics.FillRectangle(Brushes.White, bx + 7, by - ts.Height / 2, ts.Width + 2, ts.Height);
                    e.Graphics.DrawString(key, f, Brushes.Black, bx + 8, by - ts.Height / 2);
                }
            }
        }

        /// <summary>
        /// Picks the action whose dot is nearest to the click, within 24 pixels; clicks farther
        /// from every dot do nothing.
        /// </summary>
        void PadClick(object sender, MouseEventArgs e)
        {
            PadAction best = null;
            float bestDist = 24;
            foreach (PadAction a in actions)
            {
                float bx, by;
                if (!ImageToBox(a.X, a.Y, out bx, out by)) continue;
                float d = (float)Math.Sqrt((bx - e.X) * (bx - e.X) + (by - e.Y) * (by - e.Y));
                if (d < bestDist) { bestDist = d; best = a; }
            }
            if (best != null) BeginCapture(best);
        }

        void BeginCapture(PadAction a)
        {
            // Only one action is captured at a time; starting a new capture replaces the previous
            // one.
            capturing = a;
            captureLabel.Text = Loc.F("press_key", a.Label);
            padBox.Invalidate();
            // Focus moves to the form so that the next key press reaches OnKeyDown.
            Focus();
        }

        void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (capturing == null) return;
            // While capturing, every key is consumed so that it does not also act on the focused
            // control.
            e.Handled = true;
            e.SuppressKeyPress = true;
            // Escape cancels the capture and leaves the binding unchanged.
            if (e.KeyCode == Keys.Escape)
            {
                capturing = null;
                captureLabel.Text = "";
                padBox.Invalidate();
                return;
            }
            string key = KeyName(e.KeyCode);
            // A key KeyName cannot name keeps the capture active so that the user can try another
            // key.
            if (key == null) { captureLabel.Text = Loc.T("key_unusable"); return; }
            // The change stays in memory until Save or Play writes default.ini.
            bindings[capturing.Id] = key;
            captureLabel.Text = capturing.Label + " = " + key;
            capturing = null;
            RefreshBindList();
            padBox.Invalidate();
            RefreshReadyCheck();
        }

        /// <summary>
        /// Gives the key names written to default.ini. Examples: Keys.D7 gives "7", Keys.F5 gives
        /// "f5" and Keys.NumPad3 gives "kp3". A generic Shift, Ctrl or Alt is reported as the left
        /// one. Null means the key has no name here.
        /// </summary>
        static string KeyName(Keys k)
        {
            if (k >= Keys.A && k <= Keys.Z) return k.ToString().ToLowerInvariant();
            if (k >= Keys.D0 && k <= Keys.D9) return ((int)k - (int)Keys.D0).ToString();
            if (k >= Keys.F1 && k <= Keys.F12) return "f" + ((int)k - (int)Keys.F1 + 1);
            if (k >= Keys.NumPad0 && k <= Keys.NumPad9) return "kp" + ((int)k - (int)Keys.NumPad0);
            switch (k)
            {
                case Keys.Up: return "up";
                case Keys.Down: return "down";
                case Keys.Left: return "left";
                case Keys.Right: return "right";
                case Keys.Space: return "space";
                case Keys.Return: return "enter";
                case Keys.Tab: return "tab";
                case Keys.Back: return "backspace";
                case Keys.Delete: return "delete";
                case Keys.Insert: return "insert";
                case Keys.Home: return "home";
                case Keys.End: return "end";
                case Keys.PageUp: return "pgup";
                case Keys.PageDown: return "pgdown";
                case Keys.Capital: return "capslock";
                case Keys.ShiftKey:
                case Keys.LShiftKey: return "lshift";
                case Keys.RShiftKey: return "rshift";
                case Keys.ControlKey:
                case Keys.LControlKey: return "lctrl";
                case Keys.RControlKey: return "rctrl";
                case Keys.Menu:
                case Keys.LMenu: return "lalt";
                case Keys.RMenu: return "ralt";
                case Keys.Decimal: return "kpperiod";
                case Keys.Divide: return "kpslash";
                case Keys.Multiply: return "kpasterisk";
                case Keys.Subtract: return "kpminus";
                case Keys.Add: return "kpplus";
                case Keys.Oemcomma: return "comma";
                case Keys.OemPeriod: return "period";
                case Keys.OemQuestion: return "slash";
                case Keys.OemSemicolon: return "semicolon";
                case Keys.OemQuotes: return "apostrophe";
                case Keys.OemOpenBrackets: return "lbracket";
                case Keys.OemCloseBrackets: return "rbracket";
                case Keys.OemMinus: return "minus";
                case Keys.Oemplus: return "equals";
                case Keys.Oemtilde: return "grave";
                case Keys.OemPipe: return "backslash";
                default: return null;
            }
        }

        /// ----- ukladanie a spustenie
        bool SaveAll()
        {
            try
            {
                SaveBindings();
                SaveConfig();
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(this, Loc.F("save_fail", e.Message), "NHL24 PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// The game runs from baseDir as its working directory, so its user folder matches the one
        /// this launcher writes; the launcher closes right after the start.
        /// </summary>
        void RunGame()
        {
            if (!File.Exists(gameExe))
            {
                MessageBox.Show(this, Loc.F("no_exe", gameExe), "NHL24 PC", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(gameExe);
            psi.WorkingDirectory = baseDir;
            psi.UseShellExecute = false;
            System.Diagnostics.Process.Start(psi);
            Close();
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the file and folder dialogs used
        /// here.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // "--advanced" anywhere among the arguments opens the advanced view first.
            Application.Run(new LauncherForm(Array.IndexOf(args, "--advanced") >= 0));
        }
    }
}
