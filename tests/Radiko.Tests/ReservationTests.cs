using System;
using System.Linq;
using jp.torlatix.app.radiko;
using jp.torlatix.app.radiko.epg;
using jp.torlatix.app.radiko.reservation;
using Xunit;
using static RadikoTests.TestEnvironment;

namespace RadikoTests
{
  public class ReservationTests
  {
    private static ProgramLine Line(RadikoManager manager, string title)
    {
      return manager.CachedProgramLineList.Single(l => l.ProgramTitle == title);
    }

    [Fact]
    public void KeywordsReserveRecordingOfMatchingLinesOnceRecordingIsSetUp()
    {
      var manager = Manager;
      var now = DateTime.Now;
      manager.RecordingSetting = new RecordingSetting() { RTMPDumpProgramPath = RTMPDump };
      manager.ReservationSetting = new ReservationSetting();
      // Keyword parts are split on whitespace, and every part must occur in a chosen field.
      manager.ReservationSetting.KeywordList.Add(new ReservationKeyword() { Name = "ジャズ", Keyword = "K夜 ジャズ", isTargetTitle = true });
      manager.RadikoFirst = Guide(Station("KEYWORD1", "局", Prog(now.AddHours(5), now.AddHours(6), "K夜のジャズ"), Prog(now.AddHours(6), now.AddHours(7), "Kニュース")));
      var jazz = Line(manager, "K夜のジャズ");
      var news = Line(manager, "Kニュース");
      Assert.True(jazz.isRecordingReserved);
      Assert.True(manager.RecordingReservedTimerMap.ContainsKey(jazz));
      Assert.False(news.isRecordingReserved);
      Assert.False(manager.RecordingReservedTimerMap.ContainsKey(news));

      // Without rtmpdump nothing is reserved.
      manager.RecordingSetting = new RecordingSetting();
      manager.RadikoSecond = Guide(Station("KEYWORD1", "局", Prog(now.AddHours(8), now.AddHours(9), "K夜のジャズ再放送")));
      var rerun = Line(manager, "K夜のジャズ再放送");
      // Lines cached while no rtmpdump path is set stay unreserved until
      // researchKeywordReservation runs.
      Assert.False(rerun.isRecordingReserved);

      manager.RecordingSetting = new RecordingSetting() { RTMPDumpProgramPath = RTMPDump };
      manager.ReservationSetting.KeywordList.Add(new ReservationKeyword() { Name = "ニュース", Keyword = "Kニュース", isTargetTitle = true });
      // Two lines become reserved here, the rerun and the news; jazz was already reserved.
      Assert.Equal(2, manager.researchKeywordReservation());
      Assert.True(rerun.isRecordingReserved);
      Assert.True(manager.RecordingReservedTimerMap.ContainsKey(news));
    }

    [Fact]
    public void KeywordMatchesWhenEveryPartIsInAChosenField()
    {
      var line = new ProgramLine() { StationID = "M", ProgramTitle = "夜のジャズ", ProgramPerformer = "山田", ProgramDescription = "名曲集" };
      // A full-width space also splits parts, and the order of the parts does not matter.
      Assert.True(new ReservationKeyword() { Keyword = "ジャズ　夜", isTargetTitle = true }.isMatch(line));
      Assert.False(new ReservationKeyword() { Keyword = "ジャズ 落語", isTargetTitle = true }.isMatch(line));
      // Tabs split parts too, and each part may be found in a different chosen field.
      Assert.True(new ReservationKeyword() { Keyword = "ジャズ\t山田 名曲", isTargetTitle = true, isTargetPerformer = true, isTargetDescription = true }.isMatch(line));
      // The performer is not a chosen field here, so 山田 does not match.
      Assert.False(new ReservationKeyword() { Keyword = "山田", isTargetTitle = true, isTargetDescription = true }.isMatch(line));
      // A keyword of only spaces matches nothing.
      Assert.False(new ReservationKeyword() { Keyword = " 　", isTargetTitle = true }.isMatch(line));
      // A null keyword matches nothing either.
      Assert.False(new ReservationKeyword() { Keyword = null, isTargetTitle = true }.isMatch(line));
    }

    [Fact]
    public void ReservationSettingClonesAKeywordThatHasNoTextYet()
    {
      var setting = new ReservationSetting();
      setting.KeywordList.Add(new ReservationKeyword() { Name = "新しい予約キーワード", isTargetTitle = true });
      var copy = Assert.Single(setting.clone().KeywordList);
      // A keyword with no text clones without error and still matches nothing.
      Assert.False(copy.isMatch(new ProgramLine() { ProgramTitle = "番組" }));
    }

    [Fact]
    public void ListenReservationArmsATimerOnlyForAProgramYetToCome()
    {
      var manager = Manager;
      var now = DateTime.Now;
      var next = new ProgramLine() { StationID = "LISTEN1", ProgramFrom = now.AddHours(3), ProgramTo = now.AddHours(4), ProgramTitle = "次" };
      var ended = new ProgramLine() { StationID = "LISTEN1", ProgramFrom = now.AddHours(-2), ProgramTo = now.AddHours(-1), ProgramTitle = "終了" };
      next.isListenReserved = true;
      ended.isListenReserved = true;
      // Setting isListenReserved arms a timer only when the program has not yet ended.
      Assert.True(manager.ListenReservedTimerMap.ContainsKey(next));
      Assert.False(manager.ListenReservedTimerMap.ContainsKey(ended));
    }
  }
}
