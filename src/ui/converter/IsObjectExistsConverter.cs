using System;

using System.Windows.Data;

namespace jp.torlatix.ui.converter
{
	[ValueConversion(typeof(object), typeof(bool))]
	public class IsObjectExistsConverter : IValueConverter
	{
		/// <summary>
		/// True for any non-null value, including empty strings and false.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value != null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only one-way bindings are supported; ConvertBack always throws.
			throw new Exception("object存在は逆変換できません。");
		}
	}
}
