/*
 * Maps an application state to a visibility so that a download progress element shows only while
 * downloading.
 */
namespace Belrezo.AvenueClient.Controls.Utils
{
    using System;
    using System.Windows;
    using System.Windows.Data;
    using Belrezo.Common.Objects;    

    [ValueConversion(typeof(ApplicationState), typeof(System.Windows.Visibility))]
    public class DownloadProgressVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            // A non-null value of another type makes this cast throw.
            ApplicationState state = (ApplicationState)value;

            if (state == ApplicationState.Downloading)
            {
                return Visibility.Visible;
            }

            // A null value gives Collapsed, which takes no layout space. Any other non-Downloading
            // state gives Hidden, which keeps its space reserved.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
