namespace NhlPort {
  // one pad action: its label, default key and position.
  public class PadAction {
    /// <summary>
    /// Default holds the key name used until remapped.
    /// </summary>
    public string Id, Label, Default;
    public int X, Y;
    public PadAction(string id, string label, string def, int x, int y) { Id = id; Label = label; Default = def; X = x; Y = y; }
  }
}
