// Stand-in for nhl24.exe, the game itself, which can't be had here. It answers the launcher's
// three calls: its version resource (see nhl24.csproj), --extract-pkg, which reads the PKG header
// and with --pkg-info stops there, else copies the param.sfo entry and the body as they are
// (nothing is decrypted), and a start without arguments, which prints one line and exits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace NhlPort.Stub {
  static class Program {
    static int Main(string[] args) {
      Console.OutputEncoding = new UTF8Encoding(false);
      int pkg = Array.IndexOf(args, "--extract-pkg");
      if (pkg < 0) return Play();
      int to = Array.IndexOf(args, "--extract-to");
      try {
        if (pkg + 1 >= args.Length || to < 0 || to + 1 >= args.Length)
          throw new ArgumentException("usage: --extract-pkg <pkg> --extract-to <folder> [--pkg-info]");
        Extract(args[pkg + 1], args[to + 1], Array.IndexOf(args, "--pkg-info") >= 0);
        return 0;
      } catch (Exception e) {
        Console.WriteLine("error: " + e.Message);
        return 1;
      }
    }

    // the window size and mode come from user/config.json in the working folder.
    static int Play() {
      Dictionary<string, object> gpu = null;
      string path = Path.Combine("user", "config.json");
      if (File.Exists(path)) {
        object g;
        if (new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(path)).TryGetValue("GPU", out g))
          gpu = g as Dictionary<string, object>;
      }
      if (gpu == null) gpu = new Dictionary<string, object>();
      Console.WriteLine("nhl24 stand-in started: window " + Value(gpu, "window_width") + " x " + Value(gpu, "window_height")
        + ", full screen " + Value(gpu, "full_screen") + " (" + Value(gpu, "full_screen_mode") + ")");
      return 0;
    }

    static object Value(Dictionary<string, object> d, string key) {
      object v;
      return d.TryGetValue(key, out v) ? v : "?";
    }

    static void Extract(string pkgFile, string folder, bool infoOnly) {
      using (FileStream f = File.OpenRead(pkgFile)) {
        // big-endian header; the content ID at 0x40 holds the title ID at characters 7-15.
        if (f.Length < 4 || BigEndian(Read(f, 0, 4), 0, 4) != 0x7F434E54) throw new InvalidDataException("not a PKG file");
        byte[] head = Read(f, 0, 0x40 + 36);
        int count = (int)BigEndian(head, 0x10, 4);
        long table = BigEndian(head, 0x18, 4);
        long bodyOffset = BigEndian(head, 0x20, 8), bodySize = BigEndian(head, 0x28, 8);
        string titleId = Encoding.ASCII.GetString(head, 0x40 + 7, 9);
        byte[] entries = Read(f, table, count * 32), sfo = null;
        for (int e = 0; e < count * 32; e += 32)
          if (BigEndian(entries, e, 4) == 0x1000)
            sfo = Read(f, BigEndian(entries, e + 16, 4), (int)BigEndian(entries, e + 20, 4));
        if (sfo == null) throw new InvalidDataException("the PKG has no param.sfo");
        string category = SfoString(sfo, "CATEGORY");
        string kind = category == "gd" ? "base" : category == "gp" ? "patch" : "other";
        string target = kind == "patch" ? folder + "-UPDATE" : folder;
        Console.WriteLine("pkg: title_id=" + titleId + " kind=" + kind + " app_ver=" + SfoString(sfo, "APP_VER")
          + " title=\"" + SfoString(sfo, "TITLE") + "\" size=" + f.Length);
        Console.WriteLine("target: " + target);
        if (infoOnly) return;

        string sys = Path.Combine(target, "sce_sys");
        Directory.CreateDirectory(sys);
        int files = 0, folders = 1;
        long total = sfo.Length + bodySize, written = 0;
        Action<string> progress = path => Console.WriteLine("progress " + files + " " + folders + " " + written + " " + total + " " + path);
        string sfoPath = Path.Combine(sys, "param.sfo");
        File.WriteAllBytes(sfoPath, sfo);
        written += sfo.Length;
        files++;
        progress(sfoPath);
        string eboot = Path.Combine(target, "eboot.bin");
        using (FileStream o = File.Create(eboot)) {
          f.Position = bodyOffset;
          byte[] buf = new byte[1048576];
          for (long left = bodySize; left > 0; ) {
            int n = f.Read(buf, 0, (int)Math.Min(buf.Length, left));
            if (n <= 0) throw new EndOfStreamException("the PKG body is cut short");
            o.Write(buf, 0, n);
            left -= n;
            written += n;
            if (left > 0) progress(eboot);
          }
        }
        files++;
        progress(eboot);
        Console.WriteLine("done");
      }
    }

    static byte[] Read(FileStream f, long offset, int length) {
      byte[] b = new byte[length];
      f.Position = offset;
      int got = 0, n;
      while (got < length && (n = f.Read(b, got, length - got)) > 0) got += n;
      if (got < length) throw new EndOfStreamException("the PKG is cut short");
      return b;
    }

    static long BigEndian(byte[] b, int at, int size) {
      long v = 0;
      for (int i = 0; i < size; i++) v = (v << 8) | b[at + i];
      return v;
    }

    // little-endian param.sfo: 20-byte header, then 16-byte index entries; "" for a missing key.
    static string SfoString(byte[] d, string wanted) {
      if (d.Length < 20 || BitConverter.ToUInt32(d, 0) != 0x46535000) throw new InvalidDataException("param.sfo is not valid");
      int keys = BitConverter.ToInt32(d, 8), data = BitConverter.ToInt32(d, 12), count = BitConverter.ToInt32(d, 16);
      for (int i = 0; i < count; i++) {
        int e = 20 + i * 16, ks = keys + BitConverter.ToUInt16(d, e), ke = ks;
        while (d[ke] != 0) ke++;
        if (Encoding.ASCII.GetString(d, ks, ke - ks) != wanted) continue;
        int vs = data + BitConverter.ToInt32(d, e + 12), ve = vs, len = BitConverter.ToInt32(d, e + 4);
        if (BitConverter.ToUInt16(d, e + 2) == 0x0404) return BitConverter.ToUInt32(d, vs).ToString();
        while (ve < vs + len && d[ve] != 0) ve++;
        return Encoding.UTF8.GetString(d, vs, ve - vs);
      }
      return "";
    }
  }
}
