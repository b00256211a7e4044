using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using jp.torlatix.app.radiko;
using jp.torlatix.app.radiko.epg;
using jp.torlatix.ex;
using Xunit;
using static RadikoTests.TestEnvironment;

namespace RadikoTests
{
  public class GuideTests
  {
    [Fact]
    public void GuidesFillTheProgramLineCacheWithOneKeyPerStation()
    {
      var manager = Manager;
      var now = DateTime.Now;
      var today = Guide(
        Station("GUIDE1", "局一", Prog(now.AddHours(-3), now.AddHours(-2), "G終了"), Prog(now.AddHours(-1), now.AddHours(1), "G放送中"), Prog(now.AddHours(1), now.AddHours(2), "G次")),
        Station("GUIDE2", "局二", Prog(now.AddHours(1), now.AddHours(2), "G別局")));
      var tomorrow = Guide(Station("GUIDE1", "局一", Prog(now.AddHours(20), now.AddHours(21), "G明日")));

      // App.firstInitialize: the FileInfo is made before the file exists, then saved and read.
      var file = new FileInfo(Path.Combine(Root, "guide", "Radiko_0.xml"));
      // Loading a file that does not exist yet yields null rather than throwing.
      Assert.Null(EXMLSerializer.loadXML(file, typeof(Radiko)));
      EXMLSerializer.saveXML(file, today);
      var saved = (Radiko)EXMLSerializer.loadXML(file, typeof(Radiko));
      Assert.Equal(today.ServeTime, saved.ServeTime);
      Assert.Equal(1800, saved.TTL);
      Assert.Equal(new[] { "局一", "局二" }, saved.StationList.Select(s => s.Name));
      Assert.Equal(today.StationList[0].ProgramList, saved.StationList[0].ProgramList);
      Assert.Equal("G次", saved.StationList[0].ProgramList[2].Title);

      // Setting RadikoFirst a second time replaces its lines instead of adding duplicates, and the
      // lines from RadikoSecond are kept.
      manager.RadikoFirst = saved;
      manager.RadikoSecond = tomorrow;
      manager.RadikoFirst = today; // a refreshed guide

      // Only programs that have not ended are cached: G終了 ended two hours ago and is absent, while
      // G放送中 is still on air and is present.
      var titles = manager.CachedProgramLineList.Where(l => l.StationID.StartsWith("GUIDE")).Select(l => l.ProgramTitle).OrderBy(t => t);
      Assert.Equal(new[] { "G別局", "G放送中", "G明日", "G次" }.OrderBy(t => t), titles);
      // One key per station, although GUIDE1 appears in both guides.
      Assert.Equal(2, manager.ProgramLineMap.Keys.Count(s => s.ID.StartsWith("GUIDE")));
      var station = tomorrow.StationList[0];
      // The lookup returns the cached instance itself, not an equal copy.
      Assert.Same(manager.CachedProgramLineList.Single(l => l.ProgramTitle == "G明日"), manager.getCachedProgramLine(station, station.ProgramList[0]));
    }

    [Fact]
    public void UnreadableFileLoadsAsNullAndMalformedDownloadThrows()
    {
      var broken = new FileInfo(Path.Combine(Root, "broken.xml"));
      File.WriteAllText(broken.FullName, "<radiko><ttl>");
      // A damaged file loads as null, but a malformed stream throws InvalidOperationException.
      Assert.Null(EXMLSerializer.loadXML(broken, typeof(Radiko)));
      Assert.Throws<InvalidOperationException>(() => EXMLSerializer.loadXML(new MemoryStream(Encoding.UTF8.GetBytes("<html></html>")), typeof(Radiko)));
    }

    [Fact]
    public void CachedLinesStillToComeLoadBackWithTheirReservations()
    {
      var now = DateTime.Now;
      var saving = new RadikoManager() { RecordingSetting = Manager.RecordingSetting, ReservationSetting = Manager.ReservationSetting };
      saving.RadikoFirst = Guide(Station("PERSIST1", "局", Prog(now.AddHours(10), now.AddHours(11), "P保存")));
      var line = Assert.Single(saving.CachedProgramLineList);
      line.isListenReserved = true;
      line.isRecordingReserved = true;
      saving.saveCachedProgramLineList();

      // A line that has ended, written with its flags left out (see ../shared/PROJECT.md).
      var path = saving.CachedProgramLineListFile.FullName;
      var ended = "<ProgramLine><StationID>PERSIST1</StationID><StationName>局</StationName>"
        + $"<ProgramFrom>{XmlConvert.ToString(now.AddHours(-2), XmlDateTimeSerializationMode.RoundtripKind)}</ProgramFrom>"
        + $"<ProgramTo>{XmlConvert.ToString(now.AddHours(-1), XmlDateTimeSerializationMode.RoundtripKind)}</ProgramTo>"
        + "<ProgramTitle>P終了</ProgramTitle></ProgramLine></ArrayOfProgramLine>";
      // Inserted before the closing tag so the file holds an ended line next to the saved one.
      File.WriteAllText(path, File.ReadAllText(path).Replace("</ArrayOfProgramLine>", ended));

      var loading = new RadikoManager();
      loading.loadCachedProgramLineList();
      // The ended line is dropped on load; the line still to come keeps both reservation flags.
      var loaded = Assert.Single(loading.CachedProgramLineList);
      Assert.Equal(line, loaded);
      Assert.True(loaded.isListenReserved);
      Assert.True(loaded.isRecordingReserved);
    }
  }
}
