/*
 * Formats a ProgramLine into display text, using the converter parameter as a composite format
 * string; converting back always throws.
 */
using System;
using System.Windows.Data;

using jp.torlatix.app.radiko.epg;
using System.Windows;

namespace jp.torlatix.app.radiko.converter
{
    [ValueConversion(typeof(ProgramLine), typeof(String))]
    public class ProgramLineTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null line gives an empty string before the parameter is read.
            if (value == null) { return ""; }

            ProgramLine line = (ProgramLine)value;
            string format = (string)parameter;

            // Placeholders are {0} station ID, {1} station name, {2} and {3} start hour and
            // minute, {4} and {5} end hour and minute, {6} title, {7} performer and {8} a carriage
            // return; "{2}:{3:00}" with a 9:05 start gives "9:05".
            return String.Format(format,
                    line.StationID,
                    line.StationName,
                    line.ProgramFrom.Hour, line.ProgramFrom.Minute,
                    line.ProgramTo.Hour, line.ProgramTo.Minute,
                    line.ProgramTitle,
                    line.ProgramPerformer,
                    "\r"
                    );
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("テキストフォーマットは逆変換出来ません。");
        }
    }


}
