using System;
using System.Windows.Data;

using jp.torlatix.app.radiko.epg;

namespace jp.torlatix.app.radiko.converter
{
	/// <summary>
	/// 番組について録音予約がなされているかどうかを判定するコンバーター
	/// </summary>
	[ValueConversion(typeof(ProgramLine), typeof(bool))]
	public class IsProgramRecordingReservedConverter : IValueConverter
	{
		/// <summary>
		/// A null value means no program is bound, which shows as not reserved.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return false;
			}

			ProgramLine pl = (ProgramLine)value;
			// The result is whether the line is a key in RecordingReservedTimerMap, not the line's
			// isRecordingReserved flag.
			return RadikoManager.Instance.RecordingReservedTimerMap.ContainsKey(pl);
		}
		/// <summary>
		/// The binding is one way only; ConvertBack always throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new Exception("録音予約状況は逆変換出来ません。");
		}
	}

}
