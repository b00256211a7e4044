using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using jp.torlatix.app.radiko;
using jp.torlatix.app.radiko.epg;
using Xunit;
using static RadikoTests.TestEnvironment;

namespace RadikoTests
{
  public class RecordingTests
  {
    private static string SetUp()
    {
      var dir = Path.Combine(Root, "recordings");
      Manager.RecordingSetting = new RecordingSetting() { RTMPDumpProgramPath = RTMPDump, RecordingDataDirectoryPath = dir };
      return dir;
    }

    [Fact]
    public void ReservedProgramRecordsForItsLengthIntoANewFile()
    {
      var dir = SetUp();
      var from = DateTime.Now.AddHours(2);
      var to = from.AddHours(1);
      var line = new ProgramLine() { StationID = "TBS", ProgramFrom = from, ProgramTo = to, ProgramTitle = "録音/番組" };
      // The name is the station, the start date and time, the end date and time, then the title
      // with '/' removed: 録音/番組 becomes 録音番組.
      var name = $"TBS_{from:yyyyMMdd}_{from:HHmmss}_{to:yyyyMMdd}_{to:HHmmss}_録音番組";

      Assert.True(RecordingManager.Instance.startRecording(line));
      Assert.True(line.isRecording);
      var first = Recorded(Path.Combine(dir, name + ".flv"));
      Assert.Contains("TBS/_defInst_", first.line);
      // The --stop value is the length in seconds: one hour is 3600.
      Assert.Contains("--stop 3600 --flv", first.line);

      // Starting the same line again writes to a new _(1) file and ends the first process.
      Assert.True(RecordingManager.Instance.startRecording(line));
      var second = Recorded(Path.Combine(dir, name + "_(1).flv"));
      Assert.True(Exited(first.pid));

      RecordingManager.Instance.stopRecording(line);
      Assert.False(line.isRecording);
      Assert.True(Exited(second.pid));
    }

    [Fact]
    public void RealTimeRecordingRecordsTheStationUntilStopped()
    {
      var dir = SetUp();
      var states = new ConcurrentQueue<bool>();
      RecordingManager.RecordingStateChangedEventHandler<Station> handler = (sender, e) => states.Enqueue(e.isRecording);
      RecordingManager.Instance.RealTimeRecordingStateChanged += handler;
      try
      {
        Assert.True(RecordingManager.Instance.startRealTimeRecording(new Station() { ID = "QRR", Name = "文化放送" }));
        Assert.Equal(new[] { true }, states);
        string file = null;
        // The file is created asynchronously, so this polls up to 100 times at 50 ms, about five
        // seconds in all.
        for (var i = 0; i < 100 && file == null; i++, Thread.Sleep(50)) { file = Directory.GetFiles(dir, "QRR_*_文化放送.flv").SingleOrDefault(); }
        var recorded = Recorded(file);
        // A real-time recording has no --stop and runs until it is stopped.
        Assert.DoesNotContain("--stop", recorded.line);

        RecordingManager.Instance.stopRealTimeRecording();
        Assert.True(Exited(recorded.pid));
      }
      finally
      {
        // The manager instance is shared across tests, so the handler must not outlive this one.
        RecordingManager.Instance.RealTimeRecordingStateChanged -= handler;
      }
    }
  }
}
