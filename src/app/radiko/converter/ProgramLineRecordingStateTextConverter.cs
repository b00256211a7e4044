/*
 * Turns two boolean bindings into a status label for a program line: values[1] true gives the
 * recording label, and otherwise both values of values[0] give the reservation label; converting
 * back always throws.
 */
using System;
using System.Windows.Data;
using jp.torlatix.ex;

using jp.torlatix.app.radiko.epg;
using System.Windows;

namespace jp.torlatix.app.radiko.converter
{
    public class ProgramLineRecordingStateTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // While either binding has no value yet, the boolean false is returned instead of a
            // string.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return false;
            }

            string text;
            // Both values are cast to Boolean, so a non-boolean value throws InvalidCastException.
            if ((Boolean)values[1])
            {
                // 録音
                text = "録音";
            }
            else if ((Boolean)values[0])
            {
                // 予録
                text = "予録";
            }
            else
            {
                text = "予録";
            }

            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {

            throw new Exception("録音中、予約録音状態は文字列から逆変換出来ません。");
        }
    }


}
