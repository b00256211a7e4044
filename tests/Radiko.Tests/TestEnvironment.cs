using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using jp.torlatix.app.radiko;
using jp.torlatix.app.radiko.epg;
using jp.torlatix.ex;
using Xunit;

// The tests share RadikoManager.Instance and RecordingManager.Instance.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RadikoTests
{
  /// <summary>
  /// Points the program's settings folder at a new temporary folder before RadikoManager is first
  /// used, and makes program guides the way radiko serves them.
  /// </summary>
  internal static class TestEnvironment
  {
    public static string Root;

    [ModuleInitializer]
    internal static void Initialize()
    {
      Root = Directory.CreateTempSubdirectory("radiko-tests").FullName;
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    /// <summary>
    /// The manager with its settings loaded, as App.start loads them before any guide.
    /// </summary>
    public static RadikoManager Manager
    {
      get
      {
        var manager = RadikoManager.Instance;
        if (manager.RecordingSetting == null)
        {
          manager.loadRecordingSetting();
          manager.loadReservationSetting();
        }
        return manager;
      }
    }

    public static string RTMPDump
    {
      get
      {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "stubs", "rtmpdump", "rtmpdump"))) { dir = dir.Parent; }
        return Path.Combine(dir.FullName, "stubs", "rtmpdump", "rtmpdump");
      }
    }

    public static string Prog(DateTime from, DateTime to, string title, string performer = "")
    {
      return $"<prog ft=\"{from:yyyyMMddHHmmss}\" to=\"{to:yyyyMMddHHmmss}\" ftl=\"{from:HHmm}\" dur=\"3600\">"
        + $"<title>{title}</title><sub_title/><pfm>{performer}</pfm><desc>説明</desc><info>情報</info><metas/><url>http://example.com/</url></prog>";
    }

    public static string Station(string id, string name, params string[] progs)
    {
      return $"<station id=\"{id}\"><name>{name}</name><scd><progs><date>{DateTime.Now:yyyyMMdd}</date>{string.Concat(progs)}</progs></scd></station>";
    }

    /// <summary>
    /// A guide read from its XML as App reads a download.
    /// </summary>
    public static Radiko Guide(params string[] stations)
    {
      var xml = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><radiko><ttl>1800</ttl><srvtime>{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}</srvtime>"
        + $"<stations area_id=\"JP13\">{string.Concat(stations)}</stations></radiko>";
      return (Radiko)EXMLSerializer.loadXML(new MemoryStream(Encoding.UTF8.GetBytes(xml)), typeof(Radiko));
    }

    /// <summary>
    /// Waits for the rtmpdump stand-in to write its file, and returns its process ID and the
    /// command line it got.
    /// </summary>
    public static (int pid, string line) Recorded(string path)
    {
      for (var i = 0; i < 100; i++)
      {
        var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        if (lines.Length == 2) { return (int.Parse(lines[0]), lines[1]); }
        Thread.Sleep(50);
      }
      throw new Xunit.Sdk.XunitException("rtmpdump wrote no " + path);
    }

    public static bool Exited(int pid)
    {
      for (var i = 0; i < 100; i++)
      {
        var stat = "/proc/" + pid + "/stat";
        try { if (File.ReadAllText(stat).Split(") ")[1].StartsWith("Z")) { return true; } }
        catch (IOException) { return true; }
        Thread.Sleep(50);
      }
      return false;
    }
  }
}
