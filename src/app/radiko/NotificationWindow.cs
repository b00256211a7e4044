using System.Windows;
using jp.torlatix.ex;

namespace jp.torlatix.app.radiko
{
  /// <summary>
  /// 通知ウィンドウ。NotificationManager が作り、そのテキストボックスを入れて表示します。
  /// 位置と大きさは NotificationWindowSetting に従い、閉じる時に保存します。
  /// </summary>
  public class NotificationWindow : Window
  {
    public NotificationWindow()
    {
      this.Title = "通知";
      // The settings object is shared, so this window opens with the position and size saved by
      // the previous one.
      RadikoManager.Instance.NotificationWindowSetting.bind(this);
      this.Closed += (sender, e) =>
      {
        // Saved on every close so the next window opens where this one was left.
        EXMLSerializer.saveXML(RadikoManager.Instance.NotificationWindowSettingFile, RadikoManager.Instance.NotificationWindowSetting);
      };
    }
  }
}
