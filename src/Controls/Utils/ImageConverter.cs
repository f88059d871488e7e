/*
 * Converts a bound string into a BitmapImage for WPF image bindings. It falls back to the bundled
 * mark image when the string is null or empty, or when building the image from it throws.
 * ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace Belrezo.AvenueClient.Controls.Utils
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast sits outside the try, so a non-string value throws here instead of reaching
            // the fallback image.
            string val = (string)value;
            if (string.IsNullOrEmpty(val) == true)
            {
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));                
            }

            try
            {
                // RelativeOrAbsolute accepts both pack-relative paths and absolute URIs; a
                // malformed value throws and is caught below.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(val, UriKind.RelativeOrAbsolute));
            }
            catch (Exception)
            {
                return new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/128/Belrezo_Mark.png", UriKind.RelativeOrAbsolute));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
