/*
 * Code-behind for the recording detail settings panel. Its constructor only loads the XAML-defined
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace jp.torlatix.app.radiko.ui.setting {
	/// <summary>
	/// RecordingDetailSettingPanel.xaml の相互作用ロジック
	/// </summary>
	public partial class RecordingDetailSettingPanel : UserControl {
		public RecordingDetailSettingPanel()
		{
			InitializeComponent();
		}
	}
}
