/*
 * Turns a string path from a binding into a BitmapImage, using a bundled mark image when the
 * string is null or empty; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Comm = Belrezo.Common;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace Belrezo.AvenueClient.Controls.Utils
{
    [ValueConversion(typeof(string), typeof(string))]
    public class CompatibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A direct cast, so a non-string value throws InvalidCastException.
            String uri = (String)value;
            if (string.IsNullOrEmpty(uri))
            {
                return new BitmapImage(new System.Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
            }

            return new BitmapImage(new System.Uri(uri, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null, so nothing is written back to the source.
            return null;
        }
    }
}
