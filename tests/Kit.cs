using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

// every test shares the launcher's folder and Loc.Lang, so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NhlPort.Tests {
  // reaches into the real LauncherForm, and makes the game files and PKGs the tests need.
  static class Kit {
    public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static T Get<T>(LauncherForm f, string field) {
      return (T)typeof(LauncherForm).GetField(field, Any).GetValue(f);
    }

    public static object Call(LauncherForm f, string method, params object[] args) {
      try {
        return typeof(LauncherForm).GetMethod(method, Any).Invoke(f, args);
      } catch (TargetInvocationException e) {
        throw e.InnerException;
      }
    }

    // raises an event through the control's own On... method, the way a user's action does.
    public static void Raise(Control c, string on, EventArgs e) {
      c.GetType().GetMethod(on, Any, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
    }

    public static void Click(Control c) {
      Raise(c, "OnClick", EventArgs.Empty);
    }

    public static T Find<T>(Control parent, string text) where T : Control {
      foreach (Control c in parent.Controls) {
        if (c is T && c.Text == text) return (T)c;
        T inner = Find<T>(c, text);
        if (inner != null) return inner;
      }
      return null;
    }

    // a launcher folder without user/ or game/ from an earlier test, and the window open on it.
    public static LauncherForm Fresh(bool advanced = false) {
      foreach (string d in new[] { "user", "game" })
        if (Directory.Exists(Path.Combine(BaseDir, d))) Directory.Delete(Path.Combine(BaseDir, d), true);
      return Open(advanced);
    }

    public static LauncherForm Open(bool advanced = false) {
      LauncherForm f = new LauncherForm(advanced);
      f.Show();
      Application.DoEvents();
      return f;
    }

    // the GPU section of the user/config.json that the launcher saved.
    public static Dictionary<string, object> SavedGpu() {
      string json = File.ReadAllText(Path.Combine(BaseDir, "user", "config.json"));
      return (Dictionary<string, object>)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json)["GPU"];
    }

    public static void WaitFor(Func<bool> done) {
      DateTime end = DateTime.Now.AddSeconds(30);
      while (!done()) {
        Assert.True(DateTime.Now < end, "timed out");
        Application.DoEvents();
        System.Threading.Thread.Sleep(20);
      }
    }

    public static string Temp() {
      string d = Path.Combine(Path.GetTempPath(), "nhl-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(d);
      return d;
    }

    // param.sfo, little-endian: header, 16-byte index, key table, data table. An int value is
    // stored as format 0x0404, any other as a UTF-8 string.
    public static byte[] Sfo(params object[] pairs) {
      MemoryStream index = new MemoryStream(), keys = new MemoryStream(), data = new MemoryStream();
      BinaryWriter w = new BinaryWriter(index);
      for (int i = 0; i < pairs.Length; i += 2) {
        byte[] k = Encoding.ASCII.GetBytes(pairs[i] + "\0");
        byte[] v = pairs[i + 1] is int ? BitConverter.GetBytes((int)pairs[i + 1]) : Encoding.UTF8.GetBytes(pairs[i + 1] + "\0");
        w.Write((ushort)keys.Length);
        w.Write((ushort)(pairs[i + 1] is int ? 0x0404 : 0x0204));
        w.Write(v.Length);
        w.Write(v.Length);
        w.Write((int)data.Length);
        keys.Write(k, 0, k.Length);
        data.Write(v, 0, v.Length);
      }
      MemoryStream o = new MemoryStream();
      BinaryWriter h = new BinaryWriter(o);
      int keyTable = 20 + (int)index.Length;
      h.Write(0x46535000);
      h.Write(0x0101);
      h.Write(keyTable);
      h.Write(keyTable + (int)keys.Length);
      h.Write(pairs.Length / 2);
      h.Write(index.ToArray());
      h.Write(keys.ToArray());
      h.Write(data.ToArray());
      return o.ToArray();
    }

    public static string Game(string folder, string titleId, string appVer) {
      Directory.CreateDirectory(Path.Combine(folder, "sce_sys"));
      File.WriteAllBytes(Path.Combine(folder, "eboot.bin"), new byte[16]);
      File.WriteAllBytes(Path.Combine(folder, "sce_sys", "param.sfo"), Sfo("APP_VER", appVer, "TITLE_ID", titleId));
      return folder;
    }

    // a PKG: header, one entry (param.sfo) at 0x100, the param.sfo, then the body. bodySize may
    // claim more than the body holds.
    public static string Pkg(string contentId, string category, string appVer, byte[] body, long bodySize = -1) {
      byte[] sfo = Sfo("APP_VER", appVer, "CATEGORY", category, "TITLE", "Hockey Test", "TITLE_ID", contentId.Substring(7, 9));
      int table = 0x100, sfoAt = 0x120, bodyAt = sfoAt + sfo.Length;
      byte[] p = new byte[bodyAt + body.Length];
      Put(p, 0, 0x7F434E54, 4);
      Put(p, 0x10, 1, 4);
      Put(p, 0x18, table, 4);
      Put(p, 0x20, bodyAt, 8);
      Put(p, 0x28, bodySize < 0 ? body.Length : bodySize, 8);
      Encoding.ASCII.GetBytes(contentId).CopyTo(p, 0x40);
      Put(p, table, 0x1000, 4);
      Put(p, table + 16, sfoAt, 4);
      Put(p, table + 20, sfo.Length, 4);
      sfo.CopyTo(p, sfoAt);
      body.CopyTo(p, bodyAt);
      string path = Path.Combine(Temp(), "test.pkg");
      File.WriteAllBytes(path, p);
      return path;
    }

    static void Put(byte[] b, int at, long v, int size) {
      for (int i = size - 1; i >= 0; i--, v >>= 8) b[at + i] = (byte)v;
    }
  }
}
