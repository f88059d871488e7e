/*
 * Converts a bool binding value to Visible or Collapsed and back, and only Visible maps back to
 * true. Convert unboxes directly, so a null or non-bool value throws instead of defaulting.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Belrezo.AvenueClient.Controls.Utils
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool valueInt = (bool)value;
            return (valueInt == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility v = (Visibility)value;
            switch (v)
            {
                case Visibility.Visible:
                    return true;

                // Hidden maps to false just like Collapsed.
                case Visibility.Collapsed:
                case Visibility.Hidden:
                default:
                    return false;
            }
        }
    }
}
