using System;
using System.Collections.Generic;
using System.Windows;

using jp.torlatix.app.radiko.epg;
using jp.torlatix.ex;

namespace jp.torlatix.app.radiko
{
	/// <summary>
	/// 今日の番組表の各局で、いま放送中の番組を一覧します。
	/// </summary>
	public partial class RealTimeEPGWindow : Window
	{
		public RealTimeEPGWindow()
		{
			InitializeComponent();
			RadikoManager.Instance.RealTimeEPGWindowSetting.bind(this);

			// 終了時に設定をセーブ
			this.Closed += (sender, e) =>
			{
				EXMLSerializer.saveXML(RadikoManager.Instance.RealTimeEPGWindowSettingFile, RadikoManager.Instance.RealTimeEPGWindowSetting);
			};
		}

		/// <summary>
		/// Rebuilds the rows for the time now. A station with nothing on air keeps its row with
		/// empty times and title. Without today's guide, after a failed first start, it shows nothing.
		/// </summary>
		public void refresh()
		{
			if (RadikoManager.Instance.RadikoFirst == null) { return; }
			DateTime now = DateTime.Now;
			List<CurrentProgramLine> lines = new List<CurrentProgramLine>();
			foreach (Station s in RadikoManager.Instance.RadikoFirst.StationList)
			{
				CurrentProgramLine line = new CurrentProgramLine() { StationID = s.ID, StationName = s.Name };
				foreach (Program p in s.ProgramList)
				{
					if (now.CompareTo(p.From) >= 0 && now.CompareTo(p.To) < 0)
					{
						line.ProgramFrom = p.From;
						line.ProgramTo = p.To;
						line.ProgramTitle = p.Title;
						break;
					}
				}
				lines.Add(line);
			}
			this.CurrentProgramListView.ItemsSource = lines;
		}
	}
}
