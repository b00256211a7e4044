using System.IO;
using System.Linq;
using jp.torlatix.app.radiko;
using jp.torlatix.app.radiko.epg;
using jp.torlatix.app.radiko.Properties;
using jp.torlatix.app.radiko.reservation;
using jp.torlatix.setting;
using Xunit;
using static RadikoTests.TestEnvironment;

namespace RadikoTests
{
  public class SettingTests
  {
    [Fact]
    public void SettingsDialogMergeSavesBothSettingsForTheNextStart()
    {
      var manager = Manager;
      manager.RecordingSetting = new RecordingSetting();
      manager.ReservationSetting = new ReservationSetting();
      var edited = manager.clone();
      edited.RecordingSetting.FinishDelay = 30;
      edited.ReservationSetting.KeywordList.Add(new ReservationKeyword() { Name = "落語", Keyword = "落語", isTargetTitle = true });
      // clone is deep: edits to the copy leave the manager's settings unchanged.
      Assert.Equal(0, manager.RecordingSetting.FinishDelay);
      Assert.Empty(manager.ReservationSetting.KeywordList);

      // merge also saves both settings, so a fresh manager loads the edited values.
      manager.merge(edited);
      var next = new RadikoManager();
      next.loadRecordingSetting();
      next.loadReservationSetting();
      Assert.Equal(30, next.RecordingSetting.FinishDelay);
      var keyword = Assert.Single(next.ReservationSetting.KeywordList);
      Assert.True(keyword.isMatch(new ProgramLine() { ProgramTitle = "新作落語" }));
    }

    [Fact]
    public void SettingTreeResourceNamesTheThreeSettingPages()
    {
      var nodes = SettingTree.load(new StringReader(Resources.SettingTree));
      Assert.Equal(new[] {
        "jp.torlatix.app.radiko.ui.setting.RecordingSettingPanel",
        "jp.torlatix.app.radiko.ui.setting.RecordingDetailSettingPanel",
        "jp.torlatix.app.radiko.ui.setting.ReservationKeywordSettingPanel" }, nodes.Select(n => n.View));
      // Each page needs its own ID.
      Assert.Equal(3, nodes.Select(n => n.ID).Distinct().Count());
    }
  }
}
