/*
 * Looks up launcher captions by key in the language held by the static Lang field: T returns the
 * caption as stored, and F fills its {0}-style placeholders through string.Format. Lang is shared
 * by the whole process, so changing it switches every later lookup at once, including captions
 * built by code that never touches Lang itself. Every entry in Texts holds exactly two strings, so
 * 0 and 1 are the only indices that work. The two strings of one key use the same placeholders, so
 * the same arguments fit either language.
 */
using System.Collections.Generic;

namespace NhlPort {
  // captions in both languages; Lang 0 is Slovak and 1 English, the order of langBox.
  public static class Loc {
    /// <summary>
    /// Starts at 1, so every lookup is English until something assigns it. Any value other than 0
    /// or 1 makes each T and F call throw IndexOutOfRangeException, because no caption array has a
    /// third entry.
    /// </summary>
    public static int Lang = 1;

    /// <summary>
    /// Keys are compared case-sensitively with the default string comparer. A caption that contains
    /// placeholders such as {0} must be read through F; T hands the braces back untouched. For
    /// example, game_ok takes the version as {0} and the folder as {1} in both languages, and
    /// pkg_confirm takes five arguments, {0} to {4}, in both.
    /// </summary>
    static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]> {
      { "advanced", new[] { "Pokročilé", "Advanced" } },
      { "simple", new[] { "Jednoduché", "Simple" } },
      { "support", new[] { "Podporiť projekt", "Support the project" } },
      { "version_line", new[] { "Verzia launchera {0}", "Launcher version {0}" } },
      { "ready", new[] { "Pripravenosť", "Ready check" } },
      { "game_ok", new[] { "Hra nájdená, verzia {0} – {1}", "Game found, version {0} – {1}" } },
      { "game_upd", new[] { ", update {0}", ", update {0}" } },
      { "game_missing", new[] { "Hra nenájdená – nainštaluj PKG alebo vyber priečinok hry", "Game not found – install a PKG or choose the game folder" } },
      { "game_line", new[] { "Hra: {0}, verzia {1}", "Game: {0}, version {1}" } },
      { "game_line_none", new[] { "Hra: nenainštalovaná", "Game: not installed" } },
      { "saves_ok", new[] { "Uložené hry: {0} v {1}", "Saves: {0} in {1}" } },
      { "saves_none", new[] { "Zatiaľ žiadne uložené hry v {0}", "No saves yet in {0}" } },
      { "gpu", new[] { "Grafická karta: {0}", "Graphics card: {0}" } },
      { "gpu_unknown", new[] { "Grafickú kartu sa nepodarilo zistiť", "The graphics card could not be detected" } },
      { "controls_default", new[] { "Ovládanie: predvolené klávesy", "Controls: default keys" } },
      { "controls_custom", new[] { "Ovládanie: vlastné klávesy", "Controls: custom keys" } },
      { "open_folder", new[] { "Otvoriť priečinok", "Open folder" } },
      { "hint", new[] { "Tip: nastavenia a uložené hry sú v priečinku user vedľa launchera.", "Tip: settings and saves live in the user folder beside the launcher." } },
      { "quick", new[] { "Rýchle nastavenia", "Quick settings" } },
      { "game_folder", new[] { "Priečinok hry", "Game folder" } },
      { "browse", new[] { "Prehľadávať…", "Browse…" } },
      { "install_pkg", new[] { "Inštalovať PKG…", "Install PKG…" } },
      { "pkg_req", new[] { "PKG sa rozbalí cez nhl24.exe do priečinka „{0}“.", "The PKG is extracted by nhl24.exe into the folder \"{0}\"." } },
      { "output", new[] { "Veľkosť okna", "Output size" } },
      { "display_mode", new[] { "Režim zobrazenia", "Display mode" } },
      { "windowed", new[] { "V okne", "Windowed" } },
      { "borderless", new[] { "Celá obrazovka (bez okraja)", "Full screen (borderless)" } },
      { "exclusive", new[] { "Celá obrazovka (exkluzívna)", "Full screen (exclusive)" } },
      { "upscaler", new[] { "Zväčšovanie obrazu", "Upscaler" } },
      { "ups_off", new[] { "Vypnuté", "Off" } },
      { "ups_fsr", new[] { "FSR", "FSR" } },
      { "ups_fsr_rcas", new[] { "FSR + RCAS", "FSR + RCAS" } },
      { "sharpness", new[] { "Ostrosť", "Sharpness" } },
      { "lang", new[] { "Jazyk", "Language" } },
      { "vsync", new[] { "VSync", "VSync" } },
      { "vsync_desc", new[] { "snímky podľa monitora, bez trhania obrazu", "frames follow the display, no tearing" } },
      { "merge", new[] { "Zlúčiť ovládače", "Merge controllers" } },
      { "merge_desc", new[] { "Všetky pripojené ovládače ovládajú jedného hráča.", "Every connected controller steers the same player." } },
      { "tab_controls", new[] { "Ovládanie", "Controls" } },
      { "tab_display", new[] { "Zobrazenie", "Display" } },
      { "pad_hint", new[] { "Klikni na bod na ovládači alebo dvakrát na riadok a stlač kláves. Esc zruší.", "Click a point on the pad or double-click a row, then press a key. Esc cancels." } },
      { "col_action", new[] { "Akcia", "Action" } },
      { "col_key", new[] { "Kláves", "Key" } },
      { "press_key", new[] { "Stlač kláves pre: {0} (Esc zruší)", "Press a key for: {0} (Esc cancels)" } },
      { "key_unusable", new[] { "Tento kláves sa nedá použiť – stlač iný (Esc zruší)", "This key can't be used – press another (Esc cancels)" } },
      { "defaults", new[] { "Predvolené klávesy", "Default keys" } },
      { "resolution", new[] { "Rozlíšenie okna", "Window resolution" } },
      { "fsr_group", new[] { "Zväčšovanie (FSR)", "Upscaling (FSR)" } },
      { "fsr_box", new[] { "Zapnúť FSR", "Enable FSR" } },
      { "rcas_box", new[] { "Doostrenie RCAS", "RCAS sharpening" } },
      { "display_note", new[] { "Hra sa vždy vykresľuje v 1920 x 1080; veľkosť okna ju len zmenší alebo zväčší. Zmeny platia od ďalšieho spustenia.", "The game always renders at 1920 x 1080; the window size only scales it. Changes apply at the next start." } },
      { "save", new[] { "Uložiť", "Save" } },
      { "saved", new[] { "Uložené", "Saved" } },
      { "save_fail", new[] { "Uloženie zlyhalo: {0}", "Saving failed: {0}" } },
      { "play", new[] { "HRAŤ", "PLAY" } },
      { "no_exe", new[] { "nhl24.exe sa nenašiel: {0}", "nhl24.exe not found: {0}" } },
      { "pkg_title", new[] { "Inštalácia PKG", "PKG install" } },
      { "pkg_error", new[] { "Chyba PKG: {0}", "PKG error: {0}" } },
      { "pkg_wrong", new[] { "Tento PKG nepatrí k tejto hre ({0}: {1}).", "This PKG is not for this game ({0}: {1})." } },
      { "pkg_kind_base", new[] { "Základná hra", "Base game" } },
      { "pkg_kind_patch", new[] { "Aktualizácia", "Update" } },
      { "pkg_kind_other", new[] { "iný balík", "another package" } },
      { "pkg_confirm", new[] { "Inštalovať {0}: {1} v{2} ({3} MiB) do\n{4}?", "Install {0}: {1} v{2} ({3} MiB) into\n{4}?" } },
      { "pkg_extracting", new[] { "Rozbaľujem {0}", "Extracting {0}" } },
      { "pkg_progress", new[] { "{0} / {1} MiB, súbory: {2}, priečinky: {3}", "{0} / {1} MiB, files: {2}, folders: {3}" } },
      { "pkg_done", new[] { "{0} nainštalovaná do {1}", "{0} installed into {1}" } },
      { "cancel", new[] { "Zrušiť", "Cancel" } },
      { "cancelled", new[] { "Inštalácia zrušená.", "Installation cancelled." } },
      { "close", new[] { "Zavrieť", "Close" } },
    };

    /// <summary>
    /// A key missing from Texts throws KeyNotFoundException rather than giving a fallback string,
    /// so a misspelled key fails at the call. With Lang 0, T("save") gives "Uložiť"; with Lang 1 it
    /// gives "Save".
    /// </summary>
    public static string T(string key) {
      return Texts[key][Lang];
    }

    /// <summary>
    /// Reads the template through T, so it follows the current Lang, then substitutes the arguments
    /// by position. For example, F("pkg_progress", 3, 10, 2, 1) in English gives "3 / 10 MiB,
    /// files: 2, folders: 1". Extra arguments are ignored, but fewer arguments than the highest
    /// placeholder needs makes string.Format throw FormatException.
    /// </summary>
    public static string F(string key, params object[] args) {
      return string.Format(T(key), args);
    }
  }
}
