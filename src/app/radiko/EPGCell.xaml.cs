/*
 * Code-behind for one programme cell of the guide. It captures the IsChecked bindings of the two
 * toggle buttons at construction and puts them back whenever a button's check state changes. Its
 * stop button ends the recording of the cell's programme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using jp.torlatix.app.radiko.epg;

namespace jp.torlatix.app.radiko
{
  /// <summary>
  /// EPGCell.xaml の相互作用ロジック
  /// </summary>
  public partial class EPGCell : UserControl
  {
    private BindingBase 予聴BindingBase;
    private BindingBase 予録BindingBase;
    public EPGCell()
    {
      InitializeComponent();
      予聴BindingBase = BindingOperations.GetBindingBase(予聴Button, ToggleButton.IsCheckedProperty);
      予録BindingBase = BindingOperations.GetBindingBase(予録Button, ToggleButton.IsCheckedProperty);
    }

    #region 予約・予聴の処理
    private void 予聴Button_CheckChanged(object sender, RoutedEventArgs e)
    {
      // A click can set IsChecked locally; reapplying the captured binding makes the button follow
      // the bound value again.
      予聴Button.SetBinding(ToggleButton.IsCheckedProperty, 予聴BindingBase);
    }
    private void 予録Button_CheckChanged(object sender, RoutedEventArgs e)
    {
      予録Button.SetBinding(ToggleButton.IsCheckedProperty, 予録BindingBase);
    }
    #endregion
    private void StopRecordingButton_Click(object sender, RoutedEventArgs e)
    {
      // If the DataContext is anything other than a ProgramLine, the click does nothing.
      var pl = this.DataContext as ProgramLine;
      if (pl != null)
      {
        RecordingManager.Instance.stopRecording(pl);
      }
    }
  }
}
